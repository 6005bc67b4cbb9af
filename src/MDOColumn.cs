namespace Mindopt
{
    /// An array of (Constr, coeff) pair.
    public class MDOColumn
    {
        /// <summary>
        /// Empty column constructor.
        /// </summary>
        public MDOColumn() { }
        /// <summary>
        /// Copy constructor.
        /// </summary>
        public MDOColumn(MDOColumn another)
        {
            // Copies both lists so later edits leave the source column unchanged; the MDOConstr
            // objects themselves are shared.
            _coeffs = new System.Collections.Generic.List<double>(another._coeffs);
            _constrs = new System.Collections.Generic.List<MDOConstr>(another._constrs);
        }

        /// <summary>
        /// Add a Term (coeff, constr) to column.
        /// </summary>
        /// <param name="coeff">Coefficient associated with constr</param>
        /// <param name="constr">Constraint in column terms</param>
        public void AddTerm(double coeff, MDOConstr constr)
        {
            // Both lists grow together, keeping term i at the same position in each.
            _coeffs.Add(coeff);
            _constrs.Add(constr);
        }

        /// <summary>
        /// Add a list of Terms (coeffs[i], constrs[i]) to the column.
        /// </summary>
        /// <param name="coeffs">Coefficients</param>
        /// <param name="constrs">Constraints</param>
        /// <param name="start">Start indices in coeffs/constrs to be added</param>
        /// <param name="len">Number of terms to be added</param>
        public void AddTerms(double[] coeffs, MDOConstr[] constrs, int start, int len)
        {
            // Adds indices start through start + len - 1. Both arrays must cover that range, and
            // len 0 adds nothing.
            for (int i = start; i < start + len; ++i)
                AddTerm(coeffs[i], constrs[i]);
        }

        /// <summary>
        /// Add a list of Terms (coeffs[i], constrs[i]) to the column.
        /// </summary>
        /// <param name="coeffs">Coefficients</param>
        /// <param name="constrs">Constraints</param>
        public void AddTerms(double[] coeffs, MDOConstr[] constrs)
        {
            // The length comes from coeffs, so constrs needs at least as many entries.
            AddTerms(coeffs, constrs, 0, coeffs.Length);
        }

        /// <summary>
        /// Return the coefficient associated with i-th constraint in column terms.
        /// </summary>
        public double GetCoeff(int i) => _coeffs[i];
        /// <summary>
        /// Return the i-th constraint in column terms.
        /// </summary>
        public MDOConstr GetConstr(int i) => _constrs[i];

        /// <summary>
        /// Remove i-th term of the column.
        /// </summary>
        /// <param name="i">Index of term to be removed</param>
        public void Remove(int i)
        {
            // Removes from both lists so the pairs stay aligned.
            _coeffs.RemoveAt(i);
            _constrs.RemoveAt(i);
        }

        /// <summary>
        /// Remove all terms involving constraint constr
        /// </summary>
        /// <param name="constr">Constraint to be removed from column</param>
        /// <returns>Whether constr was removed from this column</returns>
        public bool Remove(MDOConstr constr)
        {
            // Drops every term whose constraint is SameAs constr. For example, terms on c1, c2, c1
            // with constr c1 leave only c2 and return true.
            var newCoeffs = new System.Collections.Generic.List<double>();
            var newConstrs = new System.Collections.Generic.List<MDOConstr>();
            for (int i = 0; i < Size; i++)
            {
                if (!_constrs[i].SameAs(constr))
                {
                    newCoeffs.Add(_coeffs[i]);
                    newConstrs.Add(_constrs[i]);
                }
            }
            // True only if at least one term was dropped.
            bool ret = _coeffs.Count != newCoeffs.Count;
            _coeffs = newCoeffs;
            _constrs = newConstrs;

            return ret;
        }

        /// <summary>
        /// Clear the column.
        /// </summary>
        public void Clear()
        {
            _coeffs.Clear();
            _constrs.Clear();
        }

        /// <summary>
        /// Property for the number of terms defined in the column.
        /// </summary>
        public int Size { get => _coeffs.Count; }

        // Order of elements in _coeffs and _constrs match.
        private System.Collections.Generic.List<double> _coeffs = new System.Collections.Generic.List<double>();
        private System.Collections.Generic.List<MDOConstr> _constrs = new System.Collections.Generic.List<MDOConstr>();
    }
}
