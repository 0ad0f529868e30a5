/*
 * Tests the gallery's pure helpers. These pick an image size variant and build its URL, split and
 * join slash-separated codes, and test sync-state bit flags. They also list catalog files and
 * folders to upload or delete, fit sizes into a box, name the catalog's JSON fields and limit
 * running tasks. The tests share only two read-only size lists, so each one stands alone.
 */
using System.Text.Json;
using Gallery;
using G = Gallery.Gallery;

namespace Fontoscope.Tests.Gallery;

public class GalleryTests
{
    /// <summary>
    /// Variants give only heights. Sizes holds the width and height stored for each variant, in the
    /// same order.
    /// </summary>
    private static readonly List<ImageSize> Variants = [new() { Height = 240 }, new() { Height = 720 }];
    private static readonly List<ImageSize> Sizes = [new() { Width = 360, Height = 240 }, new() { Width = 1080, Height = 720 }];

    [Theory]
    [InlineData(100, "-240.webp", 360, 240)]   // the closest variant at least as tall
    [InlineData(240, "-240.webp", 360, 240)]
    [InlineData(500, "-720.webp", 1080, 720)]
    [InlineData(2000, "-720.webp", 1080, 720)] // none is as tall: the tallest
    public void GetImageUrlPicksTheVariant(int height, string postfix, int expectedWidth, int expectedHeight)
    {
        // For a request of height 500, the 240 variant is too short, so the 720 one is chosen. The
        // URL is base plus key plus "-720.webp", and the size comes from the matching entry,
        // 1080x720.
        string url = G.GetImageUrl(Variants, "http://cdn/", "fonts/a/b/poster", Sizes, height, DataImageFormat.Webp, out int width, out int h);
        Assert.Equal("http://cdn/fonts/a/b/poster" + postfix, url);
        Assert.Equal((expectedWidth, expectedHeight), (width, h));
    }

    [Fact]
    public void GetImageUrlWithoutSizesHeightOrKnownFormat()
    {
        // Without a size list the URL is just base plus key and the size is 0x0. A height of 0
        // likewise gives no variant suffix, and an unknown format gives an empty string.
        Assert.Equal("http://cdn/k", G.GetImageUrl(Variants, "http://cdn/", "k", null, 240, DataImageFormat.Webp, out int w, out int h));
        Assert.Equal((0, 0), (w, h));
        Assert.Equal("http://cdn/k", G.GetImageUrl(Variants, "http://cdn/", "k", Sizes, 0, DataImageFormat.Webp, out _, out _));
        Assert.Equal("", G.GetImageUrl(Variants, "http://cdn/", "k", Sizes, 240, ".gif", out _, out _));
        // A variant beyond the file's sizes: the URL names it, the size stays unknown.
        G.GetImageUrl(Variants, "http://cdn/", "k", [Sizes[0]], 720, DataImageFormat.Webp, out w, out h);
        Assert.Equal((0, 0), (w, h));
    }

    [Fact]
    public void PathsAndCodes()
    {
        // A font code is foundry/font, and a folder path is "fonts/" plus that code. Paths with
        // another first part or too few parts give null. A style code adds a third part, and an
        // image key's last part is the image name.
        Assert.Equal("fonts/google/roboto", G.GetFontKeyFromFontCode("google/roboto"));
        Assert.Equal("a/b", G.CombinePathParts("a/", "b"));
        Assert.Equal("a", G.CombinePathParts("a", ""));
        Assert.Equal("google/roboto", G.GetFontCodeFromFolderPath("fonts/google/roboto"));
        Assert.Null(G.GetFontCodeFromFolderPath("fonts/google"));
        Assert.Null(G.GetFontCodeFromFolderPath("images/google/roboto"));
        Assert.Equal("google", G.GetFoundryCodeFromFontCode("google/roboto"));
        Assert.Null(G.GetFoundryCodeFromFontCode("google"));
        Assert.Equal("google/roboto/bold", G.CombineFontStyleCode("google/roboto", "bold"));
        Assert.Equal("google/roboto", G.GetFontCodeFromFontStyleCode("google/roboto/bold"));
        Assert.Null(G.GetFontCodeFromFontStyleCode("google/roboto"));
        Assert.Equal("poster1", G.GetImageNameFromImageKey("fonts/google/roboto/poster1"));
    }

    [Fact]
    public void SyncStateErrors()
    {
        // Flags combine by bitwise OR. An error flag fails IsSuccess, and of the two errors shown
        // only the metadata-delete one is critical.
        Assert.True(new SyncState(SyncState.Upload | SyncState.DeleteMeta).IsSuccess());
        Assert.False(new SyncState(SyncState.ErrorFontInfo).IsSuccess());
        Assert.False(new SyncState(SyncState.ErrorFontInfo).IsErrorCritical());
        Assert.True(new SyncState(SyncState.ErrorDeleteMeta).IsErrorCritical());
        var state = new SyncState(SyncState.Upload);
        // Set adds a flag, and IsSet with two flags is true once both are set.
        state.Set(SyncState.Delete);
        Assert.True(state.IsSet(SyncState.Upload | SyncState.Delete));
    }

    [Fact]
    public void SyncLists()
    {
        // Files are listed by their own sync state, and folders are listed by the folder's state.
        // The metadata upload list takes both the UploadMeta folder and the folder with an upload
        // error, in the order they were added.
        var catalog = new DataGalleryCatalog();
        catalog.Folders["fonts/a/x"] = new DataCatalogFolder
        {
            Files = [new("fonts/a/x", "up", 1, new SyncState(SyncState.Upload)), new("fonts/a/x", "del", 2, new SyncState(SyncState.Delete))]
        };
        catalog.Folders["fonts/a/y"] = new DataCatalogFolder { SyncState = new SyncState(SyncState.Delete) };
        catalog.Folders["fonts/a/z"] = new DataCatalogFolder { SyncState = new SyncState(SyncState.UploadMeta) };
        catalog.Folders["fonts/a/e"] = new DataCatalogFolder { SyncState = new SyncState(SyncState.ErrorUpload) };

        Assert.Equal(["up"], catalog.FilesToUpload().Select(f => f.FileName));
        Assert.Equal(["del"], catalog.FilesToDelete().Select(f => f.FileName));
        Assert.Equal(["fonts/a/y"], catalog.FolderPathsToDelete());
        Assert.Equal(["fonts/a/z", "fonts/a/e"], catalog.FolderPathsToUploadMeta());
    }

    [Fact]
    public void AspectFitScalesDownOnly()
    {
        // For 1080x720 into 540x720, the width ratio of 0.5 is the tighter one, giving 540x360 and
        // true. An image already inside the box keeps its size and returns false, and a zero width
        // also returns false.
        Assert.True(G.AspectFit(1080, 720, 540, 720, out int w, out int h));
        Assert.Equal((540, 360), (w, h));
        Assert.False(G.AspectFit(300, 200, 800, 800, out w, out h));
        Assert.Equal((300, 200), (w, h));
        Assert.False(G.AspectFit(0, 200, 800, 800, out w, out h));
    }

    [Fact]
    public void CatalogJsonNames()
    {
        // The JSON names differ from the property names, and variants and sizes use short w and h
        // keys. A file writes only name, ticks and sizes, not its folder path or sync state, and
        // the folder's unset sync state is written as null.
        var catalog = new DataGalleryCatalog { ImageBaseUrlJson = "http://cdn/", SizeVariantsJson = Variants };
        catalog.Folders["fonts/a/b"] = new DataCatalogFolder
        {
            Foundry = "a",
            Font = "b",
            Files = [new("fonts/a/b", "p", 7, new SyncState(SyncState.Upload)) { ImagesSizes = [Sizes[0]] }]
        };
        string json = JsonSerializer.Serialize(catalog);
        Assert.Contains("\"baseUrl\":\"http://cdn/\"", json);
        Assert.Contains("\"variants\":[{\"w\":0,\"h\":240},{\"w\":0,\"h\":720}]", json);
        Assert.Contains("\"folders\":{\"fonts/a/b\":{\"syncState\":null,\"foundry\":\"a\",\"font\":\"b\",\"default\":0,\"files\":[{\"name\":\"p\",\"ticks\":7,\"sizes\":[{\"w\":360,\"h\":240}]}]}}", json);

        // The short names read back into the same properties.
        var read = JsonSerializer.Deserialize<DataGalleryCatalog>(json)!;
        Assert.Equal(360, read.Folders["fonts/a/b"].Files[0].ImagesSizes![0].Width);
    }

    [Fact]
    public async Task EnforceTaskCountLimitWaitsAtTheLimit()
    {
        // Below the limit (count 1, limit 2), the call returns the given count and leaves the list
        // alone. At the limit it waits, removes the finished task and returns the number of tasks
        // left, keeping the pending one.
        var pending = new TaskCompletionSource();
        List<Task> tasks = [pending.Task, Task.CompletedTask];
        Assert.Equal(1, await G.EnforceTaskCountLimit(tasks, 1, 2));
        Assert.Equal(2, tasks.Count);
        Assert.Equal(1, await G.EnforceTaskCountLimit(tasks, 2, 2));
        Assert.Equal([pending.Task], tasks);
    }
}
