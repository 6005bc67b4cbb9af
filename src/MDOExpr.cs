using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Mindopt
{
    /// <summary>
    /// Abstract base class for linear and quadratic expressions.
    /// </summary>
    public abstract class MDOExpr
    {
        /// <summary> Return the value of current expression.</summary>
        public virtual double Value { get; }

        /// <summary>
        /// Copy-on-write list. Copies share one DataBlock, counted by _rc, and each copy sees only
        /// its first _len items. A write copies the block first when it is shared.
        /// </summary>
        internal class CowList<T>
        {
            internal class DataBlock<TYPE>
            {
                internal List<TYPE> _data = new List<TYPE>();
                internal int _rc = 1;
            }

            internal DataBlock<T> _data = new DataBlock<T>();
            internal int _len = 0;

            internal CowList() { }

            internal CowList<T> Copy()
            {
                CowList<T> ret = new CowList<T>();
                // Shares the block instead of copying items, and counts one more reference to it.
                ret._data = _data;
                ret._len = _len;
                _data._rc++;
                return ret;
            }

            internal T this[int index]
            {
                get
                {
                    // Only the upper bound is checked, against this list's length; items past _len
                    // may belong to another sharer.
                    if (index >= _len) throw new IndexOutOfRangeException();
                    return _data._data[index];
                }
            }

            /// <summary>
            /// Copies just this list's own _len items and releases one reference to the old block.
            /// </summary>
            private void MakeCopy()
            {
                DataBlock<T> newData = new DataBlock<T>();
                for (int i = 0; i < _len; i++)
                    newData._data.Add(_data._data[i]);
                _data._rc--;
                _data = newData;
            }

            internal delegate T ItemConverter(T element);
            internal void map(ItemConverter converter)
            {
                if (_data._rc > 1) MakeCopy();
                for (int i = 0; i < _len; i++)
                    _data._data[i] = converter(_data._data[i]);
            }

            internal void Add(T value)
            {
                // Appends in place while the block ends at this list's length, shared or not. For
                // example, a has 3 items and b = a.Copy(); a.Add(x) makes the block 4 long with
                // a._len 4 and b._len 3. b.Add(y) then sees 4 != 3 and copies its 3 items first,
                // as it does when a has let go of the block meanwhile.
                if (_data._data.Count != _len) MakeCopy();
                _data._data.Add(value);
                _len++;
            }

            internal void AddAll(CowList<T> another)
            {
                for (int i = 0; i < another._len; i++)
                    this.Add(another[i]);
            }

            internal int Count { get => _len; }

            internal void Clear()
            {
                // Releases this list's reference and starts an empty, unshared block.
                _data._rc--;
                _data = new DataBlock<T>();
                _len = 0;
            }

            internal void RemoveAt(int index)
            {
                if (_data._rc > 1) MakeCopy();
                if (index < _len) _len--;
                _data._data.RemoveAt(index);
            }

            internal void Remove(List<int> indices)
            {
                // Sorted ascending, then removed from the highest index down, so each removal
                // leaves the pending indices unshifted; [3, 1] removes 3, then 1.
                List<int> _indices = new List<int>(indices);
                _indices.Sort();
                for (int idx = _indices.Count - 1; idx >= 0; idx--)
                    this.RemoveAt(_indices[idx]);
            }

            public override string ToString()
            {
                var fmt = "rc: {0}, len: {1}, data: [{2}]";
                return string.Format(fmt, this._data._rc, this._len,
                        string.Join(", ", this._data._data.Take(this._len)));
            }
        }

        /// <summary>
        /// Joins a collection of strings containing terms into a string expressing the linear expression.
        /// </summary>
        /// <param name="terms">Term list</param>
        /// <returns>String representation of the linear expression.</returns>
        public static string JoinExprs(IEnumerable<string> terms)
        {
            StringBuilder sb = new StringBuilder();

            // Counts the non-blank terms appended so far.
            int prefix = 0;
            foreach (string term in terms)
            {
                string aStr = term;
                // Blank terms are skipped and add no separator.
                if (aStr.Trim().Length < 1) continue;

                if (prefix > 0)
                {
                    // After the first term, a leading '-' becomes the separator: ["2 x", "-3 y",
                    // "4 z"] joins to "2 x - 3 y + 4 z". The first term keeps its own sign and
                    // spacing.
                    if (aStr.TrimStart().StartsWith("-"))
                    {
                        int i = aStr.IndexOf('-') + 1;
                        sb.Append(" - " + aStr.Substring(i).TrimEnd());
                    }
                    else
                    {
                        sb.Append(" + " + aStr.Trim());
                    }
                }
                else
                {
                    sb.Append(aStr);
                }
                prefix++;
            }

            return sb.ToString();
        }
    }
}
