// Stand-in for .NET MAUI's XAML loading (Microsoft.Maui.Controls.Xaml): builds the tree of a registered XAML file at run time.
namespace Microsoft.Maui.Controls.Xaml;

using System.ComponentModel;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.Maui.Graphics;

public static class XamlLoader
{
    static readonly XNamespace x = "http://schemas.microsoft.com/winfx/2009/xaml";
    static readonly string[] mauiNamespaces = ["Microsoft.Maui.Controls", "Microsoft.Maui.Controls.Shapes", "Microsoft.Maui.Graphics", "Microsoft.Maui"];
    static readonly Assembly[] mauiAssemblies = [typeof(XamlLoader).Assembly, typeof(Color).Assembly];
    static readonly Dictionary<string, string> xamls = [];

    /// <summary>Called by the generated module initializers: the XAML text of each file under its project-relative path.</summary>
    public static void RegisterXaml(string path, string xaml) => xamls[path] = xaml;

    public static void Load(object root, string xamlPath) => new Builder(root, []).Fill(root, XDocument.Parse(xamls[xamlPath]).Root!);

    public static void LoadResource(ResourceDictionary rd, Uri source) => Load(rd, source.OriginalString.TrimStart('/'));

    sealed class Builder(object root, List<object> stack)
    {
        record struct Member(Type Type, BindableProperty? Property, Action<object?> Set, Func<object?> Get);

        public void Fill(object o, XElement e, List<XAttribute>? done = null)
        {
            stack.Add(o);
            foreach (var a in e.Attributes().Where(a => !a.IsNamespaceDeclaration && done?.Contains(a) != true))
            {
                var name = a.Name.LocalName;
                // Of the x: attributes only x:Name acts here; x:DataType and the others are
                // skipped, while MAUI uses x:DataType for its compiled bindings.
                if (a.Name.Namespace == x)
                {
                    if (name == "Name")
                    {
                        ((Element)root).RegisterName(a.Value, o);
                    }
                }
                else if (!name.Contains('.') && o.GetType().GetEvent(name) is { } ev)
                {
                    // The overload of that name that fits the event
                    var handler = root.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                        .Where(m => m.Name == a.Value)
                        .Select(m => Delegate.CreateDelegate(ev.EventHandlerType!, root, m, false))
                        .First(d => d != null)!;
                    ev.AddEventHandler(o, handler);
                }
                else
                {
                    var m = Find(o, e.GetDefaultNamespace(), name);
                    var value = Value(a.Value, m.Type);
                    if (value is BindingBase binding)
                    {
                        ((BindableObject)o).SetBinding(m.Property!, binding);
                    }
                    else
                    {
                        m.Set(value);
                    }
                }
            }
            foreach (var c in e.Elements())
            {
                if (c.Name.LocalName.Contains('.'))
                {
                    var m = Find(o, c.Name.Namespace, c.Name.LocalName);
                    foreach (var item in c.Elements().Select(Build).ToList())
                    {
                        Assign(m, item);
                    }
                }
                else if (o is ResourceDictionary rd)
                {
                    // Every resource needs an x:Key here; MAUI also takes a Style without one as
                    // implicit, keyed by its TargetType.
                    rd[c.Attribute(x + "Key")!.Value] = Build(c);
                }
                else
                {
                    var content = o.GetType().GetCustomAttribute<ContentPropertyAttribute>()!.Name;
                    Assign(Find(o, c.Name.Namespace, content), Build(c));
                }
            }
            stack.RemoveAt(stack.Count - 1);
        }

        object Build(XElement e)
        {
            var type = Resolve(e.Name);
            if (type == typeof(DataTemplate))
            {
                // Each CreateContent builds a fresh tree, with the resources in scope where the template was written.
                var scope = stack.ToList();
                var content = e.Elements().Single();
                return new DataTemplate(() => new Builder(root, scope.ToList()).Build(content));
            }
            if (!e.HasElements && e.Value.Trim().Length > 0)
            {
                return Convert(e.Value.Trim(), type)!;
            }
            // The constructor with the fewest parameters that attributes name (GridItemsLayout's Orientation) gets their values.
            var ctor = type.GetConstructors().OrderBy(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => Attribute(e, p.Name!) != null));
            var args = ctor?.GetParameters().Select(p => Attribute(e, p.Name!)!).ToList() ?? [];
            var o = ctor?.Invoke(ctor.GetParameters().Select((p, i) => Value(args[i].Value, p.ParameterType)).ToArray()) ?? Activator.CreateInstance(type)!;
            Fill(o, e, args);
            return o;
        }

        static XAttribute? Attribute(XElement e, string name) =>
            e.Attributes().FirstOrDefault(a => a.Name.LocalName.Equals(name, StringComparison.OrdinalIgnoreCase));

        // A single value that fits is set; otherwise the item is added to the collection that the property holds.
        static void Assign(Member m, object item)
        {
            if (m.Type.IsInstanceOfType(item))
            {
                m.Set(item);
                return;
            }
            var list = m.Get()!;
            var collection = list.GetType().GetInterfaces().First(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(ICollection<>));
            collection.GetMethod("Add")!.Invoke(list, [item]);
        }

        // "Text", "Label.Text" or an attached "Grid.Row": the bindable property when there is one, else the CLR property.
        static Member Find(object o, XNamespace ns, string name)
        {
            var dot = name.LastIndexOf('.');
            var owner = dot < 0 ? o.GetType() : Resolve(ns + name[..dot]);
            name = name[(dot + 1)..];
            var field = owner.GetField(name + "Property", BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);
            if (field?.GetValue(null) is BindableProperty bp && o is BindableObject b)
            {
                return new(bp.ReturnType, bp, v => b.SetValue(bp, v), () => b.GetValue(bp));
            }
            var p = o.GetType().GetProperties().FirstOrDefault(p => p.Name == name) ?? throw new MissingMemberException(o.GetType().Name, name);
            return new(p.PropertyType, null, v => p.SetValue(o, v), () => p.GetValue(o));
        }

        object? Value(string s, Type type)
        {
            if (!s.StartsWith('{'))
            {
                return Convert(s, type);
            }
            var inner = s[1..^1].Trim();
            var space = inner.IndexOf(' ');
            var args = Arguments(space < 0 ? "" : inner[(space + 1)..]);
            // Only Binding, StaticResource and AppThemeBinding are known, so DynamicResource,
            // x:Static, OnPlatform and other MAUI extensions throw. AppThemeBinding always gives
            // its Light value, where MAUI follows the current theme. Binding keeps just Path, Mode
            // and StringFormat and drops Source, Converter and the rest.
            return (space < 0 ? inner : inner[..space]) switch
            {
                "Binding" => new Binding(args.GetValueOrDefault("Path") ?? args.GetValueOrDefault("") ?? ".",
                    args.TryGetValue("Mode", out var mode) ? Enum.Parse<BindingMode>(mode) : BindingMode.Default,
                    stringFormat: args.GetValueOrDefault("StringFormat")),
                "StaticResource" => Resource(args[""]),
                "AppThemeBinding" => Value(args["Light"], type),
                var ext => throw new NotSupportedException(ext),
            };
        }

        // "Path, StringFormat='Sort: {0}', Light={StaticResource White}": named values, the positional one under "".
        static Dictionary<string, string> Arguments(string s)
        {
            var args = new Dictionary<string, string>();
            int depth = 0, start = 0;
            var quoted = false;
            for (var i = 0; i <= s.Length; i++)
            {
                var c = i < s.Length ? s[i] : ',';
                if (c == '\'') quoted = !quoted;
                else if (!quoted && c == '{') depth++;
                else if (!quoted && c == '}') depth--;
                else if (!quoted && depth == 0 && c == ',')
                {
                    var part = s[start..i].Trim();
                    var eq = part.IndexOf('=');
                    var named = eq > 0 && !part[..eq].Contains('{') && !part[..eq].Contains('\'');
                    if (part.Length > 0)
                    {
                        args[named ? part[..eq].Trim() : ""] = (named ? part[(eq + 1)..] : part).Trim().Trim('\'');
                    }
                    start = i + 1;
                }
            }
            return args;
        }

        object Resource(string key)
        {
            var scopes = Enumerable.Reverse(stack).Select(o => o switch
            {
                ResourceDictionary d => d,
                VisualElement v => v.Resources,
                Application a => a.Resources,
                _ => null,
            });
            foreach (var d in scopes.Append(Application.Current?.Resources))
            {
                if (d != null && d.TryGetValue(key, out var value))
                {
                    return value;
                }
            }
            throw new KeyNotFoundException(key);
        }
    }

    static object? Convert(string s, Type type)
    {
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (type.IsAssignableFrom(typeof(string)))
        {
            return s;
        }
        if (type == typeof(Color))
        {
            return Color.Parse(s);
        }
        var converter = TypeDescriptor.GetConverter(type);
        return converter.CanConvertFrom(typeof(string)) ? converter.ConvertFromInvariantString(s) : type.GetField(s)?.GetValue(null);
    }

    // Default xmlns: MAUI's namespaces; "clr-namespace:X;assembly=Y": X.Name in Y, or in any loaded assembly.
    static Type Resolve(XName name)
    {
        var ns = name.NamespaceName;
        if (!ns.StartsWith("clr-namespace:"))
        {
            return mauiNamespaces.SelectMany(n => mauiAssemblies.Select(a => a.GetType(n + "." + name.LocalName))).FirstOrDefault(t => t != null)
                ?? throw new TypeLoadException(name.LocalName);
        }
        var parts = ns["clr-namespace:".Length..].Split(';');
        // Without an assembly part, every loaded assembly is searched and the first type found
        // wins; in MAUI such a namespace refers to the XAML file's own assembly.
        var assemblies = parts.Length > 1 ? [Assembly.Load(parts[1]["assembly=".Length..])] : AppDomain.CurrentDomain.GetAssemblies();
        return assemblies.Select(a => a.GetType(parts[0] + "." + name.LocalName)).First(t => t != null)!;
    }
}
