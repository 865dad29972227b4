/*
 * One order line tagged by ItemType. Primary and Secondary hold its product parts, with Secondary
 * used for a compound line's second component. Modifiers holds the modifiers attached to the line.
 */
namespace Plugin.App.Models
{
    using System.Collections.Generic;
    using Plugin.App.Enums;

    public class OrderItem
    {
        public OrderItemType ItemType { get; set; }

        public ProductItem Primary { get; set; }

        public ProductItem Secondary { get; set; }

        public List<ModifierItem> Modifiers { get; set; }
    }
}
