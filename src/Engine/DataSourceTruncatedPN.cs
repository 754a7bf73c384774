using System.Linq;

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// truncated PN sequence
    /// </summary>
    public class DataSourceTruncatedPN : DataSource
    {
        private DataSource dsBytePN;
        private DataSource dsByte;
        private DataSource dsBitPN;
        private DataSource dsBit;

        /// <summary>
        /// Constructs a truncated pn and its initial seed defaults to 1
        /// </summary>
        /// <param name="n">shift register length</param>
        /// <param name="truncatedEnable">if set true, it will work like the function of truncation</param>
        /// <param name="bitLength">the number of bits in a pattern</param>
        public DataSourceTruncatedPN(int n, bool truncatedEnable, int bitLength)
        {
            dsBytePN = new DataSourcePN(n);
            dsBitPN = new DataSourceBitPN(n);
            InitData(truncatedEnable, bitLength);
        }

        /// <summary>
        /// Constructs a truncated pn, instead of defaulting to an initial seed of 1, 
        /// user can configure the initial seed to "user seed"
        /// </summary>
        /// <param name="n">shift register length</param>
        /// <param name="userSeed">array of initial values(seed)</param>
        /// <param name="feedbackTaps">the taps setting in shift register</param>
        /// <param name="truncatedEnable">if set true, it will work like the function of truncation</param>
        /// <param name="bitLength">the number of bits in a pattern</param>
        public DataSourceTruncatedPN(int n, int[] userSeed, int[] feedbackTaps, bool truncatedEnable, int bitLength)
        {
            dsBytePN = new DataSourcePN(n, userSeed, feedbackTaps);
            dsBitPN = new DataSourceBitPN(n, userSeed, feedbackTaps);
            InitData(truncatedEnable, bitLength);
        }

        /// <summary>
        /// to initialize the parameters and instance
        /// </summary>
        /// <param name="truncatedEnable">if set true, it will work like the function of truncation</param>
        /// <param name="bitLength">the number of bits in a pattern</param>
        private void InitData(bool truncatedEnable, int bitLength)
        {
            if (truncatedEnable)
            {
                // create a truncated PN sequence with length "bitLength"
                dsBit = new DataSourceBlock(dsBitPN.GetByte(bitLength));

                // set the length in byte unit
                int l = bitLength;
                // Rounds the bit count up to a whole number of bytes by doubling until divisible
                // by 8; for example 10 becomes 20, then 40, so the byte block holds 5 bytes
                // covering four full patterns.
                while (l % 8 != 0)
                {
                    // Doubling keeps the length a whole number of pattern repeats, so the byte
                    // block still wraps at a pattern boundary when it repeats.
                    l <<= 1;
                }
                // Reading l bits from a block of bitLength bits wraps around the block, so the
                // byte pattern is the truncated bit pattern repeated end to end.
                dsByte = new DataSourceBlock(Function.BitToByteConvert(dsBit.GetByte(l)));
                // The read above advanced the bit block; rewinding makes GetBit start from the
                // first bit of the pattern.
                dsBit.Reset();
            }
            else
            {
                // Without truncation the byte and bit views are two separate generators, so bytes
                // and bits advance independently of each other.
                dsByte = dsBytePN;
                dsBit = dsBitPN;               
            }
        }

        /// <summary>
        /// Reset the data source and repeat the pattern from the first byte.
        /// </summary>
        protected override void DoReset()
        {
            dsByte.Reset();
            dsBit.Reset();
        }

        /// <summary>
        /// the method of getting byte array
        /// </summary> 
        /// <param name="outputLength">Length to be get.</param>
        /// <returns>Required length of acquired data.</returns>
        protected override byte[] DoGetByte(int outputLength)
        {
            return dsByte.GetByte(outputLength);
        }

        public byte[] GetBit(int length)
        {
            // Advances the shared position counter by the number of bits, not bytes, so the
            // position tracks bit reads here.
            m_index += length;
            return dsBit.GetByte(length);
        }

        public byte[] GetBit()
        {
            // Uses the inherited Length, so a call with no argument returns that many bits.
            return GetBit(Length);
        }
    }
}
