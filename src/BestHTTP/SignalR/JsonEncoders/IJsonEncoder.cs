using System.Collections.Generic;

namespace BestHTTP.SignalR.JsonEncoders
{
    /// <summary>
    /// Implement this interface to be able to use serialization libraries other than the MS .NET's
    /// </summary>
    public interface IJsonEncoder
    {
        /// <summary>
        /// Encodes an object to a JSon string
        /// </summary>
        string Encode(object obj);
        
        /// <summary>
        /// Decodes a previously encoded object to a Dictionary of key-value pairs.
        /// </summary>
        IDictionary<string, object> DecodeMessage(string json);
    }
}
