/*
 * Accumulates arrays in the order they are recorded and, on request, flattens them into one byte,
 * int or double array. Record stores the caller's own array, so later changes to it show up in the
 * next flattened result, while RecordClone stores a shallow copy. Each Get method reuses one
 * buffer per element type, so the array it returns is overwritten by the next call of the same
 * method.
 */
using System;
using System.Collections;

namespace Agilent.SS.Framework.Engine
{
	/// <summary>
	/// Summary description for DataCollect.
	/// </summary>
	public class DataCollect
	{
		ArrayList arrayList; 
		public ArrayList Data
		{
			get { return arrayList; }
		}
		#region data cache
		private byte[] bufByte = new byte[0];		
		private int[] bufInt = new int[0];		
		private double[] bufDouble = new double[0];		
		#endregion 

		public DataCollect()
		{
			arrayList = new ArrayList();
		}

		public void Clear()
		{
			arrayList.Clear();
		}

		public void Record(Array array)
		{
			arrayList.Add(array);
		}

		public void RecordClone(Array array)
		{
			Array newArray = (Array)array.Clone();
			arrayList.Add(newArray);
		}

		public byte[] GetByte()
		{
			int size = 0;
			foreach( Array array in arrayList )
				size += array.Length;
			// The buffer is reallocated only when the summed length changes; with nothing recorded
			// it becomes an empty array.
			if( bufByte.Length != size )
				bufByte = new byte[size];
			int index = 0;
			foreach( Array array in arrayList )
			{
				array.CopyTo(bufByte, index);
				index += array.Length;
			}
			return bufByte;
		}

		public int[] GetInt()
		{
			int size = 0;
			foreach( Array array in arrayList )
				size += array.Length;
			if( bufInt.Length != size )
				bufInt = new int[size];
			int index = 0;
			foreach( Array array in arrayList )
			{
				array.CopyTo(bufInt, index);
				index += array.Length;
			}
			return bufInt;
		}

		public double[] GetDouble()
		{
			int size = 0;
			foreach( Array array in arrayList )
				size += array.Length;
			if( bufDouble.Length != size ) 
				bufDouble = new double[size];
			int index = 0;
			foreach( Array array in arrayList )
			{
				array.CopyTo(bufDouble, index);
				index += array.Length;
			}
			return bufDouble;
		}
	}
}
