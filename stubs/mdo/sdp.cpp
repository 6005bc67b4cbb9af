// Stand-in for the native solver library: semidefinite models solved through DSDP.
#include "mdo.h"
int solve_sdp(Model *m) { return fail(&m->env, SOLVER_NOT_AVAILABLE); }
