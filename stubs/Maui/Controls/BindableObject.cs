// Stand-in for .NET MAUI's BindableObject and BindableProperty (Microsoft.Maui.Controls): property values, change callbacks, inherited BindingContext.
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls;

public delegate void BindingPropertyChangedDelegate(BindableObject bindable, object? oldValue, object? newValue);

public sealed class BindableProperty
{
    BindableProperty(string propertyName, Type returnType, Type declaringType, object? defaultValue, BindingMode defaultBindingMode, BindingPropertyChangedDelegate? propertyChanged)
    {
        PropertyName = propertyName;
        ReturnType = returnType;
        DeclaringType = declaringType;
        DefaultValue = defaultValue ?? (returnType.IsValueType ? Activator.CreateInstance(returnType) : null);
        DefaultBindingMode = defaultBindingMode;
        PropertyChanged = propertyChanged;
    }

    public string PropertyName { get; }
    public Type ReturnType { get; }
    public Type DeclaringType { get; }
    public object? DefaultValue { get; }
    public BindingMode DefaultBindingMode { get; }
    internal BindingPropertyChangedDelegate? PropertyChanged { get; }

    /// <summary>
    /// Unlike MAUI's Create, this one takes no validate, coerce or property-changing callbacks, and
    /// it does not throw ArgumentNullException for a null name or type.
    /// </summary>
    public static BindableProperty Create(string propertyName, Type returnType, Type declaringType, object? defaultValue = null,
        BindingMode defaultBindingMode = BindingMode.OneWay, BindingPropertyChangedDelegate? propertyChanged = null) =>
        new(propertyName, returnType, declaringType, defaultValue, defaultBindingMode, propertyChanged);
}

public abstract class BindableObject : INotifyPropertyChanged
{
    readonly Dictionary<BindableProperty, object?> values = [];
    readonly Dictionary<BindableProperty, BindingExpression> bindings = [];
    object? bindingContext;
    bool bindingContextSet;

    public event PropertyChangedEventHandler? PropertyChanged;

    public IDispatcher Dispatcher => UIThread.Dispatcher;

    public object? BindingContext
    {
        get => bindingContext;
        // Unlike MAUI, setting the context here raises no BindingContextChanged event and calls no
        // OnBindingContextChanged; only the bindings and the child contexts are refreshed.
        set
        {
            bindingContextSet = true;
            bindingContext = value;
            Refresh();
        }
    }

    public object? GetValue(BindableProperty property) => values.TryGetValue(property, out var value) ? value : property.DefaultValue;

    // A value set from code replaces a one-way binding of that property, as in MAUI.
    public void SetValue(BindableProperty property, object? value)
    {
        if (bindings.TryGetValue(property, out var binding) && !binding.IsTwoWay)
        {
            binding.Detach();
            bindings.Remove(property);
        }
        SetValueCore(property, value);
    }

    public void SetBinding(BindableProperty targetProperty, BindingBase binding)
    {
        if (bindings.Remove(targetProperty, out var old))
        {
            old.Detach();
        }
        // Only a Binding is accepted: any other BindingBase, such as a MultiBinding, throws
        // InvalidCastException here, whereas MAUI applies it.
        var expression = new BindingExpression(this, targetProperty, (Binding)binding);
        bindings[targetProperty] = expression;
        expression.Apply();
    }

    public void SetBinding(BindableProperty targetProperty, string path, BindingMode mode = BindingMode.Default) =>
        SetBinding(targetProperty, new Binding(path, mode));

    internal void SetValueCore(BindableProperty property, object? value)
    {
        var old = GetValue(property);
        if (Equals(old, value))
        {
            return;
        }
        values[property] = value;
        if (old is Element oldChild && oldChild.Parent == this)
        {
            oldChild.Parent = null;
        }
        if (value is BindableObject child)
        {
            Adopt(child);
        }
        property.PropertyChanged?.Invoke(this, old, value);
        OnPropertyChanged(property.PropertyName);
        if (bindings.TryGetValue(property, out var binding))
        {
            binding.WriteBack(value);
        }
    }

    // A bindable value (content, image source, items layout, back button behavior) takes the owner's BindingContext.
    void Adopt(BindableObject child)
    {
        if (child is Element element && this is Element parent)
        {
            element.Parent = parent;
        }
        else
        {
            child.Inherit(bindingContext);
        }
    }

    internal void Inherit(object? context)
    {
        if (!bindingContextSet)
        {
            bindingContext = context;
        }
        Refresh();
    }

    // Re-evaluates the bindings here and below: after the BindingContext or the parent changed.
    void Refresh()
    {
        foreach (var binding in bindings.Values.ToList())
        {
            binding.Apply();
        }
        foreach (var child in ContextChildren.ToList())
        {
            child.Inherit(bindingContext);
        }
    }

    internal virtual IEnumerable<BindableObject> ContextChildren => values.Values.OfType<BindableObject>();

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null) =>
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
}

public static class BindableObjectExtensions
{
    // No dark theme here: the light value applies.
    public static void SetAppTheme<T>(this BindableObject self, BindableProperty targetProperty, T light, T dark) =>
        self.SetValue(targetProperty, light);
}
