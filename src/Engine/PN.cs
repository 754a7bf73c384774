/*
 * Generates a binary shift-register sequence in which each new element is the XOR of earlier
 * elements chosen by feedback taps. The constructors set the register length n, the starting
 * register contents (the seed), the taps and an optional number of leading steps to skip, and init
 * turns these into the stored seed and tap offsets. Generate writes the register contents followed
 * by newly computed elements, then advances m_seed so that repeated calls produce one continuous
 * stream. Short requests go through Generate2, which builds the same elements in a scratch buffer.
 * Some built-in register lengths also invert every output element.
 */
#region Using directives

using System;
using Agilent.SS.Framework.Engine;

#endregion

namespace Agilent.SS.Framework.Engine
{
    public class PN
    {
        /// <summary>
        /// Register state of n entries. It becomes the first n elements of the next output and is
        /// replaced after each Generate call.
        /// </summary>
        private byte[] m_seed;
        /// <summary>
        /// Tap offsets stored as n minus each feedback tap, so that index m_taps[t] + ix - n works
        /// out to ix - tap.
        /// </summary>
        private byte[] m_taps;
        /// <summary>
        /// Number of leading elements dropped from the next output only. Both Generate paths set it
        /// back to 0 once used.
        /// </summary>
        private int m_shift;
        /// <summary>
        /// Set only by the constructor that chooses taps from n; the constructors that take
        /// explicit taps leave it false. It is applied to output copies only, so m_seed always
        /// keeps uninverted values.
        /// </summary>
        private bool inv;

        /// <summary>
        /// Scratch buffer for Generate2. It is reallocated only when shift + n + output length
        /// changes.
        /// </summary>
        private byte[] bufferBytePN = new byte[0];
        /// <summary>
        /// Array returned by Generate(int). It is reused for calls of the same length, so each such
        /// call overwrites the previous result.
        /// </summary>
        private byte[] bufByte = new byte[0];

        /// <summary>
        /// Setting this replaces the register state that the next Generate starts from; Generate
        /// takes n from this array's length.
        /// </summary>
        public byte[] Seed
        {
            get
            {
                return m_seed;
            }
            set
            {
                m_seed = value;
            }
        }

        public int Shift
        {
            get
            {
                return m_shift;
            }
            set
            {
                m_shift = value;
            }
        }

        public PN(int n, int[] userSeed, int[] feedbackTaps, int shift)
        {
            init(n, userSeed, feedbackTaps, shift);
        }

        public PN(int n, int[] userSeed, int[] feedbackTaps)
            : this(n, userSeed, feedbackTaps, 0)
        {
        }

        /// <summary>
        /// Every built-in tap list begins with n itself, so each new element always includes the
        /// element n positions back.
        /// </summary>
        public PN(int n, int[] userSeed, int shift)
        {
            int maxSeed = 0;

            int[] feedbackTaps;
            switch (n)
            {
                case 3:
                    feedbackTaps = new int[] { 3, 1 };
                    inv = false;
                    break;
                case 4:
                    feedbackTaps = new int[] { 4, 1 };
                    inv = false;
                    break;
                case 5:
                    feedbackTaps = new int[] { 5, 2 };
                    inv = false;
                    break;
                case 6:
                    feedbackTaps = new int[] { 6, 1 };
                    inv = false;
                    break;
                case 7:
                    feedbackTaps = new int[] { 7, 1 };
                    inv = false;
                    break;
                case 8:
                    feedbackTaps = new int[] { 8, 4, 3, 2 };
                    inv = false;
                    break;
                case 9:
                    feedbackTaps = new int[] { 9, 5 };
                    inv = false;
                    break;
                case 10:
                    feedbackTaps = new int[] { 10, 3 };
                    inv = false;
                    break;
                case 11:
                    feedbackTaps = new int[] { 11, 9 };
                    inv = false;
                    break;
                case 12:
                    feedbackTaps = new int[] { 12, 6, 4, 1 };
                    inv = false;
                    break;
                case 13:
                    feedbackTaps = new int[] { 13, 4, 3, 1 };
                    inv = false;
                    break;
                case 14:
                    feedbackTaps = new int[] { 14, 12, 2, 1 };
                    inv = false;
                    break;
                case 15:
                    feedbackTaps = new int[] { 15, 14 };
                    inv = true;
                    break;
                case 16:
                    feedbackTaps = new int[] { 16, 12, 3, 1 };
                    inv = false;
                    break;
                case 17:
                    feedbackTaps = new int[] { 17, 3 };
                    inv = false;
                    break;
                case 18:
                    feedbackTaps = new int[] { 18, 7 };
                    inv = false;
                    break;
                case 19:
                    feedbackTaps = new int[] { 19, 5, 2, 1 };
                    inv = false;
                    break;
                case 20:
                    if (maxSeed == 1)
                    {
                        feedbackTaps = new int[] { 20, 17 };
                        inv = false;
                    }
                    else
                    {
                        feedbackTaps = new int[] { 20, 3 };
                        inv = false;
                    }
                    break;
                case 21:
                    feedbackTaps = new int[] { 21, 2 };
                    inv = false;
                    break;
                case 22:
                    feedbackTaps = new int[] { 22, 1 };
                    inv = false;
                    break;
                case 23:
                    feedbackTaps = new int[] { 23, 18 };
                    inv = true;
                    break;
                case 24:
                    feedbackTaps = new int[] { 24, 7, 2 };
                    inv = false;
                    break;
                case 25:
                    feedbackTaps = new int[] { 25, 3 };
                    inv = false;
                    break;
                case 26:
                    feedbackTaps = new int[] { 26, 6, 2, 1 };
                    inv = false;
                    break;
                case 27:
                    feedbackTaps = new int[] { 27, 5, 2, 1 };
                    inv = false;
                    break;
                case 28:
                    feedbackTaps = new int[] { 28, 3 };
                    inv = false;
                    break;
                case 29:
                    feedbackTaps = new int[] { 29, 27 };
                    inv = true;
                    break;
                case 30:
                    feedbackTaps = new int[] { 30, 23, 2, 1 };
                    inv = false;
                    break;
                case 31:
                    feedbackTaps = new int[] { 31, 28 };
                    inv = true;
                    break;
                // Any n outside 3 to 31 is changed to 9, so both the seed and the taps are built
                // for a 9-element register.
                default:
                    n = 9;
                    feedbackTaps = new int[] { 9, 5 };
                    inv = false;
                    break;
            }
            init(n, userSeed, feedbackTaps, shift);
        }

        public PN(int n, int[] userSeed)
            : this(n, userSeed, 0)
        {
        }

        /// <summary>
        /// The one-element seed {1} is shorter than n, so init expands it to n ones.
        /// </summary>
        public PN(int n, int shift)
            : this(n, new int[] { 1 }, shift)
        {
        }

        public PN(int n)
            : this(n, 0)
        {
        }

        /// <summary>
        /// A userSeed shorter than n is replaced by n ones when its first entry is 1, or by n zeros
        /// otherwise. A longer userSeed is cut to its first n entries.
        /// </summary>
        private void init(int n, int[] userSeed, int[] feedbackTaps, int shift)
        {
            int minSeed, i;
            m_shift = shift;
            if (userSeed.Length < n)
            {
                if (userSeed[0] == 1)
                {
                    userSeed = new int[n];
                    minSeed = 1;
                }
                else
                {
                    userSeed = new int[n];
                    minSeed = 0;
                }

                for (i = 0; i < userSeed.Length; i++)
                {
                    userSeed[i] = minSeed;
                }
            }

            m_seed = new byte[n];
            for (i = 0; i < m_seed.Length; i++)
            {
                m_seed[i] = (byte)userSeed[i];
            }

            m_taps = new byte[feedbackTaps.Length];
            for (i = 0; i < feedbackTaps.Length; i++)
            {
                // Example: n = 3 with taps {3, 1} gives offsets {0, 2}, so element ix = s[ix-3] ^
                // s[ix-1].
                m_taps[i] = (byte)(n - feedbackTaps[i]);
            }
        }

        /// <summary>
        /// Writes the next sequence.Length elements of the stream and leaves m_seed set so that the
        /// following call continues right after the last element written.
        /// </summary>
        public void Generate(byte[] sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            int n = m_seed.Length;

            // Output shorter than the register plus the shift goes through the buffered path,
            // because the in-place path writes the seed and the shift steps into the array.
            if (sequence.Length < n + m_shift)
            {
                Generate2(sequence);
                return;
            }

            // Positions 0 to n-1 of the output are the current register contents.
            Array.Copy(m_seed, sequence, n);

            int ix;
            byte xor;
            int tapIndex;
            if (m_shift > 0)
            {
                // Writes the extra steps into sequence itself, which the check above leaves room
                // for.
                for (ix = n; ix < n + m_shift; ix++)
                {
                    xor = 0;
                    for (tapIndex = 0; tapIndex < m_taps.Length; tapIndex++)
                    {
                        xor ^= sequence[m_taps[tapIndex] + ix - n];
                    }
                    sequence[ix] = xor;
                }

                // Moves the register state reached after m_shift steps to the front. The loop
                // below then recomputes positions n onward from it, so the output starts m_shift
                // elements later.
                for (ix = 0; ix < n; ix++)
                {
                    sequence[ix] = sequence[ix + m_shift];
                }
                m_shift = 0;
            }

            // Worked case: n = 3, taps {3, 1} and seed 1,1,1 fill six elements as 1,1,1,0,1,0.
            for (ix = n; ix < sequence.Length; ix++)
            {
                // calculate xor number from taps
                xor = 0;
                for (tapIndex = 0; tapIndex < m_taps.Length; tapIndex++)
                {
                    xor ^= sequence[m_taps[tapIndex] + ix - n];
                }

                // a shift to right direction
                sequence[ix] = xor;
            }

            // get new seed
            byte[] tmpSequence = new byte[n << 1];
            // Computes n more elements past the end of the output in a scratch array; they become
            // the new seed. Continuing the worked case, the tail 0,1,0 gives the seed 0,1,1, which
            // equals elements 6 to 8 of the uninterrupted stream.
            Array.Copy(sequence, sequence.Length - n, tmpSequence, 0, n);
            for (ix = n; ix < (n << 1); ix++)
            {
                // calculate xor number from taps
                xor = 0;
                for (tapIndex = 0; tapIndex < m_taps.Length; tapIndex++)
                {
                    xor ^= tmpSequence[m_taps[tapIndex] + ix - n];
                }

                // a shift to right direction
                tmpSequence[ix] = xor;
            }
            Array.Copy(tmpSequence, n, m_seed, 0, n);

            if (inv)
            {
                for (ix = 0; ix < sequence.Length; ix++)
                {
                    sequence[ix] ^= 1;
                }
            }
        }

        /// <summary>
        /// Computes shift + n + length elements into bufferBytePN, copies the window after the
        /// skipped steps into sequence, and saves the n elements that follow as the new seed. The
        /// resulting stream matches Generate's.
        /// </summary>
        public void Generate2(byte[] sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");

            // An empty request returns before m_seed and m_shift are touched.
            if (sequence.Length == 0)
                return;

            int n = m_seed.Length;

            if (bufferBytePN.Length != (m_shift + n + sequence.Length))
                bufferBytePN = new byte[m_shift + n + sequence.Length];
            byte[] buf = bufferBytePN;

            Array.Copy(m_seed, buf, n);

            for (int ix = n; ix < buf.Length; ix++)
            {
                byte xor = 0;
                for (int taps = 0; taps < m_taps.Length; taps++)
                {
                    xor ^= buf[m_taps[taps] + ix - n];
                }
                buf[ix] = xor;
            }

            Array.Copy(buf, m_shift, sequence, 0, sequence.Length);
            if (inv)
            {
                for (int ix = 0; ix < sequence.Length; ix++)
                {
                    sequence[ix] ^= 1;
                }
            }
            // Inversion was applied to sequence only, not to buf, so the saved seed keeps raw
            // register values.
            Array.Copy(buf, m_shift + sequence.Length, m_seed, 0, n);
            m_shift = 0;
        }

        /// <summary>
        /// Returns the shared bufByte rather than a new array, so a caller that needs to keep the
        /// result across calls of the same length must copy it.
        /// </summary>
        public byte[] Generate(int length)
        {
            if (bufByte.Length != length)
            {
                bufByte = new byte[length];
            }
            Generate(bufByte);
            return bufByte;
        }
    }
}
