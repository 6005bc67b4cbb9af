// Stand-in for the native solver library: models with PSD variables solved through DSDP. The
// model becomes DSDP's primal form: minimize c'x + sum <C_j, X_j> subject to equalities, with
// x >= 0 in one LP cone and each X_j in an SDP cone.
#include "mdo.h"
extern "C" {
#include <dsdp5.h>
}

namespace {
struct Equality { std::map<int, double> lp; std::map<int, std::map<int, double>> psd; double rhs; };

// Packed lower triangle position of entry (r, c) of the symmetric part.
int packed(int r, int c) { return r >= c ? r * (r + 1) / 2 + c : c * (c + 1) / 2 + r; }

// Adds the given entries, by flat index, to the packed symmetric matrix: an off-diagonal entry
// stands for itself and its mirror.
void add_matrix(std::map<int, double> &out, const std::map<int, double> &entries, int dim, double scale) {
    for (auto &kv : entries) out[packed(kv.first / dim, kv.first % dim)] += scale * kv.second;
}

// <C, X> for such entries of C and the full matrix X, an off-diagonal entry counted twice.
double inner(const std::map<int, double> &entries, const std::vector<double> &x, int dim) {
    double sum = 0;
    for (auto &kv : entries) sum += kv.second * x[kv.first] * (kv.first / dim == kv.first % dim ? 1 : 2);
    return sum;
}
} // namespace

int solve_sdp(Model *m) {
    int n = m->vars.size(), lpvars = 0;
    std::vector<double> cost, offset(n);
    std::vector<std::vector<std::pair<int, double>>> parts(n); // x_k = offset + sum coef * s
    std::vector<Equality> eqs;
    auto newvar = [&](double c) { cost.push_back(c); return lpvars++; };
    for (int k = 0; k < n; ++k) {
        const Var &v = m->vars[k];
        double c = m->sense * v.obj;
        if (v.lb > -INF) {
            offset[k] = v.lb;
            int s = newvar(c);
            parts[k] = {{s, 1}};
            if (v.ub < INF) eqs.push_back({{{s, 1}, {newvar(0), 1}}, {}, v.ub - v.lb});
        } else if (v.ub < INF) offset[k] = v.ub, parts[k] = {{newvar(-c), -1}};
        else parts[k] = {{newvar(c), 1}, {newvar(-c), -1}};
    }
    std::vector<int> roweq(m->rows.size(), -1);
    for (size_t i = 0; i < m->rows.size(); ++i) {
        const Row &r = m->rows[i];
        if (r.lo <= -INF && r.hi >= INF) continue;
        Equality e;
        double constant = 0;
        for (auto &kv : r.lin) {
            constant += kv.second * offset[kv.first];
            for (auto &part : parts[kv.first]) e.lp[part.first] += kv.second * part.second;
        }
        for (auto &kv : r.psd) add_matrix(e.psd[kv.first], kv.second, m->psd[kv.first].dim, 1);
        bool low = r.lo > -INF, high = r.hi < INF;
        e.rhs = (low ? r.lo : r.hi) - constant;
        int w = low && high && r.lo == r.hi ? -1 : newvar(0);
        if (w >= 0) e.lp[w] = low ? -1 : 1;
        roweq[i] = eqs.size();
        eqs.push_back(e);
        if (low && high && w >= 0) eqs.push_back({{{w, 1}, {newvar(0), 1}}, {}, r.hi - r.lo});
    }
    int meq = eqs.size();
    DSDP dsdp;
    DSDPCreate(meq, &dsdp);
    for (int i = 0; i < meq; ++i) DSDPSetDualObjective(dsdp, i + 1, eqs[i].rhs);
    // The LP cone's data by column: the costs, then each equality's coefficients.
    std::vector<int> ik{0}, rows;
    std::vector<double> vals;
    for (int l = 0; l < lpvars; ++l) rows.push_back(l), vals.push_back(cost[l]);
    ik.push_back(rows.size());
    for (auto &e : eqs) {
        for (auto &kv : e.lp) rows.push_back(kv.first), vals.push_back(kv.second);
        ik.push_back(rows.size());
    }
    LPCone lpcone = nullptr;
    if (lpvars) DSDPCreateLPCone(dsdp, &lpcone), LPConeSetData(lpcone, lpvars, ik.data(), rows.data(), vals.data());
    // One SDP block for each PSD variable: its objective, then its part of each equality.
    SDPCone sdpcone = nullptr;
    std::vector<std::vector<int>> ind;
    std::vector<std::vector<double>> val;
    if (!m->psd.empty()) DSDPCreateSDPCone(dsdp, m->psd.size(), &sdpcone);
    for (size_t j = 0; j < m->psd.size(); ++j) {
        int dim = m->psd[j].dim;
        SDPConeSetBlockSize(sdpcone, j, dim);
        for (int i = 0; i <= meq; ++i) {
            std::map<int, double> entries;
            if (i == 0) add_matrix(entries, m->psd[j].obj, dim, m->sense);
            else if (eqs[i - 1].psd.count(j)) entries = eqs[i - 1].psd[j];
            if (entries.empty()) continue;
            ind.emplace_back(), val.emplace_back();
            for (auto &kv : entries) ind.back().push_back(kv.first), val.back().push_back(kv.second);
            SDPConeSetASparseVecMat(sdpcone, j, i, dim, 1.0, 0, ind.back().data(), val.back().data(), entries.size());
        }
    }
    DSDPSetMaxIts(dsdp, iparam(m, "IPM/MaxIterations"));
    DSDPSetGapTolerance(dsdp, iparam(m, "IPM/GapTolerance"));
    DSDPSetStandardMonitor(dsdp, iparam(m, "OutputFlag") && iparam(m, "LogToConsole") ? 1 : 0);
    DSDPTerminationReason reason = CONTINUE_ITERATING;
    DSDPSolutionType type = DSDP_PDUNKNOWN;
    int its = 0;
    if (DSDPSetup(dsdp) == 0 && DSDPSolve(dsdp) == 0) {
        DSDPStopReason(dsdp, &reason);
        DSDPGetSolutionType(dsdp, &type);
        DSDPComputeX(dsdp);
    }
    DSDPGetIts(dsdp, &its);
    m->ipmiters = its;
    m->status = reason == DSDP_MAX_IT ? S_ITERATION_LIMIT : type == DSDP_PDFEASIBLE ? S_OPTIMAL
              : type == DSDP_UNBOUNDED ? S_INFEASIBLE : type == DSDP_INFEASIBLE ? S_UNBOUNDED : S_UNKNOWN;
    m->has = m->status == S_OPTIMAL || m->status == S_ITERATION_LIMIT;
    if (m->has) {
        double *s = nullptr, *xx = nullptr;
        int len = 0;
        if (lpcone) LPConeGetXArray(lpcone, &s, &len);
        std::vector<double> y(meq);
        DSDPGetY(dsdp, y.data(), meq);
        m->x = offset;
        for (int k = 0; k < n; ++k)
            for (auto &part : parts[k]) m->x[k] += part.second * s[part.first];
        m->objval = objective_of(m, m->x.data());
        for (size_t j = 0; j < m->psd.size(); ++j) {
            int dim = m->psd[j].dim;
            SDPConeGetXArray(sdpcone, j, &xx, &len);
            m->psdx.emplace_back(dim * dim);
            for (int r = 0; r < dim; ++r)
                for (int c = 0; c < dim; ++c) m->psdx[j][r * dim + c] = xx[packed(r, c)];
            m->objval += inner(m->psd[j].obj, m->psdx[j], dim);
        }
        m->bound = m->objval;
        for (size_t i = 0; i < m->rows.size(); ++i) {
            double a = row_value(m->rows[i], m->x.data());
            for (auto &kv : m->rows[i].psd) a += inner(kv.second, m->psdx[kv.first], m->psd[kv.first].dim);
            m->act.push_back(a);
            m->dual.push_back(roweq[i] < 0 ? 0 : m->sense * y[roweq[i]]);
        }
    }
    DSDPDestroy(dsdp);
    return OKAY;
}
