// Stand-in for the native solver library: models, their variables, rows, objectives, SOS and
// indicator constraints, attributes and queries.
#include "mdo.h"
#include <algorithm>
#include <chrono>
#include <cstring>

namespace {
const int SCALAR = -2000000001; // the element index that a model attribute is read with
struct AttrDef { const char *name, *canon; char type, scope; };
// type: 'I' int, 'D' double, 'C' char, 'S' string, 'M' matrix. scope: 'M' the model, 'V' a
// variable, 'R' a row, 'P' a PSD variable, 'G' a general constraint.
const AttrDef ATTRS[] = {
    {"MinSense", "MinSense", 'I', 'M'}, {"ModelSense", "ModelSense", 'I', 'M'},
    {"HasSolution", "HasSolution", 'I', 'M'}, {"HasPrimalRay", "HasPrimalRay", 'I', 'M'},
    {"HasDualRay", "HasDualRay", 'I', 'M'}, {"NumVars", "NumVars", 'I', 'M'},
    {"NumConss", "NumConstrs", 'I', 'M'}, {"NumConstrs", "NumConstrs", 'I', 'M'},
    {"NumQConstrs", "NumQConstrs", 'I', 'M'}, {"NumSOS", "NumSOS", 'I', 'M'},
    {"NumGenConstrs", "NumGenConstrs", 'I', 'M'}, {"NumEnts", "NumNZs", 'I', 'M'},
    {"NumNZs", "NumNZs", 'I', 'M'}, {"SPX/NumIters", "SPX/NumIters", 'I', 'M'},
    {"IPM/NumIters", "IPM/NumIters", 'I', 'M'}, {"IsInteger", "IsInteger", 'I', 'M'},
    {"IISVar", "IISVar", 'I', 'V'}, {"IISCol", "IISVar", 'I', 'V'},
    {"IISConstr", "IISConstr", 'I', 'R'}, {"IISRow", "IISConstr", 'I', 'R'},
    {"ColBasis", "ColBasis", 'I', 'V'}, {"RowBasis", "RowBasis", 'I', 'R'},
    {"GenConstrType", "GenConstrType", 'I', 'G'}, {"Status", "Status", 'I', 'M'},
    {"Dim", "Dim", 'I', 'P'}, {"NumPsdVars", "NumPsdVars", 'I', 'M'},
    {"NumPsdConstrs", "NumPsdConstrs", 'I', 'M'}, {"SolCount", "SolCount", 'I', 'M'},
    {"NumObj", "NumObj", 'I', 'M'}, {"ObjNPriority", "ObjNPriority", 'I', 'M'},
    {"ObjConst", "ObjConst", 'D', 'M'}, {"ObjCon", "ObjConst", 'D', 'M'},
    {"PrimalObjVal", "ObjVal", 'D', 'M'}, {"ObjVal", "ObjVal", 'D', 'M'},
    {"DualObjVal", "DualObjVal", 'D', 'M'}, {"PresolverTime", "PresolverTime", 'D', 'M'},
    {"SolverTime", "SolverTime", 'D', 'M'}, {"SolutionTime", "SolverTime", 'D', 'M'},
    {"MIP/GapAbs", "MIP/GapAbs", 'D', 'M'}, {"MIP/GapRel", "MIP/GapRel", 'D', 'M'},
    {"LB", "LB", 'D', 'V'}, {"UB", "UB", 'D', 'V'}, {"Obj", "Obj", 'D', 'V'},
    {"LHS", "LHS", 'D', 'R'}, {"RHS", "RHS", 'D', 'R'}, {"QCLHS", "LHS", 'D', 'R'},
    {"QCRHS", "RHS", 'D', 'R'}, {"PsdCLHS", "LHS", 'D', 'R'}, {"PsdCRHS", "RHS", 'D', 'R'},
    {"PrimalSoln", "X", 'D', 'V'}, {"X", "X", 'D', 'V'}, {"Xn", "Xn", 'D', 'V'},
    {"Start", "Start", 'D', 'V'}, {"DualSoln", "DualSoln", 'D', 'R'},
    {"Activity", "Activity", 'D', 'R'}, {"ReducedCost", "RC", 'D', 'V'}, {"RC", "RC", 'D', 'V'},
    {"ObjN", "ObjN", 'D', 'V'}, {"ObjNCon", "ObjNCon", 'D', 'M'}, {"ObjNVal", "ObjNVal", 'D', 'M'},
    {"ObjNWeight", "ObjNWeight", 'D', 'M'}, {"ObjNRelTol", "ObjNRelTol", 'D', 'M'},
    {"ObjNAbsTol", "ObjNAbsTol", 'D', 'M'}, {"VType", "VType", 'C', 'V'},
    {"ProbName", "ModelName", 'S', 'M'}, {"ModelName", "ModelName", 'S', 'M'},
    {"RowName", "ConstrName", 'S', 'R'}, {"ConstrName", "ConstrName", 'S', 'R'},
    {"QCName", "ConstrName", 'S', 'R'}, {"PsdCName", "ConstrName", 'S', 'R'},
    {"ColName", "VarName", 'S', 'V'}, {"VarName", "VarName", 'S', 'V'},
    {"PsdVarName", "PsdVarName", 'S', 'P'}, {"GenConstrName", "GenConstrName", 'S', 'G'},
    {"PsdX", "PsdX", 'M', 'P'}, {"PsdObj", "PsdObj", 'M', 'P'},
};

int type_error(char type) {
    switch (type) {
    case 'I': return INVALID_INT_ATTR;
    case 'D': return INVALID_REAL_ATTR;
    case 'C': return INVALID_CHAR_ATTR;
    case 'S': return INVALID_STR_ATTR;
    default: return INVALID_MAT_ATTR;
    }
}

// Finds the attribute and checks its type, whether it is read as a scalar or an element,
// and the element's index.
int locate(Model *m, const char *name, char type, int i, const AttrDef **def) {
    for (const AttrDef &a : ATTRS) {
        if (!name || strcmp(a.name, name) != 0) continue;
        if (a.type != type || (i == SCALAR) != (a.scope == 'M')) return fail(&m->env, type_error(type));
        int n = a.scope == 'V' ? m->vars.size() : a.scope == 'R' ? m->rows.size()
              : a.scope == 'P' ? m->psd.size() : m->inds.size();
        if (a.scope != 'M' && (i < 0 || i >= n))
            return fail(&m->env, a.scope == 'V' ? INVALID_COL_IDX : a.scope == 'R' ? INVALID_ROW_IDX
                                 : a.scope == 'P' ? INVALID_SYM_MAT_IDX : INVALID_INDICATOR_ROW_IDX);
        *def = &a;
        return OKAY;
    }
    return fail(&m->env, INVALID_ATTR_NAME);
}

// The objective that the ObjNumber parameter picks.
int objective(Model *m, Objective **o) {
    if (m->objs.empty()) return fail(&m->env, SINGLE_OBJ_MODEL);
    size_t k = (size_t)iparam(m, "ObjNumber");
    if (k >= m->objs.size()) return fail(&m->env, INVALID_OBJN_IDX);
    *o = &m->objs[k];
    return OKAY;
}

int count_kind(Model *m, int kind) {
    return std::count_if(m->rows.begin(), m->rows.end(), [&](const Row &r) { return r.kind == kind; });
}

int getnum(Model *m, const AttrDef *a, int i, double *v) {
    std::string c = a->canon;
    auto is = [&](const char *s) { return c == s; };
    Objective *o = nullptr;
    if (c.compare(0, 4, "ObjN") == 0) {
        if (int error = objective(m, &o)) return error;
        *v = is("ObjNPriority") ? o->priority : is("ObjNCon") ? o->con : is("ObjNVal") ? o->val
           : is("ObjNWeight") ? o->weight : is("ObjNRelTol") ? o->reltol : is("ObjNAbsTol") ? o->abstol
           : (o->lin.count(i) ? o->lin[i] : 0);
        if (is("ObjNVal") && o->val == UNDEF) return fail(&m->env, NO_SOLN);
        return OKAY;
    }
    if (is("IISVar") || is("IISConstr")) {
        std::vector<int> &iis = is("IISVar") ? m->iisvar : m->iisrow;
        if (iis.empty()) return fail(&m->env, IIS_NO_SOLN);
        *v = iis[i];
        return OKAY;
    }
    if (is("Xn")) {
        size_t k = (size_t)iparam(m, "MIP/SolutionNumber");
        if (m->pool.empty() && !m->has) return fail(&m->env, NO_SOLN);
        if (k >= m->pool.size() && !(k == 0 && m->has)) return fail(&m->env, INVALID_SOL_IDX);
        *v = m->pool.empty() ? m->x[i] : m->pool[k][i];
        return OKAY;
    }
    const char *solution[] = {"ObjVal", "DualObjVal", "MIP/GapAbs", "MIP/GapRel", "X", "RC", "DualSoln", "Activity", "ColBasis", "RowBasis"};
    for (const char *s : solution) {
        if (!is(s)) continue;
        std::vector<double> *vec = is("X") ? &m->x : is("RC") ? &m->rc : is("DualSoln") ? &m->dual : is("Activity") ? &m->act : nullptr;
        std::vector<int> *basis = is("ColBasis") ? &m->cbasis : is("RowBasis") ? &m->rbasis : nullptr;
        if (!m->has || (vec && vec->empty()) || (basis && basis->empty())) return fail(&m->env, NO_SOLN);
        *v = vec ? (*vec)[i] : basis ? (*basis)[i] : is("ObjVal") ? m->objval : is("DualObjVal") ? m->bound
           : is("MIP/GapAbs") ? m->gapabs : m->gaprel;
        return OKAY;
    }
    int nnz = 0;
    for (const Row &r : m->rows) nnz += r.lin.size();
    const Var *x = a->scope == 'V' ? &m->vars[i] : nullptr;
    const Row *r = a->scope == 'R' ? &m->rows[i] : nullptr;
    *v = is("MinSense") ? m->sense == 1 : is("ModelSense") ? m->sense : is("HasSolution") ? m->has
       : is("HasPrimalRay") ? m->primalray : is("HasDualRay") ? m->dualray : is("NumVars") ? m->vars.size()
       : is("NumConstrs") ? m->rows.size() : is("NumQConstrs") ? count_kind(m, 1) : is("NumSOS") ? m->sos.size()
       : is("NumGenConstrs") ? m->inds.size() : is("NumNZs") ? nnz : is("SPX/NumIters") ? m->spxiters
       : is("IPM/NumIters") ? m->ipmiters : is("IsInteger") ? is_integer(m) : is("GenConstrType") ? 6
       : is("Status") ? m->status : is("Dim") ? m->psd[i].dim : is("NumPsdVars") ? m->psd.size()
       : is("NumPsdConstrs") ? count_kind(m, 2) : is("SolCount") ? std::max<double>(m->pool.size(), m->has)
       : is("NumObj") ? std::max<size_t>(1, m->objs.size()) : is("ObjConst") ? m->objcon
       : is("PresolverTime") ? 0 : is("SolverTime") ? m->time : is("LB") ? x->lb : is("UB") ? x->ub
       : is("Obj") ? x->obj : is("Start") ? x->start : is("VType") ? x->type : is("LHS") ? r->lo : r->hi;
    return OKAY;
}

int setnum(Model *m, const AttrDef *a, int i, double v) {
    std::string c = a->canon;
    auto is = [&](const char *s) { return c == s; };
    Objective *o = nullptr;
    if (is("ObjNPriority") || is("ObjNCon") || is("ObjNWeight") || is("ObjNRelTol") || is("ObjNAbsTol") || is("ObjN")) {
        if (int error = objective(m, &o)) return error;
        (is("ObjNPriority") ? (void)(o->priority = (int)v) : is("ObjNCon") ? (void)(o->con = v)
         : is("ObjNWeight") ? (void)(o->weight = v) : is("ObjNRelTol") ? (void)(o->reltol = v)
         : is("ObjNAbsTol") ? (void)(o->abstol = v) : (void)(o->lin[i] = v));
        return OKAY;
    }
    if (is("ModelSense") || is("MinSense")) {
        int sense = is("MinSense") ? (v ? 1 : -1) : (int)v;
        if (sense != 1 && sense != -1) return fail(&m->env, INVALID_ARGUMENT);
        m->sense = sense;
    } else if (is("ObjConst")) m->objcon = v;
    else if (is("LB")) m->vars[i].lb = v;
    else if (is("UB")) m->vars[i].ub = v;
    else if (is("Obj")) m->vars[i].obj = v;
    else if (is("Start")) m->vars[i].start = v;
    else if (is("LHS")) m->rows[i].lo = v;
    else if (is("RHS")) m->rows[i].hi = v;
    else if (is("VType")) {
        if (!strchr("CBISN", (char)v) || !v) return fail(&m->env, INVALID_ARGUMENT);
        m->vars[i].type = (char)v;
    } else return fail(&m->env, DATA_NOT_AVAILABLE);
    return OKAY;
}

std::string *strref(Model *m, const AttrDef *a, int i) {
    std::string c = a->canon;
    return c == "ModelName" ? &m->name : c == "ConstrName" ? &m->rows[i].name : c == "VarName" ? &m->vars[i].name
         : c == "PsdVarName" ? &m->psd[i].name : &m->inds[i].name;
}

template <class T> int getattr(Model *m, const char *name, char type, int i, T *v) {
    const AttrDef *a;
    double d;
    if (int error = locate(m, name, type, i, &a)) return error;
    if (int error = getnum(m, a, i, &d)) return error;
    *v = (T)d;
    return OKAY;
}

template <class T> int getlist(Model *m, const char *name, char type, int len, const int *ind, T *v) {
    for (int k = 0; k < len; ++k)
        if (int error = getattr(m, name, type, ind[k], v + k)) return error;
    return OKAY;
}

int setattr(Model *m, const char *name, char type, int i, double v) {
    const AttrDef *a;
    if (int error = locate(m, name, type, i, &a)) return error;
    return setnum(m, a, i, v);
}

template <class T> int setlist(Model *m, const char *name, char type, int len, const int *ind, const T *v) {
    for (int k = 0; k < len; ++k)
        if (int error = setattr(m, name, type, ind[k], (double)v[k])) return error;
    return OKAY;
}

int getstr(Model *m, const char *name, int i, const char **v) {
    const AttrDef *a;
    if (int error = locate(m, name, 'S', i, &a)) return error;
    *v = strref(m, a, i)->c_str();
    return OKAY;
}

int setstr(Model *m, const char *name, int i, const char *v) {
    const AttrDef *a;
    if (int error = locate(m, name, 'S', i, &a)) return error;
    *strref(m, a, i) = v ? v : "";
    return OKAY;
}

// Moves the variable indices above j down by one after variable j is deleted.
void shift(std::map<int, double> &lin, int j) {
    std::map<int, double> out;
    for (auto &kv : lin)
        if (kv.first != j) out[kv.first > j ? kv.first - 1 : kv.first] = kv.second;
    lin.swap(out);
}

void shift(std::vector<QTerm> &q, int j) {
    q.erase(std::remove_if(q.begin(), q.end(), [&](const QTerm &t) { return t.i == j || t.j == j; }), q.end());
    for (QTerm &t : q) t.i -= t.i > j, t.j -= t.j > j;
}

std::string default_name(const char *prefix, size_t index) { return prefix + std::to_string(index); }

bool valid_vars(Model *m, int n, const int *ind) {
    for (int k = 0; k < n; ++k)
        if (ind[k] < 0 || ind[k] >= (int)m->vars.size()) return false;
    return true;
}

int add_row(Model *m, int n, const int *ind, const double *val, double lo, double hi, const char *name, int kind) {
    if (n && !valid_vars(m, n, ind)) return fail(&m->env, INVALID_COL_IDX);
    Row r;
    for (int k = 0; k < n; ++k) r.lin[ind[k]] += val[k];
    r.lo = lo, r.hi = hi, r.kind = kind;
    r.name = name ? name : default_name("R", m->rows.size());
    m->rows.push_back(r);
    clear_solution(m);
    return OKAY;
}

// Deletes the items at the given indices, highest first, after checking them all.
template <class T, class F> int erase(Model *m, std::vector<T> &items, int n, const int *ind, int code, F after) {
    std::vector<int> order(ind, ind + n);
    for (int k : order)
        if (k < 0 || k >= (int)items.size()) return fail(&m->env, code);
    std::sort(order.rbegin(), order.rend());
    order.erase(std::unique(order.begin(), order.end()), order.end());
    for (int k : order) items.erase(items.begin() + k), after(k);
    clear_solution(m);
    return OKAY;
}
} // namespace

void clear_solution(Model *m) {
    m->status = S_UNKNOWN, m->has = m->primalray = m->dualray = false;
    m->spxiters = m->ipmiters = 0;
    m->x.clear(), m->rc.clear(), m->dual.clear(), m->act.clear(), m->cbasis.clear(), m->rbasis.clear();
    m->psdx.clear(), m->pool.clear(), m->iisvar.clear(), m->iisrow.clear();
    for (Objective &o : m->objs) o.val = UNDEF;
}

// Whether the model has integer, binary, semicontinuous or semi-integer variables, SOS or
// indicator constraints.
bool is_integer(const Model *m) {
    return std::any_of(m->vars.begin(), m->vars.end(), [](const Var &x) { return x.type != 'C'; })
                || !m->sos.empty() || !m->inds.empty();
}

// The linear objective, with its constant, at x.
double objective_of(const Model *m, const double *x) {
    double v = m->objcon;
    for (size_t j = 0; j < m->vars.size(); ++j) v += m->vars[j].obj * x[j];
    return v;
}

// a'x plus the quadratic terms of the row at x (its PSD part is not counted).
double row_value(const Row &r, const double *x) {
    double v = 0;
    for (auto &kv : r.lin) v += kv.second * x[kv.first];
    for (const QTerm &t : r.q) v += t.v * x[t.i] * x[t.j];
    return v;
}

// The copy has no callback: its MDOModel sets its own.
API Model *MDOcopymodel(Model *m) {
    Model *copy = new Model(*m);
    copy->cb = nullptr, copy->usr = nullptr;
    return copy;
}
API int MDOfreemodel(Model *m) { delete m; return OKAY; }
API Env *MDOgetenv(Model *m) { return &m->env; }

API int MDOaddvars(Model *m, int numvars, int numnz, const int *vbeg, const int *vind, const double *vval,
                   const double *obj, const double *lb, const double *ub, const char *vtype, const char **varnames) {
    for (int k = 0; k < numnz; ++k)
        if (vind[k] < 0 || vind[k] >= (int)m->rows.size()) return fail(&m->env, INVALID_ROW_IDX);
    for (int j = 0; j < numvars; ++j) {
        Var v;
        v.obj = obj ? obj[j] : 0, v.lb = lb ? lb[j] : 0, v.ub = ub ? ub[j] : INF, v.type = vtype ? vtype[j] : 'C';
        v.name = varnames && varnames[j] ? varnames[j] : default_name("C", m->vars.size());
        int index = m->vars.size();
        m->vars.push_back(v);
        int end = j + 1 < numvars && numnz ? vbeg[j + 1] : numnz;
        for (int k = numnz ? vbeg[j] : 0; k < end; ++k) m->rows[vind[k]].lin[index] += vval[k];
    }
    clear_solution(m);
    return OKAY;
}

API int MDOnewmodel(Env *env, Model **modelP, const char *name, int numvars, const double *obj,
                    const double *lb, const double *ub, const char *vtype, const char **varnames) {
    if (!env->started) return fail(env, INVALID_ARGUMENT);
    Model *m = new Model();
    m->env = *env;
    m->name = name ? name : "";
    *modelP = m;
    return MDOaddvars(m, numvars, 0, nullptr, nullptr, nullptr, obj, lb, ub, vtype, varnames);
}

API int MDOaddvar(Model *m, int numnz, const int *vind, const double *vval, double obj, double lb,
                  double ub, char vtype, const char *name) {
    int beg = 0;
    return MDOaddvars(m, 1, numnz, &beg, vind, vval, &obj, &lb, &ub, &vtype, &name);
}

API int MDOaddpsdvar(Model *m, int dim, int numnz, const int *ind, const double *val, const char *name) {
    PsdVar p;
    p.dim = dim;
    for (int k = 0; k < numnz; ++k) {
        if (ind[k] < 0 || ind[k] >= dim * dim) return fail(&m->env, INVALID_SYM_MAT_IDX);
        p.obj[ind[k]] += val[k];
    }
    p.name = name ? name : default_name("P", m->psd.size());
    m->psd.push_back(p);
    clear_solution(m);
    return OKAY;
}

API int MDOaddrangeconstrs(Model *m, int numconstrs, int numnz, const int *cbeg, const int *cind,
                           const double *cval, const double *lower, const double *upper, const char **names) {
    for (int i = 0; i < numconstrs; ++i) {
        int beg = numnz ? cbeg[i] : 0, end = i + 1 < numconstrs && numnz ? cbeg[i + 1] : numnz;
        int error = add_row(m, end - beg, cind + beg, cval + beg, lower ? lower[i] : -INF,
                            upper ? upper[i] : INF, names && names[i] ? names[i] : nullptr, 0);
        if (error) return error;
    }
    return OKAY;
}

// A row of sense '<', '>' or '=' against rhs; with no senses given, rows are equalities.
API int MDOaddconstrs(Model *m, int numconstrs, int numnz, const int *cbeg, const int *cind,
                      const double *cval, const char *sense, const double *rhs, const char **names) {
    std::vector<double> lower(numconstrs), upper(numconstrs);
    for (int i = 0; i < numconstrs; ++i) {
        double r = rhs ? rhs[i] : 0;
        char s = sense ? sense[i] : '=';
        lower[i] = s == '<' ? -INF : r, upper[i] = s == '>' ? INF : r;
    }
    return MDOaddrangeconstrs(m, numconstrs, numnz, cbeg, cind, cval, lower.data(), upper.data(), names);
}

API int MDOaddqconstr(Model *m, int numlnz, const int *lind, const double *lval, int numqnz,
                      const int *qrow, const int *qcol, const double *qval, char sense, double rhs, const char *name) {
    if (!valid_vars(m, numqnz, qrow) || !valid_vars(m, numqnz, qcol)) return fail(&m->env, INVALID_COL_IDX);
    if (int error = add_row(m, numlnz, lind, lval, sense == '<' ? -INF : rhs, sense == '>' ? INF : rhs, name, 1))
        return error;
    for (int k = 0; k < numqnz; ++k) m->rows.back().q.push_back({qrow[k], qcol[k], qval[k]});
    return OKAY;
}

API int MDOaddrangepsdconstr(Model *m, int numlnz, int numpsdvars, int numpsdnz, const int *lind,
                             const double *lval, const int *psdvars, const int *psdbeg, const int *psdind,
                             const double *psdval, double lower, double upper, const char *name) {
    for (int k = 0; k < numpsdvars; ++k)
        if (psdvars[k] < 0 || psdvars[k] >= (int)m->psd.size()) return fail(&m->env, INVALID_SYM_MAT_IDX);
    if (int error = add_row(m, numlnz, lind, lval, lower, upper, name, 2)) return error;
    for (int k = 0; k < numpsdvars; ++k) {
        int end = k + 1 < numpsdvars ? psdbeg[k + 1] : numpsdnz;
        for (int e = psdbeg[k]; e < end; ++e) m->rows.back().psd[psdvars[k]][psdind[e]] += psdval[e];
    }
    return OKAY;
}

API int MDOaddsos(Model *m, int numsos, int nummembers, const int *types, const int *beg, const int *ind, const double *weight) {
    if (!valid_vars(m, nummembers, ind)) return fail(&m->env, INVALID_COL_IDX);
    for (int s = 0; s < numsos; ++s)
        if (types[s] != 1 && types[s] != 2) return fail(&m->env, INVALID_SOS_TYPE);
    for (int s = 0; s < numsos; ++s) {
        Sos sos;
        sos.type = types[s];
        for (int k = beg[s]; k < (s + 1 < numsos ? beg[s + 1] : nummembers); ++k)
            sos.ind.push_back(ind[k]), sos.w.push_back(weight ? weight[k] : k - beg[s] + 1);
        m->sos.push_back(sos);
    }
    clear_solution(m);
    return OKAY;
}

API int MDOaddgenconstrIndicator(Model *m, const char *name, int binvar, int binval, int nvars,
                                 const int *ind, const double *val, char sense, double rhs) {
    if (binvar < 0 || binvar >= (int)m->vars.size()) return fail(&m->env, INVALID_INDICATOR_COL_IDX);
    if (!valid_vars(m, nvars, ind)) return fail(&m->env, INVALID_COL_IDX);
    Indicator g;
    g.name = name ? name : default_name("G", m->inds.size());
    g.bin = binvar, g.val = binval, g.sense = sense, g.rhs = rhs;
    for (int k = 0; k < nvars; ++k) g.lin[ind[k]] += val[k];
    m->inds.push_back(g);
    clear_solution(m);
    return OKAY;
}

API int MDOdelvars(Model *m, int num, const int *ind) {
    return erase(m, m->vars, num, ind, INVALID_COL_IDX, [&](int j) {
        for (Row &r : m->rows) shift(r.lin, j), shift(r.q, j);
        for (Objective &o : m->objs) shift(o.lin, j);
        shift(m->qobj, j);
        for (Sos &s : m->sos)
            for (size_t k = s.ind.size(); k-- > 0;)
                if (s.ind[k] == j) s.ind.erase(s.ind.begin() + k), s.w.erase(s.w.begin() + k);
                else s.ind[k] -= s.ind[k] > j;
        for (Indicator &g : m->inds) shift(g.lin, j), g.bin -= g.bin > j;
    });
}

API int MDOdelconstrs(Model *m, int num, const int *ind) {
    return erase(m, m->rows, num, ind, INVALID_ROW_IDX, [](int) {});
}
API int MDOdelqconstrs(Model *m, int num, const int *ind) { return MDOdelconstrs(m, num, ind); }
API int MDOdelsos(Model *m, int num, const int *ind) {
    return erase(m, m->sos, num, ind, INVALID_SOS_IDX, [](int) {});
}
API int MDOdelgenconstrs(Model *m, int num, const int *ind) {
    return erase(m, m->inds, num, ind, INVALID_INDICATOR_ROW_IDX, [](int) {});
}

API int MDOchgcoeffs(Model *m, int cnt, const int *cind, const int *vind, const double *val) {
    for (int k = 0; k < cnt; ++k) {
        if (cind[k] < 0 || cind[k] >= (int)m->rows.size()) return fail(&m->env, INVALID_ROW_IDX);
        if (vind[k] < 0 || vind[k] >= (int)m->vars.size()) return fail(&m->env, INVALID_COL_IDX);
        if (val[k] == 0) m->rows[cind[k]].lin.erase(vind[k]);
        else m->rows[cind[k]].lin[vind[k]] = val[k];
    }
    return OKAY;
}

// The index of the first item of that name, or -1.
API int MDOgetvarbyname(Model *m, const char *name, int *index) {
    *index = -1;
    for (size_t j = 0; j < m->vars.size() && *index < 0; ++j)
        if (m->vars[j].name == name) *index = j;
    return OKAY;
}
API int MDOgetconstrbyname(Model *m, const char *name, int *index) {
    *index = -1;
    for (size_t i = 0; i < m->rows.size() && *index < 0; ++i)
        if (m->rows[i].name == name) *index = i;
    return OKAY;
}
API int MDOgetqconstrbyname(Model *m, const char *name, int *index) { return MDOgetconstrbyname(m, name, index); }

// Columns start .. start + len - 1 in compressed form; with null buffers, only the count.
API int MDOgetvars(Model *m, int *numnzP, int *vbeg, int *vind, double *vval, int start, int len) {
    if (start < 0 || start + len > (int)m->vars.size()) return fail(&m->env, INVALID_COL_IDX);
    int n = 0;
    for (int j = start; j < start + len; ++j) {
        if (vbeg) vbeg[j - start] = n;
        for (size_t i = 0; i < m->rows.size(); ++i) {
            auto it = m->rows[i].lin.find(j);
            if (it == m->rows[i].lin.end()) continue;
            if (vind) vind[n] = i, vval[n] = it->second;
            ++n;
        }
    }
    *numnzP = n;
    return OKAY;
}

API int MDOgetconstrs(Model *m, int *numnzP, int *cbeg, int *cind, double *cval, int start, int len) {
    if (start < 0 || start + len > (int)m->rows.size()) return fail(&m->env, INVALID_ROW_IDX);
    int n = 0;
    for (int i = start; i < start + len; ++i) {
        if (cbeg) cbeg[i - start] = n;
        for (auto &kv : m->rows[i].lin) {
            if (cind) cind[n] = kv.first, cval[n] = kv.second;
            ++n;
        }
    }
    *numnzP = n;
    return OKAY;
}

API int MDOgetqconstr(Model *m, int i, int *numlnzP, int *lind, double *lval, int *numqnzP, int *qrow, int *qcol, double *qval) {
    if (i < 0 || i >= (int)m->rows.size()) return fail(&m->env, INVALID_ROW_IDX);
    const Row &r = m->rows[i];
    int n = 0;
    for (auto &kv : r.lin) {
        if (lind) lind[n] = kv.first, lval[n] = kv.second;
        ++n;
    }
    *numlnzP = n, *numqnzP = r.q.size();
    for (size_t k = 0; qrow && k < r.q.size(); ++k) qrow[k] = r.q[k].i, qcol[k] = r.q[k].j, qval[k] = r.q[k].v;
    return OKAY;
}

API int MDOgetsos(Model *m, int *nummembersP, int *types, int *beg, int *ind, double *weight, int start, int len) {
    if (start < 0 || start + len > (int)m->sos.size()) return fail(&m->env, INVALID_SOS_IDX);
    int n = 0;
    for (int s = start; s < start + len; ++s) {
        if (types) types[s - start] = m->sos[s].type;
        if (beg) beg[s - start] = n;
        for (size_t k = 0; k < m->sos[s].ind.size(); ++k, ++n)
            if (ind) ind[n] = m->sos[s].ind[k], weight[n] = m->sos[s].w[k];
    }
    *nummembersP = n;
    return OKAY;
}

API int MDOgetgenconstrIndicator(Model *m, int i, int *binvarP, int *binvalP, int *nvarsP, int *ind,
                                 double *val, char *senseP, double *rhsP) {
    if (i < 0 || i >= (int)m->inds.size()) return fail(&m->env, INVALID_INDICATOR_ROW_IDX);
    const Indicator &g = m->inds[i];
    *binvarP = g.bin, *binvalP = g.val, *nvarsP = g.lin.size(), *senseP = g.sense, *rhsP = g.rhs;
    int n = 0;
    for (auto &kv : g.lin)
        if (ind) ind[n] = kv.first, val[n++] = kv.second;
    return OKAY;
}

API int MDOdelq(Model *m) {
    m->qobj.clear();
    return OKAY;
}

API int MDOaddqpterms(Model *m, int numqnz, const int *qrow, const int *qcol, const double *qval) {
    if (!valid_vars(m, numqnz, qrow) || !valid_vars(m, numqnz, qcol)) return fail(&m->env, INVALID_COL_IDX);
    for (int k = 0; k < numqnz; ++k) m->qobj.push_back({qrow[k], qcol[k], qval[k]});
    return OKAY;
}

API int MDOgetq(Model *m, int *numqnzP, int *qrow, int *qcol, double *qval) {
    *numqnzP = m->qobj.size();
    for (size_t k = 0; qrow && k < m->qobj.size(); ++k)
        qrow[k] = m->qobj[k].i, qcol[k] = m->qobj[k].j, qval[k] = m->qobj[k].v;
    return OKAY;
}

API int MDOsetobjectiven(Model *m, int index, int priority, double weight, double abstol, double reltol,
                         const char *name, double constant, int lnz, const int *lind, const double *lval) {
    if (index < 0) return fail(&m->env, INVALID_OBJN_IDX);
    if (!valid_vars(m, lnz, lind)) return fail(&m->env, INVALID_COL_IDX);
    if ((int)m->objs.size() <= index) m->objs.resize(index + 1);
    Objective &o = m->objs[index];
    o = Objective();
    o.priority = priority, o.weight = weight, o.abstol = abstol, o.reltol = reltol, o.con = constant;
    o.name = name ? name : default_name("O", index);
    for (int k = 0; k < lnz; ++k) o.lin[lind[k]] += lval[k];
    return OKAY;
}

API int MDOreset(Model *m, int) {
    clear_solution(m);
    return OKAY;
}

API int MDOsetcallbackfunc(Model *m, Callback cb, void *usrdata) {
    m->cb = cb, m->usr = usrdata;
    return OKAY;
}

API int MDOgetintattr(Model *m, const char *name, int *v) { return getattr(m, name, 'I', SCALAR, v); }
API int MDOgetdblattr(Model *m, const char *name, double *v) { return getattr(m, name, 'D', SCALAR, v); }
API int MDOgetstrattr(Model *m, const char *name, const char **v) { return getstr(m, name, SCALAR, v); }
API int MDOsetintattr(Model *m, const char *name, int v) { return setattr(m, name, 'I', SCALAR, v); }
API int MDOsetdblattr(Model *m, const char *name, double v) { return setattr(m, name, 'D', SCALAR, v); }
API int MDOsetstrattr(Model *m, const char *name, const char *v) { return setstr(m, name, SCALAR, v); }
API int MDOgetintattrelement(Model *m, const char *name, int i, int *v) { return getattr(m, name, 'I', i, v) ; }
API int MDOgetdblattrelement(Model *m, const char *name, int i, double *v) { return getattr(m, name, 'D', i, v); }
API int MDOgetcharattrelement(Model *m, const char *name, int i, char *v) { return getattr(m, name, 'C', i, v); }
API int MDOgetstrattrelement(Model *m, const char *name, int i, const char **v) { return getstr(m, name, i, v); }
API int MDOsetintattrelement(Model *m, const char *name, int i, int v) { return setattr(m, name, 'I', i, v); }
API int MDOsetdblattrelement(Model *m, const char *name, int i, double v) { return setattr(m, name, 'D', i, v); }
API int MDOsetcharattrelement(Model *m, const char *name, int i, char v) { return setattr(m, name, 'C', i, v); }
API int MDOsetstrattrelement(Model *m, const char *name, int i, const char *v) { return setstr(m, name, i, v); }
API int MDOgetintattrlist(Model *m, const char *name, int len, const int *ind, int *v) { return getlist(m, name, 'I', len, ind, v); }
API int MDOgetdblattrlist(Model *m, const char *name, int len, const int *ind, double *v) { return getlist(m, name, 'D', len, ind, v); }
API int MDOgetcharattrlist(Model *m, const char *name, int len, const int *ind, char *v) { return getlist(m, name, 'C', len, ind, v); }
API int MDOsetintattrlist(Model *m, const char *name, int len, const int *ind, const int *v) { return setlist(m, name, 'I', len, ind, v); }
API int MDOsetdblattrlist(Model *m, const char *name, int len, const int *ind, const double *v) { return setlist(m, name, 'D', len, ind, v); }
API int MDOsetcharattrlist(Model *m, const char *name, int len, const int *ind, const char *v) { return setlist(m, name, 'C', len, ind, v); }

API int MDOgetstrattrlist(Model *m, const char *name, int len, const int *ind, const char **v) {
    for (int k = 0; k < len; ++k)
        if (int error = getstr(m, name, ind[k], v + k)) return error;
    return OKAY;
}

API int MDOsetstrattrlist(Model *m, const char *name, int len, const int *ind, const char **v) {
    for (int k = 0; k < len; ++k)
        if (int error = setstr(m, name, ind[k], v[k])) return error;
    return OKAY;
}

// PsdObj (get and set) and PsdX (after a solve), by flat index; with null buffers, only the sizes.
API int MDOgetmatattrelement(Model *m, const char *name, int i, int *nnzP, int *rowsP, int *colsP, int *ind, double *val) {
    const AttrDef *a;
    if (int error = locate(m, name, 'M', i, &a)) return error;
    std::map<int, double> entries = m->psd[i].obj;
    int dim = m->psd[i].dim;
    if (strcmp(a->canon, "PsdX") == 0) {
        if (!m->has || m->psdx.empty()) return fail(&m->env, NO_SOLN);
        entries.clear();
        for (int k = 0; k < dim * dim; ++k) entries[k] = m->psdx[i][k];
    }
    *nnzP = entries.size(), *rowsP = dim, *colsP = dim;
    int n = 0;
    for (auto &kv : entries)
        if (ind) ind[n] = kv.first, val[n++] = kv.second;
    return OKAY;
}

API int MDOsetmatattrelement(Model *m, const char *name, int i, int nnz, int rows, int cols, const int *ind, const double *val) {
    const AttrDef *a;
    if (int error = locate(m, name, 'M', i, &a)) return error;
    if (strcmp(a->canon, "PsdObj") != 0) return fail(&m->env, INVALID_MAT_ATTR);
    PsdVar &p = m->psd[i];
    if (rows != p.dim || cols != p.dim) return fail(&m->env, INVALID_SYM_MAT_IDX);
    std::map<int, double> obj;
    for (int k = 0; k < nnz; ++k) {
        if (ind[k] < 0 || ind[k] >= p.dim * p.dim) return fail(&m->env, INVALID_SYM_MAT_IDX);
        obj[ind[k]] += val[k];
    }
    p.obj = obj;
    return OKAY;
}

API int MDOoptimize(Model *m) {
    bool integer = is_integer(m);
    bool quadratic = !m->qobj.empty() || count_kind(m, 1) > 0;
    bool psd = !m->psd.empty() || count_kind(m, 2) > 0;
    if ((integer && (quadratic || psd)) || (quadratic && psd)) return fail(&m->env, SOLVER_NOT_AVAILABLE);
    clear_solution(m);
    auto begin = std::chrono::steady_clock::now();
    int error = m->relax || !m->objs.empty() ? solve_special(m) : psd ? solve_sdp(m) : quadratic ? solve_qp(m) : solve_lp(m);
    m->time = std::chrono::duration<double>(std::chrono::steady_clock::now() - begin).count();
    return error;
}
