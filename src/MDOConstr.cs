/*
 * Wraps one constraint of a native model, identified by the handle and index inherited from
 * MDO.IIndexed, and reads or writes its per-element attributes through the Native element calls.
 * Each getter allocates a one-element native buffer, passes its address as the output argument,
 * reads the value back, and frees the buffer in a finally block, so the buffer is released even
 * when a failing return code throws MDOException. Setters pass the value straight to the native
 * call and throw on any code other than OKAY.
 */
namespace Mindopt
{
    /// Constraint in the constraint list.
    public class MDOConstr : MDO.IIndexed
    {
        /// <summary>
        /// Built only inside this assembly, from a model handle and the constraint's index in that
        /// model.
        /// </summary>
        internal MDOConstr(System.IntPtr model, int index) : base(model, index) { }

        /// Get integer information about a constraint.
        public int Get(MDO.IntAttr attr)
        {
            Native.IntArray cresult = new Native.IntArray(1);
            try
            {
                // The attribute name is the converted enum member name, and _index picks the
                // constraint.
                int error = Native.getintattrelement(_model, MDO.NameToString(attr),
                        _index, cresult.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cresult.Read(0);
            }
            finally
            {
                cresult.Dispose();
            }
        }

        /// Get floating-point information about a constraint.
        public double Get(MDO.DoubleAttr attr)
        {
            Native.DoubleArray cresult = new Native.DoubleArray(1);
            try
            {
                int error = Native.getdblattrelement(_model, MDO.NameToString(attr),
                        _index, cresult.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cresult.Read(0);
            }
            finally
            {
                cresult.Dispose();
            }
        }

        /// Get character information about a constraint.
        public char Get(MDO.CharAttr attr)
        {
            Native.CharArray cresult = new Native.CharArray(1);
            try
            {
                int error = Native.getcharattrelement(_model, MDO.NameToString(attr),
                        _index, cresult.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                // The native call writes a single byte. Writing it back as a 16-bit value with a
                // zero high byte makes the char read next equal that byte, so 60 comes back as
                // '<'.
                System.Runtime.InteropServices.Marshal.WriteInt16(
                    cresult.AsPtr(0), (char)System.Runtime.InteropServices.Marshal.ReadByte(cresult.AsPtr(0)));
                return cresult.Read(0);
            }
            finally
            {
                cresult.Dispose();
            }
        }

        /// Get string information about a constraint.
        public string Get(MDO.StringAttr attr)
        {
            Native.StringPtrArray cresult = new Native.StringPtrArray(1);
            try
            {
                int error = Native.getstrattrelement(_model, MDO.NameToString(attr),
                        _index, cresult.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cresult.Read(0);
            }
            finally
            {
                cresult.Dispose();
            }
        }

        /// Set an integer attribute for a constraint.
        public void Set(MDO.IntAttr attr, int value)
        {
            int error = Native.setintattrelement(_model, MDO.NameToString(attr), _index, value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// Set a floating-point attribute for a constraint.
        public void Set(MDO.DoubleAttr attr, double value)
        {
            int error = Native.setdblattrelement(_model, MDO.NameToString(attr), _index, value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// Set a character attribute for a constraint.
        public void Set(MDO.CharAttr attr, char value)
        {
            int error = Native.setcharattrelement(_model, MDO.NameToString(attr), _index, value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// Set a string attribute for a constraint.
        public void Set(MDO.StringAttr attr, string value)
        {
            int error = Native.setstrattrelement(_model, MDO.NameToString(attr), _index, value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        public override string ToString()
        {
            // Fetches the name from the native model on each call, so it throws MDOException
            // instead of returning text when the lookup fails.
            return Get(MDO.StringAttr.ConstrName);
        }
    }
}
