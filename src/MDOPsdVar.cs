using System;

namespace Mindopt
{
    /// <summary>
    /// Class <c>Mindopt.PsdVar</c> models a PSD matrix variable for Mindopt.NET.
    /// <para>
    /// This class provides routines for retrieving and setting integer,
    /// string-valued and matrix-valued attributes of the variable.
    /// </para>
    /// </summary>
    public class MDOPsdVar : MDO.IIndexed
    {
        /// <summary>
        /// This instance refers to the PSD variable at this index in the given native model.
        /// </summary>
        internal MDOPsdVar(IntPtr model, int index) : base(model, index)
        {
        }

    
   
        /// <summary>
        /// Gets the value of an integer attribute which is a property
        /// of this PSD variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.IntAttr, which represents an
        /// integer variable attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// PsdVar object.
        /// </param>
        public int Get(MDO.IntAttr attr)
        {
            // A one-element native buffer receives the integer written by the native getter.
            Native.IntArray val = new Native.IntArray(1);
            try
            {
                int code = Native.getintattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                // The value is read before the finally frees the buffer.
                return val.Read(0);
            }
            finally
            {
                val.Dispose();
            }
        }

        /// <summary>
        /// Gets the value of an string-valued attribute which is a property
        /// of this PSD variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued variable attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute, or
        /// if it does not belong to a PsdVar object.
        /// </param>
        public string Get(MDO.StringAttr attr) {
            // One native slot holds the returned string pointer until it is read.
            Native.StringPtrArray val = new Native.StringPtrArray(1);
            try {
                int code = Native.getstrattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                return val.Read(0);
            } finally {
                val.Dispose();
            }
        }

        /// <summary>
        /// The matrix attribute is fetched in two native calls: the first passes null index and
        /// data pointers to get only the sizes, and the second fills buffers of that size.
        /// </summary>
        public MDOMatrix Get(MDO.MatAttr attr)
        {
            Native.IntArray rowSize = new Native.IntArray(1);
            Native.IntArray colSize = new Native.IntArray(1);
            Native.IntArray nzs = new Native.IntArray(1);
            int rows;
            int cols;
            int numNz;
            try {
                // The IntPtr.Zero arguments ask only for the nonzero count and the dimensions.
                int code = Native.getmatattrelement(
                    _model, MDO.NameToString(attr), _index,
                    nzs.AsPtr(0), rowSize.AsPtr(0), colSize.AsPtr(0), IntPtr.Zero, IntPtr.Zero);
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                rows = rowSize.Read(0);
                cols = colSize.Read(0);
                numNz = nzs.Read(0);
            } finally {
                rowSize.Dispose();
                colSize.Dispose();
                nzs.Dispose();
            }

            rowSize = new Native.IntArray(1);
            colSize = new Native.IntArray(1);
            nzs = new Native.IntArray(1);
            // With zero nonzeros the buffers are empty.
            Native.IntArray idxs = new Native.IntArray(numNz);
            Native.DoubleArray vals = new Native.DoubleArray(numNz);
            try {
                // The second call writes the indices and values into buffers sized by the first
                // call.
                int code = Native.getmatattrelement(
                    _model, MDO.NameToString(attr), _index,
                    nzs.AsPtr(0), rowSize.AsPtr(0), colSize.AsPtr(0), idxs.AsPtr(0), vals.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);

                int[] indices = new int[numNz];
                double[] data = new double[numNz];
                // The values are copied into managed arrays, so the returned matrix does not
                // depend on the native buffers freed below.
                idxs.CopyTo(indices);
                vals.CopyTo(data);
                // The rows and columns come from the first call; the sizes from the second call
                // are read but not used.
                return new MDOMatrix(rows, cols, numNz, 0, indices, data);
            } finally {
                rowSize.Dispose();
                colSize.Dispose();
                nzs.Dispose();
                idxs.Dispose();
                vals.Dispose();
            }
        }

        /// <summary>
        /// Sets the value of an integer attribute which is a property
        /// of this PSD variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.IntAttr, which represents an
        /// integer variable attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// PsdVar object.
        /// </param>
        /// <param name="value">
        /// Value of the variable attribute.
        /// </param>
        public void Set(MDO.IntAttr attr, int value)
        {
            int code = Native.setintattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Sets the value of an string-valued attribute which is a property
        /// of this PSD variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued variable attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute, or
        /// if it does not belong to a PsdVar object.
        /// </param>
        public void Set(MDO.StringAttr attr, string value) {
            int code = Native.setstrattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// The nonzero count and dimensions are sent along with the matrix's internal index and
        /// data arrays.
        /// </summary>
        public void Set(MDO.MatAttr attr, MDOMatrix value)
        {
            int code = Native.setmatattrelement(
                _model,
                MDO.NameToString(attr),
                _index,
                value.Nzs,
                value.Rows,
                value.Cols,
                value._indices,
                value._data);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Gets a string representation for this variable.
        /// </summary>
        public override string ToString()
        {
            // Each call reads the name from the native model.
            return Get(MDO.StringAttr.PsdVarName);
        }

        public static MDOPsdExpr operator *(MDOPsdVar var, MDOMatrix coeff)
        {
            // Both operand orders give the same single-term expression.
            return new MDOPsdExpr(var, coeff);
        }

        public static MDOPsdExpr operator *(MDOMatrix coeff, MDOPsdVar var)
        {
            return new MDOPsdExpr(var, coeff);
        }
    }
}
