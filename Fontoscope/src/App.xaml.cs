/*
 * Starts the app by showing LoadingPage as its main page.
 */
namespace LordaNia;

public partial class App : Application
{
    public App()
    {
        InitializeComponent();

        MainPage = new LoadingPage();
    }
}
