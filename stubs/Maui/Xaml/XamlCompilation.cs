// Stand-in for .NET MAUI's XamlCompilationAttribute and XamlCompilationOptions (Microsoft.Maui.Controls.Xaml).
namespace Microsoft.Maui.Controls.Xaml;

[Flags]
public enum XamlCompilationOptions
{
    Skip = 1 << 0,
    Compile = 1 << 1,
}

[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class, Inherited = false)]
public sealed class XamlCompilationAttribute : Attribute
{
    public XamlCompilationAttribute(XamlCompilationOptions xamlCompilationOptions) => XamlCompilationOptions = xamlCompilationOptions;

    public XamlCompilationOptions XamlCompilationOptions { get; set; }
}
