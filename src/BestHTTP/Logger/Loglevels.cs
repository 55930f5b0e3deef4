using System;

#if NETFX_CORE && (!UNITY_EDITOR && UNITY_WSA)
using Windows.Storage;
#endif

namespace BestHTTP.Logger
{
    /// <summary>
    /// Represents the log levels used by the plugin.
    /// </summary>
    public enum Loglevels : byte
    {
        All = 0,
        Information,
        Warning,
        Error,
        Exception,
        None
    }
}
