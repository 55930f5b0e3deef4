using System;
using System.Security.Cryptography;

using BestHTTP.Extensions;

namespace BestHTTP.Authentication
{
    /// <summary>
    /// Enumeration of supported authentication types by the plugin.
    /// </summary>
    public enum AuthenticationTypes
    {
        /// <summary>
        /// Type is not known at the moment.
        /// </summary>
        Unknown,

        /// <summary>
        /// Basic authentication. Sends the username and password in clear text(Base *64)
        /// </summary>
        Basic,

        /// <summary>
        /// Digest authentication.
        /// </summary>
        Digest
    }
}
