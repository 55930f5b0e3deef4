namespace BestHTTP.Forms
{
    /// <summary>
    /// Form Usage
    /// </summary>
    public enum HTTPFormUsage
    {
        /// <summary>
        /// Let the plugin select between fields and data. Default fallback: UrlEncoded.
        /// </summary>
        Automatic,

        /// <summary>
        /// Url encoded usage.
        /// </summary>
        UrlEncoded,

        /// <summary>
        /// Multipart/form-data usage.
        /// </summary>
        Multipart,

        /// <summary>
        /// data usage.
        /// </summary>
        Unity
    }
}
