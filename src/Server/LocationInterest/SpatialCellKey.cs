/*
 * Identifies one integer grid cell inside a location and compares by value on location, X and Z,
 * so two keys built from the same three values are equal and hash alike.
 */
using Game.Locations;

namespace Server.LocationInterest
{
    public readonly struct SpatialCellKey : System.IEquatable<SpatialCellKey>
    {
        public SpatialCellKey(LocationsType location, int x, int z)
        {
            Location = location;
            X = x;
            Z = z;
        }

        public LocationsType Location { get; }
        public int X { get; }
        public int Z { get; }

        public bool Equals(SpatialCellKey other)
        {
            return Location == other.Location && X == other.X && Z == other.Z;
        }

        public override bool Equals(object obj)
        {
            return obj is SpatialCellKey other && Equals(other);
        }

        public override int GetHashCode()
        {
            // Overflow from multiplying by 397 wraps instead of throwing, and XOR folds in X and Z
            // so changing any one field changes the hash.
            unchecked
            {
                var hash = (int)Location;
                hash = (hash * 397) ^ X;
                hash = (hash * 397) ^ Z;
                return hash;
            }
        }
    }
}
