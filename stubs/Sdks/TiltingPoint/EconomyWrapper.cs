// Stand-in for the TiltingPoint publisher SDK: EconomyWrapper, one currency or item change handed
// to the tracking calls, which are no-ops here, so nothing of it is kept.
namespace TiltingPoint
{
    public class EconomyWrapper
    {
        public static EconomyWrapper CreateHardCurrency(string name, int amount)
        {
            return new EconomyWrapper();
        }

        public static EconomyWrapper CreateSoftCurrency(string name, int amount)
        {
            return new EconomyWrapper();
        }

        public static EconomyWrapper CreateItem(string name, int amount)
        {
            return new EconomyWrapper();
        }
    }
}
