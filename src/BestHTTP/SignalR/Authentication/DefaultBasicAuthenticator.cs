namespace BestHTTP.SignalR.Authentication
{
    /// <summary>
    /// Called when an authentication attempt succeeds.
    /// </summary>
    public delegate void OnAuthenticationSuccededDelegate(IAuthenticationProvider provider);

    /// <summary>
    /// Called when every attempt was unsuccessful to authenticate.
    /// </summary>
    public delegate void OnAuthenticationFailedDelegate(IAuthenticationProvider provider, string reason);
}
