/*
 * Wraps a native optimization model handle in a C# API, where most builder, remover, query and
 * attribute calls forward to one Native function and turn a nonzero return code into MDOException.
 * Beside the handle, the class keeps wrapper lists for variables, constraints, SOS sets, general
 * constraints and PSD variables whose positions match native indices. Each add method appends
 * wrappers after the native add succeeds, each Remove deletes one and renumbers the rest, and
 * Populate rebuilds them when a model is read from a file or copied. Constraint builders merge
 * duplicate terms and move expression constants into the bounds before sending them. Reads of
 * variable-length data call the native getter twice, first for sizes and then into buffers of that
 * size, while per-element attributes go through the nested AttrAccessor classes.
 */
namespace Mindopt

{
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Implements IDisposable around one native model handle. Wrapper objects handed out here are built
/// from the raw handle and a position, not from the model object, so their indices stay meaningful
/// only while this class's add and remove methods keep the wrapper lists in step with the native
/// model.
/// </summary>
public class MDOModel : IDisposable {
	/// <summary>
	/// Environment the model was created in; the copy constructor reuses the source model's
	/// environment instead of taking one.
	/// </summary>
	private MDOEnv _env;
	private IntPtr _cenv; // No need to free. Desounstruct makes invalid reference.
	/// <summary>
	/// Native model handle used by the native calls here and passed to each wrapper; it is assigned
	/// only after the native create, read or copy call succeeds.
	/// </summary>
	internal IntPtr _cmodel;
	/// <summary>
	/// Callback object last passed to SetCallback, read by the lambda in _callbackfn each time
	/// native code calls back.
	/// </summary>
	private MDOCallback _cb;
	/// <summary>
	/// Keeps the delegate handed to setcallbackfunc referenced for as long as the model lives; a
	/// delegate passed to native code as a function pointer is otherwise eligible for garbage
	/// collection.
	/// </summary>
	private Native.MIPCallback _callbackfn;

	/// <summary>
	/// Starts true so that Dispose, including the one run by the finalizer, frees nothing when a
	/// constructor threw before a native model existed; each constructor clears it only after
	/// obtaining a handle.
	/// </summary>
	private bool _freed = true;

	/// <summary>
	/// Variable wrappers in native index order: the wrapper at position i has index i, which Remove
	/// keeps true by renumbering after each deletion.
	/// </summary>
	private List<MDOVar> _vars = new List<MDOVar>();
	/// <summary>
	/// _constrs, _qconstrs and _psdConstrs are parallel lists of equal length. Each
	/// constraint-adding path appends one entry to all three and each Remove of a linear or
	/// quadratic constraint deletes the same position from all three, so one row slot has a linear,
	/// a quadratic and a PSD wrapper at the same index.
	/// </summary>
	private List<MDOConstr> _constrs = new List<MDOConstr>();
	private List<MDOQConstr> _qconstrs = new List<MDOQConstr>();
	/// <summary>
	/// SOS, general-constraint and PSD-variable wrappers each follow their own numbering,
	/// independent of the constraint lists.
	/// </summary>
	private List<MDOSOS> _soss = new List<MDOSOS>();
	private List<MDOGenConstr> _genConstrs = new List<MDOGenConstr>();
	private List<MDOPsdVar> _psdVars = new List<MDOPsdVar>();
	private List<MDOPsdConstr> _psdConstrs = new List<MDOPsdConstr>();

	public MDOModel(MDOEnv env) {
		_env = env;
		// One-slot native buffer that receives the new model handle; it is released in the finally
		// block whether or not newmodel succeeds.
		var mptr = new Native.PointerArray(1);
		try {
			// Creates an empty model, passing an empty name string, a count of zero and null for
			// the remaining array arguments.
			int error = Native.newmodel(_env._cenv, mptr.AsPtr(0), "", 0, null, null, null, null, null);
			if (error != 0) throw new MDOException(error);
			_cmodel = mptr.Read(0);
			_freed = false;
		} finally {
			mptr.Dispose();
		}
		// Parameters are read and written through the environment handle getenv returns for this
		// model rather than through _env._cenv.
		_cenv = Native.getenv(_cmodel);
	}

	public MDOModel(MDOEnv env, string filename) {
		_env = env;
		var mptr = new Native.PointerArray(1);
		try {
			// A read failure throws before _freed is cleared, so the finalizer will not try to
			// free a handle that was never set.
			int error = Native.readmodel(env._cenv, filename, mptr.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			_cmodel = mptr.Read(0);
			_freed = false;
		} finally {
			mptr.Dispose();
		}
		_cenv = Native.getenv(_cmodel);
		// A model read from a file already has variables and constraints, so wrappers must exist
		// for them before any index-based call is made.
		Populate();
	}

	public MDOModel(MDOModel another) {
		_env = another._env;
		// copymodel returns the new handle directly rather than an error code; a zero handle is
		// the only failure signal and is reported as NOMEMORY.
		_cmodel = Native.copymodel(another._cmodel);
		if (_cmodel == IntPtr.Zero) throw new MDOException(MDO.Error.NOMEMORY);
		_freed = false;
		_cenv = Native.getenv(_cmodel);
		// The copy gets fresh wrappers bound to its own handle; wrappers from the source model
		// keep pointing at the source.
		Populate();
	}

	/// <summary>
	/// Builds one wrapper per existing native entity, each numbered by its list position. Quadratic
	/// and PSD constraint wrappers are not counted separately: AddConstr appends one of each for
	/// every NumConstrs slot. For a model with 3 variables and 2 constraints, _vars gets indices 0
	/// to 2 and each of the three constraint lists gets 0 and 1.
	/// </summary>
	private void Populate() {
		int n = Get(MDO.IntAttr.NumVars);
		int m = Get(MDO.IntAttr.NumConstrs);
		int psdn = Get(MDO.IntAttr.NumPsdVars);
		int soss = Get(MDO.IntAttr.NumSOS);
		int genconstrs = Get(MDO.IntAttr.NumGenConstrs);
		// Relies on the lists being empty, since each wrapper's index is taken from the current
		// list count.
		for (int i=0; i<n; i++) AddVar();
		for (int j=0; j<m; j++) AddConstr();
		for (int i=0; i<soss; ++i) AddSOS();
		for (int i=0; i<psdn; ++i) AddPsdVar();
		for (int i=0; i<genconstrs; ++i) AddGenConstr();
	}

	/// <summary>
	/// Registers a wrapper for the variable just appended natively; its index is the list count
	/// before the add, which lines up with the native position only when called after a successful
	/// native add.
	/// </summary>
	private MDOVar AddVar() {
		_vars.Add(new MDOVar(_cmodel, _vars.Count));
		return _vars.Last();
	}

	/// <summary>
	/// Appends a linear, a quadratic and a PSD wrapper for the same new row slot; AddPsdConstr and
	/// AddQConstr below do exactly the same and differ only in which wrapper they return.
	/// </summary>
	private MDOConstr AddConstr() {
		_constrs.Add(new MDOConstr(_cmodel, _constrs.Count));
		_qconstrs.Add(new MDOQConstr(_cmodel, _qconstrs.Count));
		_psdConstrs.Add(new MDOPsdConstr(_cmodel, _psdConstrs.Count));
		return _constrs.Last();
	}

	private MDOSOS AddSOS() {
		_soss.Add(new MDOSOS(_cmodel, _soss.Count));
		return _soss.Last();
	}

	private MDOGenConstr AddGenConstr() {
		_genConstrs.Add(new MDOGenConstr(_cmodel, _genConstrs.Count));
		return _genConstrs.Last();
	}

	private MDOPsdVar AddPsdVar() {
		_psdVars.Add(new MDOPsdVar(_cmodel, _psdVars.Count));
		return _psdVars.Last();
	}

	private MDOPsdConstr AddPsdConstr() {
		_constrs.Add(new MDOConstr(_cmodel, _constrs.Count));
		_qconstrs.Add(new MDOQConstr(_cmodel, _qconstrs.Count));
		_psdConstrs.Add(new MDOPsdConstr(_cmodel, _psdConstrs.Count));
		return _psdConstrs.Last();
	}

	private MDOQConstr AddQConstr() {
		_constrs.Add(new MDOConstr(_cmodel, _constrs.Count));
		_qconstrs.Add(new MDOQConstr(_cmodel, _qconstrs.Count));
		_psdConstrs.Add(new MDOPsdConstr(_cmodel, _psdConstrs.Count));
		return _qconstrs.Last();
	}

	/// <summary>
	/// Shifts a finite bound by toAdd and leaves a bound whose magnitude is at or beyond
	/// MDO.INFINITY unchanged, so moving a constant never makes an infinite bound finite. Bound 5
	/// with toAdd -2 gives 3; bound -MDO.INFINITY stays -MDO.INFINITY.
	/// </summary>
	private double BoundAdd(double bound, double toAdd) {
		if (Math.Abs(bound) >= MDO.INFINITY) return bound;
		return bound + toAdd;
	}
	
	/// <summary>
	/// Frees the native model at most once. _freed is set before the native call, so a second
	/// Dispose does nothing even when the first freemodel reported an error and threw.
	/// </summary>
	public void Dispose() {
		if (!_freed) {
			_freed = true;
			int error = Native.freemodel(_cmodel);
			if (error != 0) throw new MDOException(error);
		}
	}

	/// <summary>
	/// Runs the same Dispose, so a model never disposed explicitly is freed when collected.
	/// </summary>
	~MDOModel() {
		Dispose();
	}

	/// <summary>
	/// Adds a variable with no constraint coefficients; the wrapper is appended only after the
	/// native call succeeds, so a failed add leaves _vars unchanged.
	/// </summary>
	public MDOVar AddVar(double lb, double ub, double obj, char vtype, string name = null) {
		int error = Native.addvar(_cmodel, 0, null, null, obj, lb, ub, vtype, name);
		if (error != 0) throw new MDOException(error);
		return AddVar();
	}

	/// <summary>
	/// Packs the parallel constrs and coeffs arrays into a column and defers to the column
	/// overload; AddTerms takes the coefficients first.
	/// </summary>
	public MDOVar AddVar(
			double lb, double ub, double obj, char vtype,
			MDOConstr[] constrs, double[] coeffs,
			string name = null) {
		var col = new MDOColumn();
		col.AddTerms(coeffs, constrs);
		return AddVar(lb, ub, obj, vtype, col, name);
	}

	public MDOVar AddVar(
			double lb, double ub, double obj, char vtype,
			MDOColumn col, string name = null) {
		// Flattens the column into parallel index and value arrays using each constraint wrapper's
		// current index, copying terms in column order without merging them here.
		int[] indices = new int[col.Size];
		double[] value = new double[col.Size];
		for (int i=0; i<indices.Length; ++i) {
			indices[i] = col.GetConstr(i).Index;
			value[i] = col.GetCoeff(i);
		}
		int error = Native.addvar(_cmodel, indices.Length, indices, value, obj, lb, ub, vtype, name);
		if (error != 0) throw new MDOException(error);
		return AddVar();
	}

	/// <summary>
	/// Adds count variables of one type, passing null for bounds, objective and names, then
	/// registers count wrappers.
	/// </summary>
	public MDOVar[] AddVars(int count, char vtype) {
		byte[] vtypeBytes = Enumerable.Range(0, count).Select(i => (byte)vtype).ToArray();
		for (int j = 0; j < vtypeBytes.Length; ++j) {
			vtypeBytes[j] = (byte)vtype;
		}
		int error = Native.addvars(_cmodel, count, 0, null, null, null, null, null, null, vtypeBytes, null);
		if (error != 0) throw new MDOException(error);
		var result = new MDOVar[count];
		for (int i = 0; i < count; ++i) result[i] = AddVar();
		return result;
	}

	/// <summary>
	/// Batch add whose count comes from lb.Length; ub, obj and any non-null vtype and names must
	/// hold at least that many entries. A null vtype is passed as null rather than as an array.
	/// </summary>
	public MDOVar[] AddVars(double[] lb, double[] ub, double[] obj, char[] vtype, string[] names = null) {
		int count = lb.Length;
		byte[] vtypeBytes = null;
		if (vtype != null) {
			vtypeBytes = new byte[count];
			// Each type character is narrowed to its low 8 bits for the native byte array.
			for (int i = 0; i < count; ++i) vtypeBytes[i] = (byte)vtype[i];
		}
		int error = Native.addvars(_cmodel, count, 0, null, null, null, obj, lb, ub, vtypeBytes, names);
		if (error != 0) throw new MDOException(error);
		var result = new MDOVar[count];
		for (int i = 0; i < count; ++i) result[i] = AddVar();
		return result;
	}

	/// <summary>
	/// Copies the window [start, start + len) of each array and forwards it; Skip and Take stop at
	/// the array end, so a window running past the end yields fewer entries. Null vtype and names
	/// stay null.
	/// </summary>
	public MDOVar[] AddVars(double[] lb, double[] ub, double[] obj, char[] vtype, string[] names, int start, int len) {
		var lb1 = lb.Skip(start).Take(len).ToArray();
		var ub1 = ub.Skip(start).Take(len).ToArray();
		var obj1 = obj.Skip(start).Take(len).ToArray();
		var vtype1 = vtype?.Skip(start).Take(len).ToArray();
		var names1 = names?.Skip(start).Take(len).ToArray();
		return AddVars(lb1, ub1, obj1, vtype1, names1);
	}

	/// <summary>
	/// Adds the variables with their constraint coefficients in compressed-column form, where
	/// start[i] is the offset of column i's first nonzero in indices and value.
	/// </summary>
	public MDOVar[] AddVars(double[] lb, double[] ub, double[] obj, char[] vtype, string[] names, MDOColumn[] col) {
		var count = lb.Length;
		var start = new List<int>();
		var indices = new List<int>();
		var value = new List<double>();

		for (int i = 0; i < col.Length; ++i) {
			// Columns with 2, 0 and 1 terms give start {0, 2, 2} and 3 nonzeros; an empty column
			// repeats the previous offset.
			start.Add(indices.Count);
			for (int j = 0; j < col[i].Size; ++j) {
				indices.Add(col[i].GetConstr(j).Index);
				value.Add(col[i].GetCoeff(j));
			}
		}

		byte[] vtypeBytes = null;
		if (vtype != null) {
			vtypeBytes = new byte[count];
			for (int i = 0; i < count; ++i) vtypeBytes[i] = (byte)vtype[i];
		}

		int error = Native.addvars(_cmodel, count, indices.Count, start.ToArray(), indices.ToArray(), value.ToArray(), obj, lb, ub, vtypeBytes, names);
		if (error != 0) throw new MDOException(error);
		var result = new MDOVar[count];
		for (int i = 0; i < count; ++i) result[i] = AddVar();
		return result;
	}

	/// <summary>
	/// Adds a PSD variable of size dim, with a zero nonzero count and null arrays for the objective
	/// matrix.
	/// </summary>
	public MDOPsdVar AddPsdVar(int dim, string name = null) {
		int error = Native.addpsdvar(_cmodel, dim, 0, null, null, name);
		if (error != 0) throw new MDOException(error);
		return AddPsdVar();
	}

	/// <summary>
	/// Uses obj's column count as the dimension and passes the matrix's stored positions and values
	/// as the objective entries.
	/// </summary>
	public MDOPsdVar AddPsdVar(MDOMatrix obj, string name = null) {
		int error = Native.addpsdvar(_cmodel, obj.Cols, obj.Nzs, obj._indices, obj._data, name);
		if (error != 0) throw new MDOException(error);
		return AddPsdVar();
	}

	/// <summary>
	/// Moves everything to one side, e = lhs - rhs, then maps sense to a range on e: '&lt;' gives
	/// [-MDO.INFINITY, 0], '&gt;' gives [0, MDO.INFINITY], and any other character means equality
	/// [0, 0]. For x + 2 &lt;= y + 5, e is x - y - 3, and AddRanges shifts the constant into the
	/// bound to store x - y &lt;= 3.
	/// </summary>
	public MDOConstr AddConstr(MDOLinExpr lhs, char sense, MDOLinExpr rhs, string name = null) {
		var e = new MDOLinExpr(lhs);
		e.MultAdd(-1, rhs);
		if (sense == '<') return AddRange(e, -MDO.INFINITY, 0, name);
		if (sense == '>') return AddRange(e, 0, MDO.INFINITY, name);
		return AddRange(e, 0, 0, name);
	}

	public MDOConstr AddConstr(MDOTempConstr tempConstr, string name = null) {
		// _expr.Size counts quadratic terms, so a temporary constraint with any quadratic part is
		// rejected; the linear part is compared against zero.
		if (tempConstr._expr.Size != 0) throw new ArgumentException("Expect a linear expression");
		return AddConstr(tempConstr._expr.LinExpr, tempConstr._sense, new MDOLinExpr(0), name);
	}

	public MDOConstr AddRange(MDOLinExpr expr, double lhs, double rhs, string name = null) {
		// Single-constraint form of AddRanges; a null name becomes a null names array rather than
		// an array holding null.
		return AddRanges(new MDOLinExpr[]{expr}, new double[]{lhs}, new double[]{rhs}, name != null ? new string[]{name} : null)[0];
	}

	/// <summary>
	/// Adds count rows with no coefficients and null for every bound and name array, then registers
	/// the wrappers.
	/// </summary>
	public MDOConstr[] AddConstrs(int count) {
		int error = Native.addconstrs(_cmodel, count, 0, null, null, null, null, null, null);
		if (error != 0) throw new MDOException(error);
		var result = new MDOConstr[count];
		for (int i = 0; i < count; ++i) result[i] = AddConstr();
		return result;
	}

	public MDOConstr[] AddConstrs(MDOLinExpr[] lhs, char[] sense, double[] rhs, string[] names = null) {
		return AddConstrs(lhs, sense, rhs, 0, lhs.Length, names);
	}

	/// <summary>
	/// Slices each array to [start, start + len) and turns each sense into a bound pair: llhs
	/// starts as the rhs value, '&gt;' lifts the upper bound to MDO.INFINITY, '&lt;' drops the
	/// lower bound to -MDO.INFINITY, and other characters keep both equal.
	/// </summary>
	public MDOConstr[] AddConstrs(MDOLinExpr[] lhs, char[] sense, double[] rhs, int start, int len, string[] names = null) {
		var plhs = lhs.Skip(start).Take(len).ToArray();
		var psense = sense.Skip(start).Take(len).ToArray();
		var prhs = rhs.Skip(start).Take(len).ToArray();
		var pnames = names?.Skip(start).Take(len).ToArray();
		var llhs = new double[prhs.Length];
		// rhs 4 with '>' gives [4, MDO.INFINITY], with '<' gives [-MDO.INFINITY, 4], and with '='
		// gives [4, 4].
		for (int i = 0; i < plhs.Length; ++i) {
			llhs[i] = prhs[i];
			if (psense[i] == '>') prhs[i] = MDO.INFINITY;
			else if (psense[i] == '<') llhs[i] = -MDO.INFINITY;
		}
		return AddRanges(plhs, llhs, prhs, pnames);
	}

	/// <summary>
	/// Builds compressed-row arrays for all expressions and adds them in one native call. The lhs
	/// and rhs arrays are adjusted in place by each expression's constant, so a caller passing its
	/// own arrays sees them changed afterwards.
	/// </summary>
	public MDOConstr[] AddRanges(MDOLinExpr[] exprs, double[] lhs, double[] rhs, string[] names = null) {
		var count = exprs.Length;
		var start = new List<int>();
		var indices = new List<int>();
		var value = new List<double>();

		for (int i = 0; i < count; ++i) {
			start.Add(indices.Count);
			// A sorted dictionary merges repeated variables and emits each row's columns in
			// ascending index order: x3 + 2 x0 + x3 becomes indices {0, 3} with values {2, 2}.
			// Terms that sum to zero are kept.
			var dict = new SortedDictionary<int, double>();
			for (int j = 0; j < exprs[i].Size; ++j) {
				int index = exprs[i].GetVar(j).Index;
				double coeff = exprs[i].GetCoeff(j);
				if (dict.ContainsKey(index)) dict[index] += coeff;
				else dict[index] = coeff;
			}
			// The constant moves into the bounds: x0 + 5 in [0, 10] is stored as x0 in [-5, 5].
			lhs[i] = BoundAdd(lhs[i], -exprs[i].Constant);
			rhs[i] = BoundAdd(rhs[i], -exprs[i].Constant);
			foreach (var kv in dict) {
				indices.Add(kv.Key);
				value.Add(kv.Value);
			}
		}

		// On success each new row gets its parallel wrappers through AddConstr, in the order the
		// expressions were given.
		int error = Native.addrangeconstrs(_cmodel, count, indices.Count, start.ToArray(), indices.ToArray(), value.ToArray(), lhs, rhs, names);
		if (error != 0) throw new MDOException(error);
		var result = new MDOConstr[count];
		for (int i = 0; i < count; ++i) result[i] = AddConstr();
		return result;
	}
	
	/// <summary>
	/// Forms expr = lhs - rhs and sends one quadratic row with merged linear terms, merged
	/// quadratic terms, the sense as a byte and the negated constant as the right-hand side. For
	/// lhs x*y + x and rhs 4, expr is x*y + x - 4, so the native right-hand side is 4.
	/// </summary>
	public MDOQConstr AddQConstr(MDOQuadExpr lhsExpr, char sense, MDOQuadExpr rhsExpr, string name = null) {
		var q12 = new Dictionary<long, double>();
		var linear = new Dictionary<int, double>();
		var expr = new MDOQuadExpr(lhsExpr);
		expr -= rhsExpr;
		for (int i=0; i<expr.Size; ++i) {
			int i1 = expr.GetVar1(i).Index;
			int i2 = expr.GetVar2(i).Index;
			double coeff = expr.GetCoeff(i);
			// Orders each pair so the smaller index comes first, putting x3*x1 and x1*x3 on the
			// same key.
			if (i1 > i2) {
				int temp = i1;
				i1 = i2;
				i2 = temp;
			}
			// Packs the ordered pair into one long, i1 in the high 32 bits and i2 in the low 32
			// bits. Indices 1 and 3 give (1 << 32) + 3, and terms 2*x3*x1 and x1*x3 merge to
			// coefficient 3 there. The packing relies on both indices being non-negative.
			long key = i1;
			key <<= 32;
			key += i2;
			if (q12.ContainsKey(key))
				q12[key] = q12[key] + coeff;
			else
				q12[key] = coeff;
		}
		// Linear terms merge the same way; both maps are plain Dictionary objects, so array order
		// follows dictionary enumeration rather than index order.
		for (int i=0; i<expr.LinExpr.Size; ++i) {
			int idx = expr.LinExpr.GetVar(i).Index;
			double coeff = expr.LinExpr.GetCoeff(i);
			if (linear.ContainsKey(idx))
				linear[idx] = linear[idx] + coeff;
			else
				linear[idx] = coeff;
		}
		int[] lvar = new int[linear.Count];
		double[] lval = new double[linear.Count];
		int[] qvar1 = new int[q12.Count];
		int[] qvar2 = new int[q12.Count];
		double[] qval = new double[q12.Count];
		int j = 0;
		foreach (int idx in linear.Keys) {
			lvar[j] = idx;
			lval[j++] = linear[idx];
		}
		j = 0;
		// Unpacks each key: the shift gives the first index and the mask 2^32 - 1 keeps the low
		// half as the second.
		foreach (long key in q12.Keys) {
			qvar1[j] = (int)(key >> 32);
			qvar2[j] = (int)(key & ((1L<<32) - 1));
			qval[j++] = q12[key];
		}
		int error = Native.addqconstr(_cmodel, linear.Count, lvar, lval, q12.Count, qvar1, qvar2, qval, (byte)sense, -expr.LinExpr.Constant, name);
		if (error != 0) throw new MDOException(error);
		return AddQConstr();
	}

	public MDOQConstr AddQConstr(MDOTempConstr tempConstr, string name = null) {
		// Requires at least one quadratic term; a purely linear temporary constraint belongs in
		// AddConstr.
		if (tempConstr._expr.Size == 0) throw new ArgumentException("Expect a quadratic expression");
		return AddQConstr(tempConstr._expr, tempConstr._sense, new MDOQuadExpr(0), name);
	}

	/// <summary>
	/// Maps sense to a range on expr: '&lt;' gives [-MDO.INFINITY, rhs], '&gt;' gives [rhs,
	/// MDO.INFINITY] and any other character gives [rhs, rhs].
	/// </summary>
	public MDOPsdConstr AddPsdConstr(MDOPsdExpr expr, char sense, double rhs, string name = null) {
		if (sense == '<') return AddRangePsdConstr(expr, -MDO.INFINITY, rhs, name);
		if (sense == '>') return AddRangePsdConstr(expr, rhs, MDO.INFINITY, name);
		return AddRangePsdConstr(expr, rhs, rhs, name);
	}

	// Add two sparse matrix together.
	private static MDOMatrix MatAdd(MDOMatrix lhs, MDOMatrix rhs) {
		// Sums two sparse matrices keyed by the position Index returns; the sorted dictionary
		// yields ascending positions. Entries {1: 2.0, 4: 1.0} plus {4: 3.0, 7: 1.0} give
		// positions {1, 4, 7} with values {2, 4, 1}. The result takes its dimensions from lhs
		// only.
		var dict = new SortedDictionary<int, double>();
		for (int i = 0; i < lhs.Nzs; ++i) dict[lhs.Index(i)] = lhs.Data(i);
		for (int i = 0; i < rhs.Nzs; ++i)
			if (dict.ContainsKey(rhs.Index(i))) dict[rhs.Index(i)] += rhs.Data(i);
			else dict[rhs.Index(i)] = rhs.Data(i);
		var indices = new int[dict.Count];
		var values = new double[dict.Count];
		int j = 0;
		foreach (var kv in dict) {
			indices[j] = kv.Key;
			values[j++] = kv.Value;
		}
		return new MDOMatrix(lhs.Rows, lhs.Cols, indices.Length, 0, indices, values);
	}

	/// <summary>
	/// Collects one merged coefficient matrix per PSD variable and one merged coefficient per
	/// ordinary variable, both sorted by index, then lays the matrices end to end in psdIndices and
	/// psdValues with psdBegins marking where each starts.
	/// </summary>
	public MDOPsdConstr AddRangePsdConstr(MDOPsdExpr expr, double lower, double upper, string name = null) {
		int i = 0, j = 0;
		var dict = new SortedDictionary<int, double>();
		var psddict = new SortedDictionary<int, MDOMatrix>();
		for (i = 0; i < expr.Size; ++i) {
			var coeff = expr.GetCoeff(i);
			var var = expr.GetPsdVar(i);
			// A PSD variable that appears more than once has its coefficient matrices summed with
			// MatAdd.
			if (psddict.ContainsKey(var.Index)) psddict[var.Index] = MatAdd(psddict[var.Index], coeff);
			else psddict[var.Index] = coeff;
		}
		i = 0;
		for (; i < expr.LinExpr.Size; ++i) {
			var coeff = expr.LinExpr.GetCoeff(i);
			var var = expr.LinExpr.GetVar(i);
			if (dict.ContainsKey(var.Index)) dict[var.Index] += coeff;
			else dict[var.Index] = coeff;
		}
		int linNzs = dict.Count;
		int numPsdVars = psddict.Count;
		var linIndices = new int[linNzs];
		var linValues = new double[linNzs];
		var psdVarIndices = new int[numPsdVars];
		var psdBegins = new int[numPsdVars];
		int psdNnz = 0;
		// The total nonzero count is summed first so the flat arrays are allocated once before
		// copying.
		foreach (var matrix in psddict.Values) psdNnz += matrix.Nzs;
		var psdIndices = new int[psdNnz];
		var psdValues = new double[psdNnz];

		i = 0;
		j = 0;
		foreach (var kv in dict) {
			linIndices[i] = kv.Key;
			linValues[i++] = kv.Value;
		}
		i = 0;

		foreach (var kv in psddict) {
			// psdVarIndices receives the PSD variable index of each block, and psdBegins receives
			// that block's offset into psdIndices. Blocks for PSD variable 0 (3 nonzeros) and PSD
			// variable 2 (2 nonzeros) give {0, 2}, {0, 3} and psdNnz 5.
			psdVarIndices[i] = kv.Key;
			psdBegins[i++] = j;
			Array.Copy(kv.Value._indices, 0, psdIndices, j, kv.Value.Nzs);
			Array.Copy(kv.Value._data, 0, psdValues, j, kv.Value.Nzs);
			j += kv.Value.Nzs;
		}

		// The linear constant moves into both bounds: constant 2 with range [0, 10] is stored as
		// [-2, 8].
		lower = BoundAdd(lower, -expr.LinExpr.Constant);
		upper = BoundAdd(upper, -expr.LinExpr.Constant);
		int error = Native.addrangepsdconstr(_cmodel,
			linNzs, psdVarIndices.Length, psdNnz,
			linIndices, linValues, psdVarIndices, psdBegins,
			psdIndices, psdValues, lower, upper, name);
		if (error != 0) throw new MDOException(error);
		// Registers the new row through AddPsdConstr, which appends to all three parallel
		// constraint lists.
		return AddPsdConstr();
	}

	/// <summary>
	/// Adds a single SOS: count 1, a one-element type array and begin offset 0 describe one set
	/// spanning all of vars, with weights passed in the same order.
	/// </summary>
	public MDOSOS AddSOS(MDOVar[] vars, double[] weights, int type) {
		var indices = new int[vars.Length];
		for (int i=0; i<indices.Length; ++i) indices[i] = vars[i].Index;
		int error = Native.addsos(_cmodel, 1, vars.Length, new int[]{type}, new int[]{0}, indices, weights);
		if (error != 0) throw new MDOException(error);
		return AddSOS();
	}

	/// <summary>
	/// Merges repeated variables into sorted index and coefficient arrays, moves the constant into
	/// rhs, and adds one indicator row tied to binVar taking binVal. For x0 + 2 x1 + 3 &lt;= 10 the
	/// stored row is x0 + 2 x1 &lt;= 7.
	/// </summary>
	public MDOGenConstr AddGenConstrIndicator(MDOVar binVar, int binVal, MDOLinExpr expr, char sense, double rhs, string name = null) {
		var dict = new SortedDictionary<int, double>();
		for (int i = 0; i < expr.Size; ++i) {
			int idx = expr.GetVar(i).Index;
			double coeff = expr.GetCoeff(i);
			if (dict.ContainsKey(idx)) dict[idx] += coeff;
			else dict[idx] = coeff;
		}
		var indices = new int[dict.Count];
		var coeffs = new double[dict.Count];
		int j = 0;
		foreach (var kv in dict) {
			indices[j] = kv.Key;
			coeffs[j++] = kv.Value;
		}
		rhs = BoundAdd(rhs, -expr.Constant);
		int error = Native.addgenconstrIndicator(_cmodel, name, binVar.Index, binVal, indices.Length, indices, coeffs, sense, rhs);
		if (error != 0) throw new MDOException(error);
		return AddGenConstr();
	}

	public MDOGenConstr AddGenConstrIndicator(MDOVar binVar, int binVal, MDOTempConstr constr, string name = null) {
		// The linear part is compared against 0 and the overload above moves its constant across.
		if (constr._expr.Size != 0) throw new NotImplementedException("Indicator constraint support only linear form so far");
		return AddGenConstrIndicator(binVar, binVal, constr._expr.LinExpr, constr._sense, 0, name);
	}

	/// <summary>
	/// A negative index marks a wrapper already removed, so a repeated call returns without
	/// touching the native model.
	/// </summary>
	public void Remove(MDOVar var) {
		if (var.Index < 0) return;
		int error = Native.delvars(_cmodel, 1, new int[] { var.Index });
		if (error != 0) throw new MDOException(error);
		// After the native delete, later wrappers shift down one place and are renumbered.
		// Removing index 1 of four variables renumbers old 2 and 3 to 1 and 2, and the removed
		// wrapper becomes -1 - 1 = -2; index 0 becomes -1, so every removed index is negative.
		_vars.RemoveAt(var._index);
		for (int j = var._index; j < _vars.Count; ++j) _vars[j]._index = j;
		var._index = -1 - var._index; // Make index from -1
	}

	/// <summary>
	/// Deletes one linear row; because the quadratic and PSD wrappers at the same position share
	/// that row slot, they are marked removed and dropped along with it.
	/// </summary>
	public void Remove(MDOConstr constr) {
		if (constr.Index < 0) return;
		int error = Native.delconstrs(_cmodel, 1, new int[] { constr.Index });
		if (error != 0) throw new MDOException(error);
		// Refresh all constrs
		_qconstrs[constr.Index]._index = -1 - _qconstrs[constr.Index]._index;
		_psdConstrs[constr.Index]._index = -1 - _psdConstrs[constr.Index]._index;
		_constrs.RemoveAt(constr._index);
		_qconstrs.RemoveAt(constr._index);
		_psdConstrs.RemoveAt(constr._index);
		// Renumbers entries from the removed position onward in all three lists so each index
		// again equals its list position.
		for (int j = constr.Index; j < _constrs.Count; ++j) {
			_constrs[j]._index = j;
			_qconstrs[j]._index = j;
			_psdConstrs[j]._index = j;
		}
		constr._index = -1 - constr._index; // Make index from -1
	}

	/// <summary>
	/// Mirror of Remove(MDOConstr) for a quadratic row: the native delete is delqconstrs, and the
	/// linear and PSD wrappers in the same slot are marked removed and dropped too.
	/// </summary>
	public void Remove(MDOQConstr qconstr) {
		if (qconstr.Index < 0) return;
		int error = Native.delqconstrs(_cmodel, 1, new int[] { qconstr.Index });
		if (error != 0) throw new MDOException(error);
		// Refresh all constrs
		_constrs[qconstr.Index]._index = -1 - _constrs[qconstr.Index]._index;
		_psdConstrs[qconstr.Index]._index = -1 - _psdConstrs[qconstr.Index]._index;
		_qconstrs.RemoveAt(qconstr._index);
		_constrs.RemoveAt(qconstr._index);
		_psdConstrs.RemoveAt(qconstr._index);
		for (int j = qconstr.Index; j < _constrs.Count; ++j) {
			_constrs[j]._index = j;
			_qconstrs[j]._index = j;
			_psdConstrs[j]._index = j;
		}
		qconstr._index = -1 - qconstr._index; // Make index from -1
	}

	/// <summary>
	/// Same delete, renumber and negate sequence as Remove(MDOVar), applied to the SOS list.
	/// </summary>
	public void Remove(MDOSOS sos) {
		if (sos.Index < 0) return;
		int error = Native.delsos(_cmodel, 1, new int[] { sos.Index });
		if (error != 0) throw new MDOException(error);
		_soss.RemoveAt(sos._index);
		for (int j = sos._index; j < _soss.Count; ++j) _soss[j]._index = j;
		sos._index = -1 - sos._index; // Make index from -1
	}

	/// <summary>
	/// Same sequence for general constraints.
	/// </summary>
	public void Remove(MDOGenConstr genconstr) {
		if (genconstr.Index < 0) return;
		int error = Native.delgenconstrs(_cmodel, 1, new int[] { genconstr.Index });
		if (error != 0) throw new MDOException(error);
		_genConstrs.RemoveAt(genconstr._index);
		for (int j = genconstr._index; j < _genConstrs.Count; ++j) _genConstrs[j]._index = j;
		genconstr._index = -1 - genconstr._index; // Make index from -1
	}

	public void ChgCoeff(MDOConstr constr, MDOVar var, double value) {
		ChgCoeffs(new MDOConstr[] { constr }, new MDOVar[] { var }, new double[] { value });
	}

	/// <summary>
	/// Sends parallel constraint, variable and value triples in one call; the count comes from
	/// constrs.Length, so vars and values need at least that many entries. Setting row 2, column 5
	/// to 1.5 passes {2}, {5}, {1.5}.
	/// </summary>
	public void ChgCoeffs(MDOConstr[] constrs, MDOVar[] vars, double[] values) {
		var constrIndices = new int[constrs.Length];
		var varIndices = new int[constrs.Length];
		for (int j = 0; j < constrIndices.Length; ++j) {
			constrIndices[j] = constrs[j].Index;
			varIndices[j] = vars[j].Index;
		}
		int error = Native.chgcoeffs(_cmodel, constrIndices.Length, constrIndices, varIndices, values);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Maps the index found by name to its wrapper; a negative index yields null.
	/// </summary>
	public MDOVar GetVarByName(string name) {
		var pindex = new Native.IntArray(1);
		try {
			Native.getvarbyname(_cmodel, name, pindex.AsPtr(0));
			return pindex.Read(0) >= 0 ? _vars[pindex.Read(0)] : null;
		} finally {
			pindex.Dispose();
		}
	}

	/// <summary>
	/// Returns a snapshot array; later adds and removes do not change it, but its wrappers are the
	/// same objects whose indices Remove updates.
	/// </summary>
	public MDOVar[] GetVars() {
		return _vars.ToArray();
	}

	/// <summary>
	/// Reads a column in two native calls: the first passes null buffers to learn the nonzero
	/// count, the second fills buffers of that size. Each returned row index is mapped back through
	/// _constrs, so the lists must be in step with the native model.
	/// </summary>
	public MDOColumn GetCol(MDOVar var) {
		var col = new MDOColumn();
		var size = new Native.IntArray(1);
		int colsize = 0;
		try {
			int error = Native.getvars(_cmodel, size.AsPtr(0), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, var.Index, 1);
			if (error != 0) throw new MDOException(error);
			colsize = size.Read(0);
		} finally {
			size.Dispose();
		}
		// New one-element buffers are needed because the first ones were released in the finally
		// block above.
		size = new Native.IntArray(1);
		var beg = new Native.IntArray(1);
		var ind = new Native.IntArray(colsize);
		var val = new Native.DoubleArray(colsize);
		try {
			int error = Native.getvars(_cmodel, size.AsPtr(0), beg.AsPtr(0), ind.AsPtr(0), val.AsPtr(0), var.Index, 1);
			if (error != 0) throw new MDOException(error);
			for (int i = 0; i < colsize; ++i) {
				col.AddTerm(val.Read(i), _constrs[ind.Read(i)]);
			}
			return col;
		} finally {
			size.Dispose();
			beg.Dispose();
			ind.Dispose();
			val.Dispose();
		}
	}

	public MDOConstr GetConstrByName(string name) {
		var pindex = new Native.IntArray(1);
		try {
			Native.getconstrbyname(_cmodel, name, pindex.AsPtr(0));
			return pindex.Read(0) >= 0 ? _constrs[pindex.Read(0)] : null;
		} finally {
			pindex.Dispose();
		}
	}

	public MDOQConstr GetQConstrByName(string name) {
		var pindex = new Native.IntArray(1);
		try {
			Native.getqconstrbyname(_cmodel, name, pindex.AsPtr(0));
			return pindex.Read(0) >= 0 ? _qconstrs[pindex.Read(0)] : null;
		} finally {
			pindex.Dispose();
		}
	}

	public MDOConstr[] GetConstrs() {
		return _constrs.ToArray();
	}

	public MDOQConstr[] GetQConstrs() {
		return _qconstrs.ToArray();
	}

	/// <summary>
	/// Same two-call pattern as GetCol for one linear row, mapping each column index to its
	/// variable wrapper.
	/// </summary>
	public MDOLinExpr GetRow(MDOConstr constr) {
		var row = new MDOLinExpr();
		var size = new Native.IntArray(1);
		int rowsize = 0;
		try {
			int error = Native.getconstrs(_cmodel, size.AsPtr(0), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, constr.Index, 1);
			if (error != 0) throw new MDOException(error);
			rowsize = size.Read(0);
		} finally {
			size.Dispose();
		}
		size = new Native.IntArray(1);
		var beg = new Native.IntArray(1);
		var ind = new Native.IntArray(rowsize);
		var val = new Native.DoubleArray(rowsize);
		try {
			int error = Native.getconstrs(_cmodel, size.AsPtr(0), beg.AsPtr(0), ind.AsPtr(0), val.AsPtr(0), constr.Index, 1);
			if (error != 0) throw new MDOException(error);
			for (int i = 0; i < rowsize; ++i) {
				row.AddTerm(val.Read(i), _vars[ind.Read(i)]);
			}
			return row;
		} finally {
			size.Dispose();
			beg.Dispose();
			ind.Dispose();
			val.Dispose();
		}
	}

	/// <summary>
	/// Two-call read of a quadratic row: the first call fetches only the linear and quadratic term
	/// counts, the second fills the linear index and value arrays and the row, column and value
	/// arrays of the quadratic part.
	/// </summary>
	public MDOQuadExpr GetQCRow(MDOQConstr qconstr) {
		var qc = new MDOQuadExpr();
		var lsize = new Native.IntArray(1);
		var qsize = new Native.IntArray(1);
		int clsize, cqsize;
		try {
			int error = Native.getqconstr(_cmodel, qconstr.Index, lsize.AsPtr(0), IntPtr.Zero, IntPtr.Zero, qsize.AsPtr(0), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			if (error != 0) throw new MDOException(error);
			clsize = lsize.Read(0);
			cqsize = qsize.Read(0);
		} finally {
			lsize.Dispose();
			qsize.Dispose();
		}
		lsize = new Native.IntArray(1);
		qsize = new Native.IntArray(1);
		var ind = new Native.IntArray(clsize);
		var val = new Native.DoubleArray(clsize);
		var rind = new Native.IntArray(cqsize);
		var cind = new Native.IntArray(cqsize);
		var qval = new Native.DoubleArray(cqsize);
		try {
			int error = Native.getqconstr(_cmodel, qconstr.Index, lsize.AsPtr(0), ind.AsPtr(0), val.AsPtr(0), qsize.AsPtr(0), rind.AsPtr(0), cind.AsPtr(0), qval.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			for (int i = 0; i < clsize; ++i) {
				qc.AddTerm(val.Read(i), _vars[ind.Read(i)]);
			}
			for (int i = 0; i < cqsize; ++i) {
				// Quadratic terms are added after the linear ones, each pair of indices mapped to
				// variable wrappers.
				qc.AddTerm(qval.Read(i), _vars[rind.Read(i)], _vars[cind.Read(i)]);
			}
			return qc;
		} finally {
			lsize.Dispose();
			qsize.Dispose();
			ind.Dispose();
			val.Dispose();
			cind.Dispose();
			rind.Dispose();
			qval.Dispose();
		}
	}

	/// <summary>
	/// Two-call read of one SOS: the first learns its member count, the second reads type, member
	/// indices and weights into a Value object.
	/// </summary>
	public MDOSOS.Value GetSOS(MDOSOS sos) {
		var val = new MDOSOS.Value();
		var size = new Native.IntArray(1);
		int arysize = 0;
		try {
			int error = Native.getsos(_cmodel, size.AsPtr(0), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, sos.Index, 1);
			if (error != 0) throw new MDOException(error);
			arysize = size.Read(0);
		} finally {
			size.Dispose();
		}
		size = new Native.IntArray(1);
		var type = new Native.IntArray(1);
		var beg = new Native.IntArray(1);
		var ind = new Native.IntArray(arysize);
		var wt = new Native.DoubleArray(arysize);
		try {
			int error = Native.getsos(_cmodel, size.AsPtr(0), type.AsPtr(0), beg.AsPtr(0), ind.AsPtr(0), wt.AsPtr(0), sos.Index, 1);
			if (error != 0) throw new MDOException(error);
			val._type = type.Read(0);
			val._vars = new MDOVar[arysize];
			val._weights = new double[arysize];
			for (int i = 0; i < arysize; ++i) {
				val._vars[i] = _vars[ind.Read(i)];
				val._weights[i] = wt.Read(i);
			}
			return val;
		} finally {
			size.Dispose();
			type.Dispose();
			beg.Dispose();
			ind.Dispose();
			wt.Dispose();
		}
	}

	public MDOSOS[] GetSOSs() {
		return _soss.ToArray();
	}

	/// <summary>
	/// Two-call read of an indicator row; the first call, with null term buffers, already yields
	/// the binary variable, its trigger value and the term count, and the second reads
	/// coefficients, sense and right-hand side.
	/// </summary>
	public MDOGenConstr.Indicator GetGenConstrIndicator(MDOGenConstr genconstr) {
		var val = new MDOGenConstr.Indicator();
		var size = new Native.IntArray(1);
		var var = new Native.IntArray(1);
		var value = new Native.IntArray(1);
		var sense = new Native.CharArray(1);
		var rhs = new Native.DoubleArray(1);
		int arysize = 0;
		try {
			int error = Native.getgenconstrIndicator(_cmodel, genconstr.Index, var.AsPtr(0), value.AsPtr(0), size.AsPtr(0), IntPtr.Zero, IntPtr.Zero, sense.AsPtr(0), rhs.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			arysize = size.Read(0);
			val._binVar = _vars[var.Read(0)];
			val._binVal = value.Read(0);
		} finally {
			size.Dispose();
			var.Dispose();
			value.Dispose();
			sense.Dispose();
			rhs.Dispose();
		}
		size = new Native.IntArray(1);
		var = new Native.IntArray(1);
		value = new Native.IntArray(1);
		var ind = new Native.IntArray(arysize);
		var coeff = new Native.DoubleArray(arysize);
		sense = new Native.CharArray(1);
		rhs = new Native.DoubleArray(1);
		try {
			int error = Native.getgenconstrIndicator(_cmodel, genconstr.Index, var.AsPtr(0), value.AsPtr(0), size.AsPtr(0), ind.AsPtr(0), coeff.AsPtr(0), sense.AsPtr(0), rhs.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			// The right-hand side comes back as stored, so a constant moved into it by
			// AddGenConstrIndicator is not split out again.
			val._rhs = rhs.Read(0);
			val._sense = sense.Read(0);
			var expr = new MDOLinExpr();
			for (int i = 0; i < arysize; ++i) {
				expr.AddTerm(coeff.Read(i), _vars[ind.Read(i)]);
			}
			val._expr = expr;
			return val;
		} finally {
			size.Dispose();
			var.Dispose();
			value.Dispose();
			ind.Dispose();
			coeff.Dispose();
			sense.Dispose();
			rhs.Dispose();
		}
	}

	/// <summary>
	/// These getters return snapshot arrays of the wrapper lists.
	/// </summary>
	public MDOGenConstr[] GetGenConstrs() {
		return _genConstrs.ToArray();
	}

	public MDOPsdVar[] GetPsdVars() {
		return _psdVars.ToArray();
	}

	public MDOPsdConstr[] GetPsdConstrs() {
		return _psdConstrs.ToArray();
	}

	/// <summary>
	/// Changes direction only when sense is MDO.MINIMIZE or MDO.MAXIMIZE; any other value leaves
	/// ModelSense as it was.
	/// </summary>
	public void SetObjective(MDOExpr expr, int sense) {
		if (sense == MDO.MINIMIZE || sense == MDO.MAXIMIZE) {
			Set(MDO.IntAttr.ModelSense, sense);
		}
		SetObjective(expr);
	}

	/// <summary>
	/// Replaces the whole objective. A PSD expression clears the quadratic and linear parts through
	/// the non-PSD path, installs its linear part, then writes PsdObj on every PSD variable.
	/// Otherwise the native quadratic part is deleted, any new quadratic terms are added, every
	/// variable's Obj is zeroed, the new linear coefficients are accumulated and ObjConst is set.
	/// </summary>
	public void SetObjective(MDOExpr expr) {
		if (expr is MDOPsdExpr) {
			var psdExpr = expr as MDOPsdExpr;
			SetObjective(new MDOQuadExpr()); // To reset the objective.
			SetObjective(psdExpr.LinExpr);

			// Coefficients for the same PSD variable are summed with MatAdd, keyed by PSD variable
			// index.
			var dict = new Dictionary<int, MDOMatrix>();
			for (int i = 0; i < psdExpr.Size; ++i) {
				MDOPsdVar var = psdExpr.GetPsdVar(i);
				MDOMatrix coeff = psdExpr.GetCoeff(i);
				if (dict.ContainsKey(var.Index)) dict[var.Index] = MatAdd(dict[var.Index], coeff); else dict[var.Index] = coeff;
			}
			// Every PSD variable is written, a dim-by-dim zero matrix for those absent from the
			// expression, so blocks left from an earlier PSD objective are cleared.
			for (int i = 0; i < _psdVars.Count; ++i) {
				if (dict.ContainsKey(i)) _psdVars[i].Set(MDO.MatAttr.PsdObj, dict[i]);
				else {
					int dim = _psdVars[i].Get(MDO.IntAttr.Dim);
					_psdVars[i].Set(MDO.MatAttr.PsdObj, MDOMatrix.Zero(dim, dim));
				}
			}
			return;
		} else {
			MDOLinExpr lexpr;
			if (expr is MDOQuadExpr) {
				var qexpr = expr as MDOQuadExpr;
				lexpr = qexpr.LinExpr;
				// Remove original quadratic term
				int error = Native.delq(_cmodel);
				if (error != 0) throw new MDOException(error);
				// Add new quadratic term
				var q1 = new int[qexpr.Size];
				// Quadratic terms are sent as they appear, without merging duplicates or ordering
				// the two indices as AddQConstr does.
				var q2 = new int[qexpr.Size];
				double[] val = new double[qexpr.Size];
				for (int i = 0; i < qexpr.Size; ++i) {
					q1[i] = qexpr.GetVar1(i).Index;
					q2[i] = qexpr.GetVar2(i).Index;
					val[i] = qexpr.GetCoeff(i);
				}
				error = Native.addqpterms(_cmodel, qexpr.Size, q1, q2, val);
				if (error != 0) throw new MDOException(error);
			} else {
				int error = Native.delq(_cmodel);
				if (error != 0) throw new MDOException(error);
				// Any other MDOExpr type fails this cast with InvalidCastException after the
				// quadratic part has already been deleted.
				lexpr = (MDOLinExpr)expr;
			}
			// Remove original linear objective
			for (int i = 0; i < _vars.Count; ++i) _vars[i].Set(MDO.DoubleAttr.Obj, 0);
			// Add new linear objective
			for (int i = 0; i < lexpr.Size; ++i) {
				// Each coefficient adds to the variable's current Obj, which was just zeroed, so a
				// repeated variable accumulates: x + 2x gives Obj 3 for x.
				double coeff = lexpr.GetCoeff(i);
				var var = lexpr.GetVar(i);
				double origCoeff = var.Get(MDO.DoubleAttr.Obj);
				var.Set(MDO.DoubleAttr.Obj, origCoeff + coeff);
			}
			// Add constant term
			Set(MDO.DoubleAttr.ObjConst, lexpr.Constant);
		}
	}

	/// <summary>
	/// Sets objective number index with its priority, weight and tolerances, passing the linear
	/// terms as they appear together with the expression constant.
	/// </summary>
	public void SetObjectiveN(MDOLinExpr expr, int index, int priority, double weight, double abstol, double reltol, string name = null) {
		var ind = new int[expr.Size];
		var val = new double[expr.Size];
		for (int i=0; i<expr.Size; ++i) {
			ind[i] = expr.GetVar(i).Index;
			val[i] = expr.GetCoeff(i);
		}
		int error = Native.setobjectiven(_cmodel, index, priority, weight, abstol, reltol, name, expr.Constant, expr.Size, ind, val);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Rebuilds the objective from the native model: quadratic terms from getq, whose second call
	/// is skipped when there are none, then one linear term per variable with nonzero Obj, then
	/// ObjConst.
	/// </summary>
	public MDOExpr GetObjective() {
		int qsize;
		var expr = new MDOQuadExpr();
		var size = new Native.IntArray(1);
		try {
			int error = Native.getq(_cmodel, size.AsPtr(0), IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
			if (error != 0) throw new MDOException(error);
			qsize = size.Read(0);
		} finally {
			size.Dispose();
		}
		if (qsize > 0) {
			size = new Native.IntArray(1);
			var var1 = new Native.IntArray(qsize);
			var var2 = new Native.IntArray(qsize);
			var val = new Native.DoubleArray(qsize);
			try {
				int error = Native.getq(_cmodel, size.AsPtr(0), var1.AsPtr(0), var2.AsPtr(0), val.AsPtr(0));
				if (error != 0) throw new MDOException(error);
				for (int i = 0; i < qsize; ++i) {
					expr.AddTerm(val.Read(i), _vars[var1.Read(i)], _vars[var2.Read(i)]);
				}
			} finally {
				size.Dispose();
				var1.Dispose();
				var2.Dispose();
				val.Dispose();
			}
		}
		// Linear coefficients are read one variable at a time through each wrapper, and a zero
		// coefficient produces no term.
		for (int i = 0; i < _vars.Count; ++i) {
			double val = _vars[i].Get(MDO.DoubleAttr.Obj);
			if (val != 0) {
				expr.AddTerm(val, _vars[i]);
			}
		}
		expr.AddConstant(Get(MDO.DoubleAttr.ObjConst));
		// Returns the quadratic expression only when it has quadratic terms, otherwise its linear
		// part, so callers can test the result's type.
		return expr.Size > 0 ? (MDOExpr)expr : (MDOExpr)expr.LinExpr;
	}

	/// <summary>
	/// Reads a file into the existing native model; only the constructors call Populate, so the
	/// wrapper lists are not rebuilt here.
	/// </summary>
	public void Read(string filename) {
		int error = Native.read(_cmodel, filename);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Write, Optimize, ComputeIIS and Reset each forward one native call and turn a nonzero code
	/// into MDOException.
	/// </summary>
	public void Write(string filename) {
		int error = Native.write(_cmodel, filename);
		if (error != 0) throw new MDOException(error);
	}

	public void Optimize() {
		int error = Native.optimize(_cmodel);
		if (error != 0) throw new MDOException(error);
	}

	public void ComputeIIS() {
		int error = Native.computeIIS(_cmodel);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Builds full-length penalty arrays indexed by native position, MDO.INFINITY for every entry
	/// not listed, then overwrites the listed variables and constraints. With 4 variables, vars =
	/// {x2} and lbpen = {1.5}, varlb becomes {INF, INF, 1.5, INF}.
	/// </summary>
	public double FeasRelax(int relaxobjtype, bool minrelax, MDOVar[] vars, double[] lbpen, double[] ubpen, MDOConstr[] constrs, double[] rhspen) {
		var penval = new Native.DoubleArray(1);
		try {
			int numVars = Get(MDO.IntAttr.NumVars);
			int numConstrs = Get(MDO.IntAttr.NumConstrs);
			var varlb = new double[numVars];
			var varub = new double[numVars];
			var constrrhs = new double[numConstrs];
			for (int i = 0; i < varlb.Length; ++i) varlb[i] = MDO.INFINITY;
			for (int i = 0; i < varub.Length; ++i) varub[i] = MDO.INFINITY;
			for (int i = 0; i < constrrhs.Length; ++i) constrrhs[i] = MDO.INFINITY;
			for (int i = 0; i < vars.Length; ++i) {
				varlb[vars[i].Index] = lbpen[i];
				varub[vars[i].Index] = ubpen[i];
			}
			for (int i = 0; i < constrs.Length; ++i) {
				constrrhs[constrs[i].Index] = rhspen[i];
			}
			int error = Native.feasrelax(_cmodel, relaxobjtype, minrelax ? 1 : 0, varlb, varub, constrrhs, penval.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			// The native penalty value is returned only when minrelax is true; otherwise the
			// result is 0.
			return minrelax ? penval.Read(0) : 0;
		} finally {
			penval.Dispose();
		}
	}

	public double FeasRelax(int relaxobjtype, bool minrelax, bool vrelax, bool crelax) {
		var penval = new Native.DoubleArray(1);
		try {
			int numVars = Get(MDO.IntAttr.NumVars);
			int numConstrs = Get(MDO.IntAttr.NumConstrs);
			// Each array is sized to the larger of the two counts so it can serve both variables
			// and constraints. With 5 variables and 3 constraints both have length 5. vrelax and
			// crelax choose per group between unit penalties and MDO.INFINITY.
			int numVarConstrs = numVars > numConstrs ? numVars : numConstrs;
			var unitPenalties = new double[numVarConstrs];
			var infinitePenalties = new double[numVarConstrs];
			for (int i = 0; i < unitPenalties.Length; ++i) unitPenalties[i] = 1;
			for (int i = 0; i < infinitePenalties.Length; ++i) infinitePenalties[i] = MDO.INFINITY;
			// When vrelax is set, one array instance serves both lower- and upper-bound penalties,
			// so both bounds of every variable get unit penalty.
			int error = Native.feasrelax(_cmodel, relaxobjtype, minrelax ? 1 : 0, vrelax ? unitPenalties : infinitePenalties, vrelax ? unitPenalties : infinitePenalties, crelax ? unitPenalties : infinitePenalties, penval.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return minrelax ? penval.Read(0) : 0;
		} finally {
			penval.Dispose();
		}
	}

	public void Reset(int clearall) {
		int error = Native.reset(_cmodel, clearall);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Installs or clears the callback; the lambda reads _cb when native code calls it, and a null
	/// callback registers a null delegate.
	/// </summary>
	public void SetCallback(MDOCallback callback) {
		_cb = callback;
		if (_cb == null) _callbackfn = null;
		else _callbackfn = (IntPtr model, IntPtr cbdata, int where, IntPtr userdata) => {
			return _cb.Call(model, cbdata, where);
		};
		int error = Native.setcallbackfunc(_cmodel, _callbackfn, IntPtr.Zero);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Parameter getters use a one-slot native buffer released in the finally block, looking the
	/// parameter up by the name MDO.NameToString gives for the enum value.
	/// </summary>
	public int Get(MDO.IntParam param) {
		var val = new Native.IntArray(1);
		try {
			int error = Native.getintparam(_cenv, MDO.NameToString(param), val.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return val.Read(0);
		} finally {
			val.Dispose();
		}
	}

	public double Get(MDO.DoubleParam param) {
		var val = new Native.DoubleArray(1);
		try {
			int error = Native.getdblparam(_cenv, MDO.NameToString(param), val.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return val.Read(0);
		} finally {
			val.Dispose();
		}
	}
	public string Get(MDO.StringParam param) {
		// The native call writes into a buffer of MAX_NAMELEN (255) characters.
		var val = new Native.StringArray(MDO.MAX_NAMELEN, 1);
		try {
			int error = Native.getstrparam(_cenv, MDO.NameToString(param), val.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return val.Read(0);
		} finally {
			val.Dispose();
		}
	}

	/// <summary>
	/// Parameter setters write through _cenv and throw MDOException on a nonzero code.
	/// </summary>
	public void Set(MDO.IntParam param, int value) {
		int error = Native.setintparam(_cenv, MDO.NameToString(param), value);
		if (error != 0) throw new MDOException(error);
	}
	public void Set(MDO.DoubleParam param, double value) {
		int error = Native.setdblparam(_cenv, MDO.NameToString(param), value);
		if (error != 0) throw new MDOException(error);
	}
	public void Set(MDO.StringParam param, string value) {
		int error = Native.setstrparam(_cenv, MDO.NameToString(param), value);
		if (error != 0) throw new MDOException(error);
	}

	/// <summary>
	/// Model-level attribute getters follow the same one-slot buffer pattern but query _cmodel.
	/// </summary>
	public int Get(MDO.IntAttr attr) {
		var val = new Native.IntArray(1);
		try {
			int error = Native.getintattr(_cmodel, MDO.NameToString(attr), val.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return val.Read(0);
		} finally {
			val.Dispose();
		}
	}

	/// <summary>
	/// Per-element access creates a new accessor per call; overloads without start and len cover
	/// the whole array, and the 2-D and 3-D forms return arrays shaped like the input.
	/// </summary>
	public int[] Get(MDO.IntAttr attr, MDOVar[] vars, int start, int len) => new IntAttrAccessor(_cmodel).Get(attr, vars, start, len);
	public int[] Get(MDO.IntAttr attr, MDOVar[] vars) => new IntAttrAccessor(_cmodel).Get(attr, vars, 0, vars.Length);
	public int[,] Get(MDO.IntAttr attr, MDOVar[,] vars) => new IntAttrAccessor(_cmodel).Get(attr, vars);
	public int[,,] Get(MDO.IntAttr attr, MDOVar[,,] vars) => new IntAttrAccessor(_cmodel).Get(attr, vars);
	public int[] Get(MDO.IntAttr attr, MDOConstr[] constrs, int start, int len) => new IntAttrAccessor(_cmodel).Get(attr, constrs, start, len);
	public int[] Get(MDO.IntAttr attr, MDOConstr[] constrs) => new IntAttrAccessor(_cmodel).Get(attr, constrs, 0, constrs.Length);
	public int[,] Get(MDO.IntAttr attr, MDOConstr[,] constrs) => new IntAttrAccessor(_cmodel).Get(attr, constrs);
	public int[,,] Get(MDO.IntAttr attr, MDOConstr[,,] constrs) => new IntAttrAccessor(_cmodel).Get(attr, constrs);

	public double Get(MDO.DoubleAttr attr) {
		var val = new Native.DoubleArray(1);
		try {
			int error = Native.getdblattr(_cmodel, MDO.NameToString(attr), val.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return val.Read(0);
		} finally {
			val.Dispose();
		}
	}

	public double[] Get(MDO.DoubleAttr attr, MDOVar[] vars, int start, int len) => new DoubleAttrAccessor(_cmodel).Get(attr, vars, start, len);
	public double[] Get(MDO.DoubleAttr attr, MDOVar[] vars) => new DoubleAttrAccessor(_cmodel).Get(attr, vars, 0, vars.Length);
	public double[,] Get(MDO.DoubleAttr attr, MDOVar[,] vars) => new DoubleAttrAccessor(_cmodel).Get(attr, vars);
	public double[,,] Get(MDO.DoubleAttr attr, MDOVar[,,] vars) => new DoubleAttrAccessor(_cmodel).Get(attr, vars);
	public double[] Get(MDO.DoubleAttr attr, MDOConstr[] constrs, int start, int len) => new DoubleAttrAccessor(_cmodel).Get(attr, constrs, start, len);
	public double[] Get(MDO.DoubleAttr attr, MDOConstr[] constrs) => new DoubleAttrAccessor(_cmodel).Get(attr, constrs, 0, constrs.Length);
	public double[,] Get(MDO.DoubleAttr attr, MDOConstr[,] constrs) => new DoubleAttrAccessor(_cmodel).Get(attr, constrs);
	public double[,,] Get(MDO.DoubleAttr attr, MDOConstr[,,] constrs) => new DoubleAttrAccessor(_cmodel).Get(attr, constrs);
	public double[] Get(MDO.DoubleAttr attr, MDOQConstr[] qconstrs, int start, int len) => new DoubleAttrAccessor(_cmodel).Get(attr, qconstrs, start, len);
	public double[] Get(MDO.DoubleAttr attr, MDOQConstr[] qconstrs) => new DoubleAttrAccessor(_cmodel).Get(attr, qconstrs, 0, qconstrs.Length);
	public double[,] Get(MDO.DoubleAttr attr, MDOQConstr[,] qconstrs) => new DoubleAttrAccessor(_cmodel).Get(attr, qconstrs);
	public double[,,] Get(MDO.DoubleAttr attr, MDOQConstr[,,] qconstrs) => new DoubleAttrAccessor(_cmodel).Get(attr, qconstrs);

	/// <summary>
	/// Char attributes have only these list forms over variables and constraints, with no scalar
	/// model-level getter here.
	/// </summary>
	public char[] Get(MDO.CharAttr attr, MDOVar[] vars, int start, int len) => new CharAttrAccessor(_cmodel).Get(attr, vars, start, len);
	public char[] Get(MDO.CharAttr attr, MDOVar[] vars) => new CharAttrAccessor(_cmodel).Get(attr, vars, 0, vars.Length);
	public char[,] Get(MDO.CharAttr attr, MDOVar[,] vars) => new CharAttrAccessor(_cmodel).Get(attr, vars);
	public char[,,] Get(MDO.CharAttr attr, MDOVar[,,] vars) => new CharAttrAccessor(_cmodel).Get(attr, vars);
	public char[] Get(MDO.CharAttr attr, MDOConstr[] constrs, int start, int len) => new CharAttrAccessor(_cmodel).Get(attr, constrs, start, len);
	public char[] Get(MDO.CharAttr attr, MDOConstr[] constrs) => new CharAttrAccessor(_cmodel).Get(attr, constrs, 0, constrs.Length);
	public char[,] Get(MDO.CharAttr attr, MDOConstr[,] constrs) => new CharAttrAccessor(_cmodel).Get(attr, constrs);
	public char[,,] Get(MDO.CharAttr attr, MDOConstr[,,] constrs) => new CharAttrAccessor(_cmodel).Get(attr, constrs);

	/// <summary>
	/// Unlike Get(MDO.StringParam), which allocates a MAX_NAMELEN buffer, this reads through a
	/// one-slot StringPtrArray.
	/// </summary>
	public string Get(MDO.StringAttr attr) {
		var val = new Native.StringPtrArray(1);
		try {
			int error = Native.getstrattr(_cmodel, MDO.NameToString(attr), val.AsPtr(0));
			if (error != 0) throw new MDOException(error);
			return val.Read(0);
		} finally {
			val.Dispose();
		}
	}
	public string[] Get(MDO.StringAttr attr, MDOVar[] vars, int start, int len) => new StringAttrAccessor(_cmodel).Get(attr, vars, start, len);
	public string[] Get(MDO.StringAttr attr, MDOVar[] vars) => new StringAttrAccessor(_cmodel).Get(attr, vars, 0, vars.Length);
	public string[,] Get(MDO.StringAttr attr, MDOVar[,] vars) => new StringAttrAccessor(_cmodel).Get(attr, vars);
	public string[,,] Get(MDO.StringAttr attr, MDOVar[,,] vars) => new StringAttrAccessor(_cmodel).Get(attr, vars);
	public string[] Get(MDO.StringAttr attr, MDOConstr[] constrs, int start, int len) => new StringAttrAccessor(_cmodel).Get(attr, constrs, start, len);
	public string[] Get(MDO.StringAttr attr, MDOConstr[] constrs) => new StringAttrAccessor(_cmodel).Get(attr, constrs, 0, constrs.Length);
	public string[,] Get(MDO.StringAttr attr, MDOConstr[,] constrs) => new StringAttrAccessor(_cmodel).Get(attr, constrs);
	public string[,,] Get(MDO.StringAttr attr, MDOConstr[,,] constrs) => new StringAttrAccessor(_cmodel).Get(attr, constrs);
	public string[] Get(MDO.StringAttr attr, MDOQConstr[] qconstrs, int start, int len) => new StringAttrAccessor(_cmodel).Get(attr, qconstrs, start, len);
	public string[] Get(MDO.StringAttr attr, MDOQConstr[] qconstrs) => new StringAttrAccessor(_cmodel).Get(attr, qconstrs, 0, qconstrs.Length);
	public string[,] Get(MDO.StringAttr attr, MDOQConstr[,] qconstrs) => new StringAttrAccessor(_cmodel).Get(attr, qconstrs);
	public string[,,] Get(MDO.StringAttr attr, MDOQConstr[,,] qconstrs) => new StringAttrAccessor(_cmodel).Get(attr, qconstrs);
	
	public void Set(MDO.IntAttr attr, int value) {
		int error = Native.setintattr(_cmodel, MDO.NameToString(attr), value);
		if (error != 0) throw new MDOException(error);
	}
	/// <summary>
	/// Multi-dimensional Set overloads pass vars.Length as len, so every element is written; value
	/// must have the same shape since both arrays are walked in the same order.
	/// </summary>
	public void Set(MDO.IntAttr attr, MDOVar[] vars, int[] value, int start, int len) => new IntAttrAccessor(_cmodel).Set(attr, vars, start, len, value);
	public void Set(MDO.IntAttr attr, MDOVar[] vars, int[] value) => new IntAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.IntAttr attr, MDOVar[,] vars, int[,] value) => new IntAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.IntAttr attr, MDOVar[,,] vars, int[,,] value) => new IntAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.IntAttr attr, MDOConstr[] constrs, int[] value, int start, int len) => new IntAttrAccessor(_cmodel).Set(attr, constrs, start, len, value);
	public void Set(MDO.IntAttr attr, MDOConstr[] constrs, int[] value) => new IntAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.IntAttr attr, MDOConstr[,] constrs, int[,] value) => new IntAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.IntAttr attr, MDOConstr[,,] constrs, int[,,] value) => new IntAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);

	public void Set(MDO.DoubleAttr attr, double value) {
		int error = Native.setdblattr(_cmodel, MDO.NameToString(attr), value);
		if (error != 0) throw new MDOException(error);
	}
	public void Set(MDO.DoubleAttr attr, MDOVar[] vars, double[] value, int start, int len) => new DoubleAttrAccessor(_cmodel).Set(attr, vars, start, len, value);
	public void Set(MDO.DoubleAttr attr, MDOVar[] vars, double[] value) => new DoubleAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOVar[,] vars, double[,] value) => new DoubleAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOVar[,,] vars, double[,,] value) => new DoubleAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOConstr[] constrs, double[] value, int start, int len) => new DoubleAttrAccessor(_cmodel).Set(attr, constrs, start, len, value);
	public void Set(MDO.DoubleAttr attr, MDOConstr[] constrs, double[] value) => new DoubleAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOConstr[,] constrs, double[,] value) => new DoubleAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOConstr[,,] constrs, double[,,] value) => new DoubleAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOQConstr[] qconstrs, double[] value, int start, int len) => new DoubleAttrAccessor(_cmodel).Set(attr, qconstrs, start, len, value);
	public void Set(MDO.DoubleAttr attr, MDOQConstr[] qconstrs, double[] value) => new DoubleAttrAccessor(_cmodel).Set(attr, qconstrs, 0, qconstrs.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOQConstr[,] qconstrs, double[,] value) => new DoubleAttrAccessor(_cmodel).Set(attr, qconstrs, 0, qconstrs.Length, value);
	public void Set(MDO.DoubleAttr attr, MDOQConstr[,,] qconstrs, double[,,] value) => new DoubleAttrAccessor(_cmodel).Set(attr, qconstrs, 0, qconstrs.Length, value);

	public void Set(MDO.CharAttr attr, MDOVar[] vars, char[] value, int start, int len) => new CharAttrAccessor(_cmodel).Set(attr, vars, start, len, value);
	public void Set(MDO.CharAttr attr, MDOVar[] vars, char[] value) => new CharAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.CharAttr attr, MDOVar[,] vars, char[,] value) => new CharAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.CharAttr attr, MDOVar[,,] vars, char[,,] value) => new CharAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.CharAttr attr, MDOConstr[] constrs, char[] value, int start, int len) => new CharAttrAccessor(_cmodel).Set(attr, constrs, start, len, value);
	public void Set(MDO.CharAttr attr, MDOConstr[] constrs, char[] value) => new CharAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.CharAttr attr, MDOConstr[,] constrs, char[,] value) => new CharAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.CharAttr attr, MDOConstr[,,] constrs, char[,,] value) => new CharAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);

	public void Set(MDO.StringAttr attr, string value) {
		int error = Native.setstrattr(_cmodel, MDO.NameToString(attr), value);
		if (error != 0) throw new MDOException(error);
	}
	public void Set(MDO.StringAttr attr, MDOVar[] vars, string[] value, int start, int len) => new StringAttrAccessor(_cmodel).Set(attr, vars, start, len, value);
	public void Set(MDO.StringAttr attr, MDOVar[] vars, string[] value) => new StringAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.StringAttr attr, MDOVar[,] vars, string[,] value) => new StringAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.StringAttr attr, MDOVar[,,] vars, string[,,] value) => new StringAttrAccessor(_cmodel).Set(attr, vars, 0, vars.Length, value);
	public void Set(MDO.StringAttr attr, MDOConstr[] constrs, string[] value, int start, int len) => new StringAttrAccessor(_cmodel).Set(attr, constrs, start, len, value);
	public void Set(MDO.StringAttr attr, MDOConstr[] constrs, string[] value) => new StringAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.StringAttr attr, MDOConstr[,] constrs, string[,] value) => new StringAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.StringAttr attr, MDOConstr[,,] constrs, string[,,] value) => new StringAttrAccessor(_cmodel).Set(attr, constrs, 0, constrs.Length, value);
	public void Set(MDO.StringAttr attr, MDOQConstr[] qconstrs, string[] value, int start, int len) => new StringAttrAccessor(_cmodel).Set(attr, qconstrs, start, len, value);
	public void Set(MDO.StringAttr attr, MDOQConstr[] qconstrs, string[] value) => new StringAttrAccessor(_cmodel).Set(attr, qconstrs, 0, qconstrs.Length, value);
	public void Set(MDO.StringAttr attr, MDOQConstr[,] qconstrs, string[,] value) => new StringAttrAccessor(_cmodel).Set(attr, qconstrs, 0, qconstrs.Length, value);
	public void Set(MDO.StringAttr attr, MDOQConstr[,,] qconstrs, string[,,] value) => new StringAttrAccessor(_cmodel).Set(attr, qconstrs, 0, qconstrs.Length, value);

	/// <summary>
	/// Subclasses supply the native buffer type and the native list get and set calls, while this
	/// class turns wrapper arrays of any rank into index lists and copies values in and out. Get
	/// calls Allocate before NativeGet, an order CharAttrAccessor depends on.
	/// </summary>
	internal abstract class AttrAccessor<T>  {
		protected IntPtr _model;
		protected abstract Native.NativeArray<T> Allocate(int n);
		protected abstract int NativeGet(IntPtr model, string name, int[] indices, IntPtr mem);
		protected abstract int NativeSet(IntPtr model, string name, int[] indices, T[] value);
		public AttrAccessor(IntPtr model) { _model = model; }

		/// <summary>
		/// Walks the elements with ArrayIndexIterator, advanced past start elements first, and
		/// collects the Index of up to len wrappers; each element must implement MDO.IIndexed or
		/// the cast throws.
		/// </summary>
		private int[] ToIndices(Array indexed, int start, int len) {
			var iterator = new Native.ArrayIndexIterator(indexed);
			var indices = new int[len];
			iterator.Skip(start);
			for (int i = 0; i < len && iterator.MoveNext(); ++i) indices[i] = ((MDO.IIndexed)indexed.GetValue(iterator.Current)).Index;
			return indices;
		}

		/// <summary>
		/// The value array gets the same skip of start as the wrapper array, so value[k] pairs with
		/// indexed[k] rather than being read from position 0.
		/// </summary>
		internal void Set(Enum attr, Array indexed, int start, int len, Array value) {
			int[] indices = ToIndices(indexed, start, len);
			var array = new T[len];
			// We assume the value is neither end-reversed nor strided.
			var indexiter = new Native.ArrayIndexIterator(value);
			indexiter.Skip(start);
			for (int i = 0; i < len && indexiter.MoveNext(); ++i) {
				array[i] = (T)value.GetValue(indexiter.Current);
			}
			int error = NativeSet(_model, MDO.NameToString(attr), indices, array);
			if (error != 0) throw new MDOException(error);
		}

		/// <summary>
		/// Allocates a native buffer of len elements, lets NativeGet fill it for the listed indices
		/// and copies it into result; the buffer is released even when the native call fails.
		/// </summary>
		internal void Get(Enum attr, Array indexed, int start, int len, Array result) {
			var mptr = Allocate(len);
			try {
				int error = NativeGet(_model, MDO.NameToString(attr), ToIndices(indexed, start, len), mptr.AsPtr(0));
				if (error != 0) throw new MDOException(error);
				mptr.CopyTo(result);
			} finally {
				mptr.Dispose();
			}
		}

		/// <summary>
		/// Returns exactly len values, the first one for indexed[start].
		/// </summary>
		internal T[] Get(Enum attr, MDO.IIndexed[] indexed, int start, int len) {
			var arr = new T[len];
			Get(attr, indexed, start, len, arr);
			return arr;
		}
		/// <summary>
		/// The 2-D and 3-D forms read every element and return an array with the wrapper array's
		/// dimensions.
		/// </summary>
		internal T[,] Get(Enum attr, MDO.IIndexed[,] indexed) {
			var arr = new T[indexed.GetLength(0), indexed.GetLength(1)];
			Get(attr, indexed, 0, arr.Length, arr);
			return arr;
		}
		internal T[,,] Get(Enum attr, MDO.IIndexed[,,] indexed) {
			var arr = new T[indexed.GetLength(0), indexed.GetLength(1), indexed.GetLength(2)];
			Get(attr, indexed, 0, indexed.Length, arr);
			return arr;
		}
	}

	internal class IntAttrAccessor : AttrAccessor<int>  {
		public IntAttrAccessor(IntPtr model) : base(model) {}
		protected override Native.NativeArray<int> Allocate(int n) => new Native.IntArray(n);
		protected override int NativeGet(IntPtr model, string name, int[] indices, IntPtr mem) => Native.getintattrlist(model, name, indices.Length, indices, mem);
		protected override int NativeSet(IntPtr model, string name, int[] indices, int[] value) => Native.setintattrlist(model, name, indices.Length, indices, value);
	}

	internal class DoubleAttrAccessor : AttrAccessor<double> {
		public DoubleAttrAccessor(IntPtr model) : base(model) {}
		protected override Native.NativeArray<double> Allocate(int n) => new Native.DoubleArray(n);
		protected override int NativeGet(IntPtr model, string name, int[] indices, IntPtr mem) => Native.getdblattrlist(model, name, indices.Length, indices, mem);
		protected override int NativeSet(IntPtr model, string name, int[] indices, double[] value) => Native.setdblattrlist(model, name, indices.Length, indices, value);
	}

	/// <summary>
	/// Native char attributes arrive as single bytes; NativeGet widens them in place to 16-bit
	/// characters using _nchars recorded by Allocate, so each instance serves one Get.
	/// </summary>
	internal class CharAttrAccessor : AttrAccessor<char> {
		/// <summary>
		/// Element count of the last allocated buffer, written by Allocate and read by NativeGet.
		/// </summary>
		private int _nchars;
		public CharAttrAccessor(IntPtr model) : base(model) {}
		protected override Native.NativeArray<char> Allocate(int n) {
			_nchars = n;
			return new Native.CharArray(n);
		}
		protected override int NativeGet(IntPtr model, string name, int[] indices, IntPtr mem) {
			int error = Native.getcharattrlist(model, name, indices.Length, indices, mem);
			if (error != 0) return error;
			// Widens from the last element down: byte i moves to the 16-bit slot at 2i, and since
			// 2i and 2i + 1 are never below i, going backwards reads every byte before a write can
			// cover it. The loop needs room for 2 * _nchars bytes in mem.
			for (int i = _nchars - 1; i >= 0; --i) {
				var c = (char)System.Runtime.InteropServices.Marshal.ReadByte(IntPtr.Add(mem, i));
				System.Runtime.InteropServices.Marshal.WriteInt16(IntPtr.Add(mem, 2 * i), c);
			}
			return 0;
		}
		/// <summary>
		/// Narrows each character to its low byte for the native call.
		/// </summary>
		protected override int NativeSet(IntPtr model, string name, int[] indices, char[] value) {
			var bytes = new byte[value.Length];
			for (int i = 0; i < value.Length; ++i) bytes[i] = (byte)value[i];
			return Native.setcharattrlist(model, name, indices.Length, indices, bytes);
		}
	}

	internal class StringAttrAccessor : AttrAccessor<string>  {
		public StringAttrAccessor(IntPtr model) : base(model) {}
		protected override Native.NativeArray<string> Allocate(int n) => new Native.StringPtrArray(n);
		protected override int NativeGet(IntPtr model, string name, int[] indices, IntPtr mem) => Native.getstrattrlist(model, name, indices.Length, indices, mem);
		protected override int NativeSet(IntPtr model, string name, int[] indices, string[] value) => Native.setstrattrlist(model, name, indices.Length, indices, value);
	}
}

} // namespace
