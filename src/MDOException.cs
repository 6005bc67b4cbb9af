using System;

namespace Mindopt
{
    /// <summary>
    /// This class extends class Exception in .Net SDK to fit the scene of this system.
    /// </summary>
    public class MDOException : Exception
    {
        /// <summary>
        /// Error code define the type of error happened.
        /// </summary>
        public int ErrorCode { get => _errcode; }
        /// <summary>
        /// The code comes from the solver, or from the caller in the two-argument constructor.
        /// </summary>
        private int _errcode;

        /// <summary>
        /// Construct a MDO exception with the error number attached to it,
        /// but do not provide an error string.
        /// </summary>
        /// <param name="errcode">error number during optimization</param>
        public MDOException(int errcode) : base(Native.explainerror(errcode))
        {
            // The message is the solver's explanation of errcode.
            _errcode = errcode;
        }

        /// <summary>
        /// Construct a MDO exception with the string information about error and the error number attached to it.
        /// </summary>
        /// <param name="errmsg">error information during optimization</param>
        /// <param name="errcode">error number during optimization</param>
        public MDOException(string errmsg, int errcode) : base(errmsg)
        {
            _errcode = errcode;
        }
    }
}
