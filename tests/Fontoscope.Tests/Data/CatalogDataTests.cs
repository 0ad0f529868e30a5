using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using FontService;
using LordaNia.Common;
using LordaNia.Data;

namespace Fontoscope.Tests.Data;

/// <summary>
/// In xUnit, classes in the "Service" collection share one ServiceFixture, whose Root is the
/// service's base address.
/// </summary>
[Collection("Service")]
public class CatalogDataTests(ServiceFixture service)
{
    [Fact]
    public async Task Initialize_JoinsGalleryImagesWithServiceStyles()
    {
        // An empty string means success. Each family is then looked up by its FontCode, foundry +
        // "/" + code, as in "northtype/aster".
        Assert.Equal("", await CatalogData.Initialize());
        foreach (var family in FontServiceApp.Store.Families)
        {
            var item = CatalogData.CatalogItemFromFontCode(family.FontCode)!;
            Assert.Equal((family.Name, FontServiceApp.Store.Foundries[family.Foundry]), (item.FontFamily, item.Foundry));
            Assert.Equal(family.Styles.Select(s => (family.FontCode + "/" + s.Code, s.Id, s.Name)),
                item.FontStyles.Select(s => (s.FontStyleCode, s.FontStyleId, s.FontStyle)));
            // Image keys are "fonts/" + FontCode + "/" + poster name, as in
            // "fonts/northtype/aster/aster-1", in poster order.
            Assert.Equal(family.Posters.Select(p => "fonts/" + family.FontCode + "/" + p.Name), item.CatalogImages.Select(i => i.ImageKey));
            // When Default is outside the poster list, ElementAtOrDefault gives null. The item's
            // default image must then give null sizes too, and the two nulls compare equal.
            Assert.Equal(family.Posters.ElementAtOrDefault(family.Default)?.Sizes.Select(s => (s.Width, s.Height)),
                item.GetDefaultImage()?.ImageSizes?.Select(s => (s.Width, s.Height)));
        }
        Assert.Equal([240, 720], CatalogData.SizeVariants.Select(v => v.Height));
        Assert.Equal(service.Root, CatalogData.ImageBaseUrl);
    }

    [Theory]
    [InlineData(ServiceSortOrder.Featured, ServiceFontFilter.All)]
    [InlineData(ServiceSortOrder.Popularity, ServiceFontFilter.Sans)]
    [InlineData(ServiceSortOrder.Alphabet, ServiceFontFilter.Serif)]
    [InlineData(ServiceSortOrder.Recency, ServiceFontFilter.Script)]
    [InlineData(ServiceSortOrder.Alphabet, ServiceFontFilter.Display)]
    public async Task SortAndFilter_GiveTheServicesOrderOfFamiliesWithPosters(ServiceSortOrder sortOrder, ServiceFontFilter fontFilter)
    {
        var before = CatalogData.CatalogViewItems;
        await CatalogData.Sort(sortOrder);
        await CatalogData.Filter(fontFilter);
        // The query uses the enum names in lower case, for example Popularity becomes
        // "popularity".
        var fonts = await new HttpClient().GetFromJsonAsync<List<JsonElement>>(
            $"{service.Root}api/fonts?sort={sortOrder.ToString().ToLowerInvariant()}&filter={fontFilter.ToString().ToLowerInvariant()}");
        Assert.NotSame(before, CatalogData.CatalogViewItems);
        // Expected: the service's order, keeping only codes whose catalog item has at least one
        // image.
        Assert.Equal(fonts!.Select(f => f.GetProperty("code").GetString()!).Where(c => CatalogData.CatalogItemFromFontCode(c)!.CatalogImages.Count > 0),
            CatalogData.CatalogViewItems.Select(i => i.FontCode));
        foreach (var item in CatalogData.CatalogViewItems)
        {
            // Item2 is the height, so each view item's file on disk must be the 240-high variant.
            Assert.Equal(240, Storage.GetImageSize(File.ReadAllBytes(item.ImageFilePath)).Item2);
        }
    }

    [Fact]
    public async Task RandomOrder_HasEveryFamilyWithPosters()
    {
        await CatalogData.SetCatalogViewItems(ServiceSortOrder.Random, ServiceFontFilter.All);
        // A random order can only be compared as a set, so both sides are sorted first.
        Assert.Equal(FontServiceApp.Store.Families.Where(f => f.Posters.Count > 0).Select(f => f.FontCode).Order(), CatalogData.CatalogViewItems.Select(i => i.FontCode).Order());
    }

    [Theory]
    [InlineData("aster", "northtype/aster")]
    [InlineData("INKWELL", "inkwell/marlowe inkwell/quill inkwell/ribbon")]
    [InlineData("  ", null)]
    public void Search_FindsFamiliesAndFoundries(string term, string? codes)
    {
        // A blank term gives null, not an empty list. "INKWELL" matches regardless of case and
        // finds all three families of that foundry, while "aster" finds the family by name.
        Assert.Equal(codes?.Split(' '), CatalogData.Search(term)?.Select(i => i.FontCode));
    }

    [Fact]
    public void ImageNavigation_StopsAtBothEnds()
    {
        var item = CatalogData.CatalogItemFromFontCode("northtype/aster")!;
        Assert.EndsWith("aster-1", item.GetDefaultImage()!.ImageKey);
        // At either end, Peek returns false and Get returns null without moving. After the failed
        // next at aster-3, prev therefore gives aster-2.
        Assert.False(item.PeekPrevImage());
        Assert.Null(item.GetPrevImage());
        Assert.EndsWith("aster-2", item.GetNextImage()!.ImageKey);
        Assert.EndsWith("aster-3", item.GetNextImage()!.ImageKey);
        Assert.False(item.PeekNextImage());
        Assert.Null(item.GetNextImage());
        Assert.EndsWith("aster-2", item.GetPrevImage()!.ImageKey);
    }

    [Fact]
    public async Task FontFamilyHistory_PrevNextAndSlideshow()
    {
        await CatalogData.SetCatalogViewItems(ServiceSortOrder.Featured, ServiceFontFilter.All);
        var withImages = CatalogData.CatalogViewItems;
        var history = new FontFamilyHistory(new AppSettings { StoreUrl = "https://fontstore.example/" });

        // Starts on the last family with images.
        history.SetCurrentItem(withImages[^1]);
        Assert.Same(withImages[0], history.SetCurrentItem(null)); // past the last family, from the start
        Assert.Same(withImages[^1], history.GetPrevItem());
        // Only one step back exists: the history holds just the last family and then the first.
        Assert.False(history.PeekPrev());
        Assert.Null(history.GetPrevItem());
        Assert.Same(withImages[0], history.GetNextItem());
        Assert.Same(withImages[1], history.GetNextItem()); // past the newest: the slideshow's next
        Assert.Equal((withImages[1].FontFamily, withImages[1].Foundry), history.GetFontFamily());
        // The store link is StoreUrl + "fonts/" + FontCode. The foundry link uses only the part of
        // FontCode before the '/'.
        Assert.Equal("https://fontstore.example/fonts/" + withImages[1].FontCode, history.GetItemStoreUrl());
        Assert.Equal("https://fontstore.example/fonts/" + withImages[1].FontCode.Split('/')[0], history.GetItemFoundryStoreUrl());
    }

    [Fact]
    public async Task GetImageSize_ReadsPngAndWebpHeaders()
    {
        var client = new HttpClient();
        // The size asserted below is read from the returned bytes, not taken from the request's
        // arguments.
        byte[] png = await client.GetByteArrayAsync(ServiceData.GetPangramUrl(101, UI.Pangram, 1, 100, 40));
        byte[] vp8l = await client.GetByteArrayAsync(service.Root + "fonts/northtype/aster/aster-2-720.webp");
        // Builds a RIFF/WEBP header with zero size fields, then the four-character chunk tag, four
        // zero chunk-size bytes and the payload.
        static byte[] Webp(string chunk, params byte[] payload) => [.. "RIFF\0\0\0\0WEBP"u8, .. Encoding.ASCII.GetBytes(chunk + "\0\0\0\0"), .. payload];

        Assert.Equal((100, 50), Storage.GetImageSize(png));
        Assert.Equal((1280, 720), Storage.GetImageSize(vp8l));
        // In VP8X the width−1 and height−1 are 24-bit little-endian at payload offsets 4 and 7.
        // 0x027f is 639, giving 640, and 0x01df is 479, giving 480.
        Assert.Equal((640, 480), Storage.GetImageSize(Webp("VP8X", 0, 0, 0, 0, 0x7f, 0x02, 0, 0xdf, 0x01, 0)));
        // In lossy VP8, the 3-byte frame tag and the 9d 01 2a start code are followed by
        // little-endian width 0x0280 = 640 and height 0x01e0 = 480.
        Assert.Equal((640, 480), Storage.GetImageSize(Webp("VP8 ", 0, 0, 0, 0x9d, 0x01, 0x2a, 0x80, 0x02, 0xe0, 0x01)));
        // A format the reader does not know gives (-1, -1).
        Assert.Equal((-1, -1), Storage.GetImageSize("GIF89a and more bytes than a header needs"u8.ToArray()));
    }

    [Fact]
    public async Task Initialize_WhenServiceIsDown_ReturnsErrorText()
    {
        // Points at an address where the connection is expected to fail, so Initialize reports its
        // failure text.
        ServiceFixture.PointAt("http://127.0.0.1:1/");
        try
        {
            Assert.Equal(UI.CatalogFailed + " " + UI.NoInternet, await CatalogData.Initialize());
        }
        finally
        {
            // Done in finally so that the rest of the collection reaches the service even if the
            // assertion fails.
            ServiceFixture.PointAt(service.Root);
        }
    }
}
