// Stands in for UnityEngine.Rect: an axis-aligned 2D rectangle given by its corner (x, y) and size.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
    /// <summary>
    /// A rectangle as corner (x, y) plus size. Here position, size, xMin, xMax, yMin and yMax are
    /// read-only, while Unity lets each of them be set. Unity's Contains, Overlaps, center, min and
    /// max are not defined here.
    /// </summary>
    [Serializable]
    public struct Rect : IEquatable<Rect>
    {
        public float x;
        public float y;
        public float width;
        public float height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }

        public Rect(Vector2 position, Vector2 size) : this(position.x, position.y, size.x, size.y)
        {
        }

        [JsonIgnore]
        public Vector2 position => new Vector2(x, y);

        [JsonIgnore]
        public Vector2 size => new Vector2(width, height);

        [JsonIgnore]
        public float xMin => x;

        [JsonIgnore]
        public float xMax => x + width;

        [JsonIgnore]
        public float yMin => y;

        [JsonIgnore]
        public float yMax => y + height;

        public static bool operator ==(Rect a, Rect b) =>
            a.x == b.x && a.y == b.y && a.width == b.width && a.height == b.height;

        public static bool operator !=(Rect a, Rect b) => !(a == b);

        public bool Equals(Rect other) =>
            x.Equals(other.x) && y.Equals(other.y) && width.Equals(other.width) && height.Equals(other.height);

        public override bool Equals(object obj) => obj is Rect other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(x, y, width, height);

        public override string ToString() =>
            "(x:" + x.ToString("F2", CultureInfo.InvariantCulture)
            + ", y:" + y.ToString("F2", CultureInfo.InvariantCulture)
            + ", width:" + width.ToString("F2", CultureInfo.InvariantCulture)
            + ", height:" + height.ToString("F2", CultureInfo.InvariantCulture) + ")";
    }
}
