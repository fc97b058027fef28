using System;
using System.Threading;

/// <summary>
/// A field of bits, indexed by a number or an enum value, that threads may set, test and lock
/// without a mutex: each bit lives in a 64-bit word changed by compare-and-swap.
/// </summary>
public class AtomicBitField
{
    private readonly long[] m_words;

    public AtomicBitField(byte bitCount)
    {
        m_words = new long[Math.Max(1, (bitCount + 63) / 64)];
    }

    public void Set<T>(T flag, bool value) where T : IConvertible
    {
        int bit = Convert.ToInt32(flag);
        long mask = 1L << (bit % 64);
        ref long word = ref m_words[bit / 64];
        long current, next;
        do
        {
            current = Interlocked.Read(ref word);
            next = value ? current | mask : current & ~mask;
        } while (Interlocked.CompareExchange(ref word, next, current) != current);
    }

    public bool IsSet<T>(T flag) where T : IConvertible
    {
        int bit = Convert.ToInt32(flag);
        return (Interlocked.Read(ref m_words[bit / 64]) & (1L << (bit % 64))) != 0;
    }

    /// <summary>
    /// Waits until the bit is clear, sets it, and clears it again when the returned object is
    /// disposed: the bit is then held by one caller at a time.
    /// </summary>
    public IDisposable GetLock<T>(T flag) where T : IConvertible
    {
        int bit = Convert.ToInt32(flag);
        long mask = 1L << (bit % 64);
        ref long word = ref m_words[bit / 64];
        SpinWait spin = default;
        while (true)
        {
            long current = Interlocked.Read(ref word);
            if ((current & mask) == 0 && Interlocked.CompareExchange(ref word, current | mask, current) == current)
                return new Release(this, bit);
            spin.SpinOnce();
        }
    }

    private sealed class Release : IDisposable
    {
        private AtomicBitField m_field;
        private readonly int m_bit;

        public Release(AtomicBitField field, int bit)
        {
            m_field = field;
            m_bit = bit;
        }

        public void Dispose()
        {
            m_field?.Set(m_bit, false);
            m_field = null;
        }
    }
}
