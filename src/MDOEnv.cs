using System;
using System.Runtime.InteropServices;

namespace Mindopt
{
    /// Optimization environment of mindoptcs.
    /// Each environment maintains its own parameter values.
    public class MDOEnv : IDisposable
    {
        /// <summary>
        /// Constructor: create an empty environment.
        /// </summary>
        public MDOEnv() { Alloc(null, false); }

        /// <summary>
        /// Constructor: create an empty environment, with a log file.
        /// </summary>
        /// <param name="logFileName">Name of log file</param>
        public MDOEnv(string logFileName) { Alloc(logFileName, false); }

        /// <summary>
        /// Constructor: create an empty environment.
        /// </summary>
        /// <param name="empty">If true, create an empty environment instead of loading one</param>
        public MDOEnv(bool empty) { Alloc(null, empty); }

        /// <summary>
        /// Start environment.
        /// </summary>
        public void Start()
        {
            // A nonzero code from the solver throws.
            int error = Native.startenv(_cenv);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Retrive the double-type parameter from the value of the given parameter name.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        public double Get(MDO.DoubleParam param)
        {
            Native.DoubleArray cvalArr = new Native.DoubleArray(1);
            try
            {
                int error = Native.getdblparam(_cenv, MDO.NameToString(param), cvalArr.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cvalArr.Read(0);
            }
            finally
            {
                cvalArr.Dispose();
            }
        }

        /// <summary>
        /// Retrive the integer-type parameter from the value of the given parameter name.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        public int Get(MDO.IntParam param)
        {
            Native.IntArray cvalArr = new Native.IntArray(1);
            try
            {
                int error = Native.getintparam(_cenv, MDO.NameToString(param), cvalArr.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cvalArr.Read(0);
            }
            finally
            {
                cvalArr.Dispose();
            }
        }

        /// <summary>
        /// Retrive the string-type parameter from the value of the given parameter name.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        public string Get(MDO.StringParam param)
        {
            // One buffer of MAX_STRLEN (512) characters; longer values cannot be returned whole.
            Native.StringArray cvalArr = new Native.StringArray(MDO.MAX_STRLEN, 1);
            try
            {
                int error = Native.getstrparam(_cenv, MDO.NameToString(param), cvalArr.AsPtr(0));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                return cvalArr.Read(0);
            }
            finally
            {
                cvalArr.Dispose();
            }
        }

        /// <summary>
        /// Set parameter by its name and double value.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        /// <param name="value">Value to be set</param>
        public void Set(MDO.DoubleParam param, double value)
        {
            int error = Native.setdblparam(_cenv, MDO.NameToString(param), value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Set parameter by its name and integer value.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        /// <param name="value">Value to be set</param>
        public void Set(MDO.IntParam param, int value)
        {
            int error = Native.setintparam(_cenv, MDO.NameToString(param), value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Set parameter by its name and string value.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        /// <param name="value">Value to be set</param>
        public void Set(MDO.StringParam param, string value)
        {
            int error = Native.setstrparam(_cenv, MDO.NameToString(param), value);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Retrive parameter information by its name.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        /// <param name="info">Parameter type, min value, max value and default value</param>
        public void GetParamInfo(MDO.IntParam param, int[] info)
        {
            // Four slots, filled in the order type, min, max, default, then copied into info.
            Native.IntArray cinfoArr = new Native.IntArray(4);
            try
            {
                int error = Native.getintparaminfo(_cenv, MDO.NameToString(param), cinfoArr.AsPtr(0),
                        cinfoArr.AsPtr(1), cinfoArr.AsPtr(2), cinfoArr.AsPtr(3));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                cinfoArr.CopyTo(info);
            }
            finally
            {
                cinfoArr.Dispose();
            }
        }

        /// <summary>
        /// Retrive parameter information by its name.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        /// <param name="info">Parameter type, min value, max value and default value</param>
        public void GetParamInfo(MDO.DoubleParam param, double[] info)
        {
            Native.DoubleArray cinfoArr = new Native.DoubleArray(4);
            try
            {
                int error = Native.getdblparaminfo(_cenv, MDO.NameToString(param), cinfoArr.AsPtr(0),
                        cinfoArr.AsPtr(1), cinfoArr.AsPtr(2), cinfoArr.AsPtr(3));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                cinfoArr.CopyTo(info);
            }
            finally
            {
                cinfoArr.Dispose();
            }
        }

        /// <summary>
        /// Retrive parameter information by its name.
        /// </summary>
        /// <param name="param">Name of the parameter</param>
        /// <param name="info">Parameter type and description</param>
        public void GetParamInfo(MDO.StringParam param, string[] info)
        {
            // Two slots: type and description.
            Native.StringArray cinfoArr = new Native.StringArray(MDO.MAX_STRLEN, 2);
            try
            {
                int error = Native.getstrparaminfo(_cenv, MDO.NameToString(param),
                        cinfoArr.AsPtr(0), cinfoArr.AsPtr(1));
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                cinfoArr.CopyTo(info);
            }
            finally
            {
                cinfoArr.Dispose();
            }
        }


        /// <summary>
        /// Read parameters from .prm file.
        /// </summary>
        /// <param name="filename">The .prm file</param>
        public void ReadParams(string filename)
        {
            int error = Native.readparams(_cenv, filename);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// <summary>
        /// Reset all parameters to their default values.
        /// </summary>
        public void ResetParams()
        {
            // The return code is ignored, so this never throws.
            Native.resetparams(_cenv);
        }

        /// <summary>
        /// Retrieve the error message and check what caused the problem.
        /// </summary>
        public string ErrorMsg { get => Native.geterrormsg(_cenv); }

        /// <summary>
        /// Write parameters to .prm file.
        /// </summary>
        public void WriteParams(string filename)
        {
            int error = Native.writeparams(_cenv, filename);
            if (error != MDO.Error.OKAY) throw new MDOException(error);
        }

        /// Display information to the log.
        public void Message(string message) { Native.msg(_cenv, message); }

        /// Free assigned memory.
        public void Dispose() { if (!_freed) { _freed = true; Native.freeenv(_cenv); } }

        /// Free assigned memory during garbage collection.
        ~MDOEnv() { Dispose(); }

        // The environment.
        internal IntPtr _cenv;

        /// <summary>
        /// Shared by all constructors. empty selects emptyenv over loadenv, and logFileName is null
        /// unless given.
        /// </summary>
        void Alloc(string logFileName, bool empty)
        {
            int error;
            Native.PointerArray cenvPtr = new Native.PointerArray(1);
            IntPtr cver = IntPtr.Add(IntPtr.Zero, MDO.Error.OKAY + 4);
            Marshal.WriteIntPtr(cenvPtr.AsPtr(0), cver);
            // Marked freed until creation succeeds, so a failed constructor's finalizer does not
            // free a handle that was never created.
            _freed = true;
            try
            {
                if (empty)
                    error = Native.emptyenv(cenvPtr.AsPtr(0));
                else
                    error = Native.loadenv(cenvPtr.AsPtr(0), logFileName);
                if (error != MDO.Error.OKAY) throw new MDOException(error);
                _freed = false;
                // The handle is stored only after a zero return code.
                _cenv = cenvPtr.Read(0);
            }
            finally
            {
                // Only the pointer slot is released; the environment itself lives until Dispose.
                cenvPtr.Dispose();
            }
        }
        /// <summary>
        /// Guards Dispose, so explicit disposal followed by the finalizer frees the native
        /// environment only once.
        /// </summary>
        bool _freed;
    }
}
