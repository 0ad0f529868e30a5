using System.Reflection;
using LordaNia.Common;
using LordaNia.Data;
using LordaNia.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace LordaNia;

public static class MauiProgram
{
    public static MauiApp CreateMauiApp()
    {
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<App>();

        // Settings ship embedded in the app; the data layer gets them once
        using var settings = Assembly.GetExecutingAssembly().GetManifestResourceStream("appsettings.json");
        builder.Configuration.AddJsonStream(settings!);
        // This runs before Build, so the static URLs are set before any page or view model exists.
        // It throws if "Settings" is missing.
        ServiceData.Init(builder.Configuration.GetRequiredSection("Settings").Get<AppSettings>()!);

        // The catalog and the fontset keep their state for the app's life; posters and styles pages are made per visit
        builder.Services.AddSingleton<CatalogViewModel>();
        builder.Services.AddSingleton<CatalogPage>();
        builder.Services.AddSingleton<FontsetViewModel>();
        builder.Services.AddSingleton<FontsetPage>();
        builder.Services.AddTransient<FontFamilyViewModel>();
        builder.Services.AddTransient<FontFamilyPage>();
        builder.Services.AddTransient<FontStylesViewModel>();
        builder.Services.AddTransient<FontStylesPage>();

        // Route names are the class names. The catalog navigates with "FontsetPage" and
        // nameof(FontStylesPage), so renaming a page breaks navigation.
        Routing.RegisterRoute(nameof(FontsetPage), typeof(FontsetPage));
        Routing.RegisterRoute(nameof(FontFamilyPage), typeof(FontFamilyPage));
        Routing.RegisterRoute(nameof(FontStylesPage), typeof(FontStylesPage));

        return builder.Build();
    }
}
