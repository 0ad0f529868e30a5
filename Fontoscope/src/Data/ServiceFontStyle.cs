using System.Text.Json.Serialization;
using Microsoft.Maui.Controls;

namespace LordaNia.Data;

/// <summary>A font style of the service's catalog (code, id, name), as the styles page shows it.</summary>
public class ServiceFontStyle : FontStyleItem
{
    private ImageSource? source;
    private double width;
    private double height;
    private bool willBeFavorite;
    private bool isFavorite;

    [JsonPropertyName("id")]
    public int FontStyleId { get; set; }

    /// <summary>The pangram image.</summary>
    public ImageSource? Source { get => source; set => Set(ref source, value, nameof(Source)); }

    public double Width { get => width; set => Set(ref width, value, nameof(Width)); }

    public double Height { get => height; set => Set(ref height, value, nameof(Height)); }

    public bool WillBeFavorite
    {
        get => willBeFavorite;
        // WillBeFavorite also raises IsFavoriteVisible because that value is derived from it.
        // Without the second name, bindings to IsFavoriteVisible go stale.
        set => Set(ref willBeFavorite, value, nameof(WillBeFavorite), nameof(IsFavoriteVisible));
    }

    public bool IsFavorite { get => isFavorite; set => Set(ref isFavorite, value, nameof(IsFavorite), nameof(IsFavoriteVisible)); }

    /// <summary>
    /// This has no backing field. It updates only because both setters raise its change.
    /// </summary>
    public bool IsFavoriteVisible => IsFavorite || WillBeFavorite;
}
