/*
 * Declares a class with a do-nothing constructor and no members.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public class VictoryPointRewardRuleset
    {
        public VictoryPointRewardRuleset()
        {

        }

    }
}
