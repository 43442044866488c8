// Stands in for PurrNet's packers of Unity value types (vectors, quaternion, colours).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PurrNet.Packing
{
    /// <summary>
    /// Unity value types as their components in full precision. Types not listed here (for
    /// example Vector4, Rect, Bounds) get the default field-by-field packer, which writes the same
    /// components the same way.
    /// </summary>
    internal static partial class BuiltInPackers
    {
        static partial void AddUnityPackers(Dictionary<Type, (Delegate, Delegate)> table)
        {
            Add<Vector2>(table, WriteVector2, ReadVector2);
            Add<Vector3>(table, WriteVector3, ReadVector3);
            Add<Quaternion>(table, WriteQuaternion, ReadQuaternion);
            Add<Color>(table, WriteColor, ReadColor);
            Add<Color32>(table, WriteColor32, ReadColor32);
            Add<Vector2Int>(table, WriteVector2Int, ReadVector2Int);
        }

        private static void WriteFloat(BitPacker p, float v) => p.WriteBits((uint)BitConverter.SingleToInt32Bits(v), 32);

        private static float ReadFloat(BitPacker p) => BitConverter.Int32BitsToSingle((int)(uint)p.ReadBits(32));

        private static void WriteVector2(BitPacker p, Vector2 v)
        {
            WriteFloat(p, v.x);
            WriteFloat(p, v.y);
        }

        private static void ReadVector2(BitPacker p, ref Vector2 v)
        {
            v.x = ReadFloat(p);
            v.y = ReadFloat(p);
        }

        private static void WriteVector3(BitPacker p, Vector3 v)
        {
            WriteFloat(p, v.x);
            WriteFloat(p, v.y);
            WriteFloat(p, v.z);
        }

        private static void ReadVector3(BitPacker p, ref Vector3 v)
        {
            v.x = ReadFloat(p);
            v.y = ReadFloat(p);
            v.z = ReadFloat(p);
        }

        private static void WriteQuaternion(BitPacker p, Quaternion q)
        {
            WriteFloat(p, q.x);
            WriteFloat(p, q.y);
            WriteFloat(p, q.z);
            WriteFloat(p, q.w);
        }

        private static void ReadQuaternion(BitPacker p, ref Quaternion q)
        {
            q.x = ReadFloat(p);
            q.y = ReadFloat(p);
            q.z = ReadFloat(p);
            q.w = ReadFloat(p);
        }

        private static void WriteColor(BitPacker p, Color c)
        {
            WriteFloat(p, c.r);
            WriteFloat(p, c.g);
            WriteFloat(p, c.b);
            WriteFloat(p, c.a);
        }

        private static void ReadColor(BitPacker p, ref Color c)
        {
            c.r = ReadFloat(p);
            c.g = ReadFloat(p);
            c.b = ReadFloat(p);
            c.a = ReadFloat(p);
        }

        private static void WriteColor32(BitPacker p, Color32 c)
        {
            p.WriteBits(c.r, 8);
            p.WriteBits(c.g, 8);
            p.WriteBits(c.b, 8);
            p.WriteBits(c.a, 8);
        }

        private static void ReadColor32(BitPacker p, ref Color32 c)
        {
            c.r = (byte)p.ReadBits(8);
            c.g = (byte)p.ReadBits(8);
            c.b = (byte)p.ReadBits(8);
            c.a = (byte)p.ReadBits(8);
        }

        private static void WriteVector2Int(BitPacker p, Vector2Int v)
        {
            p.WriteBits((uint)v.x, 32);
            p.WriteBits((uint)v.y, 32);
        }

        private static void ReadVector2Int(BitPacker p, ref Vector2Int v)
        {
            v.x = (int)(uint)p.ReadBits(32);
            v.y = (int)(uint)p.ReadBits(32);
        }
    }
}
