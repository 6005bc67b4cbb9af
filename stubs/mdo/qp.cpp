// Stand-in for the native solver library: continuous models with a quadratic objective or
// quadratic rows, solved through Ipopt's C interface.
#include "mdo.h"
#include <IpStdCInterface.h>

namespace {
struct Qp {
    Model *m;
    std::vector<std::map<int, int>> jac;     // row -> variable -> position in the Jacobian
    std::map<std::pair<int, int>, int> hess; // (row, col) of the lower triangle -> position
    int njac = 0, iters = 0;
};

Bool eval_f(Index, Number *x, Bool, Number *obj, UserDataPtr data) {
    Model *m = ((Qp *)data)->m;
    double v = objective_of(m, x);
    for (const QTerm &t : m->qobj) v += t.v * x[t.i] * x[t.j];
    *obj = m->sense * v;
    return 1;
}

void add_gradient(const std::map<int, double> *lin, const std::vector<QTerm> &q, const Number *x, double scale, Number *out) {
    if (lin)
        for (auto &kv : *lin) out[kv.first] += scale * kv.second;
    for (const QTerm &t : q) out[t.i] += scale * t.v * x[t.j], out[t.j] += scale * t.v * x[t.i];
}

Bool eval_grad_f(Index n, Number *x, Bool, Number *grad, UserDataPtr data) {
    Model *m = ((Qp *)data)->m;
    for (int j = 0; j < n; ++j) grad[j] = m->sense * m->vars[j].obj;
    add_gradient(nullptr, m->qobj, x, m->sense, grad);
    return 1;
}

Bool eval_g(Index, Number *x, Bool, Index rows, Number *g, UserDataPtr data) {
    Model *m = ((Qp *)data)->m;
    for (int i = 0; i < rows; ++i) g[i] = row_value(m->rows[i], x);
    return 1;
}

Bool eval_jac_g(Index n, Number *x, Bool, Index rows, Index, Index *iRow, Index *jCol, Number *values, UserDataPtr data) {
    Qp *qp = (Qp *)data;
    std::vector<double> grad(n);
    for (int i = 0; i < rows; ++i) {
        if (!values) {
            for (auto &kv : qp->jac[i]) iRow[kv.second] = i, jCol[kv.second] = kv.first;
            continue;
        }
        std::fill(grad.begin(), grad.end(), 0.0);
        add_gradient(&qp->m->rows[i].lin, qp->m->rows[i].q, x, 1, grad.data());
        for (auto &kv : qp->jac[i]) values[kv.second] = grad[kv.first];
    }
    return 1;
}

void add_hessian(Qp *qp, const std::vector<QTerm> &q, double scale, Number *values) {
    for (const QTerm &t : q)
        values[qp->hess[{std::max(t.i, t.j), std::min(t.i, t.j)}]] += scale * t.v * (t.i == t.j ? 2 : 1);
}

Bool eval_h(Index, Number *, Bool, Number obj_factor, Index rows, Number *lambda, Bool, Index nele,
            Index *iRow, Index *jCol, Number *values, UserDataPtr data) {
    Qp *qp = (Qp *)data;
    if (!values) {
        for (auto &kv : qp->hess) iRow[kv.second] = kv.first.first, jCol[kv.second] = kv.first.second;
        return 1;
    }
    std::fill(values, values + nele, 0.0);
    add_hessian(qp, qp->m->qobj, obj_factor * qp->m->sense, values);
    for (int i = 0; i < rows; ++i) add_hessian(qp, qp->m->rows[i].q, lambda[i], values);
    return 1;
}

Bool count(Index, Index iter, Number, Number, Number, Number, Number, Number, Number, Number, Index, UserDataPtr data) {
    ((Qp *)data)->iters = iter;
    return 1;
}

void structure(Qp &qp, const std::vector<QTerm> &q) {
    for (const QTerm &t : q) qp.hess.emplace(std::make_pair(std::max(t.i, t.j), std::min(t.i, t.j)), qp.hess.size());
}
} // namespace

int solve_qp(Model *m) {
    int n = m->vars.size(), rows = m->rows.size();
    Qp qp;
    qp.m = m;
    qp.jac.resize(rows);
    std::vector<double> xl(n), xu(n), gl(rows), gu(rows), x(n), g(rows), mult(rows), zl(n), zu(n);
    for (int i = 0; i < rows; ++i) {
        const Row &r = m->rows[i];
        for (auto &kv : r.lin) qp.jac[i].emplace(kv.first, 0);
        for (const QTerm &t : r.q) qp.jac[i].emplace(t.i, 0), qp.jac[i].emplace(t.j, 0);
        for (auto &kv : qp.jac[i]) kv.second = qp.njac++;
        gl[i] = r.lo, gu[i] = r.hi;
        structure(qp, r.q);
    }
    structure(qp, m->qobj);
    for (int j = 0; j < n; ++j) {
        const Var &v = m->vars[j];
        xl[j] = v.lb, xu[j] = v.ub;
        x[j] = v.start != UNDEF ? v.start : v.lb > 0 ? v.lb : v.ub < 0 ? v.ub : 0;
    }
    IpoptProblem p = CreateIpoptProblem(n, xl.data(), xu.data(), rows, gl.data(), gu.data(), qp.njac, qp.hess.size(), 0,
                                        eval_f, eval_g, eval_grad_f, eval_jac_g, eval_h);
    bool output = iparam(m, "OutputFlag") && iparam(m, "LogToConsole");
    AddIpoptIntOption(p, (char *)"print_level", output ? 5 : 0);
    AddIpoptStrOption(p, (char *)"sb", (char *)"yes");
    AddIpoptIntOption(p, (char *)"max_iter", iparam(m, "IPM/MaxIterations"));
    if (iparam(m, "MaxTime") < INF) AddIpoptNumOption(p, (char *)"max_cpu_time", iparam(m, "MaxTime"));
    AddIpoptNumOption(p, (char *)"tol", iparam(m, "IPM/GapTolerance"));
    AddIpoptNumOption(p, (char *)"compl_inf_tol", iparam(m, "IPM/GapTolerance"));
    AddIpoptNumOption(p, (char *)"constr_viol_tol", iparam(m, "IPM/PrimalTolerance"));
    AddIpoptNumOption(p, (char *)"dual_inf_tol", iparam(m, "IPM/DualTolerance"));
    SetIntermediateCallback(p, count);
    double obj = 0;
    int ret = IpoptSolve(p, x.data(), g.data(), &obj, mult.data(), zl.data(), zu.data(), &qp);
    FreeIpoptProblem(p);
    m->ipmiters = qp.iters;
    m->status = ret == Solve_Succeeded || ret == Solved_To_Acceptable_Level ? S_OPTIMAL
              : ret == Infeasible_Problem_Detected ? S_INFEASIBLE : ret == Diverging_Iterates ? S_UNBOUNDED
              : ret == Maximum_Iterations_Exceeded ? S_ITERATION_LIMIT : ret == Maximum_CpuTime_Exceeded ? S_TIME_LIMIT : S_UNKNOWN;
    m->has = m->status == S_OPTIMAL || m->status == S_ITERATION_LIMIT || m->status == S_TIME_LIMIT;
    if (m->has) {
        m->objval = m->bound = m->sense * obj;
        m->x = x, m->act = g;
        for (int i = 0; i < rows; ++i) m->dual.push_back(-m->sense * mult[i]);
        for (int j = 0; j < n; ++j) m->rc.push_back(m->sense * (zl[j] - zu[j]));
    }
    return OKAY;
}
