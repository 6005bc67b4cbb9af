/*
 * Every entry point returns an int status code (except the few that return handles, pointers or
 * nothing), and the calling classes compare it with MDO.Error.OKAY and throw MDOException
 * otherwise. To get a value out, a caller allocates a NativeArray subclass of the matching element
 * type, passes AsPtr(i) as the out argument, reads the result back with Read or CopyTo, and
 * disposes the buffer in a finally block, as MDOGenConstr.Get does. ArrayIndexIterator lets CopyTo
 * spread a flat buffer over a managed array of any rank.
 */
using System;
using System.Runtime.InteropServices;

namespace Mindopt
{
    /// <summary>
    /// Binding to the native solver library "mdo": one entry point for each call the other
    /// classes make, and the unmanaged buffers those calls fill. Strings the library returns are
    /// its own storage and are only read here.
    /// </summary>
    internal static class Native
    {
        /// <summary>
        /// Library name that DllImport resolves when the first call is made; the runtime maps it to
        /// the platform's file name for the shared library.
        /// </summary>
        const string L = "mdo";
        /// <summary>
        /// Symbol prefix: each EntryPoint is this joined to the lower-case name, so P + "optimize"
        /// binds the export "MDOoptimize".
        /// </summary>
        const string P = "MDO";
        /// <summary>
        /// Managed string arguments go over as narrow null-terminated text; the getters below read
        /// text back with PtrToStringAnsi to match this choice.
        /// </summary>
        const CharSet A = CharSet.Ansi;

        /// <summary>
        /// Signature a managed callback must have for setcallbackfunc. The library only holds the
        /// marshaled function pointer, so the delegate instance passed in has to stay referenced on
        /// the managed side for as long as the library may call it, or the garbage collector can
        /// reclaim it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate int MIPCallback(IntPtr model, IntPtr cbdata, int where, IntPtr userdata);

        // Environment and parameters.
        [DllImport(L, CharSet = A, EntryPoint = P + "emptyenv")] internal static extern int emptyenv(IntPtr envP);
        /// <summary>
        /// Parameters whose names end in P are out slots: pass the address of a one-element buffer,
        /// such as new IntArray(1).AsPtr(0), and read it back with Read(0).
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "loadenv")] internal static extern int loadenv(IntPtr envP, string logfilename);
        [DllImport(L, CharSet = A, EntryPoint = P + "startenv")] internal static extern int startenv(IntPtr env);
        [DllImport(L, CharSet = A, EntryPoint = P + "freeenv")] internal static extern void freeenv(IntPtr env);
        [DllImport(L, CharSet = A, EntryPoint = P + "getintparam")] internal static extern int getintparam(IntPtr env, string name, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "getdblparam")] internal static extern int getdblparam(IntPtr env, string name, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "getstrparam")] internal static extern int getstrparam(IntPtr env, string name, IntPtr value);
        [DllImport(L, CharSet = A, EntryPoint = P + "setintparam")] internal static extern int setintparam(IntPtr env, string name, int value);
        [DllImport(L, CharSet = A, EntryPoint = P + "setdblparam")] internal static extern int setdblparam(IntPtr env, string name, double value);
        [DllImport(L, CharSet = A, EntryPoint = P + "setstrparam")] internal static extern int setstrparam(IntPtr env, string name, string value);
        /// <summary>
        /// Four separate out slots, each needing its own buffer of the parameter's element type:
        /// IntArray for the int version, DoubleArray for the double one.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getintparaminfo")] internal static extern int getintparaminfo(IntPtr env, string name, IntPtr typeP, IntPtr minP, IntPtr maxP, IntPtr defP);
        [DllImport(L, CharSet = A, EntryPoint = P + "getdblparaminfo")] internal static extern int getdblparaminfo(IntPtr env, string name, IntPtr typeP, IntPtr minP, IntPtr maxP, IntPtr defP);
        [DllImport(L, CharSet = A, EntryPoint = P + "getstrparaminfo")] internal static extern int getstrparaminfo(IntPtr env, string name, IntPtr type, IntPtr desc);
        [DllImport(L, CharSet = A, EntryPoint = P + "readparams")] internal static extern int readparams(IntPtr env, string filename);
        [DllImport(L, CharSet = A, EntryPoint = P + "writeparams")] internal static extern int writeparams(IntPtr env, string filename);
        [DllImport(L, CharSet = A, EntryPoint = P + "resetparams")] internal static extern int resetparams(IntPtr env);
        [DllImport(L, CharSet = A, EntryPoint = P + "msg")] internal static extern void msg(IntPtr env, string message);
        /// <summary>
        /// Private: it yields a pointer to text the library owns, and the wrapper below copies that
        /// text into a managed string.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "geterrormsg")] static extern IntPtr geterrormsg_(IntPtr env);
        [DllImport(L, CharSet = A, EntryPoint = P + "explainerror")] static extern IntPtr explainerror_(int error);
        /// <summary>
        /// Marshal.PtrToStringAnsi returns null for IntPtr.Zero, so a caller gets null rather than
        /// an exception when the library hands back no text.
        /// </summary>
        internal static string geterrormsg(IntPtr env) => Marshal.PtrToStringAnsi(geterrormsg_(env));
        internal static string explainerror(int error) => Marshal.PtrToStringAnsi(explainerror_(error));

        // Models.
        [DllImport(L, CharSet = A, EntryPoint = P + "newmodel")] internal static extern int newmodel(IntPtr env, IntPtr modelP, string name, int numvars, double[] obj, double[] lb, double[] ub, byte[] vtype, string[] varnames);
        /// <summary>
        /// modelP receives the new model handle; a PointerArray(1) slot is sized for it.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "readmodel")] internal static extern int readmodel(IntPtr env, string filename, IntPtr modelP);
        [DllImport(L, CharSet = A, EntryPoint = P + "copymodel")] internal static extern IntPtr copymodel(IntPtr model);
        [DllImport(L, CharSet = A, EntryPoint = P + "freemodel")] internal static extern int freemodel(IntPtr model);
        [DllImport(L, CharSet = A, EntryPoint = P + "getenv")] internal static extern IntPtr getenv(IntPtr model);
        [DllImport(L, CharSet = A, EntryPoint = P + "read")] internal static extern int read(IntPtr model, string filename);
        [DllImport(L, CharSet = A, EntryPoint = P + "write")] internal static extern int write(IntPtr model, string filename);
        [DllImport(L, CharSet = A, EntryPoint = P + "optimize")] internal static extern int optimize(IntPtr model);
        [DllImport(L, CharSet = A, EntryPoint = P + "computeIIS")] internal static extern int computeIIS(IntPtr model);
        /// <summary>
        /// feasobjP is an out slot for one double.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "feasrelax")] internal static extern int feasrelax(IntPtr model, int relaxobjtype, int minrelax, double[] lbpen, double[] ubpen, double[] rhspen, IntPtr feasobjP);
        [DllImport(L, CharSet = A, EntryPoint = P + "reset")] internal static extern int reset(IntPtr model, int clearall);
        [DllImport(L, CharSet = A, EntryPoint = P + "setcallbackfunc")] internal static extern int setcallbackfunc(IntPtr model, MIPCallback cb, IntPtr usrdata);

        // Building and querying.
        [DllImport(L, CharSet = A, EntryPoint = P + "addvar")] internal static extern int addvar(IntPtr model, int numnz, int[] vind, double[] vval, double obj, double lb, double ub, [MarshalAs(UnmanagedType.U1)] char vtype, string name);
        /// <summary>
        /// Per-variable types travel as byte[], one raw byte per variable, while addvar takes one
        /// char marshaled as a single byte.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "addvars")] internal static extern int addvars(IntPtr model, int numvars, int numnz, int[] vbeg, int[] vind, double[] vval, double[] obj, double[] lb, double[] ub, byte[] vtype, string[] varnames);
        [DllImport(L, CharSet = A, EntryPoint = P + "addpsdvar")] internal static extern int addpsdvar(IntPtr model, int dim, int numnz, int[] objind, double[] objval, string name);
        /// <summary>
        /// sense is one byte per constraint, like vtype in addvars; names are marshaled as narrow
        /// strings per the CharSet.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "addconstrs")] internal static extern int addconstrs(IntPtr model, int numconstrs, int numnz, int[] cbeg, int[] cind, double[] cval, byte[] sense, double[] rhs, string[] constrnames);
        [DllImport(L, CharSet = A, EntryPoint = P + "addrangeconstrs")] internal static extern int addrangeconstrs(IntPtr model, int numconstrs, int numnz, int[] cbeg, int[] cind, double[] cval, double[] lower, double[] upper, string[] constrnames);
        [DllImport(L, CharSet = A, EntryPoint = P + "addqconstr")] internal static extern int addqconstr(IntPtr model, int numlnz, int[] lind, double[] lval, int numqnz, int[] qrow, int[] qcol, double[] qval, byte sense, double rhs, string name);
        [DllImport(L, CharSet = A, EntryPoint = P + "addrangepsdconstr")] internal static extern int addrangepsdconstr(IntPtr model, int numlnz, int numpsdvars, int numpsdnz, int[] lind, double[] lval, int[] psdvars, int[] psdbeg, int[] psdind, double[] psdval, double lower, double upper, string name);
        [DllImport(L, CharSet = A, EntryPoint = P + "addsos")] internal static extern int addsos(IntPtr model, int numsos, int nummembers, int[] types, int[] beg, int[] ind, double[] weight);
        /// <summary>
        /// The U1 attribute sends sense as one byte instead of the two-byte managed char.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "addgenconstrIndicator")] internal static extern int addgenconstrIndicator(IntPtr model, string name, int binvar, int binval, int nvars, int[] ind, double[] val, [MarshalAs(UnmanagedType.U1)] char sense, double rhs);
        [DllImport(L, CharSet = A, EntryPoint = P + "delvars")] internal static extern int delvars(IntPtr model, int num, int[] ind);
        [DllImport(L, CharSet = A, EntryPoint = P + "delconstrs")] internal static extern int delconstrs(IntPtr model, int num, int[] ind);
        [DllImport(L, CharSet = A, EntryPoint = P + "delqconstrs")] internal static extern int delqconstrs(IntPtr model, int num, int[] ind);
        [DllImport(L, CharSet = A, EntryPoint = P + "delsos")] internal static extern int delsos(IntPtr model, int num, int[] ind);
        [DllImport(L, CharSet = A, EntryPoint = P + "delgenconstrs")] internal static extern int delgenconstrs(IntPtr model, int num, int[] ind);
        [DllImport(L, CharSet = A, EntryPoint = P + "chgcoeffs")] internal static extern int chgcoeffs(IntPtr model, int cnt, int[] cind, int[] vind, double[] val);
        [DllImport(L, CharSet = A, EntryPoint = P + "getvarbyname")] internal static extern int getvarbyname(IntPtr model, string name, IntPtr indexP);
        [DllImport(L, CharSet = A, EntryPoint = P + "getconstrbyname")] internal static extern int getconstrbyname(IntPtr model, string name, IntPtr indexP);
        [DllImport(L, CharSet = A, EntryPoint = P + "getqconstrbyname")] internal static extern int getqconstrbyname(IntPtr model, string name, IntPtr indexP);
        /// <summary>
        /// All output buffers here are bare pointers, so the caller has to size them before the
        /// call; start and len choose the range of variables read.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getvars")] internal static extern int getvars(IntPtr model, IntPtr numnzP, IntPtr vbeg, IntPtr vind, IntPtr vval, int start, int len);
        [DllImport(L, CharSet = A, EntryPoint = P + "getconstrs")] internal static extern int getconstrs(IntPtr model, IntPtr numnzP, IntPtr cbeg, IntPtr cind, IntPtr cval, int start, int len);
        [DllImport(L, CharSet = A, EntryPoint = P + "getqconstr")] internal static extern int getqconstr(IntPtr model, int qconstr, IntPtr numlnzP, IntPtr lind, IntPtr lval, IntPtr numqnzP, IntPtr qrow, IntPtr qcol, IntPtr qval);
        [DllImport(L, CharSet = A, EntryPoint = P + "getsos")] internal static extern int getsos(IntPtr model, IntPtr nummembersP, IntPtr sostype, IntPtr beg, IntPtr ind, IntPtr weight, int start, int len);
        /// <summary>
        /// The out slots match the fields of MDOGenConstr.Indicator: the binary variable, its
        /// value, the expression terms, the sense and the rhs.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getgenconstrIndicator")] internal static extern int getgenconstrIndicator(IntPtr model, int genconstr, IntPtr binvarP, IntPtr binvalP, IntPtr nvarsP, IntPtr ind, IntPtr val, IntPtr senseP, IntPtr rhsP);
        [DllImport(L, CharSet = A, EntryPoint = P + "delq")] internal static extern int delq(IntPtr model);
        [DllImport(L, CharSet = A, EntryPoint = P + "addqpterms")] internal static extern int addqpterms(IntPtr model, int numqnz, int[] qrow, int[] qcol, double[] qval);
        [DllImport(L, CharSet = A, EntryPoint = P + "getq")] internal static extern int getq(IntPtr model, IntPtr numqnzP, IntPtr qrow, IntPtr qcol, IntPtr qval);
        [DllImport(L, CharSet = A, EntryPoint = P + "setobjectiven")] internal static extern int setobjectiven(IntPtr model, int index, int priority, double weight, double abstol, double reltol, string name, double constant, int lnz, int[] lind, double[] lval);

        // Attributes.
        [DllImport(L, CharSet = A, EntryPoint = P + "getintattr")] internal static extern int getintattr(IntPtr model, string name, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setintattr")] internal static extern int setintattr(IntPtr model, string name, int value);
        /// <summary>
        /// Element-wise access: the name comes from MDO.NameToString and element is the object's
        /// index in the model, as MDOGenConstr.Get and Set pass it.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getintattrelement")] internal static extern int getintattrelement(IntPtr model, string name, int element, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setintattrelement")] internal static extern int setintattrelement(IntPtr model, string name, int element, int value);
        /// <summary>
        /// ind holds len indices and values must have room for len ints, filled in the same order
        /// as ind.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getintattrlist")] internal static extern int getintattrlist(IntPtr model, string name, int len, int[] ind, IntPtr values);
        [DllImport(L, CharSet = A, EntryPoint = P + "setintattrlist")] internal static extern int setintattrlist(IntPtr model, string name, int len, int[] ind, int[] values);
        [DllImport(L, CharSet = A, EntryPoint = P + "getdblattr")] internal static extern int getdblattr(IntPtr model, string name, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setdblattr")] internal static extern int setdblattr(IntPtr model, string name, double value);
        [DllImport(L, CharSet = A, EntryPoint = P + "getdblattrelement")] internal static extern int getdblattrelement(IntPtr model, string name, int element, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setdblattrelement")] internal static extern int setdblattrelement(IntPtr model, string name, int element, double value);
        [DllImport(L, CharSet = A, EntryPoint = P + "getdblattrlist")] internal static extern int getdblattrlist(IntPtr model, string name, int len, int[] ind, IntPtr values);
        [DllImport(L, CharSet = A, EntryPoint = P + "setdblattrlist")] internal static extern int setdblattrlist(IntPtr model, string name, int len, int[] ind, double[] values);
        /// <summary>
        /// The library writes one byte; a CharArray slot is two zeroed bytes, so the other byte
        /// stays zero and the reading caller widens the value.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getcharattrelement")] internal static extern int getcharattrelement(IntPtr model, string name, int element, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setcharattrelement")] internal static extern int setcharattrelement(IntPtr model, string name, int element, [MarshalAs(UnmanagedType.U1)] char value);
        [DllImport(L, CharSet = A, EntryPoint = P + "getcharattrlist")] internal static extern int getcharattrlist(IntPtr model, string name, int len, int[] ind, IntPtr values);
        /// <summary>
        /// Values go as one byte per element, the list form of the U1 char in setcharattrelement.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "setcharattrlist")] internal static extern int setcharattrlist(IntPtr model, string name, int len, int[] ind, byte[] values);
        /// <summary>
        /// valueP receives a pointer to the library's own string, not the text itself; a
        /// StringPtrArray slot is sized for that pointer.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getstrattr")] internal static extern int getstrattr(IntPtr model, string name, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setstrattr")] internal static extern int setstrattr(IntPtr model, string name, string value);
        [DllImport(L, CharSet = A, EntryPoint = P + "getstrattrelement")] internal static extern int getstrattrelement(IntPtr model, string name, int element, IntPtr valueP);
        [DllImport(L, CharSet = A, EntryPoint = P + "setstrattrelement")] internal static extern int setstrattrelement(IntPtr model, string name, int element, string value);
        [DllImport(L, CharSet = A, EntryPoint = P + "getstrattrlist")] internal static extern int getstrattrlist(IntPtr model, string name, int len, int[] ind, IntPtr values);
        [DllImport(L, CharSet = A, EntryPoint = P + "setstrattrlist")] internal static extern int setstrattrlist(IntPtr model, string name, int len, int[] ind, string[] values);
        /// <summary>
        /// Three int out slots give the entry count and the shape; ind and val must already be
        /// large enough for the entries written.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "getmatattrelement")] internal static extern int getmatattrelement(IntPtr model, string name, int element, IntPtr nnzP, IntPtr rowsP, IntPtr colsP, IntPtr ind, IntPtr val);
        [DllImport(L, CharSet = A, EntryPoint = P + "setmatattrelement")] internal static extern int setmatattrelement(IntPtr model, string name, int element, int nnz, int rows, int cols, int[] ind, double[] val);

        // Callbacks.
        [DllImport(L, CharSet = A, EntryPoint = P + "cbget")] internal static extern int cbget(IntPtr cbdata, int where, int what, IntPtr resultP);
        [DllImport(L, CharSet = A, EntryPoint = P + "cbcut")] internal static extern int cbcut(IntPtr cbdata, int cutlen, int[] cutind, double[] cutval, [MarshalAs(UnmanagedType.U1)] char cutsense, double cutrhs);
        [DllImport(L, CharSet = A, EntryPoint = P + "cbbranch")] internal static extern int cbbranch(IntPtr cbdata, int var, double value, int way);
        /// <summary>
        /// objP is an out slot for one double.
        /// </summary>
        [DllImport(L, CharSet = A, EntryPoint = P + "cbsolution")] internal static extern int cbsolution(IntPtr cbdata, double[] solution, IntPtr objP);

        /// <summary>
        /// Zeroed unmanaged memory for n elements that the library reads or fills.
        /// </summary>
        internal abstract class NativeArray<T> : IDisposable
        {
            /// <summary>
            /// Owned block, released only by Dispose; it is reset to IntPtr.Zero so a second
            /// Dispose does nothing.
            /// </summary>
            IntPtr _mem;
            /// <summary>
            /// _n is the element count and _size the bytes per element; together they set the block
            /// size and each slot's offset.
            /// </summary>
            readonly int _n, _size;

            protected NativeArray(int n, int size)
            {
                _n = n;
                _size = size;
                // At least one byte is allocated, so even n = 0 yields a real block whose address
                // can be passed.
                int bytes = Math.Max(1, n * size);
                _mem = Marshal.AllocHGlobal(bytes);
                // A new managed byte array is all zeros, so copying it in clears the block: slots
                // the library leaves unwritten read as 0, 0.0, '\0' or IntPtr.Zero.
                Marshal.Copy(new byte[bytes], 0, _mem, bytes);
            }

            /// <summary>
            /// No bounds check: the offset is i * _size, so DoubleArray.AsPtr(3) is the base
            /// address plus 24 bytes.
            /// </summary>
            public IntPtr AsPtr(int i) => IntPtr.Add(_mem, i * _size);

            public abstract T Read(int i);

            /// <summary>
            /// Copies the elements into an array of one to three dimensions in storage order.
            /// </summary>
            public void CopyTo(Array array)
            {
                // The loop ends at whichever runs out first, the _n elements or the array's cells;
                // leftover cells are left as they are and extra elements are ignored.
                var iterator = new ArrayIndexIterator(array);
                for (int i = 0; i < _n && iterator.MoveNext(); ++i) array.SetValue(Read(i), iterator.Current);
            }

            /// <summary>
            /// Unmanaged memory is released only here, so callers pair every allocation with
            /// Dispose, usually in finally.
            /// </summary>
            public void Dispose()
            {
                if (_mem != IntPtr.Zero) Marshal.FreeHGlobal(_mem);
                _mem = IntPtr.Zero;
            }
        }

        internal class IntArray : NativeArray<int>
        {
            /// <summary>
            /// Four bytes per element, read as a 32-bit integer.
            /// </summary>
            public IntArray(int n) : base(n, 4) { }
            public override int Read(int i) => Marshal.ReadInt32(AsPtr(i));
        }

        internal class DoubleArray : NativeArray<double>
        {
            public DoubleArray(int n) : base(n, 8) { }
            /// <summary>
            /// Eight bytes are read as an Int64 and their bits reinterpreted as a double, not
            /// converted, so the bit pattern 0x3FF0000000000000 yields 1.0.
            /// </summary>
            public override double Read(int i) => BitConverter.Int64BitsToDouble(Marshal.ReadInt64(AsPtr(i)));
        }

        /// <summary>
        /// Two-byte chars; callers widen the single byte the library writes.
        /// </summary>
        internal class CharArray : NativeArray<char>
        {
            public CharArray(int n) : base(n, 2) { }
            /// <summary>
            /// Reads both bytes of the slot as one 16-bit value and casts it to char.
            /// </summary>
            public override char Read(int i) => (char)Marshal.ReadInt16(AsPtr(i));
        }

        internal class PointerArray : NativeArray<IntPtr>
        {
            /// <summary>
            /// Slot width follows the process: 4 bytes in a 32-bit process, 8 in a 64-bit one.
            /// </summary>
            public PointerArray(int n) : base(n, IntPtr.Size) { }
            public override IntPtr Read(int i) => Marshal.ReadIntPtr(AsPtr(i));
        }

        /// <summary>
        /// n buffers of maxlen characters, and one for the terminator, that the library fills.
        /// </summary>
        internal class StringArray : NativeArray<string>
        {
            /// <summary>
            /// Each slot is maxlen + 1 bytes, so with maxlen 255 slot 2 starts 512 bytes in; Read
            /// stops at the first zero byte, and an unwritten slot, being zeroed, reads as an empty
            /// string.
            /// </summary>
            public StringArray(int maxlen, int n) : base(n, maxlen + 1) { }
            public override string Read(int i) => Marshal.PtrToStringAnsi(AsPtr(i));
        }

        /// <summary>
        /// Slots for pointers to strings that the library keeps.
        /// </summary>
        internal class StringPtrArray : NativeArray<string>
        {
            public StringPtrArray(int n) : base(n, IntPtr.Size) { }
            /// <summary>
            /// Two steps: the stored pointer is read out of the slot, then the text it points to;
            /// an unwritten slot holds IntPtr.Zero and reads as null.
            /// </summary>
            public override string Read(int i) => Marshal.PtrToStringAnsi(Marshal.ReadIntPtr(AsPtr(i)));
        }

        /// <summary>
        /// Walks the indices of an array of any rank in storage order, the last dimension fastest.
        /// </summary>
        internal class ArrayIndexIterator
        {
            readonly Array _array;
            readonly int[] _index;
            /// <summary>
            /// Starts at -1 so the first MoveNext lands on position 0.
            /// </summary>
            int _position = -1;

            public ArrayIndexIterator(Array array)
            {
                _array = array;
                // One index per dimension; the same array is updated in place on every move.
                _index = new int[array.Rank];
            }

            /// <summary>
            /// Advances n positions without checking for the end; calls made once past the end just
            /// keep returning false.
            /// </summary>
            public void Skip(int n)
            {
                for (int i = 0; i < n; ++i) MoveNext();
            }

            public bool MoveNext()
            {
                // The position is incremented even when it has passed the end, so once false is
                // returned every later call also returns false.
                if (++_position >= _array.Length) return false;
                // Splits the flat position into per-dimension digits, last dimension first. For a
                // 2 x 3 array, position 4 gives 4 % 3 = 1 with rest 1 for the last dimension, then
                // 1 % 2 = 1 for the first, so the index is [1, 1].
                int rest = _position;
                for (int d = _array.Rank - 1; d >= 0; --d)
                {
                    // Adding the lower bound lets arrays that don't start at zero be addressed
                    // correctly.
                    _index[d] = _array.GetLowerBound(d) + rest % _array.GetLength(d);
                    rest /= _array.GetLength(d);
                }
                return true;
            }

            /// <summary>
            /// Returns the internal array itself, so it must be used before the next MoveNext
            /// overwrites it.
            /// </summary>
            public int[] Current { get => _index; }
        }
    }
}
