using System.Text.Json;
using Gallery;

// A small image catalog of two font folders, as the gallery's sync tool keeps it.
Gallery.Gallery.ImageBaseUrl = "https://fontstore.example/";
Gallery.Gallery.DataImageSizeVariants = [new ImageSize { Height = DataImageHeightVariant.Small }, new ImageSize { Height = DataImageHeightVariant.Large }];

var catalog = new DataGalleryCatalog();
string roboto = Gallery.Gallery.GetFontKeyFromFontCode("google/roboto");
string lora = Gallery.Gallery.GetFontKeyFromFontCode("cyreal/lora");
catalog.Folders[roboto] = new DataCatalogFolder
{
    Foundry = "google",
    Font = "roboto",
    SyncState = new SyncState(SyncState.UploadMeta),
    Files =
    [
        new DataCatalogFile(roboto, "poster1", 638000000000000000, new SyncState(SyncState.None))
        {
            ImagesSizes = [new ImageSize { Width = 360, Height = 240 }, new ImageSize { Width = 1080, Height = 720 }]
        },
        new DataCatalogFile(roboto, "poster2", 638000000000000001, new SyncState(SyncState.Upload))
        {
            ImagesSizes = [new ImageSize { Width = 320, Height = 240 }, new ImageSize { Width = 960, Height = 720 }]
        }
    ]
};
catalog.Folders[lora] = new DataCatalogFolder
{
    Foundry = "cyreal",
    Font = "lora",
    SyncState = new SyncState(SyncState.Delete | SyncState.ErrorDelete),
    Files = [new DataCatalogFile(lora, "poster1", 638000000000000002, new SyncState(SyncState.Delete | SyncState.ErrorDelete))]
};

Console.WriteLine(JsonSerializer.Serialize(catalog, new JsonSerializerOptions { WriteIndented = true }));
Console.WriteLine("FilesToUpload: " + string.Join(", ", catalog.FilesToUpload().Select(f => Gallery.Gallery.CombinePathParts(f.Path, f.FileName))));
Console.WriteLine("FilesToDelete: " + string.Join(", ", catalog.FilesToDelete().Select(f => Gallery.Gallery.CombinePathParts(f.Path, f.FileName))));
Console.WriteLine("FolderPathsToDelete: " + string.Join(", ", catalog.FolderPathsToDelete()));
Console.WriteLine("FolderPathsToUploadMeta: " + string.Join(", ", catalog.FolderPathsToUploadMeta()));

DataCatalogFile poster = catalog.Folders[roboto].Files[0];
string url = Gallery.Gallery.GetImageUrl(Gallery.Gallery.DataImageSizeVariants, "", Gallery.Gallery.CombinePathParts(roboto, poster.FileName), poster.ImagesSizes, 500, DataImageFormat.Webp, out int width, out int height);
Console.WriteLine($"Image for height 500: {url} ({width}x{height})");

Gallery.Gallery.AspectFit(width, height, 800, 400, out int fitWidth, out int fitHeight);
Console.WriteLine($"AspectFit into 800x400: {fitWidth}x{fitHeight}");
