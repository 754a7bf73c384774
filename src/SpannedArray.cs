/*
 * Stores a one-dimensional array of T as a series of separately allocated node arrays, so that no
 * single allocation exceeds the per-node element cap. Every node except the last is full, so an
 * index maps to a node by division and remainder. The Common helpers check bounds first, then copy
 * between plain and spanned arrays, converting element types where a pair is supported. Resize and
 * copies into a spanned array take its lock; copies to a plain array lock that array's SyncRoot.
 */
using System;
using System.Runtime.InteropServices;
using System.Collections;
using System.Collections.Generic;

namespace Agilent.SS.Framework
{
	public class SpannedArray<T>: IList<T>
	{
		/// <summary>
		/// All nodes but the last hold exactly _maxElementsInNode elements and the last holds the
		/// remainder; there are no nodes when the length is 0.
		/// </summary>
		T[][] _sa;
		int _length;

		// 85k is the per-node byte limit.
		internal int _maxElementsInNode;
		int _numNodes;

		public int Length { get { return _length; } }

		/// <summary>
		/// An index maps to node index / _maxElementsInNode at offset index % _maxElementsInNode;
		/// with 21246 ints per node, index 21250 lands in node 1 at offset 4. No range check is
		/// made against Length, so a negative index, or one at or past Length, raises the runtime's
		/// index exception from the node arrays.
		/// </summary>
		public T this [int index]
		{
			get 
			{
				int nodeId = 0;
				int i = index;
				if (index >= _maxElementsInNode)
				{
					nodeId = index / _maxElementsInNode;
					i = index % _maxElementsInNode;
				}
				return _sa[nodeId][i];
			}
			set
			{
				int nodeId = 0;
				int i = index;
				if (index >= _maxElementsInNode)
				{
					nodeId = index / _maxElementsInNode;
					i = index % _maxElementsInNode;
				}
				_sa[nodeId][i] = value;
			}
		}

		public int Rank
		{
			get { return 1; }
		}

		public Object SyncRoot
		{
			get { return (_lock); }
		}

		#region IList<T> Members

		int  IList<T>.IndexOf(T item)
		{
			int res = -1;
			return res;
		}

		void IList<T>.Insert(int index, T item)
		{
			throw new NotSupportedException("SpannedArray<T> does not support Insert.");
		}

		void IList<T>.RemoveAt(int index)
		{
			throw new NotSupportedException("SpannedArray<T> does not support RemoveAt.");
		}

		#endregion

		#region ICollection<T> Members

		void ICollection<T>.Add(T item)
		{
			throw new NotSupportedException("SpannedArray<T> does not support Add.");
		}

		int  ICollection<T>.Count
		{
			get { return _length; }
		}

		bool ICollection<T>.Remove(T item)
		{
			throw new NotSupportedException("SpannedArray<T> does not support Remove.");
		}

		bool ICollection<T>.IsReadOnly
		{
			get { return false; }
		}

		/// <summary>
		/// Resets every element to default(T) while keeping the length and the node allocations.
		/// </summary>
		public void Clear()
		{
			for (int n = 0; n < _numNodes; n++)
				Array.Clear(_sa[n], 0, _sa[n].Length);
		}

		public bool Contains(T item)
		{
			return false;
		}

		#endregion

		private Object _lock = new Object();

		public SpannedArray(int size)
		{
			if (size < 0)
				throw new System.ArgumentOutOfRangeException("size( " + size + ") must be >= 0");
			// The cap is 84987 bytes divided by the element size (7999 for double, giving 999), so
			// an int array gets 21246 elements per node. A size of 50000 then needs
			// ceil(50000/21246)=3 nodes: two full ones and a last one of 7508.
			_maxElementsInNode =  (typeof(T) == typeof(double) ? 7999 : 84987) / (System.Runtime.InteropServices.Marshal.SizeOf(typeof(T)));
			_numNodes = (int)Math.Ceiling((double)size / (double)_maxElementsInNode);
			_sa = new T[_numNodes][];
			_length = size;
			// A size of 0 leaves zero nodes, so no last node is created.
			if (_length == 0)
				return;
			int nMinus1 = _numNodes - 1;
			for (int i = 0; i < nMinus1; i++)
				_sa[i] = new T[_maxElementsInNode];
			int lastArraySize = _length - (_numNodes - 1) * _maxElementsInNode;
			_sa[nMinus1] = new T[lastArraySize];
		}

		/// <summary>
		/// Returns the live node array, not a copy; writes through it change this instance, and
		/// after Resize it holds nulls for nodes that were not carried over.
		/// </summary>
		public T[][] ToArray()
		{
			return _sa;
		}

		/// <summary>
		/// Keeps references to nodes that stay full and lie wholly inside the new length, allocates
		/// fresh nodes for the rest, and copies old contents into them up to the shorter of the two
		/// lengths. For int, shrinking 50000 to 30000 reuses node 0 and builds a new 8754-element
		/// node 1 filled from old node 1; shrinking to 21246 keeps only node 0.
		/// </summary>
		public void Resize(int count)
		{
			if (count == _length)
				return;
			else if (count < 0)
			{
				throw new System.ArgumentOutOfRangeException("count(" + count + ") must be >= 0");
			}

			lock (_lock)
			{
				int numNodes = _numNodes;
				// Only full nodes are candidates for reuse, and only as many as fit completely in
				// the new length, floor(count / cap).
				if (_numNodes > 0 && _sa[_numNodes - 1].Length < _maxElementsInNode)
					numNodes--;

				int numEltInFirstXOfTNodes = (int)Math.Floor((double)count / (double)_maxElementsInNode);
				numNodes = Math.Min(numNodes, numEltInFirstXOfTNodes);

				int totalNodes = (int)Math.Ceiling((double)count / (double)_maxElementsInNode);
				T[][] newSa = new T[totalNodes][];
				for (int i = 0; i < numNodes; i++) 
					newSa[i] = _sa[i];
				if (totalNodes > numNodes)
				{
					int last = totalNodes - 1;
					for (int i = numNodes; i < last; i++)
					{
						newSa[i] = new T[_maxElementsInNode];
						if (i < _sa.Length)
							Array.Copy(_sa[i], newSa[i], Math.Min(_sa[i].Length, newSa[i].Length));
					}
					int lastNodeCnt = count - (totalNodes - 1) * _maxElementsInNode;
					newSa[last] = new T[lastNodeCnt];
					if (last < _sa.Length)
						Array.Copy(_sa[last], newSa[last], Math.Min(_sa[last].Length, newSa[last].Length));
				}

				// Old entries that were not carried over are nulled, so an outer array previously
				// obtained from ToArray sees null there.
				for (int i = numNodes; i < _sa.Length; i++)
					_sa[i] = null;

				_sa = newSa;
				_numNodes = totalNodes;
				_length = count;
			}
		}

		public void CopyTo(T[] destinationArray)
		{
			CopyTo(destinationArray, 0, 0, _length);
		}

		public void CopyTo(T[] array, int arrayIndex)
		{
			CopyTo((Array)array, 0, arrayIndex, _length);
		}

		public void CopyTo(T[] destinationArray, int sourceIndex, int destinationIndex, int length)
		{
			CopyTo((Array)destinationArray, sourceIndex, destinationIndex, length);
		}

		public void CopyTo(Array destinationArray)
		{
			CopyTo(destinationArray, 0, 0, _length);
		}

		public void CopyTo(Array destinationArray, int destinationIndex)
		{
			CopyTo(destinationArray, 0, destinationIndex, _length);
		}



		/// <summary>
		/// Both ranges are validated before anything is copied; the destination's SyncRoot is held
		/// while the nodes are copied piece by piece.
		/// </summary>
		public void CopyTo(Array destinationArray, int sourceIndex, int destinationIndex, int length)
		{
			Common.SanityCheckSourceArray(this, _length, sourceIndex, length);
			Common.SanityCheckDestinationArray(destinationArray, destinationArray.Length, destinationIndex, length);
			lock (destinationArray.SyncRoot)
			{
				Common.CopyInnerArray<T>(this, sourceIndex, destinationArray, destinationIndex, length);
			}

		}

		/// <summary>
		/// This overload resizes the destination to exactly this array's length; the other
		/// overloads require the destination to be large enough already.
		/// </summary>
		public void CopyTo<TDest>(SpannedArray<TDest> destinationArray)
		{
			this.CopyTo<TDest>(destinationArray, 0, 0, _length, true);
		}

		public void CopyTo<TDest>(SpannedArray<TDest> destinationArray, int destinationIndex)
		{
			this.CopyTo<TDest>(destinationArray, 0, destinationIndex, _length, false);
		}

		public void CopyTo<TDest>(SpannedArray<TDest> destinationArray, int sourceIndex, int destinationIndex, int length)
		{
			this.CopyTo<TDest>(destinationArray, sourceIndex, destinationIndex, length, false);
		}

		public void CopyTo<TDest>(SpannedArray<TDest> destinationArray, int sourceIndex, int destinationIndex, int length, bool doResize)
		{
			Common.SanityCheckSourceArray(this, _length, sourceIndex, length);
			// With doResize, the destination's current length is not checked, because it will be
			// set to destinationIndex + length.
			Common.SanityCheckDestinationArray(destinationArray, doResize ? int.MaxValue : destinationArray.Length, destinationIndex, length);
			// SyncRoot is the destination's _lock and lock is reentrant, so the Resize and
			// CopyFrom calls inside take it again without blocking.
			lock (destinationArray.SyncRoot)
			{
				if (doResize && destinationArray.Length != destinationIndex + length)
					destinationArray.Resize(destinationIndex + length);
				Common.CopyInnerArray<T, TDest>(this, sourceIndex, destinationArray, destinationIndex, length);
			}
		}

		/// <summary>
		/// Like the single-argument spanned CopyTo, this resizes this array to the source's length.
		/// </summary>
		public void CopyFrom(Array sourceArray)
		{
			CopyFrom(sourceArray, 0, 0, sourceArray.Length, true);
		}

		public void CopyFrom(Array sourceArray, int destinationIndex)
		{
			CopyFrom(sourceArray, 0, destinationIndex, sourceArray.Length, false);
		}

		public void CopyFrom(Array sourceArray, int sourceIndex, int destinationIndex, int length)
		{
			CopyFrom(sourceArray, sourceIndex, destinationIndex, length, false);
		}

		public void CopyFrom(Array sourceArray, int sourceIndex, int destinationIndex, int length, bool doResize)
		{
			Common.SanityCheckSourceArray(sourceArray, sourceArray.Length, sourceIndex, length);
			Common.SanityCheckDestinationArray(this, doResize ? int.MaxValue : _length, destinationIndex, length);
			lock (_lock)
			{
				if (doResize && _length != destinationIndex + length)
					this.Resize(destinationIndex + length);
				Common.CopyInnerArray(sourceArray, sourceIndex, this, destinationIndex, length);
			}
		}

		/// <summary>
		/// Yields elements node by node in index order; because nodes are sized exactly, this
		/// produces Length elements, and none for an empty array.
		/// </summary>
		public IEnumerator<T> GetEnumerator()
		{
			foreach (T[] arr in _sa)
			{
				foreach (T elt in arr)
				{
					yield return elt;
				}
			}
		}

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}


	sealed class Common
	{
		private Common()
		{ }

		/// <summary>
		/// Arrays of the same runtime type use Array.Copy; otherwise only the listed element pairs
		/// are converted one by one, and any other pair throws ArrayTypeMismatchException.
		/// Conversions to int truncate toward zero, e.g. 2.7 becomes 2 and -2.7 becomes -2, and
		/// double to float rounds to single precision.
		/// </summary>
		internal static void CopyInnerArray(Array src, int srcIndex, Array dst, int dstIndex, int length)
		{
			Type srcType = src.GetType();
			Type dstType = dst.GetType();

			if (srcType == dstType)
			{
				Array.Copy(src, srcIndex, dst, dstIndex, length);
				return;
			}

			int toIndex = srcIndex + length;

			if (srcType == typeof(float[]) && dstType == typeof(double[]))
			{
				float[] sArr = (float[])src;
				double[] dArr = (double[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					float val = sArr[si];
					dArr[di] = val;
				}
				return;
			}
			else if (srcType == typeof(int[]) && dstType == typeof(float[]))
			{
				int[] sArr = (int[])src;
				float[] dArr = (float[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					int val = sArr[si];
					dArr[di] = val;
				}
				return;
			}
			else if (srcType == typeof(int[]) && dstType == typeof(double[]))
			{
				int[] sArr = (int[])src;
				double[] dArr = (double[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					int val = sArr[si];
					dArr[di] = val;
				}
				return;
			}
			else if (srcType == typeof(byte[]) && dstType == typeof(int[]))
			{
				byte[] sArr = (byte[])src;
				int[] dArr = (int[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					byte val = sArr[si];
					dArr[di] = val;
				}
				return;
			}
			else if (srcType == typeof(byte[]) && dstType == typeof(float[]))
			{
				byte[] sArr = (byte[])src;
				float[] dArr = (float[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					byte val = sArr[si];
					dArr[di] = val;
				}
				return;
			}
			else if (srcType == typeof(byte[]) && dstType == typeof(double[]))
			{
				byte[] sArr = (byte[])src;
				double[] dArr = (double[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					byte val = sArr[si];
					dArr[di] = val;
				}
				return;
			}

			else if (srcType == typeof(double[]) && dstType == typeof(float[]))
			{
				double[] sArr = (double[])src;
				float[] dArr = (float[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					double val = sArr[si];
					dArr[di] = (float)val;
				}
				return;
			}
			else if (srcType == typeof(double[]) && dstType == typeof(int[]))
			{
				double[] sArr = (double[])src;
				int[] dArr = (int[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					double val = sArr[si];
					dArr[di] = (int)val;
				}
				return;
			}
			else if (srcType == typeof(float[]) && dstType == typeof(int[]))
			{
				float[] sArr = (float[])src;
				int[] dArr = (int[])dst;
				for (int si = srcIndex, di = dstIndex; si < toIndex; si++, di++)
				{
					float val = sArr[si];
					dArr[di] = (int)val;
				}
				return;
			}

			else throw new ArrayTypeMismatchException("CopyInnerArray(): Conversion from " + srcType.ToString() + " to " + dstType.ToString() + "is not supported");
		}

		/// <summary>
		/// Starts in the node holding srcIndex and copies at most the rest of each node, then moves
		/// to offset 0 in the next node. With 21246 ints per node, srcIndex 21240 and length 10
		/// copy 6 from node 0, then 4 from node 1. A length of 0 copies nothing.
		/// </summary>
		internal static void CopyInnerArray<SRC>(SpannedArray<SRC> src, int srcIndex, Array dst, int dstIndex, int length)
		{
			int nodeId = srcIndex / src._maxElementsInNode;
			int i = srcIndex % src._maxElementsInNode;

			for (int toCopy = length; toCopy > 0; )
			{
				Array sArr = src.ToArray()[nodeId];
				int piece = Math.Min(toCopy, sArr.Length - i);
				CopyInnerArray(sArr, i, dst, dstIndex, piece);
				toCopy -= piece;
				dstIndex += piece;
				nodeId++;
				i = 0;
			}
		}

		/// <summary>
		/// Mirrors the previous walk, splitting the copy over the destination's nodes instead.
		/// </summary>
		internal static void CopyInnerArray<DST>(Array src, int srcIndex, SpannedArray<DST> dst, int dstIndex, int length)
		{
			int nodeId = dstIndex / dst._maxElementsInNode;
			int i = dstIndex % dst._maxElementsInNode;

			for (int toCopy = length; toCopy > 0; )
			{
				Array dArr = dst.ToArray()[nodeId];
				int piece = Math.Min(toCopy, dArr.Length - i);

				CopyInnerArray(src, srcIndex, dArr, i, piece);
				toCopy -= piece;
				srcIndex += piece;
				nodeId++;
				i = 0;
			}
		}


		/// <summary>
		/// Hands each source node's piece to dst.CopyFrom, which splits it again over the
		/// destination nodes and takes the destination's lock; the destination is not resized here.
		/// </summary>
		internal static void CopyInnerArray<SRC, DST>(SpannedArray<SRC> src, int srcIndex, SpannedArray<DST> dst, int dstIndex, int length)
		{
			int nodeId = srcIndex / src._maxElementsInNode;
			int i = srcIndex % src._maxElementsInNode;

			for (int toCopy = length; toCopy > 0; )
			{
				SRC[] sArr = src.ToArray()[nodeId];
				int piece = Math.Min(toCopy, sArr.Length - i);

				dst.CopyFrom(sArr, i, dstIndex, piece);
				toCopy -= piece;
				dstIndex += piece;
				nodeId++;
				i = 0;
			}
		}

		/// <summary>
		/// Rejects null, a negative index or length, and a range ending past the given length; a
		/// zero-length range at the very end passes.
		/// </summary>
		internal static void SanityCheckSourceArray(Object sourceArray, int sourceArrayLength, int sourceIndex, int copyLength)
		{
			if (sourceArray == null)
				throw new ArgumentNullException("sourceArray");
			if (sourceIndex < 0 || copyLength < 0)
				throw new ArgumentOutOfRangeException("sourceIndex(" + sourceIndex + ") < 0 or or copyLength(" + copyLength + ") < 0");
			if (sourceIndex + copyLength > sourceArrayLength)
				throw new ArgumentOutOfRangeException("sourceIndex(" + sourceIndex + ") + copyLength(" + copyLength + ") > source array's length(" + sourceArrayLength + ")");
		}

		/// <summary>
		/// Applies the same checks to the destination; callers pass int.MaxValue as the limit when
		/// the destination will be resized.
		/// </summary>
		internal static void SanityCheckDestinationArray(Object destinationArray, int destinationArrayMaxLength, int destinationIndex, int copyLength)
		{
			if (destinationArray == null)
				throw new ArgumentNullException("destinationArray");
			if (destinationIndex < 0 || copyLength < 0)
				throw new ArgumentOutOfRangeException("destinationIndex(" + destinationIndex + ") < 0 or copyLength(" + copyLength + ") < 0");
			if (destinationIndex + copyLength > destinationArrayMaxLength)
				throw new ArgumentOutOfRangeException("destinationIndex(" + destinationIndex + ") + copyLength(" + copyLength + ") > destination array's max length(" + destinationArrayMaxLength + ")");
		}
	}
}
