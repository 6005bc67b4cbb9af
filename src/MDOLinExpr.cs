using System;
using System.Collections.Generic;

namespace Mindopt
{
    /// <summary>
    /// Represents a linear expression: a sum of coefficients times variables plus a constant.
    /// It may represent a constraint of the form <code>Sum a_i*x_i >= c</code> and is subject to
    /// arithmetic operations.
    /// </summary>
    public class MDOLinExpr : MDOExpr
    {
        /// <summary>
        /// The two lists are parallel: term i is _coeffs[i] * _vars[i].
        /// </summary>
        CowList<double> _coeffs = new CowList<double>();
        CowList<MDOVar> _vars = new CowList<MDOVar>();
        double _constant = 0.0;

        /// <summary>Constructs an empty LinExpr representing zero.</summary>
        public MDOLinExpr() {
        }

        /// <summary>Constructs a LinExpr from a floating point number.</summary>
        public MDOLinExpr(double c) {
            _constant = c;
        }

        /// <summary>Copy a LinExpr.</summary>
        public MDOLinExpr(MDOLinExpr lin) {
            _coeffs = lin._coeffs.Copy();
            _vars = lin._vars.Copy();
            _constant = lin._constant;
        }

        /// <summary>Adds another linear expression to this LinExpr.</summary>
        /// <param name="lin">The other LinExpr.</param>
        public void Add(MDOLinExpr lin) {
            _coeffs.AddAll(lin._coeffs);
            _vars.AddAll(lin._vars);
            _constant += lin._constant;
        }

        /// <summary>Adds a floating point number to this LinExpr.</summary>
        /// <param name="c">The floating point number to be added.</param>
        public void AddConstant(double c) {
            _constant += c;
        }

        /// <summary>Adds coeff * var to this LinExpr.</summary>
        /// <param name="coeff">The floating point number to be multiplied by var.</param>
        /// <param name="var">The variable to be multiplied by coeff.</param>
        public void AddTerm(double coeff, MDOVar var) {
            _coeffs.Add(coeff);
            _vars.Add(var);
        }

        /// <summary>Add to the expression len terms of <paramref name="coeffs"/> and
        /// <paramref name="vars"/>, starting from index start.</summary>
        /// <param name="coeffs">An array of coefficients for the terms,</param>
        /// <param name="vars">An array of items for the terms.</param>
        /// <param name="start">An index to the first term to be added.</param>
        /// <param name="len">The number of terms to be added.</param>
        public void AddTerms(double[] coeffs, MDOVar[] vars, int start, int len) {
            for (int i = start; i < start + len; ++i)
                AddTerm(coeffs[i], vars[i]);
        }

        /// <summary>Add to the expression terms with elements in <paramref name="coeffs"/> and
        /// items in <paramref name="vars"/> as coefficients and items.</summary>
        /// <param name="coeffs">An array of coefficients for the terms,</param>
        /// <param name="vars">An array of items for the terms.</param>
        /// <exception cref="MDOException">Thrown if the array lengths don't match.</exception>
        public void AddTerms(double[] coeffs, MDOVar[] vars) {
            if (coeffs.Length != vars.Length) throw new MDOException(MDO.Error.INVALID_ARGUMENT);
            AddTerms(coeffs, vars, 0, coeffs.Length);
        }

        /// <summary>Adds m * lin to this LinExpr.</summary>
        /// <param name="m">The multiplier.</param>
        /// <param name="lin">The expression to be multiplied by m and added to this LinExpr.</param>
        public void MultAdd(double m, MDOLinExpr lin) {
            if (m != 0.0) {
                MDOLinExpr tempExpr = new MDOLinExpr(lin);
                tempExpr._coeffs.map(
                    (double c) => c * m
                );
                _coeffs.AddAll(tempExpr._coeffs);
                _vars.AddAll(tempExpr._vars);
                _constant += m * lin._constant;
            }
        }

        /// <summary>The constant term of this LinExpr.</summary>
        public double Constant { get => _constant; set { _constant = value; } }

        /// <summary>Get the coefficient of the <c>i</c>-th term in this LinExpr.</summary>
        /// <param name="i">The item number.</param>
        public double GetCoeff(int i) {
            return _coeffs[i];
        }

        /// <summary>Get the variable of the <c>i</c>-th term in this LinExpr.</summary>
        /// <param name="i">The item number.</param>
        public MDOVar GetVar(int i) {
            return _vars[i];
        }

        /// <summary>Returns the value of this <c>LinExpr</c> in the current solution.</summary>
        /// <exception cref="MDOException">Thrown when no solution is available</exception>
        public override double Value
        {
            get {
                double ret = _constant;
                for (int i = 0; i < Size; ++i)
                    ret += _coeffs[i] * _vars[i].Get(MDO.DoubleAttr.X);
                return ret;
            }
        }

        /// <summary>Removes all the terms of <paramref name="var"/> from this expression.</summary>
        /// <param name="var">The variable to be removed.</param>
        /// <returns>Whether a term was removed.</returns>
        public bool Remove(MDOVar var) {
            List<int> positions = new List<int>();
            for (int i = 0; i < Size; ++i) {
                if (_vars[i].SameAs(var))
                    positions.Add(i);
            }

            if (positions.Count > 0)
            {
                _coeffs.Remove(positions);
                _vars.Remove(positions);
            }
            return positions.Count > 0;
        }

        /// <summary>Empties this <c>LinExpr</c> of all terms and the constant.</summary>
        public void Clear() {
            _coeffs.Clear();
            _vars.Clear();
            _constant = 0.0;
        }

        /// <summary>The number of terms in this <c>LinExpr</c>.</summary>
        public int Size { get { return _coeffs.Count; } }

        /// <summary>Get a string representation for this expression</summary>
        public override string ToString()
        {
            List<string> termStrs = new List<string>();
            for (int i = 0; i < Size; ++i)
            {
                double coeff = GetCoeff(i);
                string init = "";
                if (coeff == -1.0)
                    init += "-";
                else if (coeff != 1.0)
                    init = string.Format("{0} * ", coeff);
                termStrs.Add(init + GetVar(i).ToString());
            }
            if (_constant != 0.0)
                termStrs.Add(_constant.ToString());
            return JoinExprs(termStrs);
        }

        /// <summary>
        /// These are declared because == and != are overloaded, and they keep the base class's
        /// identity semantics.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();
        public override bool Equals(object o) => base.Equals(o);

        /// <summary>Constructs a temporary constraint lhs &gt;= rhs.</summary>
        public static MDOTempConstr operator >=(MDOLinExpr lhs, MDOLinExpr rhs)
        {
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr(lhs);
            ret._expr.MultAdd(-1.0, rhs);
            ret._sense = '>';
            return ret;
        }

        /// <summary>Constructs a temporary constraint lhs &lt;= rhs.</summary>
        public static MDOTempConstr operator <=(MDOLinExpr lhs, MDOLinExpr rhs)
        {
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr(lhs);
            ret._expr.MultAdd(-1.0, rhs);
            ret._sense = '<';
            return ret;
        }

        /// <summary>Constructs a temporary constraint lhs == rhs.</summary>
        public static MDOTempConstr operator ==(MDOLinExpr lhs, MDOLinExpr rhs)
        {
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr(lhs);
            ret._expr.MultAdd(-1.0, rhs);
            ret._sense = '=';
            return ret;
        }

        /// <summary>
        /// Asymmetric binary operator, currently unsupported between expressions
        /// </summary>
        public static MDOTempConstr operator !=(MDOLinExpr lhs, MDOLinExpr rhs)
        {
            throw new NotImplementedException(
                "Operator != is currently not supported between expressions");
        }

        /// <summary>Add two LinExprs.</summary>
        public static MDOLinExpr operator +(MDOLinExpr lhs, MDOLinExpr rhs)
        {
            MDOLinExpr tmp = new MDOLinExpr(lhs);
            tmp.Add(rhs);
            return tmp;
        }

        /// <summary>Subtract two LinExprs.</summary>
        public static MDOLinExpr operator -(MDOLinExpr lhs, MDOLinExpr rhs)
        {
            MDOLinExpr tmp = new MDOLinExpr(lhs);
            tmp.MultAdd(-1.0, rhs);
            return tmp;
        }

        /// <summary>Multiply an expression by a floating-point number.</summary>
        public static MDOLinExpr operator *(MDOLinExpr lhs, double rhs)
        {
            MDOLinExpr ret = new MDOLinExpr();
            ret.MultAdd(rhs, lhs);
            return ret;
        }

        /// <summary>Multiply an expression by a floating-point number.</summary>
        public static MDOLinExpr operator *(double lhs, MDOLinExpr rhs)
        {
            MDOLinExpr ret = new MDOLinExpr();
            ret.MultAdd(lhs, rhs);
            return ret;
        }

        /// <summary>Conversion from double to LinExpr.</summary>
        public static implicit operator MDOLinExpr(double d) => new MDOLinExpr(d);

        /// <summary>Conversion from Var to LinExpr.</summary>
        public static implicit operator MDOLinExpr(MDOVar v)
        {
            MDOLinExpr lin = new MDOLinExpr();
            lin.AddTerm(1.0, v);
            return lin;
        }
    }
}
