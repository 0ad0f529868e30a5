// Stand-in for the font service and its image CDN: its data (fontservice.json) and its state.
using System.Collections.Concurrent;
using System.Text.Json;
using Gallery;

namespace FontService;

public class ServiceStore
{
    public string Version { get; set; } = "";
    public string MinVersion { get; set; } = "";
    public bool Subscribed { get; set; }
    public bool RemoteFavorites { get; set; }
    public string UrlAppPage { get; set; } = "";
    public string UrlSubscribe { get; set; } = "";
    public string UrlSignUp { get; set; } = "";
    public string UrlSiteCatalog { get; set; } = "";
    public string UrlRemoteFavorites { get; set; } = "";
    public Account Account { get; set; } = new("", "", []);
    public Dictionary<string, string> Foundries { get; set; } = [];
    public List<Family> Families { get; set; } = [];
    internal ConcurrentDictionary<string, byte> Tokens { get; } = new();

    internal static ServiceStore Load() =>
        JsonSerializer.Deserialize<ServiceStore>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "fontservice.json")),
            new JsonSerializerOptions(JsonSerializerDefaults.Web) { ReadCommentHandling = JsonCommentHandling.Skip })!;
}

public record Account(string Email, string Password, List<string> Fontset);

public record Family(string Foundry, string Code, string Name, string Category, int Popularity, DateTime Added, int Featured, int Default,
    List<Poster> Posters, List<Style> Styles)
{
    public string FontCode => Foundry + "/" + Code;
}

public record Poster(string Name, List<ImageSize> Sizes);

public record Style(string Code, string Name, int Id);
