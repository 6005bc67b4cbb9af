using System;

namespace Mindopt
{
    /// <summary>
    /// Class <c>Mindopt.MDOGenConstr</c> models a general constraint.
    /// </summary>
    public class MDOGenConstr : MDO.IIndexed
    {
        /// <summary>
        /// This instance refers to the general constraint at this index in the given native model.
        /// </summary>
        internal MDOGenConstr(IntPtr model, int index) : base(model, index)
        {
        }

        /// <summary>Gets the value of an integer attribute of this general constraint, such as
        /// GenConstrType.</summary>
        /// <exception cref="MDOException">Thrown if attr doesn't belong to a general
        /// constraint.</exception>
        public int Get(MDO.IntAttr attr)
        {
            Native.IntArray val = new Native.IntArray(1);
            try
            {
                int code = Native.getintattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                return val.Read(0);
            }
            finally
            {
                val.Dispose();
            }
        }

        /// <summary>Gets the value of a string attribute of this general constraint, such as
        /// GenConstrName.</summary>
        public string Get(MDO.StringAttr attr)
        {
            Native.StringPtrArray val = new Native.StringPtrArray(1);
            try
            {
                int code = Native.getstrattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                return val.Read(0);
            }
            finally
            {
                val.Dispose();
            }
        }

        /// <summary>Sets the value of an integer attribute of this general constraint.</summary>
        public void Set(MDO.IntAttr attr, int value)
        {
            int code = Native.setintattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>Sets the value of a string attribute of this general constraint.</summary>
        public void Set(MDO.StringAttr attr, string value)
        {
            int code = Native.setstrattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>An indicator constraint: when BinVar takes BinVal, Expr Sense Rhs holds.
        /// </summary>
        public class Indicator
        {
            public MDOVar BinVar { get { return _binVar; } }
            public int BinVal { get { return _binVal; } }
            public MDOLinExpr Expr { get { return _expr; } }
            public char Sense { get { return _sense; } }
            public double Rhs { get { return _rhs; } }

            internal MDOVar _binVar;
            internal int _binVal;
            internal MDOLinExpr _expr = new MDOLinExpr();
            internal char _sense;
            internal double _rhs;
        }
    }
}
