using System;
using System.Collections.Generic;

namespace Mindopt
{
    /// <summary>
    /// Represents an expression used in the PSD definition, made of matrix
    /// coefficients multiplied by PSD variables plus a linear part.
    /// </summary>
    public class MDOPsdExpr : MDOExpr
    {
        /// <summary>
        /// The coefficient at position i always pairs with the variable at position i; every add
        /// and remove touches both lists, which keeps them the same length.
        /// </summary>
        CowList<MDOMatrix> _coeffs = new CowList<MDOMatrix>();
        CowList<MDOPsdVar> _vars = new CowList<MDOPsdVar>();
        MDOLinExpr _linExpr = new MDOLinExpr();

        /// <summary>Constructs an empty PsdExpr</summary>
        public MDOPsdExpr() {
        }

        /// <summary>Constructs an PsdExpr of a <see cref="MDOLinExpr"/></summary>
        public MDOPsdExpr(MDOLinExpr le) {
            // The given LinExpr is stored by reference, not copied, so later edits to either side
            // show in both.
            _linExpr = le;
        }

        /// <summary>Constructs an PsdExpr of a <see cref="MDOPsdVar"/></summary>
        public MDOPsdExpr(MDOPsdVar var, MDOMatrix coeff) {
            _vars.Add(var);
            _coeffs.Add(coeff);
        }

        /// <summary>Copy an PsdExpr</summary>
        public MDOPsdExpr(MDOPsdExpr another) {
            // This copies the term lists and the linear part, so edits to the copy leave the
            // source unchanged; the matrices and variables inside are still shared.
            _coeffs = another._coeffs.Copy();
            _vars = another._vars.Copy();
            _linExpr = new MDOLinExpr(another.LinExpr);
        }

        /// <summary>The number of terms in this <c>PsdExpr</c>.</summary>
        public int Size { get { return _vars.Count; } }

        /// <summary>Get the psdvar at position <c>i</c> in this <c>PsdExpr</c>.</summary>
        public MDOPsdVar GetPsdVar(int i)
        {
            return _vars[i];
        }

        /// <summary>Get the coeff at position <c>i</c> in this <c>PsdExpr</c>.</summary>
        public MDOMatrix GetCoeff(int i)
        {
            return _coeffs[i];
        }

        /// <summary>Returns the value of this <c>PsdExpr</c> in the current solution.</summary>
        /// <exception cref="MDOException">Thrown when no solution is available</exception>
        public override double Value
        {
            get {
                // The result starts from the linear part's value, and each matrix term adds an
                // inner product with the variable's solution value.
                double ret = _linExpr.Value;
                // This maps a flat entry index to the solution value, so coefficient nonzeros can
                // be looked up by their position.
                SortedDictionary<int, double> indDict = new SortedDictionary<int, double>();
                for (int i = 0; i < this.Size; ++i)
                {
                    // The map is reused for each term, so it is cleared to stop entries from one
                    // variable leaking into the next.
                    indDict.Clear();
                    MDOMatrix coef = _coeffs[i];
                    MDOMatrix psdVarVal = _vars[i].Get(MDO.MatAttr.PsdX);
                    // The current value comes from the PsdX matrix attribute; its sparse entries
                    // are keyed by flat index.
                    for (int j = 0; j < psdVarVal.Nzs; ++j)
                        indDict[psdVarVal.Index(j)] = psdVarVal.Data(j);

                    for (int j = 0; j < coef.Nzs; ++j)
                    {
                        int ind = coef.Index(j);
                        // Coefficient entries with no matching nonzero in the solution add
                        // nothing.
                        if (indDict.ContainsKey(ind)) {
                            ret += coef.Data(j) * indDict[ind];
                            // An off-diagonal entry stands for its mirror too, so it is counted
                            // twice.
                            if (ind / coef.Cols != ind % coef.Cols)
                                ret += coef.Data(j) * indDict[ind];
                        }
                    }
                }

                return ret;
            }
        }

        public MDOLinExpr LinExpr { get { return _linExpr; } }

        /// <summary>Adds coefficient * var to this <c>PsdExpr</c>.</summary>
        /// <param name="coeff">An matrix to be multiplied by <paramref name="var"/></param>
        /// <param name="var">A variable to be multiplied by <paramref name="coeff"/></param>
        public void AddTerm(MDOMatrix coeff, MDOPsdVar var)
        {
            // The matrix and the variable are appended together, so their positions stay aligned.
            _coeffs.Add(coeff);
            _vars.Add(var);
        }

        /// <summary>Adds coefficient * var to this <c>PsdExpr</c>.</summary>
        /// <param name="coeff">A number to be multiplied by <paramref name="var"/></param>
        /// <param name="var">A variable to be multiplied by <paramref name="coeff"/></param>
        public void AddTerm(double coeff, MDOVar var)
        {
            // Scalar terms go only into the linear part; Size and the matrix-term accessors do not
            // count them.
            _linExpr.AddTerm(coeff, var);
        }

        /// <summary>Add to the expression terms with elements in <paramref name="coeff"/> and items in
        /// <paramref name="var"/> as coefficients and items.</summary>
        /// <param name="coeff">An array of coefficients for the terms,</param>
        /// <param name="var">An array of items for the terms.</param>
        /// <exception cref="MDOException">Thrown if the array lengths don't match.</exception>
        public void AddTerms(double[] coeff, MDOVar[] var)
        {
            // A length check, if any, is left to the linear part.
            _linExpr.AddTerms(coeff, var);
        }

        /// <summary>Removes term at index i from this <c>PsdExpr</c>, s.t. <code>
        /// this.GetCoeff(i), this.GetPsdVar(i)</code> coefficient and var for the removed term
        /// accordingly.</summary>
        /// <param name="i">The index of the term to remove.</param>
        public void Remove(int i)
        {
            // Both lists drop index i, so later terms shift down by one in each.
            _coeffs.RemoveAt(i);
            _vars.RemoveAt(i);
        }

        /// <summary>Removes all terms containing <c>var</c> from this PsdExpr.</summary>
        /// <param name="var">The variable whose terms in the expression are to be removed.
        /// </param>
        /// <returns>True iff some term containing <c>var</c> is removed.</returns>
        public bool Remove(MDOPsdVar var)
        {
            // Matching positions are collected first and removed in one step, so the indices do
            // not shift during the scan.
            List<int> positions = new List<int>();
            for (int i = 0; i < Size; ++i)
                if (_vars[i].SameAs(var))
                    positions.Add(i);

            if (positions.Count == 0)
                return false;
            else
            {
                // The same position list goes to both lists, which keeps coefficients and
                // variables paired.
                _coeffs.Remove(positions);
                _vars.Remove(positions);
                return true;
            }
        }

        /// <summary>Get a string representation for this expression</summary>
        public override string ToString()
        {
            List<string> termStrs = new List<string>();
            for (int i = 0; i <Size; ++i)
            {
                MDOMatrix coeff = GetCoeff(i);
                string  psdVarStr = GetPsdVar(i).ToString();
                // The matrix is shown only by its row count, not its entries.
                termStrs.Add(
                    string.Format("M{0} * {1}", coeff.Rows, psdVarStr)
                );
            }
            
            // The matrix terms and the linear part are joined into one string.
            return JoinExprs(new string[] { JoinExprs(termStrs), LinExpr.ToString() });
        }

        /// <summary>Adds a number to a PsdExpr. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(MDOPsdExpr expr, double c)
        {
            // Every operator works on a copy, so neither operand is changed.
            MDOPsdExpr _expr = new MDOPsdExpr(expr);
            _expr.LinExpr.AddConstant(c);
            return _expr;
        }

        /// <summary>Adds a PsdExpr to a number. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(double c, MDOPsdExpr expr)
        {
            MDOPsdExpr _expr = new MDOPsdExpr(expr);
            _expr.LinExpr.AddConstant(c);
            return _expr;
        }

        /// <summary>Adds a Var to a PsdExpr. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(MDOPsdExpr expr, MDOVar var)
        {
            MDOPsdExpr _expr = new MDOPsdExpr(expr);
            _expr.LinExpr.AddTerm(1.0, var);
            return _expr;
        }

        /// <summary>Adds a Var to a PsdExpr. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(MDOVar var, MDOPsdExpr expr)
        {
            MDOPsdExpr _expr = new MDOPsdExpr(expr);
            _expr.LinExpr.AddTerm(1.0, var);
            return _expr;
        }

        /// <summary>Adds a LinExpr to a PsdExpr. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(MDOPsdExpr expr, MDOLinExpr lin) {
            MDOPsdExpr _expr = new MDOPsdExpr(expr);
            _expr.LinExpr.Add(lin);
            return _expr;
        }

        /// <summary>Adds a LinExpr to a PsdExpr. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(MDOLinExpr lin, MDOPsdExpr expr)
        {
            MDOPsdExpr _expr = new MDOPsdExpr(expr);
            _expr.LinExpr.Add(lin);
            return _expr;
        }

        /// <summary>Adds two PsdExpr. Yields another PsdExpr.</summary>
        public static MDOPsdExpr operator +(MDOPsdExpr lhs, MDOPsdExpr rhs)
        {
            MDOPsdExpr _expr = new MDOPsdExpr(lhs);
            // The rhs terms are appended in order after the lhs terms, with no merging of repeated
            // variables.
            _expr._coeffs.AddAll(rhs._coeffs);
            _expr._vars.AddAll(rhs._vars);
            _expr.LinExpr.Add(rhs.LinExpr);

            return _expr;
        }
    }


}
