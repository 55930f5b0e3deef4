namespace BestHTTP.SignalR
{
    /// <summary>
    /// Describe the required protocol for the communitation.
    /// </summary>
    public enum ProtocolVersions : byte
    {
        /// <summary>
        /// The first version, v2.0.0
        /// </summary>
        Protocol_2_0,

        /// <summary>
        /// The second version, v2.1
        /// </summary>
        Protocol_2_1,

        /// <summary>
        /// The third version, v2.2 - working only with a modified Microsoft.AspNet.SignalR library.
        /// </summary>
        Protocol_2_2
    }
}
