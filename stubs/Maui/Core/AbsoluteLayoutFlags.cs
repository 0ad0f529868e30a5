// Stand-in for .NET MAUI's AbsoluteLayoutFlags (Microsoft.Maui.Layouts): which layout bounds of an AbsoluteLayout child are proportional.
namespace Microsoft.Maui.Layouts;

[Flags]
public enum AbsoluteLayoutFlags
{
    None = 0,
    XProportional = 1,
    YProportional = 2,
    PositionProportional = 3,
}
