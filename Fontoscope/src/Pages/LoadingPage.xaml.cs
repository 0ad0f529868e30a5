/*
 * Startup screen. On appearing it quits the app if Pipe.InitServer fails. Once loaded it
 * unregisters font files, stops with a message on a storage problem or when offline, then runs
 * fontset, config and catalog initialization in parallel. A catalog error is shown instead of
 * continuing; otherwise the shell replaces this page and opens the fontset page when activation or
 * an update was reported, or the catalog page if not.
 */
namespace LordaNia;

using System;
using System.Threading.Tasks;
using Data;
using Common;

public partial class LoadingPage : ContentPage
{
    public LoadingPage()
    {
        InitializeComponent();
    }

    private void ContentPage_Appearing(object sender, EventArgs e)
    {
        if (!Pipe.InitServer())
        {
            Dispatcher.Dispatch(() =>
            {
                Application.Current.Quit();
            });
        }
    }

    private async void ContentPage_Loaded(object sender, EventArgs e)
    {
        labelInfo.Text = UI.Initialization;
        await FontsetData.UnregisterAllFontFiles();
        var status = Storage.Status;
        if (status.Length == 0)
        {
            status = Service.IsInternetOn() ? string.Empty : UI.InitFailedNoInternet;
        }
        if (status.Length > 0)
        {
            labelInfo.Text = status;
            return;
        }
        var update = false;
        var activate = false;
        var error = string.Empty;
        // Each task writes its own local, and those locals are read only after WhenAll, so the
        // three tasks never share a variable.
        var fontsetInit = Task.Run(async () => activate = await FontsetData.Init());
        var configGet = Task.Run(async () => update = await Config.Get());
        var catalogInit = Task.Run(async () => error = await CatalogData.Initialize());
        Storage.ClearImageCache();
        await Task.WhenAll(fontsetInit, configGet, catalogInit);
        if (error.Length > 0)
        {
            labelInfo.Text = error;
            return;
        }

        MainThread.BeginInvokeOnMainThread(async () =>
        {
            Application.Current.MainPage = new AppShell();

            if (activate || update)
            {
                await Shell.Current.GoToAsync("FontsetPage", true);
                return;
            }

            await Shell.Current.GoToAsync("//CatalogPage", true);
        });
    }
}
