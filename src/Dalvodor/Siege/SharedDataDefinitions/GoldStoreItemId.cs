/*
 * Gold store item ids; None takes 0, so real items start at 1.
 */
namespace Dalvodor.Siege.SharedDataDefinitions
{
    public enum GoldStoreItemId
    {
        None,
        GoldStoreItem1,
        GoldStoreItem2,
        GoldStoreItem3,
    }
}
