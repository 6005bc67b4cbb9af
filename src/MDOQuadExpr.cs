using System;
using System.Collections.Generic;

namespace Mindopt
{
    /// <summary>
    /// Represents an arbitrary quadratic expression with linear and quadratic
    /// terms. It may represent a constraint of the form <code>
    /// Sum a_i*x_i + Sum b_i*x_i*y_i >= c</code> and is subject to arithmetic operations.
    /// </summary>
    public class MDOQuadExpr : MDOExpr
    {
        /// <summary>
        /// The three lists are parallel: quadratic term i is _coeffs[i] * _vars1[i] * _vars2[i],
        /// and each add or remove must change all three together.
        /// </summary>
        CowList<double> _coeffs = new CowList<double>();
        CowList<MDOVar> _vars1 = new CowList<MDOVar>();
        CowList<MDOVar> _vars2 = new CowList<MDOVar>();
        /// <summary>
        /// The linear terms and the constant live only in this part.
        /// </summary>
        MDOLinExpr _lin = new MDOLinExpr();

        /// <summary>Constructs an empty QuadExpr representing zero.</summary>
        public MDOQuadExpr() {
        }

        /// <summary>Constructs a QuadExpr from a floating point number.</summary>
        public MDOQuadExpr(double c) {
            _lin.Constant = c;
        }

        /// <summary>Constructs a QuadExpr from a LinExpr.</summary>
        public MDOQuadExpr(MDOLinExpr lin) {
            // The LinExpr is copied here, unlike the LinExpr setter below, which stores a
            // reference.
            _lin = new MDOLinExpr(lin);
        }

        /// <summary>Copy a QuadExpr.</summary>
        public MDOQuadExpr(MDOQuadExpr quad) : this(quad._lin) {
            // This chains to the LinExpr constructor, which copies the linear part, then copies
            // the quadratic lists so that edits to either expression stay apart.
            _coeffs = quad._coeffs.Copy();
            _vars1 = quad._vars1.Copy();
            _vars2 = quad._vars2.Copy();
        }

        /// <summary>Adds another linear expression to this QuadExpr.</summary>
        /// <param name="lin">The other LinExpr.</param>
        public void Add(MDOLinExpr lin) {
            _lin.Add(lin);
        }

        /// <summary>Adds another quadratic expression to this QuadExpr.</summary>
        /// <param name="quad">The other QuadExpr.</param>
        public void Add(MDOQuadExpr quad) {
            // The terms are appended without merging, so the same variable pair can appear more
            // than once.
            Add(quad._lin);
            _coeffs.AddAll(quad._coeffs);
            _vars1.AddAll(quad._vars1);
            _vars2.AddAll(quad._vars2);
        }

        /// <summary>Adds a floating point number to this QuadExpr.</summary>
        /// <param name="c">The floating point number to be added.</param>
        public void AddConstant(double c) {
            _lin.AddConstant(c);
        }

        /// <summary>Adds coeff * var to this QuadExpr.</summary>
        /// <param name="coeff">The floating point number to be multiplied by var.</param>
        /// <param name="var">The variable to be multiplied by coeff.</param>
        public void AddTerm(double coeff, MDOVar var) {
            _lin.AddTerm(coeff, var);
        }

        /// <summary>Adds coeff * var1 * var2 to this QuadExpr.</summary>
        /// <param name="coeff">The floating point number to be multiplied by 
        /// <c>var1</c> and <c>var2</c>.</param>
        /// <param name="var1">The first variable.</param>
        /// <param name="var2">The second variable.</param>
        public void AddTerm(double coeff, MDOVar var1, MDOVar var2) {
            _coeffs.Add(coeff);
            _vars1.Add(var1);
            _vars2.Add(var2);
        }

        /// <summary>Add to the expression terms with elements in <paramref name="coeffs"/>, items in
        /// <paramref name="vars"/>, starting from index start and containing len aterms, as coefficients and items.</summary>
        /// <param name="coeffs">An array of coefficients for the terms,</param>
        /// <param name="vars">An array of items or the terms.</param>
        /// <param name="start">An index to the first term to be added.</param>
        /// <param name="len">Then umber of terms to be added.</param>
        /// <exception cref="MDOException">Thrown if the array lengths don't match.</exception>
        public void AddTerms(double[] coeffs, MDOVar[] vars, int start, int len) {
            _lin.AddTerms(coeffs, vars, start, len);
        }

        /// <summary>Add to the expression terms with elements in <paramref name="coeffs"/>, items in
        /// <paramref name="vars"/>as coefficients and items.</summary>
        /// <param name="coeffs">An array of coefficients for the terms,</param>
        /// <param name="vars">An array of items for the terms.</param>
        /// <exception cref="MDOException">Thrown if the array lengths don't match.</exception>
        public void AddTerms(double[] coeffs, MDOVar[] vars) {
            _lin.AddTerms(coeffs, vars);
        }

        /// <summary>Add to the expression quadratic terms with elements in <paramref name="coeffs"/>,
        /// first items in <paramref name="vars1"/> and second items in <paramref name="vars2"/>starting
        /// from index start and containing len aterms, as coefficients and items.</summary>
        /// <param name="coeffs">An array of coefficients for the terms,</param>
        /// <param name="vars1">An array of first items of the terms.</param>
        /// <param name="vars2">An array of second items of the terms.</param>
        /// <param name="start">An index to the first term to be added.</param>
        /// <param name="len">Then umber of terms to be added.</param>
        public void AddTerms(double[] coeffs, MDOVar[] vars1, MDOVar[] vars2, int start, int len) {
            // There is no bounds or length check here; an out-of-range index throws
            // IndexOutOfRangeException partway through, after some terms have already been added.
            for (int i = start; i < start + len; ++i)
                AddTerm(coeffs[i], vars1[i], vars2[i]);
        }

        /// <summary>Add to the expression quadratic terms with elements in <paramref name="coeffs"/>,
        /// first items in <paramref name="vars1"/> and second items in <paramref name="vars2"/>as 
        /// coefficients and items.</summary>
        /// <param name="coeffs">An array of coefficients for the terms,</param>
        /// <param name="vars1">An array of first items of the terms.</param>
        /// <param name="vars2">An array of second items of the terms.</param>
        public void AddTerms(double[] coeffs, MDOVar[] vars1, MDOVar[] vars2) {
            // coeffs sets the count, so vars1 and vars2 must each have at least as many entries.
            AddTerms(coeffs, vars1, vars2, 0, coeffs.Length);
        }

        /// <summary>Get the coefficient of the <c>i</c>-th quadratic item
        /// in this QuadExpr.</summary>
        /// <param name="i">The item number.</param>
        public double GetCoeff(int i) {
            return _coeffs[i];
        }

        /// <summary>Get the first variable of the <c>i</c>-th quadratic item
        /// in this QuadExpr.</summary>
        /// <param name="i">The item number.</param>
        public MDOVar GetVar1(int i) {
            return _vars1[i];
        }

        /// <summary>Get the second variable of the <c>i</c>-th quadratic item
        /// in this QuadExpr.</summary>
        /// <param name="i">The item number.</param>
        public MDOVar GetVar2(int i) {
            return _vars2[i];
        }

        /// <summary>Access the linear part of this QuadExpr as a LinExpr,
        /// </summary>
        public MDOLinExpr LinExpr {
            // The setter stores the given LinExpr by reference, so the caller and this expression
            // then share it.
            get => _lin; set { _lin = value; }
        }

        /// <summary>Adds m * linexpr to this QuadExpr.</summary>
        /// <param name="m">The multiplier.</param>
        /// <param name="lin">The expression to be multiplied by m and added to this QuadExpr.</param>
        public void MultAdd(double m, MDOLinExpr lin) {
           _lin.MultAdd(m, lin);
        }

        /// <summary>Adds m * quad to this QuadExpr.</summary>
        /// <param name="m">The multiplier.</param>
        /// <param name="quad">The expression to be multiplied by m and added to this QuadExpr.</param>
        public void MultAdd(double m, MDOQuadExpr quad) {
            // With m equal to 0 nothing is added at all, not even zero-coefficient terms.
            if (m != 0.0) {
                // The copy's linear part is cleared first, so Add below merges only the scaled
                // quadratic terms; the linear part is scaled separately, so it is not added twice.
                MDOQuadExpr tempExpr = new MDOQuadExpr(quad);
                tempExpr._lin = new MDOLinExpr(0.0);
                // Each copied coefficient is scaled in place. For example, m = -1 turns 2*x*y into
                // -2*x*y.
                tempExpr._coeffs.map(
                    (double c) => c * m
                );

                this.Add(tempExpr);
                // The linear part, including its constant, is scaled by m here. For example, m =
                // -1 turns x + 3 into -x - 3.
                this.LinExpr.MultAdd(m, quad.LinExpr);
            }
        }

        /// <summary>Returns the value of this <c>QuadExpr</c> in the
        /// current solution.</summary>
        /// <exception cref="MDOException">Thrown when no solution is available</exception>
        public override double Value
        {
            get {
                // Each quadratic term adds coeff * x1 * x2 using the X attribute, so every
                // variable's solution value must be available.
                double ret = _lin.Value;
                for (int i = 0; i < Size; ++i) {
                    ret += _coeffs[i]  *
                        _vars1[i].Get(MDO.DoubleAttr.X) * _vars2[i].Get(MDO.DoubleAttr.X);
                }
                return ret;
            }
        }

        /// <summary>Removes the <c>index</c>-th quadratic term from this expression.</summary>
        /// <param name="index">The number of the term.</param>
        public void Remove(int index) {
            // The same index is removed from all three lists, which keeps them aligned.
            _coeffs.RemoveAt(index);
            _vars1.RemoveAt(index);
            _vars2.RemoveAt(index);
        }

        /// <summary>Removes all the items containing <paramref name="var"/> from this
        /// expression.</summary>
        /// <param name="var">The variable to be removed.</param>
        public bool Remove(MDOVar var) {
            // A term is removed if the variable appears in either position.
            List<int> positions = new List<int>();
            for (int i = 0; i < Size; ++i) {
                if (_vars1[i].SameAs(var) ||  _vars2[i].SameAs(var))
                    positions.Add(i);
            }

            if (positions.Count > 0)
            {
                _coeffs.Remove(positions);
                _vars1.Remove(positions);
                _vars2.Remove(positions);
            }

            // The linear removal is called first so it always runs; putting positions.Count > 0
            // first would short-circuit it.
            return _lin.Remove(var) || positions.Count > 0;
        }

        /// <summary>Empties this <c>QuadExpr</c> of all items.</summary>
        public void Clear() {
            _lin.Clear();
            _coeffs.Clear();
            _vars1.Clear();
            _vars2.Clear();
        }

        /// <summary>The number of quadratic terms in this <c>QuadExpr</c>.</summary>
        public int Size { get { return _coeffs.Count; } }

        /// <summary>Get a string representation for this expression</summary>
        public override string ToString()
        {
            List<string> termStrs = new List<string>();
            for (int i = 0; i <Size; ++i)
            {
                double coeff = GetCoeff(i);
                string var1Str = GetVar1(i).ToString();
                string var2_str = GetVar2(i).ToString();
                string init = "";
                string var_str = "";
                // A coefficient of -1 shows as a bare minus sign and 1 shows as nothing; any other
                // value shows as "c * ".
                if (coeff == -1.0)
                    init += "-";
                else if (coeff != 1.0)
                    init = string.Format("{0} * ", coeff);
                // A term whose two variables are the same prints as a square.
                if (!GetVar1(i).SameAs(GetVar2(i)))
                    var_str = var1Str + " * " + var2_str;
                else
                    var_str = var1Str + " ^ 2";

                termStrs.Add(init + var_str);
            }
            string quad_str = JoinExprs(termStrs);
            return JoinExprs(new string[] { quad_str, LinExpr.ToString() });
        }

        /// <summary>
        /// These are declared because == and != are overloaded, and they keep the base class's
        /// identity semantics.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();
        public override bool Equals(object o) => base.Equals(o);

        /// <summary>Constructs a temporary constraint from two QuadExpr that
        /// must be greater.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>A temporary constraint.</returns>
        public static MDOTempConstr operator >=(MDOQuadExpr lhs, MDOQuadExpr rhs)
        {
            // Each comparison becomes lhs - rhs paired with a sense character, so the right-hand
            // side is folded into the expression.
            MDOTempConstr ret = new MDOTempConstr();
            // lhs is copied first, so neither operand is changed by the MultAdd that follows.
            ret._expr = new MDOQuadExpr(lhs);
            ret._expr.MultAdd(-1.0, rhs);
            ret._sense = '>';
            return ret;
        }

        /// <summary>Constructs a temporary constraint from two QuadExpr that
        /// must be less.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>A temporary constraint.</returns>
        public static MDOTempConstr operator <=(MDOQuadExpr lhs, MDOQuadExpr rhs)
        {
            MDOTempConstr ret = new MDOTempConstr();
            ret._expr = new MDOQuadExpr(lhs);
            ret._expr.MultAdd(-1.0, rhs);
            ret._sense = '<';
            return ret;
        }

        /// <summary>Constructs a temporary constraint from two QuadExpr that
        /// must be equal.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>A temporary constraint.</returns>
        public static MDOTempConstr operator ==(MDOQuadExpr lhs, MDOQuadExpr rhs)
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
        public static MDOTempConstr operator !=(MDOQuadExpr lhs, MDOQuadExpr rhs)
        {
            // != always throws, since a comparison has no matching constraint sense.
            throw new NotImplementedException(
                "Operator != is currently not supported between expressions");
        }

        /// <summary>Add two QuadExprs.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The sum.</returns>
        public static MDOQuadExpr operator +(MDOQuadExpr lhs, MDOQuadExpr rhs)
        {
            MDOQuadExpr tmp = new MDOQuadExpr(lhs);
            tmp.Add(rhs);
            return tmp;
        }

        /// <summary>Subtract two expressions.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The difference.</returns>
        public static MDOQuadExpr operator -(MDOQuadExpr lhs, MDOQuadExpr rhs)
        {
            // Subtraction adds the rhs scaled by -1 to a copy of lhs.
            MDOQuadExpr tmp = new MDOQuadExpr(lhs);
            tmp.MultAdd(-1.0, rhs);
            return tmp;
        }


        /// <summary>Multiply an expression by a floating-point number.</summary>
        /// <param name="lhs">The left-hand side expression.</param>
        /// <param name="rhs">The right-hand side floating-point number.</param>
        /// <returns>The product.</returns>
        public static MDOQuadExpr operator *(MDOQuadExpr lhs, double rhs)
        {
            // Scaling starts from an empty expression; a factor of 0 gives an empty expression
            // with no terms.
            MDOQuadExpr ret = new MDOQuadExpr();
            ret.MultAdd(rhs, lhs);
            return ret;
        }

        /// <summary>Multiply an expression by a floating-point number.</summary>
        /// <param name="lhs">The left-hand side floating-point number.</param>
        /// <param name="rhs">The right-hand side expression.</param>
        /// <returns>The product.</returns>
        public static MDOQuadExpr operator *(double lhs, MDOQuadExpr rhs)
        {
            MDOQuadExpr ret = new MDOQuadExpr();
            ret.MultAdd(lhs, rhs);
            return ret;
        }

        /// <summary>Conversion from double to QuadExpr.</summary>
        /// <param name="d">The floating-point number.</param>
        /// <returns>The result expression.</returns>
        public static implicit operator MDOQuadExpr(double d) => new MDOQuadExpr(d);

        /// <summary>Conversion from Var to QuadExpr.</summary>
        /// <param name="v">The variable.</param>
        /// <returns>The result expression.</returns>
        public static implicit operator MDOQuadExpr(MDOVar v) => new MDOQuadExpr((MDOLinExpr)v);

        /// <summary>Conversion from LinExpr to QuadExpr.</summary>
        /// <param name="lin">The LinExpr expression.</param>
        /// <returns>The result expression.</returns>
        public static implicit operator MDOQuadExpr(MDOLinExpr lin) => new MDOQuadExpr(lin);
    }
}
