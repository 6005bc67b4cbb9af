using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Mindopt
{
    /// Base class for user-defined callback classes.
    public abstract class MDOCallback
    {
        /// Redefine this method in derived classes to implement user callbacks.
        protected abstract void OnCallback();

        /// Return the callback type.
        /// Normally, Where should be called in OnCallback(),
        /// i.e., Where is meaningful only during callback.
        protected int Where { get => _where; }
        /// <summary>
        /// Set by Call for the duration of one callback; these are meaningless outside OnCallback.
        /// </summary>
        private int _where;
        private IntPtr _model, _cbdata;
        private bool _aborted, _hasSol;

        /// <summary>
        /// Entry point for each solver callback. Where, handles, abort flag and candidate solution
        /// are all reset before OnCallback runs, so nothing carries over between calls.
        /// </summary>
        internal int Call(IntPtr model, IntPtr cbdata, int where)
        {
            _where = where;
            _model = model;
            _cbdata = cbdata;
            _aborted = false;

            // Get number of variables
            int n;
            // One-int native buffer, disposed in finally even when the attribute read throws.
            Native.IntArray cvarNum = new Native.IntArray(1);
            try
            {
                int error = Native.getintattr(_model, MDO.NameToString(MDO.IntAttr.NumVars),
                        cvarNum.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                n = cvarNum.Read(0);
            }
            finally
            {
                cvarNum.Dispose();
            }

            /// Initialize/reset sol
            _sol = Enumerable.Range(0, n).Select(i=>MDO.UNDEFINED).ToArray();
            // _sol was just sized to the current variable count with every entry UNDEFINED, so
            // variables the user never sets are submitted as UNDEFINED.
            _hasSol = false;

            // After OnCallback returns, a candidate that was set but not yet submitted is
            // submitted automatically, even if Abort was called.
            OnCallback();

            /// Use sol if not accessed
            UseSolution();

            // Abort only raises a flag. The solver sees it here, once OnCallback has returned, as
            // Status.INTERRUPTED instead of Error.OKAY.
            return _aborted ? MDO.Status.INTERRUPTED : MDO.Error.OKAY;
        }

        /// <summary>
        /// Add a branching decision for an integer variable.
        /// Only valid for where==MIPNODE.
        /// The target variable should be fractional in the LP relaxation.
        /// Values are suggested to be in the interval [floor(value), floor(value) + 1].
        /// Except special branching techniques, e.g., semi-continuous branching.
        /// </summary>
        /// <param name="var">Variable to be branched on</param>
        /// <param name="value">Branching target</param>
        /// <param name="way">PositiveFirstBranch: dir in {LESS_EQUAL, GREATER_EQUAL},
        /// NegativeFirstBranch: dir in {GREATER_EQUAL, LESS_EQUAL}</param>
        protected void AddBranch(MDOVar var, double value, int way)
        {
            int error = Native.cbbranch(_cbdata, var.Index, value, way);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Add a new linear cut to the cut pool.
        /// Only valid for: where == MIPNODE and Cuts > 0
        /// </summary>
        /// <param name="expr">LHS of the cut</param>
        /// <param name="sense">Sense of the cut</param>
        /// <param name="rhs">RHS of the cut</param>
        protected void AddCut(MDOLinExpr expr, char sense, double rhs)
        {
            /// Combine terms: remove duplicate and constant terms
            var cvars = new System.Collections.Generic.SortedDictionary<int, double>();
            // Duplicate variables are merged by summing their coefficients, and SortedDictionary
            // yields the indices in ascending order. For example, x0 + 2 x1 + 3 x0 + 5 <= 10
            // becomes indices [0, 1], values [4, 2] and rhs 5. A sum of zero stays in the cut.
            for (int i = 0; i < expr.Size; ++i)
            {
                int v = expr.GetVar(i).Index;
                double c = expr.GetCoeff(i);
                if (cvars.ContainsKey(v)) cvars[v] += c; else cvars[v] = c;
            }
            int[] vind = new int[cvars.Count];
            double[] vval = new double[cvars.Count];
            int len = 0;
            foreach (var pair in cvars)
            {
                vind[len] = pair.Key;
                vval[len++] = pair.Value;
            }

            /// Subtract constant term from rhs
            rhs -= expr.Constant;

            // An empty expression sends zero-length arrays.
            int error = Native.cbcut(_cbdata, vind.Length, vind, vval, sense, rhs);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Add a new linear cut to the cut pool.
        /// Only valid for: where == MIPNODE and Cuts > 0
        /// </summary>
        /// <param name="tempConstr">LHS/sense of the cut</param>
        protected void AddCut(MDOTempConstr tempConstr)
        {
            if (tempConstr._expr.Size > 0)
                throw new NotImplementedException("Quadratic cut is not currently supported");
            AddCut(tempConstr._expr.LinExpr, tempConstr._sense, 0.0);
        }

        /// <summary>
        /// Provide a new feasible solution for a MIP model.
        /// Only valid for: where == MIPNODE
        /// </summary>
        /// <param name="var">Variable of interest</param>
        /// <param name="value">New solution value</param>
        protected void SetSolution(MDOVar var, double value)
        {
            // Only records the value; nothing reaches the solver until UseSolution or the end of
            // Call. var.Index must be below the variable count read at the start of Call, or the
            // array access throws.
            _sol[var.Index] = value;
            _hasSol = true;
        }

        /// <summary>
        /// Provide a new feasible solution for a MIP model.
        /// Only valid for: where == MIPNODE
        /// </summary>
        /// <param name="vars">Variables of interest</param>
        /// <param name="values">New solution values</param>
        protected void SetSolution(MDOVar[] vars, double[] values)
        {
            // vars and values are parallel, so values needs at least vars.Length entries.
            for (int i = 0; i < vars.Length; i++) SetSolution(vars[i], values[i]);
        }

        /// <summary>
        /// Submit new solution values.
        /// Only valid for: where == MIPNODE
        /// </summary>
        /// <returns>(If the solution is feasible, value of the new solution)</returns>
        protected MDO.Result<double> UseSolution()
        {
            if (_hasSol)
            {
                // Cleared before the native call so the automatic submission in Call does not
                // resend this candidate, even if this call throws.
                _hasSol = false;
                Native.DoubleArray cobj = new Native.DoubleArray(1);
                try
                {
                    int error = Native.cbsolution(_cbdata, _sol, cobj.AsPtr(0));
                    // Negative codes throw. A positive code returns Success false with that code;
                    // only zero reports success, with the objective value in Data.
                    if (error < MDO.Error.OKAY) throw new MDOException(error);
                    return new MDO.Result<double>(error == MDO.Error.OKAY, error, cobj.Read(0));
                }
                finally
                {
                    cobj.Dispose();
                }
            }
            else
            {
                // Nothing is pending, so no native call is made and an unsuccessful Result with
                // value 0.0 is returned.
                return new MDO.Result<double>(false, 1000, 0.0);
            }
        }

        /// <summary>
        /// Retrieve integer information about the current callback.
        /// </summary>
        /// <param name="what">What integer information to retrieve</param>
        protected int GetIntInfo(int what)
        {
            Native.IntArray cresult = new Native.IntArray(1);
            try
            {
                // Queries use the Where recorded by Call, so they are only meaningful inside
                // OnCallback.
                int error = Native.cbget(_cbdata, _where, what, cresult.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cresult.Read(0);
            }
            finally
            {
                cresult.Dispose();
            }
        }

        /// <summary>
        /// Retrieve floating-point information about the current callback.
        /// </summary>
        /// <param name="what">What floating-point information to retrieve</param>
        protected double GetDoubleInfo(int what)
        {
            Native.DoubleArray cresult = new Native.DoubleArray(1);
            try
            {
                int error = Native.cbget(_cbdata, _where, what, cresult.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cresult.Read(0);
            }
            finally
            {
                cresult.Dispose();
            }
        }

        IntPtr CbGetArray(int what)
        {
            Native.PointerArray carrPtr = new Native.PointerArray(1);
            try
            {
                // Only the one-slot pointer buffer is freed here; the array it points to is not.
                int error = Native.cbget(_cbdata, _where, what, carrPtr.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return carrPtr.Read(0);
            }
            finally
            {
                carrPtr.Dispose();
            }
        }

        double CbGet(int what, MDOVar var)
        {
            IntPtr carr = CbGetArray(what);
            // A null array yields UNDEFINED instead of a memory read.
            if (carr == IntPtr.Zero) return MDO.UNDEFINED;
            // Each entry is an 8-byte double, so variable 3 sits at byte offset 24. The 64 bits
            // read there are reinterpreted as a double.
            IntPtr cans = IntPtr.Add(carr, 8 * var.Index);
            return BitConverter.Int64BitsToDouble(Marshal.ReadInt64(cans));
        }

        /// <summary>
        /// The array is fetched once for all variables; a null array makes every entry UNDEFINED.
        /// </summary>
        double[] CbGet(int what, MDOVar[] vars)
        {
            double[] result = new double[vars.Length];
            IntPtr carr = CbGetArray(what);
            for (int i = 0; i < vars.Length; i++)
            {
                if (carr != IntPtr.Zero)
                {
                    IntPtr cans = IntPtr.Add(carr, 8 * vars[i].Index);
                    result[i] = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(cans));
                }
                else
                {
                    result[i] = MDO.UNDEFINED;
                }
            }
            return result;
        }
        /// <summary>
        /// The result has the same shape as vars.
        /// </summary>
        double[,] CbGet(int what, MDOVar[,] vars)
        {
            double[,] result = new double[vars.GetLength(0), vars.GetLength(1)];
            IntPtr carr = CbGetArray(what);
            for (int i = 0; i < vars.GetLength(0); i++)
            {
                for (int j = 0; j < vars.GetLength(1); j++)
                {
                    if (carr != IntPtr.Zero)
                    {
                        IntPtr cans = IntPtr.Add(carr, 8 * vars[i, j].Index);
                        result[i, j] = BitConverter.Int64BitsToDouble(Marshal.ReadInt64(cans));
                    }
                    else
                    {
                        result[i, j] = MDO.UNDEFINED;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Retrieve LP relaxation values of a variable at a MIPNODE callback.
        /// </summary>
        /// <param name="var">Variable of interest</param>
        /// <returns>LP relaxation value of var at the current node</returns>
        protected double GetNodeRel(MDOVar var) => CbGet(MDO.Callback.MIP_REL, var);
        /// <summary>
        /// Retrieve LP relaxation values of an array of variables at a MIPNODE callback.
        /// </summary>
        /// <param name="vars">Array of variables of interest</param>
        /// <returns>LP relaxation values of var at the current node</returns>
        protected double[] GetNodeRel(MDOVar[] vars) => CbGet(MDO.Callback.MIP_REL, vars);
        /// <summary>
        /// Retrieve LP relaxation values of a 2D-array of variables at a MIPNODE callback.
        /// </summary>
        /// <param name="vars">Array of variables of interest</param>
        /// <returns>LP relaxation values of var at the current node</returns>
        protected double[,] GetNodeRel(MDOVar[,] vars) => CbGet(MDO.Callback.MIP_REL, vars);

        /// <summary>
        /// Retrieve MIP solution values of a variable at a MIPNODE callback.
        /// </summary>
        /// <param name="var">Variable of interest</param>
        /// <returns>MIP solution value of var at the current node</returns>
        protected double GetSolution(MDOVar var) => CbGet(MDO.Callback.MIP_SOL, var);
        /// <summary>
        /// Retrieve MIP solution values of an array of variables at a MIPNODE callback.
        /// </summary>
        /// <param name="vars">Array of variables of interest</param>
        /// <returns>MIP solution values of var at the current node</returns>
        protected double[] GetSolution(MDOVar[] vars) => CbGet(MDO.Callback.MIP_SOL, vars);
        /// <summary>
        /// Retrieve MIP solution values of a 2D-array of variables at a MIPNODE callback.
        /// </summary>
        /// <param name="vars">Array of variables of interest</param>
        /// <returns>MIP solution values of var at the current node</returns>
        protected double[,] GetSolution(MDOVar[,] vars) => CbGet(MDO.Callback.MIP_SOL, vars);

        /// <summary>
        /// Stop immediately and return to MDO
        /// After callback() return, mindopt-mdo will optimize with a Status.INTERRUPTED.
        /// </summary>
        protected void Abort() { _aborted = true; }

        /// <summary>
        /// Empty until the first Call sizes it to the variable count.
        /// </summary>
        double[] _sol = Array.Empty<double>();
    }
}
