// Stand-in for .NET MAUI's ResourceDictionary (Microsoft.Maui.Controls): keyed resources, merged dictionaries, and a XAML file as Source.
using Microsoft.Maui.Controls.Xaml;

namespace Microsoft.Maui.Controls;

public class ResourceDictionary : Dictionary<string, object>
{
    Uri? source;

    public ICollection<ResourceDictionary> MergedDictionaries { get; } = [];

    public Uri? Source
    {
        get => source;
        set
        {
            source = value;
            XamlLoader.LoadResource(this, value!);
        }
    }

    // Here first, then the merged dictionaries, the last merged first (as MAUI looks them up).
    public new bool TryGetValue(string key, out object value)
    {
        if (base.TryGetValue(key, out value!))
        {
            return true;
        }
        foreach (var merged in MergedDictionaries.Reverse())
        {
            if (merged.TryGetValue(key, out value))
            {
                return true;
            }
        }
        return false;
    }
}
