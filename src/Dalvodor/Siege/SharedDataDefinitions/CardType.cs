/*
 * Card categories, with Any as a third value beside Troop and Spell.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
	public enum CardType
	{
		Troop, Spell, Any
	}
}
