namespace LordaNia.Data;

/// <summary>A font style in the fontset; FontStyleCode, FontFamily, FontStyle and IsActive are saved.</summary>
public class Favorite : FontStyleItem
{
    private string fontFamily = "";

    /// <summary>
    /// Raises its change through FontStyleItem.Set, like the inherited properties.
    /// </summary>
    public string FontFamily { get => fontFamily; set => Set(ref fontFamily, value, nameof(FontFamily)); }

    /// <summary>The user activated it: its font is registered again on each start.</summary>
    public bool IsActive { get; set; }
}
