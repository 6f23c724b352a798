/*
 * Three benefit kinds with fixed numeric values: position discount, discount and gift.
 */
namespace Plugin.ObneDex.App.Helpers
{
    public enum PerfomanceType
    {
        DiscountPosition = 0,
        Discount = 1,
        Gift = 2
    }
}
