using System.Text.Json.Serialization;
using Gallery;

namespace LordaNia.Data;

/// <summary>A font family: the service's font list entry joined with the gallery's folder of poster images.</summary>
public class CatalogItem
{
    /// <summary>
    /// Indexes into CatalogImages; both stay 0 when there are none.
    /// </summary>
    private int currentImage;
    private int defaultImage;

    /// <summary>"foundry/font"</summary>
    [JsonPropertyName("code")]
    public string FontCode { get; set; } = "";

    [JsonPropertyName("family")]
    public string FontFamily { get; set; } = "";

    [JsonPropertyName("foundry")]
    public string Foundry { get; set; } = "";

    [JsonPropertyName("styles")]
    public List<ServiceFontStyle> FontStyles { get; set; } = [];

    [JsonIgnore]
    public List<CatalogImage> CatalogImages { get; private set; } = [];

    /// <summary>The thumbnail in the image cache ("" when it could not be downloaded).</summary>
    [JsonIgnore]
    public string ImageFilePath { get; set; } = "";

    internal void SetImages(string folderKey, DataCatalogFolder? folder)
    {
        CatalogImages = folder == null ? [] : [.. folder.Files.Select(f => new CatalogImage(folderKey + Gallery.Gallery.PathDelimiter + f.FileName, f.ImagesSizes))];
        // Clamped into range, e.g. a default index of 5 with 3 files gives 2; with no files it is
        // 0.
        defaultImage = currentImage = Math.Clamp(folder?.DefaultFileIndex ?? 0, 0, Math.Max(CatalogImages.Count - 1, 0));
    }

    /// <summary>Makes the folder's default image the current one.</summary>
    public CatalogImage? GetDefaultImage()
    {
        currentImage = defaultImage;
        // Null only when the family has no images.
        return CatalogImages.ElementAtOrDefault(currentImage);
    }

    /// <summary>
    /// The position moves only when there is a previous image; at the first one it stays and null
    /// comes back.
    /// </summary>
    public CatalogImage? GetPrevImage() => PeekPrevImage() ? CatalogImages[--currentImage] : null;

    public CatalogImage? GetNextImage() => PeekNextImage() ? CatalogImages[++currentImage] : null;

    public bool PeekPrevImage() => currentImage > 0;

    /// <summary>
    /// Also false for an empty list, where Count - 1 is -1.
    /// </summary>
    public bool PeekNextImage() => currentImage < CatalogImages.Count - 1;
}

/// <summary>A poster image: its key ("fonts/foundry/font/name", as Gallery.GetImageUrl takes it) and its size per variant.</summary>
public record CatalogImage(string ImageKey, List<ImageSize>? ImageSizes);
