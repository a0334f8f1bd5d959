namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Log severities backed by uint, rising from Trace at 0 to Fatal at 5, with Off at 6.
    /// </summary>
    internal enum LogLevelEnum : uint
    {
        Trace = 0,
        Debug = 1,
        Info = 2,
        Warning = 3,
        Error = 4,
        Fatal = 5,
        Off = 6
    }
}
