/*
 * Selects which order-id key RefundCommand writes into its JSON content.
 */
namespace KrPosSpSDK
{
    public enum OrderType
    {
        Extend,
        Internal
    }
}
