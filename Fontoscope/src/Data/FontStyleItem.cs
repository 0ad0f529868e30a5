/*
 * Base for listed font styles: each setter stores the value and raises change notices. Selection
 * and highlight changes also announce BorderColor, so a bound border repaints.
 */
using System.ComponentModel;
using System.Text.Json.Serialization;
using LordaNia.Common;

namespace LordaNia.Data;

/// <summary>What a font style shown in a list has (ServiceFontStyle, Favorite); each change is raised for the bindings.</summary>
public abstract class FontStyleItem : INotifyPropertyChanged
{
    private string fontStyle = "";
    private string info = "";
    private bool isSelected;
    private bool isHighlighted;
    private bool isRegistered;

    public event PropertyChangedEventHandler? PropertyChanged;

    /// <summary>"foundry/font/style"</summary>
    [JsonPropertyName("code")]
    public string FontStyleCode { get; set; } = "";

    /// <summary>
    /// Only FontStyleCode and FontStyle are serialized, as code and name; the ignored flags and
    /// Info never reach JSON.
    /// </summary>
    [JsonPropertyName("name")]
    public string FontStyle { get => fontStyle; set => Set(ref fontStyle, value, nameof(FontStyle)); }

    [JsonIgnore]
    public string Info { get => info; set => Set(ref info, value, nameof(Info)); }

    [JsonIgnore]
    public bool IsSelected { get => isSelected; set => Set(ref isSelected, value, nameof(IsSelected), nameof(BorderColor)); }

    [JsonIgnore]
    public bool IsHighlighted { get => isHighlighted; set => Set(ref isHighlighted, value, nameof(IsHighlighted), nameof(BorderColor)); }

    [JsonIgnore]
    public bool IsRegistered { get => isRegistered; set => Set(ref isRegistered, value, nameof(IsRegistered)); }

    /// <summary>
    /// Highlighted outranks selected, so an item that is both shows the gray border.
    /// </summary>
    [JsonIgnore]
    public Color BorderColor => IsHighlighted ? UI.BorderColorHighlighted : IsSelected ? UI.BorderColorSelected : Colors.Transparent;

    protected void Set<T>(ref T field, T value, params string[] names)
    {
        // There is no equality check, so assigning the same value still raises every listed
        // notice.
        field = value;
        foreach (string name in names)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
