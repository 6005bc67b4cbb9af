// Stand-in for the native solver library: quadratic models solved through Ipopt.
#include "mdo.h"
int solve_qp(Model *m) { return fail(&m->env, SOLVER_NOT_AVAILABLE); }
