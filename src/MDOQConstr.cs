using System;

namespace Mindopt
{
    /// <summary>
    /// Class <c>Mindopt.QConstr</c> models an quadratic constraint for Mindopt.NET.
    /// </summary>
    public class MDOQConstr : MDO.IIndexed
    {
        /// <summary>
        /// This instance refers to the quadratic constraint at this index in the given native
        /// model.
        /// </summary>
        internal MDOQConstr(IntPtr model, int index) : base(model, index)
        {
        }

        /// <summary>
        /// Gets the value of an floating-point attribute which is a property
        /// of this quadratic constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.DoubleAttr, which represents an
        /// floating-point constraint attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// QConstr object.
        /// </param>
        public double Get(MDO.DoubleAttr attr)
        {
            // A one-element native buffer receives the double written by the native getter.
            Native.DoubleArray val = new Native.DoubleArray(1);
            try
            {
                int code = Native.getdblattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                // The value is read before the finally disposes the buffer.
                return val.Read(0);
            }
            finally
            {
                // The buffer is released even when the native call reports an error.
                val.Dispose();
            }
        }

        /// <summary>
        /// Gets the value of an string-valued attribute which is a property
        /// of this quadratic constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued constraint attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute, or
        /// if it does not belong to a QConstr object.
        /// </param>
        public string Get(MDO.StringAttr attr) {
            // One native slot receives the string pointer written by the native getter.
            Native.StringPtrArray val = new Native.StringPtrArray(1);
            try {
                int code = Native.getstrattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                // The string is read from the native pointer before the buffer is disposed.
                return val.Read(0);
            } finally {
                val.Dispose();
            }
        }

        /// <summary>
        /// Sets the value of an floating-point attribute which is a property
        /// of this quadratic constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.DoubleAttr, which represents an
        /// floating-point constraint attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// QConstr object.
        /// </param>
        /// <param name="value">
        /// Value of the constraint attribute.
        /// </param>
        public void Set(MDO.DoubleAttr attr, double value) {
            // Only the native return code decides success; any nonzero code becomes an
            // MDOException.
            int code = Native.setdblattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Sets the value of an string-valued attribute which is a property
        /// of this quadratic constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued constraint attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute,
        /// or if it does not belong to a QConstr object.
        /// </param>
        public void Set(MDO.StringAttr attr, string value) {
            // The string is passed straight to the native setter.
            int code = Native.setstrattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Gets a string representation for this constraint.
        /// </summary>
        public override string ToString()
        {
            // Each call reads the name from the native model, so it throws an MDOException if that
            // read fails.
            return Get(MDO.StringAttr.QCName);
        }
    }


}
