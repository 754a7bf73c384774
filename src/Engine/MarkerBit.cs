/*
 * Exposes one bit, position 0 to 3, of each byte in a shared ByteBuffer as an indexed 0-or-1
 * value.
 */
using System;

namespace Agilent.SS.Framework.Engine
{
	public class MarkerBit
	{
		private ByteBuffer byteArray;
		private int markerIndex;
		private int mask;

		public MarkerBit(ByteBuffer byteArray, int markerIndex)
		{
			if (byteArray == null) throw new ArgumentNullException("byteArray");
			if (markerIndex < 0 || markerIndex > 3) throw new ArgumentOutOfRangeException("markerIndex");
			this.byteArray = byteArray;
			this.markerIndex = markerIndex;
			this.mask = 1 << markerIndex;
		}

		public int this[long index]
		{
			get
			{
				return (this.byteArray[index] >> this.markerIndex) & 1;
			}
			set
			{
				// Other bits stay as they were and only the low bit of value is used; e.g. index
				// 2, byte 0x0F, value 0 gives 0x0B.
				this.byteArray[index] = (byte)((this.byteArray[index] & ~this.mask) | ((value & 1) << this.markerIndex));
			}
		}
	}
}
