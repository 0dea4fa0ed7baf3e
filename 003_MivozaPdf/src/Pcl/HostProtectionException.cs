namespace System.Security
{
    /// <summary>
    /// Stand-in for the .NET Framework exception of host protection, which netstandard2.0 does not
    /// have; nothing in .NET Core throws it, so the catch in MemoryList never runs.
    /// </summary>
    internal class HostProtectionException : SystemException
    {
        internal HostProtectionException()
        {
        }
    }
}
