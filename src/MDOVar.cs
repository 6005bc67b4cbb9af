using System;
using System.Runtime.InteropServices;

namespace Mindopt
{
    /// <summary>
    /// Class <c>Mindopt.Var</c> models an decision variable for Mindopt.NET.
    /// <para>
    /// This class provides routines for actions such as modifying a variable's
    /// type, error checking attribute changes, as well as methods for
    /// retrieval, error checking, and data marshaling for attribute queries and
    /// current solution values.
    /// </para>
    /// </summary>
    public class MDOVar : MDO.IIndexed
    {
        /// <summary>
        /// This constructor leaves the model handle and index unset.
        /// </summary>
        internal MDOVar()
        {
        }

        internal MDOVar(IntPtr model, int index) : base(model, index)
        {
        }
       
        /// <summary>
        /// Gets the value of an integer attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.IntAttr, which represents an
        /// integer variable attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// Var object.
        /// </param>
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

        /// <summary>
        /// Gets the value of an floating-point attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.DoubleAttr, which represents an
        /// floating-point variable attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// Var object.
        /// </param>
        public double Get(MDO.DoubleAttr attr)
        {
            Native.DoubleArray val = new Native.DoubleArray(1);
            try
            {
                int code = Native.getdblattrelement(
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

        /// <summary>
        /// Gets the value of a character-valued attribute which is a property of
        /// this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.CharAttr, which represents an
        /// character-valued variable attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// Var object.
        /// </param>
        public char Get(MDO.CharAttr attr)
        {
            Native.CharArray val = new Native.CharArray(1);
            try
            {
                int code = Native.getcharattrelement(
                    _model, MDO.NameToString(attr), _index, val.AsPtr(0));
                if (code != MDO.Error.OKAY)
                    throw new MDOException(code);
                // The native code writes a single byte; this widens it in place to a 16-bit char
                // so that Read returns that byte as a C# char.
                Marshal.WriteInt16(val.AsPtr(0), (char)Marshal.ReadByte(val.AsPtr(0)));
                // The buffer must still be alive here, before the finally disposes it.
                return val.Read(0);
            }
            finally
            {
                val.Dispose();
            }
        }

        /// <summary>
        /// Gets the value of an string-valued attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued variable attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute, or
        /// if it does not belong to a Var object.
        /// </param>
        public string Get(MDO.StringAttr attr) {
            // One native slot receives the string pointer written by the native getter.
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
        /// Sets the value of an integer attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.IntAttr, which represents an
        /// integer variable attribute. This routine will raise
        /// a MDOException if that attribute does not belong to a
        /// Var object.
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
        /// Sets the value of an floating-point attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.DoubleAttr, which represents an
        /// floating-point variable attribute. This
        /// routine will raise a MDOException if that attribute does
        /// not belong to a Var object.
        /// </param>
        /// <param name="value">
        /// Value of the variable attribute.
        /// </param>
        public void Set(MDO.DoubleAttr attr, double value)
        {
            int code = Native.setdblattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

       
        /// <summary>
        /// Sets the value of an character-valued attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.CharAttr, which represents an
        /// character-valued variable attribute. This
        /// routine will raise a MDOException if that attribute does
        /// not belong to a Var object.
        /// </param>
        /// <param name="value">
        /// Value of the attribute.
        /// </param>
        public void Set(MDO.CharAttr attr, char value)
        {
            // The char is passed as it is, and the native code decides how to narrow it.
            int code = Native.setcharattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Sets the value of an string-valued attribute which is a property
        /// of this decision variable.
        /// <summary>
        /// <param name="attr">
        /// The parameter has type MDO.StringAttr, which represents an
        /// string-valued variable attribute. This routine will raise
        /// a MDOException if that attribute is not a string-valued attribute, or
        /// if it does not belong to a Var object.
        /// </param>
        public void Set(MDO.StringAttr attr, string value) {
            int code = Native.setstrattrelement(
                _model, MDO.NameToString(attr), _index, value);
            if (code != MDO.Error.OKAY)
                throw new MDOException(code);
        }

        /// <summary>
        /// Gets a string representation for this variable.
        /// </summary>
        public override string ToString()
        {
            // Each call reads the name from the native model, so ToString throws an MDOException
            // if that read fails.
            return Get(MDO.StringAttr.VarName);
        }

        /// <summary>
        /// These are declared because == and != are overloaded, and they keep the base class's
        /// equality.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();
        public override bool Equals(object o) => base.Equals(o);

        /// <summary>Constructs a temporary constraint from two variables that
        /// must be greater.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>A temporary constraint.</returns>
        public static MDOTempConstr operator >=(MDOVar lhs, MDOVar rhs)
        {
            // Each side is converted to a LinExpr so the constraint is stored as lhs - rhs with an
            // empty quadratic part.
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr((MDOLinExpr)lhs);
            // rhs is subtracted through the LinExpr overload of MultAdd.
            ret._expr.MultAdd(-1.0, (MDOLinExpr)rhs);
            ret._sense = '>';
            return ret;
        }

        /// <summary>Constructs a temporary constraint from two variables that
        /// must be less.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>A temporary constraint.</returns>
        public static MDOTempConstr operator <=(MDOVar lhs, MDOVar rhs)
        {
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr((MDOLinExpr)lhs);
            ret._expr.MultAdd(-1.0, (MDOLinExpr) rhs);
            ret._sense = '<';
            return ret;
        }

        /// <summary>Constructs a temporary constraint from two variables that
        /// must be equal.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>A temporary constraint.</returns>
        public static MDOTempConstr operator ==(MDOVar lhs, MDOVar rhs)
        {
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr((MDOLinExpr)lhs);
            ret._expr.MultAdd(-1.0, (MDOLinExpr)rhs);
            ret._sense = '=';
            return ret;
        }

        /// <summary>
        /// Asymmetric binary operator, currently unsupported between variables
        /// </summary>
        public static MDOTempConstr operator !=(MDOVar lhs, MDOVar rhs)
        {
            // != always throws, since no constraint sense stands for "not equal".
            throw new NotImplementedException(
                "Operator != is currently not supported between expressions");
        }

        /// <summary>Negate a variable.</summary>
        /// <param name="var">The variable to negate.</param>
        /// <returns>The result expression.</returns>
        public static MDOLinExpr operator -(MDOVar var) {
            MDOLinExpr lin = new MDOLinExpr();
            lin.AddTerm(-1.0, var);
            return lin;
        }

        /// <summary>Add two variables.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The sum.</returns>
        public static MDOLinExpr operator +(MDOVar lhs, MDOVar rhs) {
            MDOLinExpr lin = new MDOLinExpr();
            // Both variables are added as separate terms, so x + x gives two terms rather than one
            // with coefficient 2.
            lin.AddTerms(new double[] { 1.0, 1.0 }, new MDOVar[] { lhs, rhs });
            return lin;
        }

        /// <summary>Subtract two variables.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The difference.</returns>
        public static MDOLinExpr operator -(MDOVar lhs, MDOVar rhs) {
            MDOLinExpr lin = new MDOLinExpr();
            lin.AddTerms(new double[] { 1.0, -1.0 }, new MDOVar[] { lhs, rhs });
            return lin;
        }


        /// <summary>Add a variable with a floating-point number.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side floating-point number.</param>
        /// <returns>The sum.</returns>
        public static MDOLinExpr operator +(MDOVar lhs, double rhs) {
            MDOLinExpr lin = new MDOLinExpr(rhs);
            lin.AddTerm(1.0, lhs);
            return lin;
        }

        /// <summary>Subtract a variable by a floating-point number.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side floating-point number.</param>
        /// <returns>The difference.</returns>
        public static MDOLinExpr operator -(MDOVar lhs, double rhs) {
            // The constant is negated here. For example, x - 3 becomes the LinExpr with constant
            // -3 plus 1*x.
            MDOLinExpr lin = new MDOLinExpr(-rhs);
            lin.AddTerm(1.0, lhs);
            return lin;
        }

        /// <summary>Add a variable with a floating-point number.</summary>
        /// <param name="lhs">The left-hand side floating-point number.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The sum.</returns>
        public static MDOLinExpr operator +(double lhs, MDOVar rhs) {
            MDOLinExpr lin = new MDOLinExpr(lhs);
            lin.AddTerm(1.0, rhs);
            return lin;
        }

        /// <summary>Subtract a floating-point number by a variable.</summary>
        /// <param name="lhs">The left-hand side floating-point number.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The difference.</returns>
        public static MDOLinExpr operator -(double lhs, MDOVar rhs) {
            // The constant is kept and the variable is negated. For example, 5 - x gives constant
            // 5 plus -1*x.
            MDOLinExpr lin = new MDOLinExpr(lhs);
            lin.AddTerm(-1.0, rhs);
            return lin;
        }

        /// <summary>Multiply a variable by a floating-point number.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side floating-point number.</param>
        /// <returns>The product.</returns>
        public static MDOLinExpr operator *(MDOVar lhs, double rhs) {
            MDOLinExpr lin = new MDOLinExpr();
            lin.AddTerm(rhs, lhs);
            return lin;
        }

        /// <summary>Multiply a variable by a floating-point number.</summary>
        /// <param name="lhs">The left-hand side floating-point number.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The product.</returns>
        public static MDOLinExpr operator *(double lhs, MDOVar rhs) {
            MDOLinExpr lin = new MDOLinExpr();
            lin.AddTerm(lhs, rhs);
            return lin;
        }

        /// <summary>Multiply a variable by another variable.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The product.</returns>
        public static MDOQuadExpr operator *(MDOVar lhs, MDOVar rhs) {
            MDOQuadExpr quad = new MDOQuadExpr();
            // The product is one quadratic term with coefficient 1; x * x is stored as that single
            // term, with no linear part.
            quad.AddTerm(1.0, lhs, rhs);
            return quad;
        }

    }

    
}
