// Stand-in for PurrNet's Interpolated<T>: smooths a stream of snapshots that arrive every
// tickDelta seconds. Snapshots are buffered; once minBufferSize are waiting, Advance moves from one
// to the next over tickDelta seconds each, with the given lerp; past maxBufferSize the oldest are
// dropped. Teleport jumps to a value and empties the buffer.
using System;
using System.Collections.Generic;

namespace PurrNet
{
    public class Interpolated<T>
    {
        private readonly Func<T, T, float, T> _lerp;
        private readonly Queue<T> _buffer = new Queue<T>();
        private readonly int _maxBufferSize;
        private readonly int _minBufferSize;
        private T _from;
        private T _to;
        private bool _moving;
        private bool _buffering = true;
        private float _timer;

        public Interpolated(Func<T, T, float, T> lerp, float tickDelta, T initialValue, int maxBufferSize = 2, int minBufferSize = 1)
        {
            _lerp = lerp ?? throw new ArgumentNullException(nameof(lerp));
            this.tickDelta = tickDelta;
            _maxBufferSize = Math.Max(1, maxBufferSize);
            _minBufferSize = Math.Clamp(minBufferSize, 0, _maxBufferSize);
            _from = initialValue;
        }

        /// <summary>Seconds between two snapshots (the time one step of interpolation takes).</summary>
        public float tickDelta { get; set; }

        public void Add(T value)
        {
            _buffer.Enqueue(value);
            while (_buffer.Count > _maxBufferSize)
                _buffer.Dequeue();
        }

        public void Teleport(T value)
        {
            _buffer.Clear();
            _from = value;
            _to = value;
            _moving = false;
            _buffering = true;
            _timer = 0f;
        }

        /// <summary>Moves on by <paramref name="deltaTime"/> seconds and returns the value there.</summary>
        public T Advance(float deltaTime)
        {
            if (!_moving)
            {
                if (_buffering && _buffer.Count < Math.Max(1, _minBufferSize))
                    return _from;
                if (_buffer.Count == 0)
                {
                    _buffering = true;
                    return _from;
                }
                _buffering = false;
                _to = _buffer.Dequeue();
                _moving = true;
                _timer = 0f;
            }

            _timer += Math.Max(0f, deltaTime);
            float step = tickDelta > 0f ? tickDelta : 1e-4f;
            while (_timer >= step)
            {
                _timer -= step;
                _from = _to;
                if (_buffer.Count == 0)
                {
                    _moving = false;
                    _buffering = true;
                    _timer = 0f;
                    return _from;
                }
                _to = _buffer.Dequeue();
            }
            return _lerp(_from, _to, _timer / step);
        }
    }
}
