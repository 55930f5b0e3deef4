/*
 * A settings bundle whose properties each match a same-named one on Clan. It leaves out the id,
 * members, invitations, score and counters, and ToString gives its JSON.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class ClanOptions
    {
        public ClanOptions()
        {
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public int Icon { get; set; }
        public int Background { get; set; }
        public int Border { get; set; }
        public int MinimumTier { get; set; }
        public ClanLocationType LocationType { get; set; }
        public string Location { get; set; }
        public ClanRecruitmentType Recruitment { get; set; }

        public override string ToString()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(this);
        }
    }
}
