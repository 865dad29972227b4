/*
 * A named, priced line with a quantity. ProductItem extends it with nested modifiers.
 */
namespace Plugin.App.Models
{
    public class ModifierItem
    {
        public string Name { get; set; }

        public decimal Price { get; set; }

        public int Quantity { get; set; }
    }
}
