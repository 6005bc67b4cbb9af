// Stand-in for the native solver library: linear and integer models solved through GLPK, MIP
// callbacks from GLPK's branch-and-cut, and model files.
#include "mdo.h"
#include <glpk.h>
#include <algorithm>
#include <climits>
#include <cmath>
#include <cstring>

namespace {
int bounds_type(double lo, double hi) {
    bool low = lo > -INF, high = hi < INF;
    return low && high ? (lo == hi ? GLP_FX : GLP_DB) : low ? GLP_LO : high ? GLP_UP : GLP_FR;
}

void set_row(glp_prob *p, int i, const std::map<int, double> &lin, double lo, double hi) {
    std::vector<int> ind(1);
    std::vector<double> val(1);
    for (auto &kv : lin) ind.push_back(kv.first + 1), val.push_back(kv.second);
    glp_set_mat_row(p, i, lin.size(), ind.data(), val.data());
    glp_set_row_bnds(p, i, bounds_type(lo, hi), lo, hi);
}

int add_row(glp_prob *p, const std::map<int, double> &lin, double lo, double hi) {
    int i = glp_add_rows(p, 1);
    set_row(p, i, lin, lo, hi);
    return i;
}

int add_binary(glp_prob *p) {
    int j = glp_add_cols(p, 1);
    glp_set_col_kind(p, j, GLP_IV);
    glp_set_col_bnds(p, j, GLP_DB, 0, 1);
    return j - 1;
}

// A finite bound, or the big-M value in its place.
double finite(Model *m, double bound) {
    double big = iparam(m, "MIP/LinearizationBigM");
    return bound >= INF ? big : bound <= -INF ? -big : bound;
}

// Links x_j to the sum of the given binaries: x_j is zero unless one of them is one.
void link(Model *m, glp_prob *p, int j, const std::vector<int> &binaries) {
    double lo = finite(m, m->vars[j].lb), hi = finite(m, m->vars[j].ub);
    std::map<int, double> upper{{j, 1}}, lower{{j, 1}};
    for (int b : binaries) upper[b] -= hi, lower[b] -= lo;
    add_row(p, upper, -INF, 0);
    add_row(p, lower, 0, INF);
}
} // namespace

// The model as a GLPK problem: columns 1..n are its variables and rows 1..m its rows. With
// integer set, semicontinuous and semi-integer variables, SOS and indicator constraints become
// binary columns and rows after those.
glp_prob *build(Model *m, bool integer) {
    glp_prob *p = glp_create_prob();
    int n = m->vars.size();
    glp_set_obj_dir(p, m->sense == -1 ? GLP_MAX : GLP_MIN);
    glp_set_obj_coef(p, 0, m->objcon);
    if (n) glp_add_cols(p, n);
    if (!m->rows.empty()) glp_add_rows(p, m->rows.size());
    for (int j = 0; j < n; ++j) {
        const Var &v = m->vars[j];
        double lo = v.lb, hi = v.ub;
        if (v.type == 'B') lo = std::max(lo, 0.0), hi = std::min(hi, 1.0);
        if (integer && (v.type == 'S' || v.type == 'N')) lo = std::min(lo, 0.0), hi = std::max(finite(m, hi), 0.0);
        glp_set_obj_coef(p, j + 1, v.obj);
        if (integer && v.type != 'C' && v.type != 'S') {
            glp_set_col_kind(p, j + 1, GLP_IV);
            lo = lo > -INF ? std::ceil(lo - 1e-9) : lo, hi = hi < INF ? std::floor(hi + 1e-9) : hi;
        }
        glp_set_col_bnds(p, j + 1, bounds_type(lo, hi), lo, hi);
    }
    for (size_t i = 0; i < m->rows.size(); ++i) set_row(p, i + 1, m->rows[i].lin, m->rows[i].lo, m->rows[i].hi);
    if (!integer) return p;
    for (int j = 0; j < n; ++j)
        if (m->vars[j].type == 'S' || m->vars[j].type == 'N') link(m, p, j, {add_binary(p)});
    for (const Sos &s : m->sos) {
        std::vector<int> order(s.ind.size());
        for (size_t k = 0; k < order.size(); ++k) order[k] = k;
        std::sort(order.begin(), order.end(), [&](int a, int b) { return s.w[a] < s.w[b]; });
        int segments = s.type == 1 ? order.size() : order.size() - 1;
        std::map<int, double> one;
        std::vector<int> bins;
        for (int k = 0; k < segments; ++k) bins.push_back(add_binary(p)), one[bins.back()] = 1;
        add_row(p, one, -INF, 1);
        for (size_t k = 0; k < order.size() && segments > 0; ++k) {
            std::vector<int> near;
            if (s.type == 1) near = {bins[k]};
            else {
                if (k > 0) near.push_back(bins[k - 1]);
                if ((int)k < segments) near.push_back(bins[k]);
            }
            link(m, p, s.ind[order[k]], near);
        }
    }
    for (const Indicator &g : m->inds) {
        // On: b when the value is 1, 1 - b when it is 0. a'x <= rhs + M (1 - on), M from the bounds.
        double most = 0, least = 0;
        for (auto &kv : g.lin) {
            double a = finite(m, m->vars[kv.first].lb), b = finite(m, m->vars[kv.first].ub);
            most += std::max(kv.second * a, kv.second * b), least += std::min(kv.second * a, kv.second * b);
        }
        for (int side = 0; side < 2; ++side) {
            if ((side == 0 && g.sense == '>') || (side == 1 && g.sense == '<')) continue;
            double big = side == 0 ? std::max(most - g.rhs, 0.0) : std::min(least - g.rhs, 0.0);
            std::map<int, double> lin = g.lin;
            lin[g.bin] += g.val ? big : -big;
            double rhs = g.rhs + (g.val ? big : 0);
            add_row(p, lin, side == 0 ? -INF : rhs, side == 0 ? rhs : INF);
        }
    }
    return p;
}

namespace {
int hook(void *info, const char *s) {
    logline((Env *)info, s);
    return 1;
}

struct Search {
    Model *m;
    glp_tree *tree = nullptr;
    int n, where = 0, stop = S_UNKNOWN, cuts = 0, branch = -1, way = 0, branchnode = 0;
    bool started = false, startsent = false;
    double incumbent = 0;
    std::vector<double> rel;
    std::vector<std::map<int, double>> cutrows;
    std::vector<std::pair<double, double>> cutbounds;
    std::vector<std::vector<double>> heuristic; // completed solutions for GLPK, full columns
};

// Solves a copy of the problem with the set (not UNDEF) values fixed. Gives the full column
// vector and the objective, or false where the completion is infeasible.
bool complete(Model *m, const std::vector<double> &set, std::vector<double> &cols, double &obj) {
    glp_prob *p = build(m, true);
    for (size_t j = 0; j < set.size() && j < m->vars.size(); ++j)
        if (set[j] != UNDEF) glp_set_col_bnds(p, j + 1, GLP_FX, set[j], set[j]);
    glp_smcp smcp;
    glp_init_smcp(&smcp);
    smcp.msg_lev = GLP_MSG_OFF;
    glp_iocp iocp;
    glp_init_iocp(&iocp);
    iocp.msg_lev = GLP_MSG_OFF;
    bool ok = glp_simplex(p, &smcp) == 0 && glp_get_status(p) == GLP_OPT && glp_intopt(p, &iocp) == 0
              && (glp_mip_status(p) == GLP_OPT || glp_mip_status(p) == GLP_FEAS);
    if (ok) {
        cols.assign(glp_get_num_cols(p), 0);
        for (size_t j = 0; j < cols.size(); ++j) cols[j] = glp_mip_col_val(p, j + 1);
        obj = glp_mip_obj_val(p);
    }
    glp_delete_prob(p);
    return ok;
}

void record(Search *s, const std::vector<double> &x) {
    s->m->pool.insert(s->m->pool.begin(), std::vector<double>(x.begin(), x.begin() + s->n));
}

// Calls the user's callback at this point of the search; a return of INTERRUPTED ends it.
void call(Search *s, int where) {
    if (!s->m->cb || s->stop) return;
    s->where = where;
    if (s->m->cb(s->m, s, where, s->m->usr) == S_INTERRUPTED) s->stop = S_INTERRUPTED;
    s->where = 0;
}

void callback(glp_tree *tree, void *info) {
    Search *s = (Search *)info;
    Model *m = s->m;
    glp_prob *p = glp_ios_get_prob(tree);
    s->tree = tree;
    if (!s->started) s->started = true, call(s, 3);
    int reason = glp_ios_reason(tree), active, nodes, total;
    glp_ios_tree_size(tree, &active, &nodes, &total);
    // A new incumbent, found by a node, GLPK's heuristics or a submitted solution.
    if (glp_mip_status(p) != GLP_UNDEF && (m->pool.empty() || glp_mip_obj_val(p) != s->incumbent)) {
        std::vector<double> x(s->n);
        for (int j = 0; j < s->n; ++j) x[j] = glp_mip_col_val(p, j + 1);
        s->incumbent = glp_mip_obj_val(p);
        record(s, x);
        call(s, 4);
        int maxsols = iparam(m, "MIP/MaxSols");
        if (maxsols > 0 && (int)m->pool.size() >= maxsols && !s->stop) s->stop = S_SOLUTION_LIMIT;
    }
    if (reason == GLP_IROWGEN) {
        s->rel.assign(s->n, 0);
        for (int j = 0; j < s->n; ++j) s->rel[j] = glp_get_col_prim(p, j + 1);
        s->cutrows.clear(), s->cutbounds.clear();
        call(s, 5);
        for (size_t k = 0; k < s->cutrows.size(); ++k) add_row(p, s->cutrows[k], s->cutbounds[k].first, s->cutbounds[k].second);
        s->rel.clear();
    } else if (reason == GLP_IHEUR) {
        if (!s->startsent) {
            s->startsent = true;
            std::vector<double> start(s->n), cols;
            double obj;
            for (int j = 0; j < s->n; ++j) start[j] = m->vars[j].start;
            if (std::any_of(start.begin(), start.end(), [](double v) { return v != UNDEF; }) && complete(m, start, cols, obj))
                s->heuristic.push_back(cols);
        }
        for (auto &cols : s->heuristic) {
            cols.resize(glp_get_num_cols(p));
            glp_ios_heur_sol(tree, cols.data() - 1);
        }
        s->heuristic.clear();
    } else if (reason == GLP_IBRANCH && s->branch >= 0 && s->branchnode == glp_ios_curr_node(tree)) {
        if (glp_ios_can_branch(tree, s->branch + 1))
            glp_ios_branch_upon(tree, s->branch + 1, s->way < 0 ? GLP_DN_BRNCH : s->way > 0 ? GLP_UP_BRNCH : GLP_NO_BRNCH);
        s->branch = -1;
    }
    int maxnodes = iparam(m, "MIP/MaxNodes");
    if (maxnodes >= 0 && total > maxnodes && !s->stop) s->stop = S_NODE_LIMIT;
    int best = glp_ios_best_node(tree);
    if (best) m->bound = glp_ios_node_bound(tree, best);
    if (!m->pool.empty() && best && std::fabs(glp_mip_obj_val(p) - m->bound) <= iparam(m, "MIP/GapAbs") && !s->stop)
        s->stop = S_OPTIMAL;
    if (s->stop) glp_ios_terminate(tree);
}

int status_of_lp(glp_prob *p, int ret) {
    if (ret == GLP_ENOPFS || ret == GLP_EBOUND) return S_INFEASIBLE;
    if (ret == GLP_ENODFS) return S_INF_OR_UBD;
    if (ret == GLP_EITLIM) return S_ITERATION_LIMIT;
    if (ret == GLP_ETMLIM) return S_TIME_LIMIT;
    switch (glp_get_status(p)) {
    case GLP_OPT: return S_OPTIMAL;
    case GLP_NOFEAS: return S_INFEASIBLE;
    case GLP_UNBND: return S_UNBOUNDED;
    default: return glp_get_prim_stat(p) == GLP_NOFEAS ? S_INFEASIBLE : glp_get_dual_stat(p) == GLP_NOFEAS ? S_UNBOUNDED : S_UNKNOWN;
    }
}
} // namespace

// Solves the problem built from the model and stores the results in it.
int solve_built(Model *m, glp_prob *p, bool integer) {
    int n = m->vars.size(), rows = m->rows.size();
    bool output = iparam(m, "OutputFlag") != 0;
    double maxtime = iparam(m, "MaxTime");
    int tm_lim = maxtime >= INT_MAX / 1000.0 ? INT_MAX : (int)(maxtime * 1000);
    glp_term_hook(hook, &m->env);
    glp_smcp smcp;
    glp_init_smcp(&smcp);
    smcp.msg_lev = output ? GLP_MSG_ON : GLP_MSG_OFF;
    smcp.it_lim = iparam(m, "SPX/MaxIterations");
    smcp.tm_lim = tm_lim;
    smcp.presolve = !integer && iparam(m, "Presolve") == 1;
    smcp.meth = iparam(m, "Method") == 1 ? GLP_DUALP : GLP_PRIMAL;
    double cutoff = iparam(m, "MIP/Cutoff");
    if (integer && std::fabs(cutoff) < INF) {
        std::map<int, double> obj;
        for (int j = 0; j < n; ++j) obj[j] = m->vars[j].obj;
        add_row(p, obj, m->sense == -1 ? cutoff - m->objcon : -INF, m->sense == -1 ? INF : cutoff - m->objcon);
    }
    if (!integer && iparam(m, "Method") == 2) {
        glp_iptcp iptcp;
        glp_init_iptcp(&iptcp);
        iptcp.msg_lev = smcp.msg_lev;
        int ret = glp_interior(p, &iptcp);
        int st = glp_ipt_status(p);
        m->status = ret == 0 && st == GLP_OPT ? S_OPTIMAL : st == GLP_NOFEAS || st == GLP_INFEAS ? S_INFEASIBLE : S_INF_OR_UBD;
        if ((m->has = m->status == S_OPTIMAL)) {
            m->objval = m->bound = glp_ipt_obj_val(p);
            for (int j = 1; j <= n; ++j) m->x.push_back(glp_ipt_col_prim(p, j)), m->rc.push_back(glp_ipt_col_dual(p, j));
            for (int i = 1; i <= rows; ++i) m->act.push_back(glp_ipt_row_prim(p, i)), m->dual.push_back(glp_ipt_row_dual(p, i));
        }
    } else {
        int ret = glp_simplex(p, &smcp);
        m->spxiters = glp_get_it_cnt(p);
        m->status = status_of_lp(p, ret);
        m->primalray = m->status == S_UNBOUNDED, m->dualray = m->status == S_INFEASIBLE;
        if (!integer) {
            m->has = m->status == S_OPTIMAL || (glp_get_prim_stat(p) == GLP_FEAS && !smcp.presolve);
            if (m->has) {
                m->objval = m->bound = glp_get_obj_val(p);
                for (int j = 1; j <= n; ++j) {
                    m->x.push_back(glp_get_col_prim(p, j)), m->rc.push_back(glp_get_col_dual(p, j));
                    m->cbasis.push_back(glp_get_col_stat(p, j));
                }
                for (int i = 1; i <= rows; ++i) {
                    m->act.push_back(glp_get_row_prim(p, i)), m->dual.push_back(glp_get_row_dual(p, i));
                    m->rbasis.push_back(glp_get_row_stat(p, i));
                }
            }
        } else if (m->status == S_OPTIMAL) {
            Search s;
            s.m = m, s.n = n;
            glp_iocp iocp;
            glp_init_iocp(&iocp);
            iocp.msg_lev = smcp.msg_lev;
            iocp.tm_lim = tm_lim;
            iocp.mip_gap = iparam(m, "MIP/GapRel");
            iocp.tol_int = iparam(m, "MIP/IntegerTolerance");
            iocp.cb_func = callback;
            iocp.cb_info = &s;
            m->bound = glp_get_obj_val(p);
            ret = glp_intopt(p, &iocp);
            int st = glp_mip_status(p);
            m->has = st == GLP_OPT || st == GLP_FEAS;
            m->status = ret == GLP_ESTOP ? s.stop : ret == GLP_ETMLIM ? S_TIME_LIMIT
                      : st == GLP_NOFEAS ? S_INFEASIBLE : m->has ? S_OPTIMAL : S_UNKNOWN;
            if (m->has) {
                m->objval = glp_mip_obj_val(p);
                if (m->status == S_OPTIMAL && ret == 0) m->bound = m->objval;
                for (int j = 1; j <= n; ++j) m->x.push_back(glp_mip_col_val(p, j));
                for (int i = 1; i <= rows; ++i) m->act.push_back(glp_mip_row_val(p, i));
                if (m->pool.empty() || m->pool.front() != m->x) m->pool.insert(m->pool.begin(), m->x);
                m->gapabs = std::fabs(m->objval - m->bound);
                m->gaprel = m->gapabs / std::max(std::fabs(m->objval), 1e-10);
            }
        } else if (m->status == S_UNBOUNDED) m->status = S_INF_OR_UBD;
    }
    glp_term_hook(nullptr, nullptr);
    return OKAY;
}

int solve_lp(Model *m) {
    bool integer = is_integer(m);
    glp_prob *p = build(m, integer);
    int error = solve_built(m, p, integer);
    glp_delete_prob(p);
    return error;
}

API int MDOgetintattr(Model *m, const char *name, int *v);

API int MDOcbget(Search *s, int where, int what, void *result) {
    Model *m = s->m;
    if (where != s->where || where < 3 || where > 5) return fail(&m->env, CB_INVALID_WHERE);
    double d = 0;
    int i = 0;
    int active = 0, nodes = 0, total = 0, node = s->tree ? glp_ios_curr_node(s->tree) : 0;
    if (s->tree) glp_ios_tree_size(s->tree, &active, &nodes, &total);
    switch (what) {
    case 200: return MDOgetintattr(m, "NumVars", (int *)result);
    case 201: return MDOgetintattr(m, "NumConstrs", (int *)result);
    case 202: return MDOgetintattr(m, "NumNZs", (int *)result);
    case 300: d = m->pool.empty() ? (m->sense == -1 ? -INF : INF) : objective_of(m, m->pool.front().data()); break;
    case 301: d = m->bound; break;
    case 302:
        if (where != 5) return fail(&m->env, CB_INVALID_WHAT);
        d = glp_get_obj_val(glp_ios_get_prob(s->tree));
        break;
    case 306: i = total; break;
    case 307: i = m->pool.size(); break;
    case 308: i = s->cuts; break;
    case 309: i = active; break;
    case 310: i = node; break;
    case 311: i = node ? glp_ios_node_level(s->tree, node) : 0; break;
    case 312: i = where == 3 ? 0 : 1; break;
    case 316:
        *(double **)result = m->pool.empty() ? nullptr : m->pool.front().data();
        return OKAY;
    case 317:
        if (where != 5) return fail(&m->env, CB_INVALID_WHAT);
        *(double **)result = s->rel.empty() ? nullptr : s->rel.data();
        return OKAY;
    default: return fail(&m->env, CB_INVALID_WHAT);
    }
    if (what >= 300 && what <= 302) *(double *)result = d;
    else *(int *)result = i;
    return OKAY;
}

API int MDOcbcut(Search *s, int len, const int *ind, const double *val, char sense, double rhs) {
    if (s->where != 5) return fail(&s->m->env, CB_INVALID_WHERE);
    std::map<int, double> lin;
    for (int k = 0; k < len; ++k) lin[ind[k]] += val[k];
    s->cutrows.push_back(lin);
    s->cutbounds.push_back({sense == '<' ? -INF : rhs, sense == '>' ? INF : rhs});
    s->cuts++;
    return OKAY;
}

API int MDOcbbranch(Search *s, int var, double, int way) {
    if (s->where != 5) return fail(&s->m->env, CB_INVALID_WHERE);
    if (var < 0 || var >= s->n) return fail(&s->m->env, INVALID_COL_IDX);
    s->branch = var, s->way = way, s->branchnode = glp_ios_curr_node(s->tree);
    return OKAY;
}

API int MDOcbsolution(Search *s, const double *solution, double *objP) {
    std::vector<double> set(solution, solution + s->n), cols;
    if (!complete(s->m, set, cols, *objP)) return 1;
    s->heuristic.push_back(cols);
    return OKAY;
}

namespace {
bool ends_with(const std::string &s, const char *suffix) {
    size_t n = strlen(suffix);
    return s.size() >= n && s.compare(s.size() - n, n, suffix) == 0;
}

bool exists(const char *filename) {
    FILE *f = fopen(filename, "r");
    if (f) fclose(f);
    return f != nullptr;
}
} // namespace

API int MDOnewmodel(Env *, Model **, const char *, int, const double *, const double *, const double *, const char *, const char **);
API int MDOwriteparams(Env *e, const char *filename);
API int MDOreadparams(Env *e, const char *filename);

// .mps and .lp models through GLPK's readers.
API int MDOreadmodel(Env *env, const char *filename, Model **modelP) {
    std::string name = filename ? filename : "";
    bool mps = ends_with(name, ".mps"), lp = ends_with(name, ".lp");
    if (!mps && !lp) return fail(env, FORMAT_ERROR);
    if (!exists(filename)) return fail(env, FILE_READ_ERROR);
    // GLPK's MPS reader has no OBJSENSE section: it is taken out here and applied below.
    std::string text, tmp = std::string(filename) + ".glpk";
    bool max = false;
    if (mps) {
        FILE *f = fopen(filename, "r");
        char line[4096];
        while (fgets(line, sizeof line, f)) {
            if (strncmp(line, "OBJSENSE", 8) == 0 && fgets(line, sizeof line, f)) max = strstr(line, "MAX") != nullptr;
            else text += line;
        }
        fclose(f);
        f = fopen(tmp.c_str(), "w");
        if (f) fputs(text.c_str(), f), fclose(f);
    }
    glp_prob *p = glp_create_prob();
    glp_term_out(GLP_OFF);
    int ret = mps ? glp_read_mps(p, GLP_MPS_FILE, nullptr, tmp.c_str()) : glp_read_lp(p, nullptr, filename);
    glp_term_out(GLP_ON);
    if (mps) remove(tmp.c_str()), glp_set_obj_dir(p, max ? GLP_MAX : GLP_MIN);
    int error = ret ? fail(env, FORMAT_ERROR) : MDOnewmodel(env, modelP, glp_get_prob_name(p), 0, 0, 0, 0, 0, 0);
    if (error) return glp_delete_prob(p), error;
    Model *m = *modelP;
    m->sense = glp_get_obj_dir(p) == GLP_MAX ? -1 : 1;
    m->objcon = glp_get_obj_coef(p, 0);
    for (int j = 1; j <= glp_get_num_cols(p); ++j) {
        Var v;
        int type = glp_get_col_type(p, j);
        v.lb = type == GLP_FR || type == GLP_UP ? -INF : glp_get_col_lb(p, j);
        v.ub = type == GLP_FR || type == GLP_LO ? INF : glp_get_col_ub(p, j);
        v.obj = glp_get_obj_coef(p, j);
        v.type = glp_get_col_kind(p, j) == GLP_CV ? 'C' : glp_get_col_kind(p, j) == GLP_BV ? 'B' : 'I';
        v.name = glp_get_col_name(p, j) ? glp_get_col_name(p, j) : "C" + std::to_string(j - 1);
        m->vars.push_back(v);
    }
    std::vector<int> ind(glp_get_num_cols(p) + 1);
    std::vector<double> val(glp_get_num_cols(p) + 1);
    for (int i = 1; i <= glp_get_num_rows(p); ++i) {
        Row r;
        int type = glp_get_row_type(p, i);
        r.lo = type == GLP_FR || type == GLP_UP ? -INF : glp_get_row_lb(p, i);
        r.hi = type == GLP_FR || type == GLP_LO ? INF : glp_get_row_ub(p, i);
        for (int k = 1, len = glp_get_mat_row(p, i, ind.data(), val.data()); k <= len; ++k) r.lin[ind[k] - 1] = val[k];
        r.name = glp_get_row_name(p, i) ? glp_get_row_name(p, i) : "R" + std::to_string(i - 1);
        m->rows.push_back(r);
    }
    glp_delete_prob(p);
    return OKAY;
}

// .mps and .lp models (their linear and integer parts), .sol solutions and .prm parameters.
API int MDOwrite(Model *m, const char *filename) {
    std::string name = filename ? filename : "";
    if (ends_with(name, ".prm")) return MDOwriteparams(&m->env, filename);
    if (ends_with(name, ".sol")) {
        if (!m->has) return fail(&m->env, NO_SOLN);
        FILE *f = fopen(filename, "w");
        if (!f) return fail(&m->env, FILE_WRITE_ERROR);
        for (size_t j = 0; j < m->vars.size(); ++j) fprintf(f, "%s %.17g\n", m->vars[j].name.c_str(), m->x[j]);
        fclose(f);
        return OKAY;
    }
    bool mps = ends_with(name, ".mps"), lp = ends_with(name, ".lp");
    if (!mps && !lp) return fail(&m->env, FORMAT_ERROR);
    glp_prob *p = build(m, false);
    glp_set_prob_name(p, m->name.empty() ? nullptr : m->name.c_str());
    for (size_t j = 0; j < m->vars.size(); ++j) {
        glp_set_col_name(p, j + 1, m->vars[j].name.c_str());
        if (m->vars[j].type != 'C' && m->vars[j].type != 'S') glp_set_col_kind(p, j + 1, GLP_IV);
    }
    for (size_t i = 0; i < m->rows.size(); ++i) glp_set_row_name(p, i + 1, m->rows[i].name.c_str());
    glp_term_out(GLP_OFF);
    int ret = mps ? glp_write_mps(p, GLP_MPS_FILE, nullptr, filename) : glp_write_lp(p, nullptr, filename);
    glp_term_out(GLP_ON);
    glp_delete_prob(p);
    if (ret) return fail(&m->env, FILE_WRITE_ERROR);
    if (mps && m->sense == -1) {
        // An OBJSENSE section after the NAME line keeps a maximization.
        std::string text;
        FILE *f = fopen(filename, "r");
        char line[4096];
        while (fgets(line, sizeof line, f)) {
            text += line;
            if (strncmp(line, "NAME", 4) == 0) text += "OBJSENSE\n    MAX\n";
        }
        fclose(f);
        f = fopen(filename, "w");
        fputs(text.c_str(), f);
        fclose(f);
    }
    return OKAY;
}

// .prm into the model's parameters; .sol and .mst ('name value' lines) as Start values.
API int MDOread(Model *m, const char *filename) {
    std::string name = filename ? filename : "";
    bool prm = ends_with(name, ".prm");
    if (!prm && !ends_with(name, ".sol") && !ends_with(name, ".mst")) return fail(&m->env, FORMAT_ERROR);
    if (!exists(filename)) return fail(&m->env, FILE_READ_ERROR);
    if (prm) return MDOreadparams(&m->env, filename);
    FILE *f = fopen(filename, "r");
    char line[1024], var[512];
    double value;
    while (fgets(line, sizeof line, f))
        if (sscanf(line, "%511s %lf", var, &value) == 2)
            for (Var &v : m->vars)
                if (v.name == var) v.start = value;
    fclose(f);
    return OKAY;
}
