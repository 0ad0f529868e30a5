using LordaNia.Common;
using LordaNia.Data;
using Label = Microsoft.Maui.Controls.Label;
using Microsoft.Maui.Controls.Shapes;
#if MACCATALYST
using Microsoft.Maui.Platform;
using Path = Microsoft.Maui.Controls.Shapes.Path;
#endif

namespace LordaNia;

public partial class FontStylesPage
{
}
