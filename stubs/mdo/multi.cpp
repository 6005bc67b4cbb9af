// Stand-in for the native solver library: irreducible infeasible sets, feasibility relaxations
// and models of several objectives, each solved through copies of the model.
#include "mdo.h"
#include <glpk.h>
#include <algorithm>
#include <cmath>

glp_prob *build(Model *m, bool integer);
API int MDOoptimize(Model *m);

namespace {
// Whether the model is feasible with only the rows and variable bounds that are on.
bool feasible(Model *m, const std::vector<bool> &rowon, const std::vector<bool> &varon) {
    glp_prob *p = build(m, false);
    for (size_t j = 0; j < m->vars.size(); ++j) {
        glp_set_obj_coef(p, j + 1, 0);
        if (!varon[j]) glp_set_col_bnds(p, j + 1, GLP_FR, 0, 0);
    }
    for (size_t i = 0; i < m->rows.size(); ++i)
        if (!rowon[i]) glp_set_row_bnds(p, i + 1, GLP_FR, 0, 0);
    glp_smcp smcp;
    glp_init_smcp(&smcp);
    smcp.msg_lev = GLP_MSG_OFF;
    bool ok = glp_simplex(p, &smcp) == 0 && glp_get_prim_stat(p) == GLP_FEAS;
    glp_delete_prob(p);
    return ok;
}

// A copy of the model with its own objective and none of the further ones.
Model plain_copy(Model *m) {
    Model copy = *m;
    copy.objs.clear();
    copy.relax = false;
    copy.cb = nullptr;
    return copy;
}

// Solves the copy and takes its results for the model's own variables and rows.
int solve_copy(Model *m, Model &copy) {
    int error = MDOoptimize(&copy);
    size_t n = m->vars.size(), rows = m->rows.size();
    m->status = copy.status, m->has = copy.has, m->objval = copy.objval, m->bound = copy.bound;
    m->gapabs = copy.gapabs, m->gaprel = copy.gaprel;
    m->spxiters = copy.spxiters, m->ipmiters = copy.ipmiters, m->primalray = copy.primalray, m->dualray = copy.dualray;
    auto take = [](auto &to, const auto &from, size_t len) { to.assign(from.begin(), from.begin() + std::min(len, from.size())); };
    take(m->x, copy.x, n), take(m->rc, copy.rc, n), take(m->cbasis, copy.cbasis, n);
    take(m->dual, copy.dual, rows), take(m->rbasis, copy.rbasis, rows);
    m->psdx = copy.psdx, m->act.clear(), m->pool.clear();
    for (auto &x : copy.pool) m->pool.emplace_back(x.begin(), x.begin() + n);
    for (size_t i = 0; m->has && i < rows; ++i) m->act.push_back(row_value(m->rows[i], m->x.data()));
    return error;
}

int add_var(Model &c, double lb, double ub, double obj, char type) {
    Var v;
    v.lb = lb, v.ub = ub, v.obj = obj, v.type = type, v.name = "relax" + std::to_string(c.vars.size());
    c.vars.push_back(v);
    return c.vars.size() - 1;
}

int add_row(Model &c, std::map<int, double> lin, double lo, double hi) {
    Row r;
    r.lin = lin, r.lo = lo, r.hi = hi;
    c.rows.push_back(r);
    return c.rows.size() - 1;
}

// The relaxed copy: a slack for each relaxable bound and row, with the penalty of the
// violations as its objective, or, with a level, as a row that keeps it at that level.
Model relaxed(Model *m, double level) {
    Model c = plain_copy(m);
    std::vector<std::pair<int, double>> slacks;
    for (size_t j = 0; j < m->vars.size(); ++j) {
        if (m->lbpen[j] < INF && m->vars[j].lb > -INF) {
            int e = add_var(c, 0, INF, 0, 'C');
            add_row(c, {{(int)j, 1}, {e, 1}}, m->vars[j].lb, INF);
            c.vars[j].lb = -INF, slacks.push_back({e, m->lbpen[j]});
        }
        if (m->ubpen[j] < INF && m->vars[j].ub < INF) {
            int e = add_var(c, 0, INF, 0, 'C');
            add_row(c, {{(int)j, 1}, {e, -1}}, -INF, m->vars[j].ub);
            c.vars[j].ub = INF, slacks.push_back({e, m->ubpen[j]});
        }
    }
    for (size_t i = 0; i < m->rows.size(); ++i)
        if (m->rowpen[i] < INF) {
            int up = add_var(c, 0, INF, 0, 'C'), down = add_var(c, 0, INF, 0, 'C');
            c.rows[i].lin[up] = 1, c.rows[i].lin[down] = -1;
            slacks.push_back({up, m->rowpen[i]}), slacks.push_back({down, m->rowpen[i]});
        }
    Row penalty;
    for (auto &s : slacks) {
        if (m->relaxtype == 1) penalty.q.push_back({s.first, s.first, s.second});
        else if (m->relaxtype == 2) {
            int z = add_var(c, 0, 1, 0, 'B');
            add_row(c, {{s.first, 1}, {z, -iparam(m, "MIP/LinearizationBigM")}}, -INF, 0);
            penalty.lin[z] = s.second;
        } else penalty.lin[s.first] = s.second;
    }
    if (level >= 0) {
        penalty.hi = level + 1e-8 * std::max(1.0, level), penalty.kind = penalty.q.empty() ? 0 : 1;
        c.rows.push_back(penalty);
        return c;
    }
    for (Var &v : c.vars) v.obj = 0;
    for (auto &kv : penalty.lin) c.vars[kv.first].obj = kv.second;
    c.qobj = penalty.q, c.objcon = 0, c.sense = 1;
    return c;
}

double objective_value(const Objective &o, const std::vector<double> &x) {
    double v = o.con;
    for (auto &kv : o.lin) v += kv.second * x[kv.first];
    return v;
}

// Solves the objectives by priority, higher first, blending those of one priority by weight;
// each later level keeps the earlier objectives near their optimum.
int solve_multi(Model *m) {
    Model c = plain_copy(m);
    std::vector<int> priorities;
    for (const Objective &o : m->objs) priorities.push_back(o.priority);
    std::sort(priorities.rbegin(), priorities.rend());
    priorities.erase(std::unique(priorities.begin(), priorities.end()), priorities.end());
    for (int priority : priorities) {
        for (Var &v : c.vars) v.obj = 0;
        c.objcon = 0, c.qobj.clear();
        for (const Objective &o : m->objs) {
            if (o.priority != priority) continue;
            for (auto &kv : o.lin) c.vars[kv.first].obj += o.weight * kv.second;
            c.objcon += o.weight * o.con;
        }
        if (int error = solve_copy(m, c)) return error;
        if (m->status != S_OPTIMAL) return OKAY;
        for (Objective &o : m->objs) {
            if (o.priority != priority) continue;
            double v = objective_value(o, m->x), tol = std::max(o.abstol, o.reltol * std::fabs(v));
            add_row(c, o.lin, m->sense == 1 ? -INF : v - tol - o.con, m->sense == 1 ? v + tol - o.con : INF);
        }
    }
    for (Objective &o : m->objs) o.val = objective_value(o, m->x);
    m->objval = m->bound = m->objs[0].val;
    return OKAY;
}
} // namespace

API int MDOcomputeIIS(Model *m) {
    std::vector<bool> rowon(m->rows.size(), true), varon(m->vars.size(), true);
    if (feasible(m, rowon, varon)) return fail(&m->env, IIS_FEASIBLE);
    // Deletion filter: drop each row and each variable's bounds that the infeasibility does not need.
    for (size_t i = 0; i < rowon.size(); ++i) {
        rowon[i] = false;
        if (feasible(m, rowon, varon)) rowon[i] = true;
    }
    for (size_t j = 0; j < varon.size(); ++j) {
        varon[j] = false;
        if (feasible(m, rowon, varon)) varon[j] = true;
    }
    m->iisrow.assign(rowon.begin(), rowon.end());
    m->iisvar.assign(varon.begin(), varon.end());
    for (size_t i = 0; i < rowon.size(); ++i) m->iisrow[i] = rowon[i] && (m->rows[i].lo > -INF || m->rows[i].hi < INF);
    for (size_t j = 0; j < varon.size(); ++j) m->iisvar[j] = varon[j] && (m->vars[j].lb > -INF || m->vars[j].ub < INF);
    return OKAY;
}

API int MDOfeasrelax(Model *m, int relaxobjtype, int minrelax, const double *lbpen, const double *ubpen,
                     const double *rhspen, double *feasobjP) {
    if (relaxobjtype < 0 || relaxobjtype > 2) return fail(&m->env, INVALID_ARGUMENT);
    size_t n = m->vars.size(), rows = m->rows.size();
    m->lbpen.assign(lbpen, lbpen + n), m->ubpen.assign(ubpen, ubpen + n), m->rowpen.assign(rhspen, rhspen + rows);
    m->relax = true, m->relaxtype = relaxobjtype, m->relaxlevel = -1;
    *feasobjP = 0;
    if (!minrelax) return OKAY;
    Model c = relaxed(m, -1);
    if (int error = MDOoptimize(&c)) return error;
    if (c.status != S_OPTIMAL) return fail(&m->env, NO_SOLN);
    *feasobjP = m->relaxlevel = c.objval;
    return OKAY;
}

// The next optimize after feasrelax, and any optimize of a model of several objectives.
int solve_special(Model *m) {
    if (!m->relax) return solve_multi(m);
    m->relax = false;
    Model c = relaxed(m, m->relaxlevel);
    return solve_copy(m, c);
}
