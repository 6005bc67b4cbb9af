using System;

namespace Mindopt
{
    /// <summary>
    /// Class <c>Mindopt.SOS</c> models an SOS constraint for Mindopt.NET.
    /// </summary>
    public class MDOSOS : MDO.IIndexed
    {
        /// <summary>
        /// This instance refers to the SOS constraint at this index in the given native model.
        /// </summary>
        internal MDOSOS(IntPtr model, int index) : base(model, index)
        {
        }

        /// <summary>Gets the value of an integer attribute which is a property
        /// of this SOS.
        /// <summary>
        /// <param name="attr">The parameter has type MDO.IntAttr, 
        /// which represents an integer SOS attribute.  This routine will raise
        /// a MDOException if that attribute does not belong to an
        /// SOS object.</param>
        /// <exception cref="MDOException">Thrown if typeattr doesn’t belong to
        /// an SOS.</exception>
        /// <returns>The value of the integer attribute.</returns>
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
                // The value is read before the buffer is released.
                return val.Read(0);
            }
            finally
            {
                val.Dispose();
            }
        }

        /// <summary>Sets the value of an integer attribute which is a property
        /// of this SOS.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.IntAttr, which represents an
        /// integer SOS attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// SOS object.
        /// </param>
        /// <param name="value">
        /// Value of the SOS attribute.
        /// </param>
        /// <exception cref="MDOException">Thrown if typeattr doesn’t belong to
        /// an sos constraint</exception>
        public void Set(MDO.IntAttr attr, int value)
        {
            // Any nonzero return code from the native setter becomes an MDOException.
            int code = Native.setintattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }
        
        /// <summary>A structure representing the value of an SOS in the current
        /// solution: includes its type and the variables with their weights.
        /// <para>It is used for setting and retrieving SOS values by index.</para></summary>
            public class Value
            {
            /// <summary>
            /// The SOS type for an SOS: either 1 or 2.
            /// </summary>
            public int SosType { get { return _type; } }

            /// <summary>
            /// The array of variables in the SOS.
            /// </summary>
            public MDOVar[] Vars { get { return _vars; } }

            /// <summary>
            /// The array of variable weights in the SOS.
            /// </summary>
            public double[] Weights { get { return _weights; } }

            /// <summary>
            /// A new Value starts with type -1 and empty arrays until its internal fields are
            /// filled.
            /// </summary>
            internal int _type = -1;
            /// <summary>
            /// The getters return these arrays themselves, so callers can change the stored
            /// contents.
            /// </summary>
            internal MDOVar[] _vars = Array.Empty<MDOVar>();
            internal double[] _weights = Array.Empty<double>();
        }
    }


}
