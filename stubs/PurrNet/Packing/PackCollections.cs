// Stands in for PurrNet's PackCollections: registration of collection packers that generated code calls.
using System.Collections.Generic;

namespace PurrNet.Packing
{
    /// <summary>
    /// Registers packers for collections of a type (a null flag, a count, then each item with its
    /// own packer). The default packers already handle these shapes; registering makes the choice
    /// explicit and overrides any earlier registration.
    /// </summary>
    public static class PackCollections
    {
        /// <summary>Packer for <typeparamref name="T"/>[].</summary>
        public static void RegisterArray<T>()
        {
            Packer<T[]>.RegisterWriter(CollectionPackers.WriteArray);
            Packer<T[]>.RegisterReader(CollectionPackers.ReadArray);
        }

        public static void RegisterList<T>()
        {
            Packer<List<T>>.RegisterWriter(CollectionPackers.WriteList);
            Packer<List<T>>.RegisterReader(CollectionPackers.ReadList);
        }

        public static void RegisterHashSet<T>()
        {
            Packer<HashSet<T>>.RegisterWriter(CollectionPackers.WriteHashSet);
            Packer<HashSet<T>>.RegisterReader(CollectionPackers.ReadHashSet);
        }

        public static void RegisterDictionary<TKey, TValue>()
        {
            Packer<Dictionary<TKey, TValue>>.RegisterWriter(CollectionPackers.WriteDictionary);
            Packer<Dictionary<TKey, TValue>>.RegisterReader(CollectionPackers.ReadDictionary);
        }

        public static void RegisterNullable<T>() where T : struct
        {
            Packer<T?>.RegisterWriter(CollectionPackers.WriteNullable);
            Packer<T?>.RegisterReader(CollectionPackers.ReadNullable);
        }
    }
}
