// Stands in for UnityEngine.Rect: an axis-aligned 2D rectangle given by its corner (x, y) and size.
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace UnityEngine
{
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
        public Vector2 position
        {
            get => new Vector2(x, y);
            set
            {
                x = value.x;
                y = value.y;
            }
        }

        [JsonIgnore]
        public Vector2 size
        {
            get => new Vector2(width, height);
            set
            {
                width = value.x;
                height = value.y;
            }
        }

        [JsonIgnore]
        public Vector2 center => new Vector2(x + width / 2f, y + height / 2f);

        /// <summary>The left edge; setting it moves the edge and keeps the right edge in place.</summary>
        [JsonIgnore]
        public float xMin
        {
            get => Math.Min(x, x + width);
            set
            {
                float right = xMax;
                x = value;
                width = right - value;
            }
        }

        [JsonIgnore]
        public float xMax
        {
            get => Math.Max(x, x + width);
            set => width = value - x;
        }

        [JsonIgnore]
        public float yMin
        {
            get => Math.Min(y, y + height);
            set
            {
                float top = yMax;
                y = value;
                height = top - value;
            }
        }

        [JsonIgnore]
        public float yMax
        {
            get => Math.Max(y, y + height);
            set => height = value - y;
        }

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
