using System;

namespace Mindopt
{
    /// <summary>
    /// Class <c>Mindopt.PSDConstr</c> models an PSD constraint for Mindopt.NET.
    /// </summary>
    public class MDOPsdConstr : MDO.IIndexed
    {
        /// <summary>
        /// The handle and position are kept as given, so this object refers to whatever PSD
        /// constraint sits at that index in the native model at call time.
        /// </summary>
        internal MDOPsdConstr(IntPtr model, int index) : base(model, index)
        {
        }

        /// <summary>
        /// Gets a string representation for this constraint.
        /// </summary>
        public override string ToString()
        {
            // Each call reads the name from the native model, so ToString throws an MDOException
            // if that read fails.
            return Get(MDO.StringAttr.PsdCName);
        }


        /// <summary>
        /// Gets the value of an floating-point attribute which is a property
        /// of this PSD constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.DoubleAttr, which represents an
        /// floating-point constraint attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// PsdConstr object.
        /// </param>
        public double Get(MDO.DoubleAttr attr)
        {
            // A one-element native buffer receives the value, since the native getter writes
            // through a pointer.
            Native.DoubleArray val = new Native.DoubleArray(1);
            try
            {
                // The attribute enum is turned into its native name string, and the value is read
                // for this single element only.
                int code = Native.getdblattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                // This is read before the finally runs, so the buffer is still valid here.
                return val.Read(0);
            }
            finally
            {
                // The native buffer is freed on both success and failure, including when the
                // MDOException is thrown.
                val.Dispose();
            }
        }

        /// <summary>
        /// Gets the value of an string-valued attribute which is a property
        /// of this PSD constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued constraint attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute, or
        /// if it does not belong to a PsdConstr object.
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
        /// of this PSD constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.DoubleAttr, which represents an
        /// floating-point constraint attribute. This
        /// routine will raise a MDOException if that attribute does
        /// not belong to a PsdConstr object.
        /// </param>
        /// <param name="value">
        /// Value of the constraint attribute.
        /// </param>
        public void Set(MDO.DoubleAttr attr, double value) {
            // Nothing is checked on the managed side; the native code alone decides whether the
            // attribute and value are accepted.
            int code = Native.setdblattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Sets the value of an string-valued attribute which is a property
        /// of this PSD constraint.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued constraint attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute,
        /// or if it does not belong to a PsdConstr object.
        /// </param>
        public void Set(MDO.StringAttr attr, string value) {
            // The string is passed straight to the native setter, which also decides whether null
            // is accepted.
            int code = Native.setstrattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }
    }


}
