
/*
 * Shell code-behind; its constructor only loads the XAML-defined layout.
 */
namespace LordaNia;

public partial class AppShell : Shell
{
    public AppShell()
    {
        InitializeComponent();
    }
}
