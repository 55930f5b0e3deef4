using System;
using System.Net.Security;

using BestHTTP.Extensions;

namespace BestHTTP
{
    /// <summary>
    /// Delegate for the ConnectionRecycled event.
    /// </summary>
    internal delegate void HTTPConnectionRecycledDelegate(ConnectionBase conn);
}
