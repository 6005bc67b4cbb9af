// Stand-in for the native solver library that src/Native.cs binds to: shared declarations.
// It keeps environments, parameters, models and attributes itself and hands the solving on to
// GLPK (linear and integer models), Ipopt (quadratic ones) and DSDP (semidefinite ones).
#pragma once
#include <map>
#include <string>
#include <vector>

#define API extern "C" __attribute__((visibility("default")))

const double INF = 1e20, UNDEF = -1.23457e+88;

// Codes of MDO.Error and MDO.Status that the stand-in returns.
enum {
    OKAY = 0, INVALID_ARGUMENT = -3, FILE_READ_ERROR = -1001, FILE_WRITE_ERROR = -1002,
    FORMAT_ERROR = -1100, MODEL_INPUT_ERROR = -2000, INVALID_ROW_IDX = -2002, INVALID_COL_IDX = -2003,
    INVALID_SYM_MAT_IDX = -2006, INVALID_STR_ATTR = -2010, INVALID_INT_ATTR = -2011,
    INVALID_REAL_ATTR = -2012, INVALID_CHAR_ATTR = -2014, INVALID_MAT_ATTR = -2015,
    INVALID_ATTR_NAME = -2019, INVALID_SOS_TYPE = -2020, INVALID_SOS_IDX = -2021,
    INVALID_INDICATOR_COL_IDX = -2022, INVALID_INDICATOR_ROW_IDX = -2023, DATA_NOT_AVAILABLE = -2025,
    SINGLE_OBJ_MODEL = -2026, INVALID_OBJN_IDX = -2027, NO_SOLN = -3000, IIS_NO_SOLN = -3004,
    IIS_FEASIBLE = -3005, INVALID_SOL_IDX = -3006, PARAM_SET_ERROR = -4000, PARAM_GET_ERROR = -4001,
    CB_INVALID_WHERE = -5000, CB_INVALID_WHAT = -5001, SOLVER_NOT_AVAILABLE = -9012,
    SIMPLEX_NUMERIC = -10000, INTERIOR_NUMERIC = -20000
};
enum { S_UNKNOWN, S_OPTIMAL, S_INFEASIBLE, S_UNBOUNDED, S_INF_OR_UBD, S_SUB_OPTIMAL, S_ITERATION_LIMIT,
       S_TIME_LIMIT, S_NODE_LIMIT, S_SOLUTION_LIMIT, S_STALLING_NODE_LIMIT, S_INTERRUPTED };

struct Env {
    std::vector<double> num;      // value of each parameter of the table, by its position
    std::vector<std::string> str; // the same for string parameters
    bool started = false;
    std::string err, logfile;     // the last failure's message; the log file named at load
};

struct Var { double lb = 0, ub = INF, obj = 0, start = UNDEF; char type = 'C'; std::string name; };
struct QTerm { int i, j; double v; };
// Linear, quadratic and PSD rows share one index space; kind is 0, 1 or 2 for the three.
struct Row {
    std::map<int, double> lin;
    std::vector<QTerm> q;
    std::map<int, std::map<int, double>> psd; // PSD variable -> flat index -> value
    double lo = -INF, hi = INF;
    int kind = 0;
    std::string name;
};
struct PsdVar { int dim; std::map<int, double> obj; std::string name; };
struct Sos { int type; std::vector<int> ind; std::vector<double> w; };
struct Indicator { std::string name; int bin, val; std::map<int, double> lin; char sense; double rhs; };
struct Objective { int priority = 0; double weight = 1, abstol = 0, reltol = 0, con = 0, val = UNDEF; std::string name; std::map<int, double> lin; };
typedef int (*Callback)(void *model, void *cbdata, int where, void *usrdata);

struct Model {
    Env env;
    std::string name;
    int sense = 1;
    double objcon = 0;
    std::vector<Var> vars;
    std::vector<Row> rows;
    std::vector<QTerm> qobj;
    std::vector<PsdVar> psd;
    std::vector<Sos> sos;
    std::vector<Indicator> inds;
    std::vector<Objective> objs; // several objectives, once setobjectiven is called
    // The last solve.
    int status = S_UNKNOWN, spxiters = 0, ipmiters = 0;
    bool has = false, primalray = false, dualray = false;
    double objval = 0, bound = 0, gapabs = 0, gaprel = 0, time = 0;
    std::vector<double> x, rc, dual, act;
    std::vector<int> cbasis, rbasis;
    std::vector<std::vector<double>> psdx, pool;
    std::vector<int> iisvar, iisrow;
    // A feasibility relaxation that the next optimize solves.
    bool relax = false; int relaxtype = 0; double relaxlevel = -1;
    std::vector<double> lbpen, ubpen, rowpen;
    Callback cb = nullptr; void *usr = nullptr;
};

// env.cpp
int param_find(const char *name, char type);
double iparam(Model *m, const char *name);
std::string sparam(Model *m, const char *name);
int fail(Env *e, int code);
void logline(Env *e, const std::string &text);
// model.cpp
void clear_solution(Model *m);
bool is_integer(const Model *m);
double objective_of(const Model *m, const double *x);
double row_value(const Row &r, const double *x);
// lp.cpp, qp.cpp, sdp.cpp, multi.cpp
int solve_special(Model *m);
int solve_lp(Model *m);
int solve_qp(Model *m);
int solve_sdp(Model *m);
