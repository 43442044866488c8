// Stands in for PurrNet's packing interfaces and attributes (IPurrEquatable, IDuplicate, IPackedAuto, [RegisterPackers], [GeneratedByIL]).
using System;

namespace PurrNet.Packing
{
    /// <summary>
    /// Equality that <see cref="PurrEquality{T}"/> uses for the type. A type that declares the
    /// interface without writing <c>PurrEquals</c> (PurrNet's weaver writes it) gets a field by
    /// field comparison, each field compared with its own <see cref="PurrEquality{T}"/>.
    /// </summary>
    public interface IPurrEquatable<T>
    {
        bool PurrEquals(T other) => FieldEquality.AreEqual(this, other);
    }

    /// <summary>Copying that <see cref="PurrCopy{T}"/> uses for the type.</summary>
    public interface IDuplicate<T>
    {
        T Duplicate();
    }

    /// <summary>Marks a type to be packed field by field (which is what the default packer does).</summary>
    public interface IPackedAuto
    {
    }

    /// <summary>
    /// Marks a static method that registers packers. <see cref="PackerRegistry.RunRegisterPackers"/>
    /// runs every such method once, lowest <see cref="order"/> first, so higher orders override.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class RegisterPackersAttribute : Attribute
    {
        public int order { get; }

        public RegisterPackersAttribute(int order = 0)
        {
            this.order = order;
        }
    }

    /// <summary>Marks code that PurrNet's weaver generated.</summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = false, Inherited = false)]
    public sealed class GeneratedByILAttribute : Attribute
    {
    }
}
