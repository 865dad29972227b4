/*
 * Kinds of order line that the guest screen context tells apart.
 */
namespace Plugin.App.Enums
{
    public enum OrderItemType
    {
        Product,
        Service,
        Compound
    }
}
