/*
 * A class with no members whose ToString writes it as indented JSON through Json.NET.
 */
using Newtonsoft.Json;

namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ServerRuleset
    {
        public ServerRuleset()
        {
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }
    }
}
