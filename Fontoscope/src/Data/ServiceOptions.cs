namespace LordaNia.Data;

/// <summary>The service's sort orders (the "sort" query of /api/fonts).</summary>
public enum ServiceSortOrder
{
    Featured,
    Popularity,
    Alphabet,
    Recency,
    Random
}

/// <summary>The service's style filters (the "filter" query of /api/fonts).</summary>
public enum ServiceFontFilter
{
    /// <summary>
    /// All is the filter the catalog starts with on first load.
    /// </summary>
    All,
    Sans,
    Serif,
    Script,
    Display
}
