using System;

namespace Mindopt
{
    /// <summary>
    /// A sparse rows x cols matrix. Each entry is addressed by its flat index row * Cols + col.
    /// </summary>
    public class MDOMatrix
    {
        int _rows;
        int _cols;
        /// <summary>
        /// Parallel arrays: entry i sits at flat index _indices[i] with value _data[i].
        /// </summary>
        internal int[] _indices;
        internal double[] _data;

        /// <summary>
        /// Takes nzs entries of indices and data, starting at offset start.
        /// </summary>
        public MDOMatrix(int rows, int cols, int nzs, int start, int[] indices, double[] data)
        {
            _rows = rows;
            _cols = cols;
            _indices = new int[nzs];
            _data = new double[nzs];
            Array.Copy(indices, start, _indices, 0, nzs);
            Array.Copy(data, start, _data, 0, nzs);
        }

        public int Rows { get => _rows; }
        public int Cols { get => _cols; }
        public int Nzs { get => _indices.Length; }

        /// <summary>Flat index of the i-th entry.</summary>
        public int Index(int i) => _indices[i];

        /// <summary>Value of the i-th entry.</summary>
        public double Data(int i) => _data[i];

        /// <summary>A rows x cols matrix with no entries.</summary>
        public static MDOMatrix Zero(int rows, int cols)
        {
            return new MDOMatrix(rows, cols, 0, 0, Array.Empty<int>(), Array.Empty<double>());
        }
    }
}
