using System.Reflection;
using FontService;
using LordaNia.Common;
using LordaNia.Data;
using LordaNia.FontRes;
using Microsoft.AspNetCore.Builder;

namespace Fontoscope.Tests;

/// <summary>The stand-in service in-process on a free loopback port; the data layer's settings and folders point at it and a temp dir.</summary>
public sealed class ServiceFixture : IAsyncLifetime
{
    private WebApplication app = null!;
    private readonly string temp = Directory.CreateTempSubdirectory("fontoscope-tests-").FullName;

    public string Root { get; private set; } = "";

    public async Task InitializeAsync()
    {
        // Port 0 lets the OS pick a free port, so runs don't clash; the real address is only known
        // once the app has started.
        app = FontServiceApp.Create(["--urls", "http://127.0.0.1:0", "--Logging:LogLevel:Default=Warning"]);
        await app.StartAsync();
        // The trailing slash lets PointAt append "api/" and "fonts/" directly.
        Root = app.Urls.First() + "/";
        PointAt(Root);
        Storage.AppDataFolder = Path.Combine(temp, "data");
        Storage.ImageCacheFolder = Path.Combine(temp, "cache");
        FontReg.FontFolder = Path.Combine(temp, "fonts");
        Assert.Equal("", await CatalogData.Initialize());
    }

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
        // Recursive, since the data, cache and font folders all sit under the temp dir.
        Directory.Delete(temp, true);
    }

    // The app holds the single-instance guard for its life; a test that starts it anew needs it free, as a new process would
    public static void ReleasePipe() =>
        (typeof(Pipe).GetField("server", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null) as IDisposable)?.Dispose();

    public static void PointAt(string root) =>
        ServiceData.Init(new AppSettings { ServiceUrl = root + "api/", CdnUrl = root + "fonts/", StoreUrl = "https://fontstore.example/" });
}

/// <summary>
/// Classes in this collection share one fixture, since the settings and folders it sets are static.
/// </summary>
[CollectionDefinition("Service")]
public class ServiceCollection : ICollectionFixture<ServiceFixture>
{
}
