/*
 * Writes a Windows minidump of the current process to an already open file handle through the
 * dbghelp MiniDumpWriteDump function. Two P/Invoke overloads exist so that the
 * exception-information argument can be passed either as a reference to the struct or as a null
 * pointer. Write fills the struct with the calling thread's ID and, when asked, the pointers of
 * the exception being handled. It then picks the overload by whether those pointers are non-zero.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
using umw;

namespace thrts.Game
{
    public static class MiniDump
    {
        [System.Runtime.InteropServices.DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CharSet = System.Runtime.InteropServices.CharSet.Unicode, ExactSpelling = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, SetLastError = true)]
        static extern Boolean MiniDumpWriteDump(IntPtr hProcess, UInt32 processId, SafeHandle hFile, UInt32 dumpType, ref MiniDumpExceptionInformation expParam, IntPtr userStreamParam, IntPtr callbackParam);
        [DllImport("dbghelp.dll", EntryPoint = "MiniDumpWriteDump", CharSet = CharSet.Unicode, ExactSpelling = true, CallingConvention = CallingConvention.StdCall, SetLastError = true)]
        static extern Boolean MiniDumpWriteDump(IntPtr hProcess, UInt32 processId, SafeHandle hFile, UInt32 dumpType, IntPtr expParam, IntPtr userStreamParam, IntPtr callbackParam);
        [DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        static extern UInt32 GetCurrentThreadId();

        /// <summary>
        /// Values are passed through unchanged as the dump type, so members can be combined with
        /// bitwise OR.
        /// </summary>
        [Flags]
        public enum Option : uint
        {
            Normal = 0x00000000,
            WithDataSegs = 0x00000001,
            WithFullMemory = 0x00000002,
            WithHandleData = 0x00000004,
            FilterMemory = 0x00000008,
            ScanMemory = 0x00000010,
            WithUnloadedModules = 0x00000020,
            WithIndirectlyReferencedMemory = 0x00000040,
            FilterModulePaths = 0x00000080,
            WithProcessThreadData = 0x00000100,
            WithPrivateReadWriteMemory = 0x00000200,
            WithoutOptionalData = 0x00000400,
            WithFullMemoryInfo = 0x00000800,
            WithThreadInfo = 0x00001000,
            WithCodeSegs = 0x00002000,
            WithoutAuxiliaryState = 0x00004000,
            WithFullAuxiliaryState = 0x00008000,
            WithPrivateWriteCopyMemory = 0x00010000,
            IgnoreInaccessibleMemory = 0x00020000,
            ValidTypeFlags = 0x0003ffff,
        };

        public enum ExceptionInfo : int
        {
            None,
            Present
        }

        /// <summary>
        /// Sequential layout with 4-byte packing, so the struct matches the native
        /// exception-information layout that dbghelp reads.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct MiniDumpExceptionInformation
        {
            public UInt32 ThreadId;
            public IntPtr ExceptionPointers;
            [MarshalAs(UnmanagedType.Bool)]
            public bool ClientPointers;
        }

        public static bool Write(SafeHandle fileHandle, Option options, ExceptionInfo exceptionInfo)
        {
            var currentProcess = Process.GetCurrentProcess();
            IntPtr handle = currentProcess.Handle;
            uint pid = (uint)currentProcess.Id;

            MiniDumpExceptionInformation exp;
            exp.ThreadId = GetCurrentThreadId();
            // false means ExceptionPointers refers to memory in this process.
            exp.ClientPointers = false;
            exp.ExceptionPointers = IntPtr.Zero;

            if (exceptionInfo == ExceptionInfo.Present)
            {
                // Returns zero when no exception is being handled, which sends the call down the
                // null-pointer branch below even though Present was requested.
                exp.ExceptionPointers = Marshal.GetExceptionPointers();
            }

            bool bRet = false;

            // A null pointer tells dbghelp there is no exception record, which the ref overload
            // cannot express.
            if (exp.ExceptionPointers == IntPtr.Zero)
            {
                bRet = MiniDumpWriteDump(handle, pid, fileHandle, (uint)options, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            }
            else
            {
                bRet = MiniDumpWriteDump(handle, pid, fileHandle, (uint)options, ref exp, IntPtr.Zero, IntPtr.Zero);
            }
            // The native success flag is returned as is; because SetLastError is enabled, the
            // failure reason can be read through Marshal.GetLastWin32Error.
            return bRet;
        }

        public static bool Write(SafeHandle fileHandle, Option dumpType)
        {
            return Write(fileHandle, dumpType, ExceptionInfo.None);
        }
    }
}
