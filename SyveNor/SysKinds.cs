namespace SyveNor
{
    /// <summary>
    /// The platform a VBA project was built for, as PROJECTSYSKIND records it.
    /// </summary>
    public enum SysKinds
    {
        Win16,
        Win32,
        Mac,
        Win64,
        Unknown
    }
}
