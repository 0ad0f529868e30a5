// Stand-in for .NET MAUI's app hosting (Microsoft.Maui.Hosting): the builder with real dependency injection and configuration, and the built app's services.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace Microsoft.Maui.Hosting;

public sealed class MauiApp
{
    // The app last built: shell pages and typed templates are made through its services.
    static MauiApp? current;

    MauiApp(IServiceProvider services) => Services = services;

    public IServiceProvider Services { get; }

    public static MauiAppBuilder CreateBuilder() => new();

    internal static MauiApp Build(IServiceProvider services) => current = new MauiApp(services);

    internal static object CreateInstance(Type type) => ActivatorUtilities.GetServiceOrCreateInstance(current!.Services, type);
}

public sealed class MauiAppBuilder
{
    public IServiceCollection Services { get; } = new ServiceCollection();

    public ConfigurationManager Configuration { get; } = new();

    public MauiApp Build()
    {
        Services.AddSingleton<IConfiguration>(Configuration);
        return MauiApp.Build(Services.BuildServiceProvider());
    }
}
