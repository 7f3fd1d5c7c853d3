using System;
using System.Runtime.InteropServices;

namespace DeployLX.Licensing.v3 {
    internal static class NativeFileInterop {
        /// <summary>
        /// ntdll's NtFsControlFile; returns the NTSTATUS. Off Windows, stubs/ntdll.c stands in for it.
        /// </summary>
        [DllImport("ntdll.dll", EntryPoint = "NtFsControlFile")]
        public static extern uint FileSystemControl(IntPtr fileHandle, IntPtr eventHandle, IntPtr apcRoutine, IntPtr apcContext,
            byte[] ioStatusBlock, uint fsControlCode, byte[] inputBuffer, uint inputBufferLength, ulong[] outputBuffer, uint outputBufferLength);
    }
}
