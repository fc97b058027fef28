/*
 * Keeps a rolling average over a fixed-size circular buffer. Put writes each new value at the next
 * slot, wrapping around, so older values are overwritten. Current averages the slots filled so
 * far, or all of them once the buffer has wrapped. Zero, addition and division come either from
 * delegates given to the public constructors or from overrides in the Smoothers subclasses. The
 * quaternion subclass replaces the averaging completely.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using System.Threading;

namespace Script.Util {

/// <summary>
/// Provide a rolling average over fixed-size buffers.
/// The class provides a default implementation where the 0 equivalent must be a static value. this is generally
/// the case for classes such as <code>int</code>, <code>string</code> or similar. If this is not the case of your
/// class of interest, use the second constructor which requires passing the default and putting functions.
/// </summary>
/// <typeparam name="T">The class managed by the smoother</typeparam>
public class Smoother<T> {
    private readonly Func<T> m_default;
    private readonly Func<T, T, T> m_add;
    private readonly Func<T, int, T> m_divideByInt;

    private readonly T[] m_values;
    protected readonly int m_size;
    /// <summary>
    /// Counts the Puts made so far, less any multiples of m_size removed by the overflow guard. Its
    /// value modulo m_size is the next slot to write.
    /// </summary>
    protected int m_ptr;

    public Smoother(int bufferSize, Func<T> defaultFunc, Func<T, T, T> addFunc, Func<T, int, T> divideByIntFunc)
        : this(bufferSize) {
        if (defaultFunc == null || addFunc == null || divideByIntFunc == null) {
            throw new ArgumentNullException("invalid constructor arguments : functions can't be null");
        }

        m_default = defaultFunc;
        m_add = addFunc;
        m_divideByInt = divideByIntFunc;
    }

    /// <summary>
    /// Rejects sizes below 2. Subclasses built through this constructor leave the delegate fields
    /// null, so they must override Default, Add and Divide.
    /// </summary>
    protected Smoother(int bufferSize) {
        if (bufferSize < 2) {
            throw new ArgumentOutOfRangeException(
                $"invalid buffer size {bufferSize}, can't smooth over less than 2 values");
        }

        m_values = new T[bufferSize];
        m_size = bufferSize;
    }

    /// <summary>
    /// Wraps the value in a lambda, so every call to Default returns that same captured value.
    /// </summary>
    public Smoother(int bufferSize, T defaultValue, Func<T, T, T> addFunc, Func<T, int, T> divideByIntFunc)
        : this(bufferSize, () => defaultValue, addFunc, divideByIntFunc) {
    }

    /// <summary>
    /// Add a new value to the buffer, possibly overriding an older value.
    /// </summary>
    /// <param name="value">the value to add to the buffer</param>
    public void Put(T value) {
        // The atomic increment gives each concurrent Put its own slot. The value goes to the slot
        // before the new counter, so the first Put fills slot 0.
        int localPtr = Interlocked.Increment(ref m_ptr);
        this[IndexOf(localPtr - 1)] = value;

        // prevent overflows, but do this infrequently
        if (localPtr > m_size && localPtr > 1024) {
            // Subtracting m_size keeps the counter's slot modulo m_size unchanged and keeps it
            // near 1024. If another Put has changed m_ptr in the meantime, the exchange does
            // nothing and a later Put tries again.
            Interlocked.CompareExchange(ref m_ptr, localPtr - m_size, localPtr);
        }
    }

    protected virtual T Default => m_default.Invoke();

    protected virtual T Add(T a, T b) => m_add.Invoke(a, b);

    protected virtual T Divide(T a, int divisor) => m_divideByInt.Invoke(a, divisor);

    private int IndexOf(int value) {
        // Example: IndexOf(-1) with size 4 gives 3, and IndexOf(6) gives 2.
        return Smoothers.PositiveModulo(value, m_size);
    }

    public T Current => ComputeAvg();

    /// <summary>
    /// Averages the first min(m_size, m_ptr) slots. Example with size 4: putting 1, 2, 3 gives 6 /
    /// 3 = 2. Putting 4 and then 5 overwrites slot 0, leaving 5, 2, 3, 4, which average 3.5.
    /// </summary>
    protected virtual T ComputeAvg() {
        int totalItemsOfInterest = Math.Min(m_size, m_ptr);
        if (totalItemsOfInterest <= 0) {
            return Default;
        }

        T total = this[0];
        for (int i = 1; i < totalItemsOfInterest; i++) {
            total = Add(this[i], total);
        }

        return Divide(total, totalItemsOfInterest);
    }

    protected T this[int idx] {
        get => m_values[IndexOf(idx)];
        private set => m_values[IndexOf(idx)] = value;
    }
}


[SuppressMessage("ReSharper", "PossibleLossOfFraction")]
public static class Smoothers {
    public static int PositiveModulo(int value, int size) {
        int remainder = value % size;
        return remainder < 0 ? remainder + size : remainder;
    }

    public static Smoother<double> ForDoubles(int count) => new Double(count);

    public static Smoother<float> ForFloats(int count) => new Float(count);

    public static Smoother<Vector3> ForV3Numerics(int count) {
        return new Vector3N(count);
    }

    public static Smoother<UnityEngine.Vector3> ForV3Unity(int count) {
        return new Vector3U(count);
    }

    public static Smoother<UnityEngine.Quaternion> ForQuats(int count) {
        return new Quat(count);
    }

    private class Double : Smoother<double> {
        public Double(int size) : base(size) {
        }

        protected override double Add(double a, double b) => a + b;
        protected override double Divide(double a, int divisor) => a / divisor;
        protected override double Default => 0.0;
    }

    private class Float : Smoother<float> {
        public Float(int size) : base(size) {
        }

        protected override float Add(float a, float b) => a + b;
        protected override float Divide(float a, int divisor) => a / divisor;
        protected override float Default => 0;
    }

    private class Vector3N : Smoother<Vector3> {
        public Vector3N(int size) : base(size) {
        }

        protected override Vector3 Add(Vector3 a, Vector3 b) => a + b;
        protected override Vector3 Divide(Vector3 a, int divisor) => a / divisor;
        protected override Vector3 Default => Vector3.Zero;
    }

    private class Vector3U : Smoother<UnityEngine.Vector3> {
        public Vector3U(int size) : base(size) {
        }

        protected override UnityEngine.Vector3 Add(UnityEngine.Vector3 a, UnityEngine.Vector3 b) => a + b;

        protected override UnityEngine.Vector3 Divide(UnityEngine.Vector3 a, int divisor) => a / divisor;

        protected override UnityEngine.Vector3 Default => UnityEngine.Vector3.zero;
    }

    private class Quat : Smoother<UnityEngine.Quaternion> {
        public Quat(int size) : base(size) {
        }

        protected override UnityEngine.Quaternion Add(UnityEngine.Quaternion a, UnityEngine.Quaternion b) =>
            throw new NotSupportedException("Quats use a special implementation");

        protected override UnityEngine.Quaternion Divide(UnityEngine.Quaternion a, int divider) =>
            throw new NotSupportedException("Quats use a special implementation");

        protected override UnityEngine.Quaternion Default => throw new NotSupportedException("Quats use a special implementation");

        /// <summary>
        /// Because q and -q are the same rotation, each sample whose dot product with the first
        /// sample is negative is subtracted instead of added. Every sample is scaled by 1 / count,
        /// and the sum is normalised. For example, with a first sample (0,0,0,1), the sample
        /// (0,0,0,-1) adds to w. Add, Divide and Default are never reached through this path.
        /// </summary>
        protected override UnityEngine.Quaternion ComputeAvg() {
            int totalItemsOfInterest = Math.Min(m_size, m_ptr);
            if (totalItemsOfInterest <= 0) {
                return UnityEngine.Quaternion.identity;
            }

            UnityEngine.Quaternion root = this[0];
            Vector4 total = Vector4.Zero;
            for (int i = 0; i < totalItemsOfInterest; i++) {
                var quat = this[i];
                if (UnityEngine.Quaternion.Dot(root, quat) < 0) {
                    total -= new Vector4(quat.x, quat.y, quat.z, quat.w) / totalItemsOfInterest;
                }
                else {
                    total += new Vector4(quat.x, quat.y, quat.z, quat.w) / totalItemsOfInterest;
                }
            }

            // A zero sum cannot be normalised, so identity is returned instead.
            if (total == Vector4.Zero) {
                return UnityEngine.Quaternion.identity;
            }
            
            return UnityEngine.Quaternion.Normalize(new UnityEngine.Quaternion(total.X, total.Y, total.Z, total.W));
        }
    }
}
}
