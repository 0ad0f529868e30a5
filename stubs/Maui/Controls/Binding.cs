// Stand-in for .NET MAUI's bindings (Microsoft.Maui.Controls): dotted paths, one-way and two-way, source and ancestor binding context, string format, conversions.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public enum BindingMode
{
    Default,
    TwoWay,
    OneWay,
    OneWayToSource,
    OneTime,
}

public enum RelativeBindingSourceMode
{
    TemplatedParent,
    Self,
    FindAncestor,
    FindAncestorBindingContext,
}

public interface IValueConverter
{
    object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture);
    object? ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture);
}

public abstract class BindingBase
{
    public BindingMode Mode { get; set; }
    public string? StringFormat { get; set; }
}

public sealed class Binding : BindingBase
{
    public Binding(string path, BindingMode mode = BindingMode.Default, IValueConverter? converter = null, object? converterParameter = null,
        string? stringFormat = null, object? source = null)
    {
        Path = path;
        Mode = mode;
        Converter = converter;
        ConverterParameter = converterParameter;
        StringFormat = stringFormat;
        Source = source;
    }

    public string Path { get; set; }
    public IValueConverter? Converter { get; set; }
    public object? ConverterParameter { get; set; }
    public object? Source { get; set; }
}

// Only the mode that the app uses: the nearest ancestor whose BindingContext is of AncestorType.
public sealed class RelativeBindingSource(RelativeBindingSourceMode mode, Type? ancestorType = null)
{
    public RelativeBindingSourceMode Mode { get; } = mode;
    public Type? AncestorType { get; } = ancestorType;
}

sealed class BindingExpression(BindableObject target, BindableProperty property, Binding binding)
{
    readonly List<(INotifyPropertyChanged Source, PropertyChangedEventHandler Handler)> listeners = [];
    (object Owner, PropertyInfo Property)? leaf;
    bool applying;

    internal bool IsTwoWay => (binding.Mode == BindingMode.Default ? property.DefaultBindingMode : binding.Mode) == BindingMode.TwoWay;

    /// <summary>
    /// The RelativeBindingSource mode is never read, so every relative source is handled as
    /// FindAncestorBindingContext and needs an AncestorType. MAUI also resolves Self,
    /// TemplatedParent and FindAncestor.
    /// </summary>
    object? Source => binding.Source switch
    {
        RelativeBindingSource relative => Ancestors().Select(e => e.BindingContext).FirstOrDefault(relative.AncestorType!.IsInstanceOfType),
        null => target.BindingContext,
        var source => source,
    };

    IEnumerable<Element> Ancestors()
    {
        for (var e = target as Element; e != null; e = e.Parent)
        {
            yield return e;
        }
    }

    // Reads the path from the source, listening to each INotifyPropertyChanged on the way, and sets the target.
    internal void Apply()
    {
        // OneWayToSource goes through this same source-to-target path and never writes back, so it
        // acts as one-way. In MAUI that mode sets only the source.
        Detach();
        leaf = null;
        var value = Source;
        // Only dotted property names are read, so an indexer step such as Items[0] finds no
        // property and leaves the default value. MAUI's paths accept indexers.
        var path = binding.Path == "." ? [] : binding.Path.Split('.');
        for (var i = 0; i < path.Length && value != null; i++)
        {
            var name = path[i];
            if (value is INotifyPropertyChanged notifier && binding.Mode != BindingMode.OneTime)
            {
                PropertyChangedEventHandler handler = (_, e) =>
                {
                    if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == name)
                    {
                        // On the UI thread; not after the binding was removed.
                        UIThread.Run(() =>
                        {
                            if (listeners.Count > 0)
                            {
                                Apply();
                            }
                        });
                    }
                };
                notifier.PropertyChanged += handler;
                listeners.Add((notifier, handler));
            }
            var info = FindProperty(value.GetType(), name);
            leaf = info == null ? null : (value, info);
            value = info?.GetValue(value);
        }
        // A null source value skips the converter here, while MAUI passes null to Convert as well.
        if (value != null && binding.Converter != null)
        {
            value = binding.Converter.Convert(value, property.ReturnType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
        }
        if (binding.StringFormat != null && (property.ReturnType == typeof(string) || property.ReturnType == typeof(object)))
        {
            value = string.Format(binding.StringFormat, value);
        }
        if (value == null || Conversion.TryConvert(value, property.ReturnType, out value))
        {
            applying = true;
            target.SetValueCore(property, value ?? property.DefaultValue);
            applying = false;
        }
    }

    // A two-way binding writes the target's new value back to the source property, converted to its type.
    internal void WriteBack(object? value)
    {
        if (applying || !IsTwoWay || leaf is not { } source || !source.Property.CanWrite)
        {
            return;
        }
        if (binding.Converter != null)
        {
            value = binding.Converter.ConvertBack(value, source.Property.PropertyType, binding.ConverterParameter, CultureInfo.CurrentUICulture);
        }
        if (Conversion.TryConvert(value, source.Property.PropertyType, out var converted))
        {
            source.Property.SetValue(source.Owner, converted);
        }
    }

    internal void Detach()
    {
        foreach (var (source, handler) in listeners)
        {
            source.PropertyChanged -= handler;
        }
        listeners.Clear();
    }

    // The most derived declaration: a property hidden with `new` is not ambiguous.
    static PropertyInfo? FindProperty(Type? type, string name)
    {
        for (; type != null; type = type.BaseType)
        {
            if (type.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly) is { } info)
            {
                return info;
            }
        }
        return null;
    }
}

static class Conversion
{
    // The conversions the bindings need: numbers between types and from/to text, and implicit operators (double -> GridLength, Color -> Brush).
    internal static bool TryConvert(object? value, Type type, out object? result)
    {
        result = value;
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (value == null)
        {
            return !type.IsValueType;
        }
        if (type.IsInstanceOfType(value))
        {
            return true;
        }
        if (type == typeof(string))
        {
            result = value.ToString();
            return true;
        }
        try
        {
            var implicitOperator = type.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .Concat(value.GetType().GetMethods(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(m => m.Name == "op_Implicit" && m.ReturnType == type
                    && (m.GetParameters()[0].ParameterType.IsInstanceOfType(value) || m.GetParameters()[0].ParameterType.IsPrimitive && value is IConvertible));
            if (implicitOperator != null)
            {
                var parameterType = implicitOperator.GetParameters()[0].ParameterType;
                result = implicitOperator.Invoke(null, [parameterType.IsInstanceOfType(value) ? value : System.Convert.ChangeType(value, parameterType, CultureInfo.InvariantCulture)]);
                return true;
            }
            if (value is string text && TypeDescriptor.GetConverter(type) is { } converter && converter.CanConvertFrom(typeof(string)))
            {
                result = converter.ConvertFromInvariantString(text);
                return true;
            }
            result = System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
            return true;
        }
        catch (Exception e) when (e is FormatException or InvalidCastException or OverflowException or ArgumentException)
        {
            return false;
        }
    }
}
