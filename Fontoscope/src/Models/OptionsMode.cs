namespace LordaNia.Models;

// What the options popup of the catalog page lists
public enum OptionsMode
{
    /// <summary>
    /// Underlying values follow declaration order from zero: Search 0, Sort 1, Filter 2.
    /// </summary>
    Search,
    Sort,
    Filter
}
