/*
 * Presents a window of count items starting at offset in an IList as an indexable, enumerable
 * value without copying; reads and writes go straight to the underlying list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

namespace Solvario
{
    [DebuggerDisplay("Segment({offset},{count},{DebugString})")]
    public readonly struct Segment<T> : IEnumerable<T>
    {
        readonly IList<T> list;
        readonly int offset;
        readonly int count;

        /// <summary>
        /// Same as the other constructor, with the list given last.
        /// </summary>
        public Segment(int offset, int count, IList<T> list) : this(list, offset, count)
        { }

        public Segment(IList<T> list, int offset, int count)
        {
            this.list = list;
            this.offset = offset;
            this.count = count;
        }

        public T this[int index]
        {
            get
            {
                // The index is relative to the window: with offset 5, index 2 reads list[7], and
                // an index of count or above is rejected.
                if (index >= count)
                    Throw.Range(nameof(index));

                return list[offset + index];
            }
            set
            {
                if (index >= count)
                    Throw.Range(nameof(index));

                list[offset + index] = value;
            }
        }

        public int Count => count;

        public IEnumerator<T> GetEnumerator()
        {
            // Reads the list lazily, so changes made to it during enumeration are visible.
            int i = offset, n = i + count;
            while (i < n)
            {
                yield return list[i];
                i++;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            => GetEnumerator();

        string DebugString
        {
            get
            {
                if (count == 0) return "[]";
                var sb = new StringBuilder("[");
                foreach (var i in this)
                {
                    // Stops once the text passes 100 characters and marks the cut with a trailing
                    // ellipsis item.
                    if (sb.Length > 100)
                    {
                        sb.Append(", ...");
                        break;
                    }
                    if (sb.Length > 1)
                        sb.Append(", ");
                    sb.Append(i);
                }
                sb.Append(']');
                return sb.ToString();
            }
        }
    }
}
