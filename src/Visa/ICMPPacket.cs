/*
 * Builds the bytes of an ICMP echo request: type 8, code 0, identifier 45, sequence 0 and 32
 * filler bytes, in a 40-byte buffer. The constructor fills the fields and serializes them with the
 * checksum at zero. It then computes the checksum over that buffer and serializes again, so the
 * stored checksum lands in bytes 2 and 3. Buffer hands out a copy, so callers cannot alter the
 * packet.
 */
using System;
using System.Text;

namespace Agilent.SS.Framework.Visa
{
    abstract class ICMPPacket
    {
        protected const byte ICMP_ECHO = 8;

        protected byte _type;
        protected byte _subCode;
        protected ushort _checkSum;
        protected ushort _identifier;
        protected ushort _sequenceNumber;
        protected byte[] _data;
        protected byte[] _buffer;

        protected ICMPPacket()
        {
        }

        public byte[] Buffer { get { return _buffer.Clone() as byte[]; } }
    }

    class SimpleICMPPacket : ICMPPacket
    {
        public SimpleICMPPacket()
        {
            InitPacket();
            serialize();
            _checkSum = checksum();
            serialize();
        }
        private void InitPacket()
        {
            _type = ICMP_ECHO;
            _subCode = 0;
            _checkSum = 0;
            _identifier = 45;
            _sequenceNumber = 0;

            int msgSize = 32;
            _data = new byte[msgSize];

            for (int i = 0; i < msgSize; i++)
            {
                _data[i] = (byte)'#';	// dummy data
            }

            // The eight header bytes are type, code, a two-byte checksum, identifier and sequence
            // number.
            int packetSize = msgSize + 8;
            _buffer = new byte[packetSize];
        }

        private int serialize()
        {
            int curPos = 0;
            int result = 0;

            byte[] tempBuffer = new byte[1];
            tempBuffer[0] = _type;
            byte[] subCode = new byte[1];
            subCode[0] = _subCode;
            // BitConverter writes the 16-bit fields in the machine's native byte order, which is
            // low byte first on little-endian hosts.
            byte[] checkSum = BitConverter.GetBytes(_checkSum);
            byte[] identifier = BitConverter.GetBytes(_identifier);
            byte[] seqNum = BitConverter.GetBytes(_sequenceNumber);

            Array.Copy(tempBuffer, 0, _buffer, curPos, tempBuffer.Length);
            curPos += tempBuffer.Length;

            Array.Copy(subCode, 0, _buffer, curPos, subCode.Length);
            curPos += subCode.Length;

            Array.Copy(checkSum, 0, _buffer, curPos, checkSum.Length);
            curPos += checkSum.Length;

            Array.Copy(identifier, 0, _buffer, curPos, identifier.Length);
            curPos += identifier.Length;

            Array.Copy(seqNum, 0, _buffer, curPos, seqNum.Length);
            curPos += seqNum.Length;

            Array.Copy(_data, 0, _buffer, curPos, _data.Length);
            curPos += _data.Length;

            // Returns the number of bytes written, or -1 if they do not fill the buffer exactly;
            // with the fixed sizes above both come to 40.
            if (curPos != this._buffer.Length)
            {
                result = -1;
                return result;
            }
            else
            {
                result = curPos;
                return result;
            }
        }

        private ushort checksum()
        {
            int cksum = 0;
            int j = 0;

            // Reads the buffer as 16-bit words, so 40 bytes give 20 words.
            double len = Math.Ceiling((double)_buffer.Length / 2);
            ushort[] ipData = new ushort[(int)len];
            int count = ipData.Length;
            int tempCount = 0;
            for (int i = 0; i < count; i++)
            {
                ipData[i] = System.BitConverter.ToUInt16(_buffer, tempCount);
                tempCount = tempCount + 2;
            }

            for (int i = ipData.Length; i > 0; i--)
            {
                cksum += Convert.ToInt32(ipData[j++]);
            }

            // Folds the carries back into the low 16 bits and takes the one's complement. Example:
            // a sum of 0x12345 becomes 0x2345 + 0x1 = 0x2346, and the result is ~0x2346 = 0xDCB9.
            cksum = (cksum >> 16) + (cksum & 0xffff);
            cksum += (cksum >> 16);
            return (ushort)(~cksum);
        }
    }
}
