/*
 * Gathers the constants, error and status codes, callback codes and attribute and parameter enums
 * that the rest of the wrapper passes to the native solver, plus two small helper types. Enum
 * members are never sent by number: NameToString turns a member into the name string that calls
 * such as getintattrelement and setdblparam take. IIndexed is the base that MDOConstr extends; it
 * holds a native model handle and an item index that the per-element getters and setters pass on.
 * Result<T> carries a code and a value back from calls such as MDOCallback.UseSolution, which does
 * not throw for non-negative codes.
 */
using System;

namespace Mindopt
{
    /// <summary>
    /// Constants, codes and attribute/parameter names used by the solver.
    /// </summary>
    public class MDO
    {
        /// <summary>
        /// Placeholder value: MDOCallback fills every entry of a pending solution with it, and
        /// CbGet returns it when the solver hands back no value array for the requested
        /// information.
        /// </summary>
        public const double UNDEFINED = -1.23457e+88;
        public const double INFINITY = 1e+20;
        public const int GENCONSTR_INDICATOR = 6;
        /// <summary>
        /// Single-character codes of the kind read and written through the CharAttr getters and
        /// setters, such as MDOConstr.Get(MDO.CharAttr), which turns the one byte the native call
        /// writes into a char.
        /// </summary>
        public const char CONTINUOUS = 'C';
        public const char BINARY = 'B';
        public const char INTEGER = 'I';
        public const char SEMICONT = 'S';
        public const char SEMIINT = 'N';
        /// <summary>
        /// Sense characters; MDOCallback.AddCut forwards a sense char of this kind unchanged to the
        /// native cut call, after moving the expression's constant to the right-hand side.
        /// </summary>
        public const char EQUAL = '=';
        public const char LESS_EQUAL = '<';
        public const char GREATER_EQUAL = '>';
        public const int MINIMIZE = 1;
        public const int MAXIMIZE = -1;
        public const int SOS_TYPE1 = 1;
        public const int SOS_TYPE2 = 2;
        public const int FEASRELAX_LINEAR = 0;
        public const int FEASRELAX_QUADRATIC = 1;
        public const int FEASRELAX_CARDINALITY = 2;
        public const int MAXINT = 2000000000;
        public const int MAX_NAMELEN = 255;
        /// <summary>
        /// MDOEnv sizes each native string buffer for string parameters and their info at this many
        /// characters.
        /// </summary>
        public const int MAX_STRLEN = 512;

        // Native names use '/' where the enum member names use '_'.
        internal static string NameToString(Enum name)
        {
            // Enum.ToString yields the member name, so MIP_GapAbs becomes "MIP/GapAbs" and ObjVal
            // stays "ObjVal"; every underscore is replaced, not just the first.
            return name.ToString().Replace("_", "/");
        }

        /// <summary>
        /// Base class for model items addressed by an index.
        /// </summary>
        public abstract class IIndexed
        {
            /// <summary>
            /// Native model handle; SameAs compares it by value, so two wrappers match only when
            /// they point into the same native model.
            /// </summary>
            internal IntPtr _model;
            /// <summary>
            /// Position of the item within the model, passed as the element index to the native
            /// per-element attribute calls.
            /// </summary>
            internal int _index;

            /// <summary>
            /// Index of the item in the model.
            /// </summary>
            public int Index { get => _index; }

            /// <summary>
            /// Leaves the handle at IntPtr.Zero and the index at 0.
            /// </summary>
            internal IIndexed() { }

            internal IIndexed(IntPtr model, int index)
            {
                _model = model;
                _index = index;
            }

            /// <summary>
            /// Whether another object refers to the same item of the same model.
            /// </summary>
            public bool SameAs(object another)
            {
                // Requires another to be non-null, since GetType is called on it. The exact
                // runtime types must match, so objects of two different IIndexed subclasses with
                // equal handle and index are never the same, and the cast below cannot fail once
                // the types are equal.
                if (GetType().Equals(another.GetType()))
                {
                    IIndexed other = (IIndexed)another;
                    return _model == other._model && _index == other._index;
                }
                else return false;
            }
        }

        /// <summary>
        /// Error codes.
        /// </summary>
        public class Error
        {
            /// <summary>
            /// Only OKAY is zero and every failure code here is negative. Most callers throw
            /// MDOException for anything other than OKAY, while MDOCallback.UseSolution throws only
            /// for codes below OKAY and reports the rest through Result.
            /// </summary>
            public const int OKAY = 0;
            public const int ERROR = -1;
            public const int NOMEMORY = -2;
            public const int INVALID_ARGUMENT = -3;
            public const int INVALID_LICENSE = -10;
            public const int HOME_ENV_NOT_FOUND = -11;
            public const int DLL_ERROR = -12;
            public const int IO_ERROR = -1000;
            public const int FILE_READ_ERROR = -1001;
            public const int FILE_WRITE_ERROR = -1002;
            public const int DIRECTORY_ERROR = -1003;
            public const int FORMAT_ERROR = -1100;
            public const int VERSION_ERROR = -1101;
            public const int REMOTE_INVALID_TOKEN = -1200;
            public const int REMOTE_CONNECTION_ERROR = -1201;
            public const int MODEL_INPUT_ERROR = -2000;
            public const int MODEL_EMPTY = -2001;
            public const int MODEL_INVALID_ROW_IDX = -2002;
            public const int MODEL_INVALID_COL_IDX = -2003;
            public const int MODEL_INVALID_ROW_NAME = -2004;
            public const int MODEL_INVALID_COL_NAME = -2005;
            public const int MODEL_INVALID_SYM_MAT_IDX = -2006;
            public const int MODEL_INVALID_SYM_MAT_ROW_IDX = -2007;
            public const int MODEL_INVALID_SYM_MAT_COL_IDX = -2008;
            public const int MODEL_INVALID_STR_ATTR = -2010;
            public const int MODEL_INVALID_INT_ATTR = -2011;
            public const int MODEL_INVALID_REAL_ATTR = -2012;
            public const int MODEL_INVALID_REAL_ATTR_SYM_MAT = -2013;
            public const int MODEL_INVALID_CHAR_ATTR = -2014;
            public const int MODEL_INVALID_MAT_ATTR = -2015;
            public const int MODEL_INVALID_ATTR_NAME = -2019;
            public const int MODEL_INVALID_SOS_TYPE = -2020;
            public const int MODEL_INVALID_SOS_IDX = -2021;
            public const int MODEL_INVALID_INDICATOR_COL_IDX = -2022;
            public const int MODEL_INVALID_INDICATOR_ROW_IDX = -2023;
            public const int MODEL_INVALID_INT_RELAX = -2024;
            public const int DATA_NOT_AVAILABLE = -2025;
            public const int MODEL_SINGLE_OBJ_MODEL = -2026;
            public const int MODEL_INVALID_OBJN_IDX = -2027;
            public const int NO_SOLN = -3000;
            public const int NO_RAY = -3001;
            public const int NO_STATISTICS = -3002;
            public const int INVALID_BASIS_STATUS = -3003;
            public const int IIS_NO_SOLN = -3004;
            public const int IIS_FEASIBLE = -3005;
            public const int INVALID_SOL_IDX = -3006;
            public const int PARAM_SET_ERROR = -4000;
            public const int PARAM_GET_ERROR = -4001;
            public const int CB_INVALID_WHERE = -5000;
            public const int CB_INVALID_WHAT = -5001;
            public const int CB_INVALID_SUBMISSION = -5002;
            public const int ABORT_INVALID_METHOD = -9011;
            public const int ABORT_SOLVER_NOT_AVAILABLE = -9012;
            public const int SIMPLEX_NUMERIC = -10000;
            public const int INTERIOR_NUMERIC = -20000;
            public const int IIS_NUMERIC = -30000;
            public const int PDHG_CUDA_ERROR = -45000;
            public const int PDHG_CUBLAS_ERROR = -46000;
            public const int PDHG_CUSPARSE_ERROR = -47000;
            public const int PDHG_NUMERIC = -48000;
        }

        /// <summary>
        /// Model status codes.
        /// </summary>
        public class Status
        {
            public const int UNKNOWN = 0;
            public const int OPTIMAL = 1;
            public const int INFEASIBLE = 2;
            public const int UNBOUNDED = 3;
            public const int INF_OR_UBD = 4;
            public const int SUB_OPTIMAL = 5;
            public const int ITERATION_LIMIT = 6;
            public const int TIME_LIMIT = 7;
            public const int NODE_LIMIT = 8;
            public const int SOLUTION_LIMIT = 9;
            public const int STALLING_NODE_LIMIT = 10;
            /// <summary>
            /// MDOCallback.Call returns this value to the solver after OnCallback if Abort was
            /// called, and Error.OKAY otherwise.
            /// </summary>
            public const int INTERRUPTED = 11;
        }

        /// <summary>
        /// Callback locations and information codes.
        /// </summary>
        public class Callback
        {
            /// <summary>
            /// Values for the where argument of a callback; MDOCallback keeps the current one and
            /// passes it to every cbget query.
            /// </summary>
            public const int MIPSTART = 3;
            public const int MIPSOL = 4;
            public const int MIPNODE = 5;
            /// <summary>
            /// Query codes passed as the what argument to cbget through GetIntInfo, GetDoubleInfo
            /// or the array getters.
            /// </summary>
            public const int PRE_NUMVARS = 200;
            public const int PRE_NUMCONSTRS = 201;
            public const int PRE_NUMNZS = 202;
            public const int MIP_OBJBST = 300;
            public const int MIP_OBJBND = 301;
            public const int MIP_RELVAL = 302;
            public const int MIP_NODCNT = 306;
            public const int MIP_SOLCNT = 307;
            public const int MIP_CUTCNT = 308;
            public const int MIP_NODLFT = 309;
            public const int MIP_NODEID = 310;
            public const int MIP_DEPTH = 311;
            public const int MIP_PHASE = 312;
            /// <summary>
            /// MIP_SOL and MIP_REL are read as a pointer to a double array that CbGet indexes at 8
            /// bytes per variable index, so a variable with Index 3 is read at byte offset 24; a
            /// null pointer yields UNDEFINED.
            /// </summary>
            public const int MIP_SOL = 316;
            public const int MIP_REL = 317;
        }

        /// <summary>
        /// Result of an operation: success flag, code and data.
        /// </summary>
        public class Result<T>
        {
            private bool _success;
            private int _code;
            private T _data;

            /// <summary>
            /// Only code in this assembly builds results. UseSolution, for example, sets success
            /// only when the code is OKAY, and returns success false, code 1000 and data 0.0 when
            /// no solution values were set.
            /// </summary>
            internal Result(bool success, int code, T data)
            {
                _success = success;
                _code = code;
                _data = data;
            }

            public int Code { get => _code; }
            public T Data { get => _data; }
            public bool Success { get => _success; }
        }

        public enum CharAttr
        {
            VType,
        }

        /// <summary>
        /// Member names, not numeric values, reach the native calls after NameToString. Renaming a
        /// member changes the string sent, while reordering members alone changes nothing sent.
        /// </summary>
        public enum DoubleAttr
        {
            ObjConst,
            ObjCon,
            PrimalObjVal,
            ObjVal,
            DualObjVal,
            PresolverTime,
            SolverTime,
            SolutionTime,
            MIP_GapAbs,
            MIP_GapRel,
            LB,
            UB,
            Obj,
            LHS,
            RHS,
            QCLHS,
            QCRHS,
            PrimalSoln,
            X,
            Xn,
            Start,
            DualSoln,
            Activity,
            ReducedCost,
            RC,
            PsdCLHS,
            PsdCRHS,
            ObjN,
            ObjNCon,
            ObjNVal,
            ObjNWeight,
            ObjNRelTol,
            ObjNAbsTol,
        }

        /// <summary>
        /// Read and set through MDOEnv, which passes the converted member name to getdblparam and
        /// setdblparam.
        /// </summary>
        public enum DoubleParam
        {
            MaxTime,
            PresolveTolerance,
            SPX_PrimalTolerance,
            SPX_DualTolerance,
            IPM_PrimalTolerance,
            IPM_DualTolerance,
            IPM_GapTolerance,
            MIP_IntegerTolerance,
            MIP_ObjectiveTolerance,
            MIP_GapAbs,
            MIP_GapRel,
            MIP_LinearizationBigM,
            MIP_Cutoff,
            MIP_Heuristics,
            MIP_NoRelHeurWork,
            PDHG_DualTolerance,
            PDHG_GapTolerance,
            PDHG_PrimalTolerance,
        }

        /// <summary>
        /// Read per element by MDOConstr.Get(MDO.IntAttr); NumVars is also read model-wide by
        /// MDOCallback.Call to size the pending solution array.
        /// </summary>
        public enum IntAttr
        {
            MinSense,
            ModelSense,
            HasSolution,
            HasPrimalRay,
            HasDualRay,
            NumVars,
            NumConss,
            NumConstrs,
            NumQConstrs,
            NumSOS,
            NumGenConstrs,
            NumEnts,
            NumNZs,
            SPX_NumIters,
            IPM_NumIters,
            IsInteger,
            IISVar,
            IISConstr,
            IISCol,
            IISRow,
            ColBasis,
            RowBasis,
            GenConstrType,
            Status,
            Dim,
            NumPsdVars,
            NumPsdConstrs,
            SolCount,
            NumObj,
            ObjNPriority,
        }

        /// <summary>
        /// Names with an underscore, such as SPX_MaxIterations, go out as "SPX/MaxIterations".
        /// </summary>
        public enum IntParam
        {
            Method,
            PostScaling,
            Presolve,
            Dualization,
            OutputFlag,
            LogToConsole,
            NumThreads,
            EnableNetworkFlow,
            EnableStochasticLP,
            NumericFocus,
            SPX_ColumnGeneration,
            SPX_CrashStart,
            SPX_MaxIterations,
            SPX_PrimalPricing,
            SPX_DualPricing,
            IPM_MaxIterations,
            IPM_NumericFocus,
            MIP_LevelCuts,
            MIP_LevelHeurs,
            MIP_LevelProbing,
            MIP_LevelStrong,
            MIP_LevelSubmip,
            MIP_MaxNodes,
            MIP_RootParallelism,
            MIP_AutoConfiguration,
            MIP_MaxSols,
            MIP_AllowDualPresolve,
            MIP_EnableLazyConstr,
            MIP_Disconnected,
            MIP_DetectDisconnectedComponents,
            MIP_SolutionPoolSize,
            MIP_MaxStallingNodes,
            MIP_SolutionNumber,
            MIP_Static,
            PDHG_ComputePreference,
            PDHG_Device,
            PDHG_MaxIterations,
            SolutionTarget,
            ObjNumber,
        }

        public enum MatAttr
        {
            PsdX,
            PsdObj,
        }

        /// <summary>
        /// MDOConstr.ToString reads ConstrName through this enum.
        /// </summary>
        public enum StringAttr
        {
            ProbName,
            ModelName,
            RowName,
            ConstrName,
            QCName,
            ColName,
            VarName,
            PsdVarName,
            PsdCName,
            GenConstrName,
        }

        /// <summary>
        /// Read by MDOEnv into a buffer of MAX_STRLEN characters.
        /// </summary>
        public enum StringParam
        {
            LogFile,
        }
    }
}
