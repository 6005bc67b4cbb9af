// Stand-in for the native solver library: environments, the parameter table, messages and
// error texts.
#include "mdo.h"
#include <cstdio>
#include <cstring>
#include <iostream>

namespace {
struct ParamDef { const char *name; char type; double min, max, def; };
const double MAXINT = 2000000000;
// Every parameter that MDO.IntParam, MDO.DoubleParam and MDO.StringParam name.
const ParamDef PARAMS[] = {
    {"Method", 'I', -1, 4, -1}, {"PostScaling", 'I', -1, 1, -1}, {"Presolve", 'I', -1, 1, -1},
    {"Dualization", 'I', -1, 1, -1}, {"OutputFlag", 'I', 0, 1, 1}, {"LogToConsole", 'I', 0, 1, 1},
    {"NumThreads", 'I', -1, 64, -1}, {"EnableNetworkFlow", 'I', -1, 1, -1},
    {"EnableStochasticLP", 'I', -1, 1, -1}, {"NumericFocus", 'I', 0, 3, 0},
    {"SPX/ColumnGeneration", 'I', -1, 1, -1}, {"SPX/CrashStart", 'I', -1, 1, -1},
    {"SPX/MaxIterations", 'I', 0, MAXINT, MAXINT}, {"SPX/PrimalPricing", 'I', -1, 3, -1},
    {"SPX/DualPricing", 'I', -1, 3, -1}, {"IPM/MaxIterations", 'I', 0, MAXINT, 500},
    {"IPM/NumericFocus", 'I', 0, 1, 0}, {"MIP/LevelCuts", 'I', -1, 3, -1},
    {"MIP/LevelHeurs", 'I', -1, 3, -1}, {"MIP/LevelProbing", 'I', -1, 3, -1},
    {"MIP/LevelStrong", 'I', -1, 3, -1}, {"MIP/LevelSubmip", 'I', -1, 3, -1},
    {"MIP/MaxNodes", 'I', -1, MAXINT, -1}, {"MIP/RootParallelism", 'I', -1, 64, -1},
    {"MIP/AutoConfiguration", 'I', -1, 1, -1}, {"MIP/MaxSols", 'I', -1, MAXINT, -1},
    {"MIP/AllowDualPresolve", 'I', -1, 1, -1}, {"MIP/EnableLazyConstr", 'I', 0, 1, 0},
    {"MIP/Disconnected", 'I', -1, 1, -1}, {"MIP/DetectDisconnectedComponents", 'I', -1, 1, -1},
    {"MIP/SolutionPoolSize", 'I', 0, MAXINT, 100}, {"MIP/MaxStallingNodes", 'I', -1, MAXINT, -1},
    {"MIP/SolutionNumber", 'I', 0, MAXINT, 0}, {"MIP/Static", 'I', 0, 1, 0},
    {"PDHG/ComputePreference", 'I', -1, 1, -1}, {"PDHG/Device", 'I', -1, 64, -1},
    {"PDHG/MaxIterations", 'I', 0, MAXINT, MAXINT}, {"SolutionTarget", 'I', -1, 1, -1},
    {"ObjNumber", 'I', 0, MAXINT, 0},
    {"MaxTime", 'D', 0, INF, INF}, {"PresolveTolerance", 'D', 0, 1e-3, 1e-9},
    {"SPX/PrimalTolerance", 'D', 1e-9, 1e-2, 1e-6}, {"SPX/DualTolerance", 'D', 1e-9, 1e-2, 1e-6},
    {"IPM/PrimalTolerance", 'D', 1e-12, 1, 1e-8}, {"IPM/DualTolerance", 'D', 1e-12, 1, 1e-8},
    {"IPM/GapTolerance", 'D', 1e-12, 1, 1e-8}, {"MIP/IntegerTolerance", 'D', 1e-9, 0.1, 1e-6},
    {"MIP/ObjectiveTolerance", 'D', 0, 1, 1e-6}, {"MIP/GapAbs", 'D', 0, INF, 1e-6},
    {"MIP/GapRel", 'D', 0, INF, 1e-4}, {"MIP/LinearizationBigM", 'D', 1, INF, 1e6},
    {"MIP/Cutoff", 'D', -INF, INF, INF}, {"MIP/Heuristics", 'D', 0, 1, 0.05},
    {"MIP/NoRelHeurWork", 'D', 0, INF, 0}, {"PDHG/DualTolerance", 'D', 1e-12, 1, 1e-4},
    {"PDHG/GapTolerance", 'D', 1e-12, 1, 1e-4}, {"PDHG/PrimalTolerance", 'D', 1e-12, 1, 1e-4},
    {"LogFile", 'S', 0, 0, 0},
};
const int NPARAMS = sizeof(PARAMS) / sizeof(PARAMS[0]);

const std::map<int, const char *> ERRORS = {
    {0, "No error."}, {-1, "Unspecified error."}, {-2, "Out of memory."},
    {-3, "Invalid argument."}, {-10, "Invalid license."}, {-11, "Home environment not found."},
    {-12, "Failed to load a dynamic library."}, {-1000, "Input or output error."},
    {-1001, "Failed to read the file."}, {-1002, "Failed to write the file."},
    {-1003, "Invalid directory."}, {-1100, "Invalid file format."}, {-1101, "Invalid version."},
    {-1200, "Invalid remote token."}, {-1201, "Remote connection failed."},
    {-2000, "Invalid model input."}, {-2001, "The model is empty."},
    {-2002, "Constraint index out of range."}, {-2003, "Variable index out of range."},
    {-2004, "Unknown constraint name."}, {-2005, "Unknown variable name."},
    {-2006, "Symmetric matrix index out of range."}, {-2007, "Symmetric matrix row index out of range."},
    {-2008, "Symmetric matrix column index out of range."}, {-2010, "Invalid string attribute."},
    {-2011, "Invalid integer attribute."}, {-2012, "Invalid real attribute."},
    {-2013, "Invalid symmetric matrix attribute."}, {-2014, "Invalid character attribute."},
    {-2015, "Invalid matrix attribute."}, {-2019, "Unknown attribute name."},
    {-2020, "Invalid SOS type."}, {-2021, "SOS index out of range."},
    {-2022, "Invalid indicator variable index."}, {-2023, "Indicator constraint index out of range."},
    {-2024, "Invalid integer relaxation."}, {-2025, "Data not available."},
    {-2026, "The model has a single objective."}, {-2027, "Objective index out of range."},
    {-3000, "No solution available."}, {-3001, "No ray available."},
    {-3002, "No statistics available."}, {-3003, "Invalid basis status."},
    {-3004, "No IIS available."}, {-3005, "The model is feasible: it has no IIS."},
    {-3006, "Solution index out of range."}, {-4000, "Failed to set the parameter."},
    {-4001, "Failed to get the parameter."}, {-5000, "Invalid callback location."},
    {-5001, "Invalid callback information code."}, {-5002, "Invalid callback submission."},
    {-9011, "Invalid method."}, {-9012, "No solver is available for this model."},
    {-10000, "Numerical difficulty in the simplex method."},
    {-20000, "Numerical difficulty in the interior point method."},
    {-30000, "Numerical difficulty in the IIS computation."}, {-45000, "CUDA error."},
    {-46000, "cuBLAS error."}, {-47000, "cuSPARSE error."}, {-48000, "Numerical difficulty in PDHG."},
};

void reset(Env *e) {
    e->num.assign(NPARAMS, 0);
    e->str.assign(NPARAMS, "");
    for (int i = 0; i < NPARAMS; ++i) e->num[i] = PARAMS[i].def;
    e->str[param_find("LogFile", 'S')] = e->logfile;
}

int get(Env *e, const char *name, char type, double *value) {
    int k = param_find(name, type);
    if (k < 0) return fail(e, PARAM_GET_ERROR);
    *value = e->num[k];
    return OKAY;
}

int set(Env *e, const char *name, char type, double value) {
    int k = param_find(name, type);
    if (k < 0 || value < PARAMS[k].min || value > PARAMS[k].max) return fail(e, PARAM_SET_ERROR);
    e->num[k] = value;
    return OKAY;
}

void copyout(char *buffer, const std::string &text) {
    strncpy(buffer, text.c_str(), 255);
    buffer[255] = 0;
}
} // namespace

int param_find(const char *name, char type) {
    for (int i = 0; name && i < NPARAMS; ++i)
        if (PARAMS[i].type == type && strcmp(PARAMS[i].name, name) == 0) return i;
    return -1;
}

double iparam(Model *m, const char *name) {
    int k = param_find(name, 'I');
    return m->env.num[k < 0 ? param_find(name, 'D') : k];
}

std::string sparam(Model *m, const char *name) { return m->env.str[param_find(name, 'S')]; }

int fail(Env *e, int code) {
    auto it = ERRORS.find(code);
    if (e) e->err = it == ERRORS.end() ? "Unknown error." : it->second;
    return code;
}

// Writes one line to the log file and the console, as OutputFlag, LogToConsole and LogFile say.
void logline(Env *e, const std::string &text) {
    if (!e->num[param_find("OutputFlag", 'I')]) return;
    if (e->num[param_find("LogToConsole", 'I')]) std::cout << text << std::flush;
    const std::string &file = e->str[param_find("LogFile", 'S')];
    if (file.empty()) return;
    if (FILE *f = fopen(file.c_str(), "a")) {
        fputs(text.c_str(), f);
        fclose(f);
    }
}

API int MDOemptyenv(Env **envP) {
    *envP = new Env();
    reset(*envP);
    return OKAY;
}

API int MDOloadenv(Env **envP, const char *logfilename) {
    MDOemptyenv(envP);
    (*envP)->logfile = logfilename ? logfilename : "";
    reset(*envP);
    (*envP)->started = true;
    return OKAY;
}

API int MDOstartenv(Env *env) {
    env->started = true;
    return OKAY;
}

API void MDOfreeenv(Env *env) { delete env; }

API int MDOgetintparam(Env *e, const char *name, int *v) {
    double d = 0;
    int error = get(e, name, 'I', &d);
    if (!error) *v = (int)d;
    return error;
}
API int MDOgetdblparam(Env *e, const char *name, double *v) { return get(e, name, 'D', v); }
API int MDOsetintparam(Env *e, const char *name, int v) { return set(e, name, 'I', v); }
API int MDOsetdblparam(Env *e, const char *name, double v) { return set(e, name, 'D', v); }

API int MDOgetstrparam(Env *e, const char *name, char *value) {
    int k = param_find(name, 'S');
    if (k < 0) return fail(e, PARAM_GET_ERROR);
    copyout(value, e->str[k]);
    return OKAY;
}

API int MDOsetstrparam(Env *e, const char *name, const char *value) {
    int k = param_find(name, 'S');
    if (k < 0 || !value) return fail(e, PARAM_SET_ERROR);
    e->str[k] = value;
    return OKAY;
}

// Type codes: 0 for an integer parameter, 1 for a double one.
API int MDOgetintparaminfo(Env *e, const char *name, int *type, int *min, int *max, int *def) {
    int k = param_find(name, 'I');
    if (k < 0) return fail(e, PARAM_GET_ERROR);
    *type = 0, *min = (int)PARAMS[k].min, *max = (int)PARAMS[k].max, *def = (int)PARAMS[k].def;
    return OKAY;
}

API int MDOgetdblparaminfo(Env *e, const char *name, double *type, double *min, double *max, double *def) {
    int k = param_find(name, 'D');
    if (k < 0) return fail(e, PARAM_GET_ERROR);
    *type = 1, *min = PARAMS[k].min, *max = PARAMS[k].max, *def = PARAMS[k].def;
    return OKAY;
}

API int MDOgetstrparaminfo(Env *e, const char *name, char *type, char *desc) {
    if (param_find(name, 'S') < 0) return fail(e, PARAM_GET_ERROR);
    copyout(type, "string");
    copyout(desc, "Name of the log file");
    return OKAY;
}

API int MDOwriteparams(Env *e, const char *filename) {
    FILE *f = fopen(filename, "w");
    if (!f) return fail(e, FILE_WRITE_ERROR);
    for (int i = 0; i < NPARAMS; ++i) {
        if (PARAMS[i].type == 'S') fprintf(f, "%s %s\n", PARAMS[i].name, e->str[i].c_str());
        else fprintf(f, "%s %.17g\n", PARAMS[i].name, e->num[i]);
    }
    fclose(f);
    return OKAY;
}

API int MDOreadparams(Env *e, const char *filename) {
    FILE *f = fopen(filename, "r");
    if (!f) return fail(e, FILE_READ_ERROR);
    char line[1024], name[256];
    int error = OKAY, used;
    while (!error && fgets(line, sizeof line, f)) {
        if (sscanf(line, "%255s %n", name, &used) < 1 || name[0] == '#') continue;
        std::string value(line + used);
        value.erase(value.find_last_not_of("\r\n") + 1);
        if (param_find(name, 'S') >= 0) error = MDOsetstrparam(e, name, value.c_str());
        else error = set(e, name, param_find(name, 'I') >= 0 ? 'I' : 'D', atof(value.c_str()));
    }
    fclose(f);
    return error;
}

API int MDOresetparams(Env *e) {
    reset(e);
    return OKAY;
}

API void MDOmsg(Env *e, const char *message) { logline(e, std::string(message ? message : "") + "\n"); }

API const char *MDOgeterrormsg(Env *e) { return e->err.c_str(); }

API const char *MDOexplainerror(int error) {
    auto it = ERRORS.find(error);
    return it == ERRORS.end() ? "Unknown error." : it->second;
}
