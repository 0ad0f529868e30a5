// Stand-in for .NET MAUI's shapes (Microsoft.Maui.Controls.Shapes): the app imports the namespace; no shape is drawn here.
namespace Microsoft.Maui.Controls.Shapes;

public abstract class Shape : View;
