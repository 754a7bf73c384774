#region Using directives

using System;

#endregion

namespace Agilent.SS.Framework.Engine
{
    /// <summary>
    /// Represents the FIFO buffer.
    /// </summary>
    public class Fifo<T>
    {
        /// <summary>
        /// One slot is always left empty, so a full buffer is never mistaken for an empty one; the
        /// usable capacity is length minus one.
        /// </summary>
        private const int MIN_LENGTH = 8 * 8 + 4;
        /// <summary>
        /// Growth past this many elements fails with FifoOutOfRangeException, or a false return
        /// when EnableException is off.
        /// </summary>
        private const int MAX_LENGTH = 32 * 1024 * 1024 + 4;

        private T[] data;
        private T[] bufByte = new T[0];

        private int ixIn;
        private int ixOut;
        private int count;

        private bool enableException;

        /// <summary>
        /// Gets a value for current length of the fifo.
        /// </summary>
        public int Count
        {
            get
            {
                return count;
            }
        }

        /// <summary>
        /// Indicates whether the exception it throws if read/write operation encounters error.
        /// Setting this value to false makes the method return false instead of throwing exception.
        /// The default value makes it throw exception.
        /// </summary>
        public bool EnableException
        {
            get
            {
                return enableException;
            }
            set
            {
                enableException = value;
            }
        }

        /// <summary>
        /// Gets the element in the fifo at index .
        /// </summary>
        public T this[int index]
        {
            get
            {
                // Index is relative to the oldest element; index 0 is the next one Read would
                // return. Negative values are not checked here.
                if (index >= count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                int ix = (ixOut + index) % data.Length;
                return data[ix];
            }
            set
            {
                if (index >= count)
                {
                    throw new ArgumentOutOfRangeException("index");
                }
                int ix = (ixOut + index) % data.Length;
                data[ix] = value;
            }
        }

        /// <summary>
        /// Constructs a Fifo using specified initial length.
        /// </summary>
        /// <param name="initialLength">Initial length.</param>
        public Fifo(int initialLength)
        {
            if (initialLength < 1)
                throw new ArgumentOutOfRangeException("initialLength");
            // The whole backing array is allocated, but at most initialLength minus one elements
            // fit before it grows.
            data = new T[initialLength];
            Clear();
            enableException = true;
        }

        // default initial length is set to 68
        public Fifo()
            : this(MIN_LENGTH)
        {
        }

        /// <summary>
        /// Clears the fifo and sets the writing and reading position to the starting position.
        /// </summary>
        public void Clear()
        {
            ixIn = 0;
            ixOut = 0;
            count = 0;
        }

        /// <summary>
        /// Writes one element.
        /// </summary>
        public bool Write(T input)
        {
            // Growth happens at capacity minus one so the one-empty-slot rule always holds.
            if (count == data.Length - 1)
            {
                int newLength = data.Length << 1;
                if (newLength > MAX_LENGTH)
                {
                    if (enableException)
                    {
                        throw new FifoOutOfRangeException("The number of elements exceeded the maximum FIFO length!");
                    }
                    else
                    {
                        return false;
                    }
                }
                T[] newData = new T[newLength];
                // Unwraps the contents to the start of the new array, which is why both indices
                // are reset right after.
                ToArray(newData);
                ixOut = 0;
                ixIn = count;
                data = newData;
                newData = null;
            }
            data[ixIn] = input;
            ixIn = (ixIn + 1) % data.Length;
            // Recomputed from the indices instead of incremented; this works because ixIn never
            // catches up to ixOut.
            count = (ixIn - ixOut + data.Length) % data.Length;
            return true;
        }

        /// <summary>
        /// Writes an array of element.
        /// </summary>
        public bool Write(T[] input)
        {
            // the total length will equal or exceed current fifo length
            if (count + input.Length >= data.Length)
            {
                // expand length
                int newLength = data.Length;
                while (count + input.Length >= newLength)
                {
                    // add 1 to avoid full
                    newLength = count + input.Length + 1;
                    if (newLength > MAX_LENGTH)
                    {
                        if (enableException)
                        {
                            throw new FifoOutOfRangeException("The number of elements exceeded the maximum FIFO length!");
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                T[] newData = new T[newLength];
                ToArray(newData);
                ixOut = 0;
                ixIn = count;
                data = newData;
                newData = null;
                // After unwrapping, the new data fits in one piece after the existing elements.
                Array.Copy(input, 0, data, ixIn, input.Length);
                ixIn += input.Length;
                count = ixIn;
            }

			// the total length is not exceed while there are still segments between
            else
            {
                // there is no segment
                if (ixOut <= ixIn)
                {
                    // do not reach the end
                    if (ixIn + input.Length <= data.Length)
                    {
                        Array.Copy(input, 0, data, ixIn, input.Length);
                        ixIn = (ixIn + input.Length) % data.Length;
                    }

                    // cross the end
                    else
                    {
                        int l1 = data.Length - ixIn;
                        int l2 = input.Length - l1;
                        Array.Copy(input, 0, data, ixIn, l1);
                        Array.Copy(input, l1, data, 0, l2);
                        ixIn = l2;
                    }
                }

                // there are segments in middle
                else
                {
                    // With the data wrapped, the free gap lies between ixIn and ixOut, and the
                    // size check above guarantees the input fits in it.
                    Array.Copy(input, 0, data, ixIn, input.Length);
                    ixIn += input.Length;
                }
                count += input.Length;
            }
            return true;
        }

        /// <summary>
        /// Pushes an element to the first position of FIFO.
        /// </summary>
        public bool Push(T input)
        {
            if (count == data.Length - 1)
            {
                int newLength = data.Length << 1;
                if (newLength > MAX_LENGTH)
                {
                    if (enableException)
                    {
                        throw new FifoOutOfRangeException("The number of elements exceeded the maximum FIFO length!");
                    }
                    else
                    {
                        return false;
                    }
                }
                T[] newData = new T[newLength];
                ToArray(newData);
                ixOut = 0;
                ixIn = count;
                data = newData;
                newData = null;
            }
            // Steps the read index back one slot, wrapping to the end of the array, so the new
            // element becomes the next one read.
            ixOut = (ixOut - 1 + data.Length) % data.Length;
            data[ixOut] = input;
            count++;
            return true;
        }

        /// <summary>
        /// Pushes an array of elements to the first position of FIFO.
        /// The last element will be pushed to the first position of FIFO.
        /// The second last element will be pushed to the second position of FIFO.
        /// Other elements are pushed to the FIFO similarly.
        /// </summary>
        public bool Push(T[] input)
        {
            // the total length will equal or exceed current fifo length
            if (count + input.Length >= data.Length)
            {
                // expand length
                int newLength = data.Length << 1;
                // Doubles the length until the combined count plus one empty slot fits.
                while (count + input.Length >= newLength)
                {
                    newLength <<= 1;
                    if (newLength > MAX_LENGTH)
                    {
                        if (enableException)
                        {
                            throw new FifoOutOfRangeException("The number of elements exceeded the maximum FIFO length!");
                        }
                        else
                        {
                            return false;
                        }
                    }
                }
                T[] newData = new T[newLength];
                // The old elements land at the start of the new array and the pushed block goes at
                // the very end, so the contents are wrapped from the end back to the start.
                ToArray(newData);
                ixIn = count;
                data = newData;
                newData = null;
                // Places the block so its first element is read first, ahead of all existing
                // elements.
                ixOut = data.Length - input.Length;
                Array.Copy(input, 0, data, ixOut, input.Length);
                count += input.Length;
            }

			// the total length is not exceed while there are still segments between
            else
            {
                // there is no segment
                if (ixOut <= ixIn)
                {
                    // do not reach the starting position
                    if (input.Length <= ixOut)
                    {
                        Array.Copy(input, 0, data, ixOut - input.Length, input.Length);
                        ixOut = (ixOut - input.Length) % data.Length;
                    }

                    // cross the starting position
                    else
                    {
                        int l1 = ixOut;
                        int l2 = input.Length - l1;
                        // The tail of the input fills the front of the array from index 0 and the
                        // head wraps to the end, keeping input order from the first read.
                        Array.Copy(input, l2, data, 0, l1);
                        ixOut = data.Length - l2;
                        Array.Copy(input, 0, data, ixOut, l2);
                    }
                }

                // there are segments in middle
                else
                {
                    // With the data wrapped, the free gap lies just below ixOut, so the block fits
                    // without wrapping.
                    ixOut -= input.Length;
                    Array.Copy(input, 0, data, ixOut, input.Length);
                }
                count += input.Length;
            }
            return true;
        }

        /// <summary>
        /// Reads an element from FIFO.
        /// </summary>
        /// <returns>A <typeparamref name="T"/> which indicates the element read from FIFO.</returns>
        public T Read()
        {
            if (Count == 0)
            {
                if (enableException)
                {
                    throw new FifoOutOfRangeException("Not enough elements in the FIFO for output!");
                }
                else
                {
                    return default(T);
                }
            }
            T q = data[ixOut];
            ixOut = (ixOut + 1) % data.Length;
            count--;
            return q;
        }

        /// <summary>
        /// Reads an element from FIFO.
        /// </summary>
        /// <returns>Returns whether the input argument is valid after the method.</returns>
        public bool Read(out T output)
        {
            if (Count == 0)
            {
                if (enableException)
                {
                    throw new FifoOutOfRangeException("Not enough elements in the FIFO for output!");
                }
                else
                {
                    output = default(T);
                    return false;
                }
            }
            output = data[ixOut];
            ixOut = (ixOut + 1) % data.Length;
            count--;
            return true;
        }

        /// <summary>
        /// Reads the specified length of elements from FIFO.
        /// </summary>
        /// <returns>Returns whether the input argument is valid after the method.</returns>
        public bool Read(T[] output)
        {
            // When EnableException is off, a short read still drains every element into the front
            // of output and empties the FIFO; the rest of output keeps its old values.
            if (count < output.Length)
            {
                if (enableException)
                {
                    throw new FifoOutOfRangeException("Not enough elements in the FIFO for output!");
                }
                else
                {
                    ToArray(output);
                    ixIn = 0;
                    ixOut = 0;
                    count = 0;
                    return false;
                }
            }
            else
            {
                // there is no segment
                if (ixOut <= ixIn)
                {
                    // With the data not wrapped, the elements are contiguous from ixOut and the
                    // count check keeps the copy within them.
                    Array.Copy(data, ixOut, output, 0, output.Length);
                    ixOut += output.Length;
                }

                // there are segments in middle
                else
                {
                    // do not reach the end
                    if (output.Length <= data.Length - ixOut)
                    {
                        Array.Copy(data, ixOut, output, 0, output.Length);
                        ixOut = (ixOut + output.Length) % data.Length;
                    }

                    // cross the end
                    else
                    {
                        int l1 = data.Length - ixOut;
                        int l2 = output.Length - l1;
                        Array.Copy(data, ixOut, output, 0, l1);
                        Array.Copy(data, 0, output, l1, l2);
                        // The read wrapped, so the next element is just past the part taken from
                        // the front.
                        ixOut = l2;
                    }
                }
                count -= output.Length;
                return true;
            }
        }

        /// <summary>
        /// Copies the whole elements to new array.
        /// </summary>
        /// <returns>Copied array.</returns>
        public T[] ToArray()
        {
            // The returned array is shared between calls; it is replaced only when the count
            // changes.
            if (bufByte.Length != count)
            {
                bufByte = new T[count];
            }
            ToArray(bufByte);
            return bufByte;
        }

        /// <summary>
        /// Copies the whole elements to new array.
        /// </summary>       
        private void ToArray(T[] output)
        {
            // there is no segment
            if (ixOut <= ixIn)
            {
                // When ixOut equals ixIn the FIFO is empty, given the one-empty-slot rule, so the
                // copy moves nothing.
                Array.Copy(data, ixOut, output, 0, count);
            }

            // there are segments in middle
            else
            {
                // Wrapped case: the part from ixOut to the end comes first, then the part from 0
                // up to ixIn.
                int l2 = ixIn;
                int l1 = data.Length - ixOut;
                Array.Copy(data, ixOut, output, 0, l1);
                Array.Copy(data, 0, output, l1, l2);
            }
        }
    }
}
