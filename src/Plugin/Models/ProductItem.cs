/*
 * A ModifierItem that also carries its own list of modifiers.
 */
namespace Plugin.App.Models
{
    using System.Collections.Generic;

    public class ProductItem : ModifierItem
    {
        public List<ModifierItem> Modifiers { get; set; }
    }
}
