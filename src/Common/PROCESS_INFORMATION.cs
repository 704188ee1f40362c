using System;

/// <summary>
/// Contains information about a newly created process and its primary thread.
/// https://msdn.microsoft.com/en-us/library/ms684873(v=vs.85).aspx
/// </summary>
namespace SC.Common
{
    /// <summary>
    /// Field order and types must match the Win32 structure that process-creation calls fill in,
    /// since the default sequential layout is used for marshaling.
    /// </summary>
    public struct PROCESS_INFORMATION
    {
        public IntPtr hProcess;
        public IntPtr hThread;
        public uint dwProcessId;
        public uint dwThreadId;
    }
}
