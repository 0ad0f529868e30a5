// Stand-in for .NET MAUI's UseMauiApp (Microsoft.Maui.Controls.Hosting): the app's Application class, made by the services when the platform starts it.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseMauiApp<TApp>(this MauiAppBuilder builder) where TApp : Application
    {
        builder.Services.AddSingleton<Application, TApp>();
        return builder;
    }
}
