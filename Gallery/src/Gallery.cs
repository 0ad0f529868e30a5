using System.Net.Mail;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Gallery {
  public class InfoCatalogFile {
    [JsonPropertyName("name")]
    [JsonPropertyOrder(0)]
    public string FileName {
      get; set;
    } = "";

    public InfoCatalogFile(string fileName, long lastModifiedUtc) {
      FileName = fileName;
      LastModifiedUtc = lastModifiedUtc;
    }

    [JsonPropertyName("ticks")]
    [JsonPropertyOrder(1)]
    public long LastModifiedUtc {
      get; set;
    }
  }

  public class InfoCatalogFolder {
    [JsonPropertyName("default")]
    public int IndexDefaultFile {
      get; set;
    }

    [JsonPropertyName("files")]
    public List<InfoCatalogFile> Files {
      get; set;
    } = [];

    public InfoCatalogFolder() { }
  }

  public class InfoGalleryCatalog {
    [JsonPropertyName("folders")]
    public Dictionary<string, InfoCatalogFolder> Folders {
      get; set;
    } = [];

    public InfoGalleryCatalog() { }
  }

  public class DataCatalogFile : InfoCatalogFile {
    [JsonIgnore]
    public string Path {
      get; set;
    } = "";

    [JsonIgnore]
    public SyncState SyncState {
      get; set;
    } = new(SyncState.None);

    public DataCatalogFile(string path, string fileName, long lastModifiedUtc, SyncState syncState) : base(fileName, lastModifiedUtc) {
      Path = path;
      SyncState = syncState;
    }

    [JsonPropertyName("sizes")]
    [JsonPropertyOrder(2)]
    public List<ImageSize>? ImagesSizes {
      get; set;
    }
  }

  public class DataCatalogFolder {
    [JsonPropertyName("syncState")]
    [JsonPropertyOrder(0)]
    public uint? SyncStateCode {
      get; set;
    }

    [JsonPropertyName("foundry")]
    [JsonPropertyOrder(1)]
    public string? Foundry {
      get; set;
    }

    [JsonPropertyName("font")]
    [JsonPropertyOrder(2)]
    public string? Font {
      get; set;
    }

    [JsonPropertyName("default")]
    [JsonPropertyOrder(3)]
    public int DefaultFileIndex {
      get; set;
    }

    [JsonPropertyName("files")]
    [JsonPropertyOrder(4)]
    public List<DataCatalogFile> Files {
      get; set;
    } = [];

    [JsonIgnore]
    public SyncState SyncState {
      get; set;
    } = new(SyncState.None);

    public DataCatalogFolder() { }
  }

  public class DataGalleryCatalog {
    [JsonPropertyName("baseUrl")]
    public string ImageBaseUrlJson {
      // The defaults are read when the catalog is constructed. The list properties below hold the
      // same list objects as the Gallery statics, so changing one changes both.
      get; set;
    } = Gallery.ImageBaseUrl;

    [JsonPropertyName("formats")]
    public List<string> FormatsJson {
      get; set;
    } = Gallery.Formats;

    [JsonPropertyName("variants")]
    public List<ImageSize> SizeVariantsJson {
      get; set;
    } = Gallery.DataImageSizeVariants;

    [JsonPropertyName("urlTemplate")]
    public string ImageUrlJson {
      get; set;
    } = Gallery.ImageUrlTemplate;

    [JsonPropertyName("folders")]
    public Dictionary<string, DataCatalogFolder> Folders {
      get; set;
    } = [];

    public List<DataCatalogFile> FilesToDelete() {
      List<DataCatalogFile> files = [];
      foreach(DataCatalogFolder folder in Folders.Values) {
        foreach(DataCatalogFile file in folder.Files) {
          if(file.SyncState.IsSet(SyncState.Delete)) {
            files.Add(file);
          }
        }
      }

      return files;
    }

    public List<DataCatalogFile> FilesToUpload() {
      List<DataCatalogFile> files = [];
      foreach(DataCatalogFolder folder in Folders.Values) {
        foreach(DataCatalogFile file in folder.Files) {
          if(file.SyncState.IsSet(SyncState.Upload)) {
            files.Add(file);
          }
        }
      }

      return files;
    }

    public List<string> FolderPathsToDelete() {
      List<string> folderPaths = [];
      foreach(KeyValuePair<string, DataCatalogFolder> kvp in Folders) {
        string folderPath = kvp.Key;
        DataCatalogFolder folder = kvp.Value;
        if(folder.SyncState.IsSet(SyncState.Delete)) {
          folderPaths.Add(folderPath);
        }
      }

      return folderPaths;
    }

    public List<string> FolderPathsToUploadMeta() {
      List<string> folderPaths = [];
      foreach(KeyValuePair<string, DataCatalogFolder> kvp in Folders) {
        string folderPath = kvp.Key;
        DataCatalogFolder folder = kvp.Value;
        // A folder carrying any error bit is returned even without UploadMeta, so its metadata is
        // sent again.
        if(folder.SyncState.IsSet(SyncState.UploadMeta) || !folder.SyncState.IsSuccess()) {
          folderPaths.Add(folderPath);
        }
      }

      return folderPaths;
    }
  }

  public class SyncState {
    public static uint None = 0b_0000_0000;
    /// <summary>
    /// Each flag is a single bit, e.g. 2^17 = 131072 for ErrorUpload; values combine with | and are
    /// tested with IsSet.
    /// </summary>
    public static uint Upload = Convert.ToUInt32(Math.Pow(2, 0));
    public static uint Delete = Convert.ToUInt32(Math.Pow(2, 1));
    public static uint UploadMeta = Convert.ToUInt32(Math.Pow(2, 2));
    public static uint DeleteMeta = Convert.ToUInt32(Math.Pow(2, 3));
    private static uint Error = Convert.ToUInt32(Math.Pow(2, 16));
    public static uint ErrorUpload = Convert.ToUInt32(Math.Pow(2, 17));
    public static uint ErrorDelete = Convert.ToUInt32(Math.Pow(2, 18));
    public static uint ErrorUploadMeta = Convert.ToUInt32(Math.Pow(2, 19));
    public static uint ErrorDeleteMeta = Convert.ToUInt32(Math.Pow(2, 20));
    public static uint ErrorFontInfo = Convert.ToUInt32(Math.Pow(2, 21));

    private uint value = None;

    public SyncState(uint syncState) {
      // Goes through Set, so the starting value is None OR-ed with the argument.
      Set(syncState);
    }

    public uint Get() {
      return value;
    }

    public void Set(uint value) {
      // Bits are only ever OR-ed in; nothing here clears a flag, so once an error bit is set
      // IsSuccess stays false for this instance.
      this.value |= value;
    }

    public bool IsSet(uint value) {
      // Every bit of the argument must be present, so IsSet(Upload | Delete) needs both;
      // IsSet(None) is always true because 0 & x == 0.
      return (this.value & value) == value;
    }

    public bool IsSuccess() {
      // Any bit at or above the private Error bit (2^16) makes the value at least 65536, so this
      // fails for any error flag without checking each one.
      return value < Error; // Any bit in the error range also counts as an error (the error can stem from multiple activites)
    }

    public bool IsErrorCritical() {
      return IsSet(ErrorUpload) || IsSet(ErrorDelete) || IsSet(ErrorUploadMeta) || IsSet(ErrorDeleteMeta); // Currently those are the only critical errors: upload|delete.blob|meta
    }
  }

  public class Gallery {
    public static char PathDelimiter = '/';
    public static char VariantDelimiter = '-'; // The separator between the path and the variant in a folder key URI

    public static string CdnUrl = "https://fontstore.example/fonts/";
    public static string StorageUrl = "https://fontstore.example";
    public static string DataContainerName = "fonts";
    public static string FontGalleryTopFolder = "fonts"; // The top folder in the font gallery
    public static string DataCatalogFileName = "gallery.json"; // Filename of the gallery catalog file - should start with "gallery" so that the filename (without extension) can be found out by the current naming of files
    public static string DataCatalogUrl = CdnUrl + DataCatalogFileName;
    public static List<ImageSize> DataImageSizeVariants {
      get; set;
    } = new(); // The intended image sizes expressed as height (image height, width is autoscaled) - the height "-720" would translate into the URI suffix "-720.webp", etc.
    public static List<string> Formats {
      get; set;
    } = [
      DataImageFormat.Dflt,
      DataImageFormat.Webp
    ]; // The supported image formats: ".webp", ".dflt" (other format strings will be ignored)

    // These values are obtained from the catalog on init()
    public static string ImageBaseUrl = ""; // This URL points to the base folder for each image URL
    public static string ImageUrlTemplate = "{{{baseUrl}}}{{{fontStylePath}}}{{{fileName}}}{{{variantPostfix}}}{{{format}}}";

    public static string CombinePathParts(string path, string part) {
      // An empty part returns the path as is, with no delimiter appended.
      if(string.IsNullOrEmpty(part)) {
        return path;
      }
      return GetFolderBlobPrefix(path) + part;
    }

    // foldeer path is terminated with '/'
    private static string GetFolderBlobPrefix(string folderPath) {
      // An empty path stays empty, so CombinePathParts("", "x") gives "x" rather than "/x".
      if(folderPath.Length > 0 && !folderPath.EndsWith(PathDelimiter)) {
        return folderPath += PathDelimiter;
      }
      return folderPath;
    }

    // A fontGalleryPath looks like "fonts/foundry/font".
    public static string GetFontKeyFromFontCode(string fontCode) {
      return CombinePathParts(FontGalleryTopFolder, fontCode);
    }

    public static string? GetFoundryCodeFromFontCode(string fontCode) {
      string[] parts = fontCode.Split(Gallery.PathDelimiter);
      // Only a code with exactly two segments yields a foundry; anything else gives null.
      if(parts.Length == 2) {
        string foundryCode = parts[0];
        return foundryCode;
      }
      return null;
    }

    // Converts a folder path to a code, or returns null. Example: converts "fonts/Google/Roboto" to "Google/Roboto", or null for a folder path like "fonts/Google"
    public static string? GetFontCodeFromFolderPath(string folderPath) {
      string[] folderParts = folderPath.Split(PathDelimiter);
      // Requires exactly three segments, and the first must equal FontGalleryTopFolder.
      if(folderParts.Length == 3 && folderParts[0] == FontGalleryTopFolder) {
        string fontCode = CombinePathParts(folderParts[1], folderParts[2]);
        return fontCode;
      }
      return null;
    }

    // The fontStyleCodeRelative expressed as ext/normal/normal - note that the font folder prefix fonts/google/roboto is missing
    public static string CombineFontStyleCode(string fontCode, string fontStyleCodeRelative) {
      string path = fontCode + PathDelimiter + fontStyleCodeRelative;
      return path;
    }

    // Coverts a font style code to a font code, or returns null. Input may be a "foundry/family/style". Returns either null or a font code like "ofl/roboto"
    public static string? GetFontCodeFromFontStyleCode(string fontStyleCode) {
      string[] parts = fontStyleCode.Split(Gallery.PathDelimiter);
      if(parts.Length == 3) {
        return CombinePathParts(parts[0], parts[1]);
      }
      return null;
    }

    public static string GetImageNameFromImageKey(string imageKey) {
      // With no delimiter, ix is -1 and the whole key is returned; a trailing delimiter gives an
      // empty name.
      int ix = imageKey.LastIndexOf(Gallery.PathDelimiter);
      string imageName = imageKey[(ix + 1)..];
      return imageName;
    }

    public static string GetImageUrl(List<ImageSize> sizeVariants, string imageBaseUrl, string imageKey, List<ImageSize>? imageSizes, int heightRequested, string formatRequested, out int width, out int height) {
      width = 0;
      height = 0;
      // Exact string match against Formats; any other format yields an empty URL and 0x0.
      string? formatFound = Formats.Find(f => f == formatRequested);
      if(string.IsNullOrEmpty(formatFound)) {
        return "";
      }

      formatRequested = formatFound;

      string variantPostfix = GetVariantPostfix(imageKey, sizeVariants, imageSizes, heightRequested, formatRequested, out width, out height); // Get the closest match from the image sizes

      // An empty imageBaseUrl falls back to the static ImageBaseUrl.
      return (!string.IsNullOrEmpty(imageBaseUrl) ? imageBaseUrl : ImageBaseUrl) + imageKey + variantPostfix;
    }

    // Get the closest match from the image sizes, width and height are the width and height values of the image size at the closest match
    private static string GetVariantPostfix(string imageKey, List<ImageSize> sizeVariants, List<ImageSize>? imageSizes, int heightRequested, string format, out int width, out int height) {
      width = 0;
      height = 0;
      // With no known sizes or a non-positive height, the URL gets neither a size postfix nor a
      // format.
      if(imageSizes == null || imageSizes.Count == 0 || heightRequested <= 0) {
        return string.Empty;
      }

      int indexBestMatch = int.MinValue;
      int indexLargest = int.MinValue;
      int heightLargest = int.MinValue;
      int heightBestMatch = int.MinValue;
      int heightDeltaBestMatch = int.MaxValue;
      // Find the size variant that matches the requested image width and height
      for(int i = 0; i < sizeVariants.Count; i++) { // Through all variants of the image
        ImageSize sizeVariant = sizeVariants[i];
        if(sizeVariant.Height > heightLargest) {
          indexLargest = i;
          heightLargest = sizeVariant.Height;
        }
        int heightDelta = sizeVariant.Height - heightRequested;
        if(heightDelta >= 0 && heightDelta < heightDeltaBestMatch) {
          indexBestMatch = i;
          heightDeltaBestMatch = heightDelta;
        }
      }

      if(indexBestMatch < 0) {
        indexBestMatch = indexLargest; // If no variant that is larger or equal to the requested variant we use the largest variant
      }
      // Reached only when sizeVariants is empty, because indexLargest keeps int.MinValue.
      if(indexBestMatch < 0) {
        return string.Empty; // This should not happen, but if it does we return no size (original image)
      }

      heightBestMatch = sizeVariants[indexBestMatch].Height;
      // imageSizes is read at the same index as sizeVariants. If it is shorter, width and height
      // stay 0 but the postfix is still returned.
      if(indexBestMatch < imageSizes.Count) {
        width = imageSizes[indexBestMatch].Width;
        height = imageSizes[indexBestMatch].Height;
      }
      // For example, "-" + "720" + ".webp" gives "-720.webp".
      return VariantDelimiter + heightBestMatch.ToString() + format;
    }

    public static async Task<int> EnforceTaskCountLimit(List<Task> tasks, int countTasks, int maxTasks) {
      // Waits only when the count equals maxTasks exactly, then removes the first finished task.
      // The caller must keep countTasks in step with the list. Task.WhenAny throws on an empty
      // list.
      if(countTasks == maxTasks) {
        Task task = await Task.WhenAny(tasks);
        tasks.Remove(task);
        return countTasks - 1;
      }
      return countTasks;
    }

    /// <summary>
    /// Only shrinks, never enlarges, keeping the aspect ratio. 1000x500 into 400x400: scaleW 0.4,
    /// scaleH 0.8, scale 0.4, result 400x200. A zero source side returns false with the source size
    /// unchanged.
    /// </summary>
    public static bool AspectFit(int wSrc, int hSrc, double wTarget, double hTarget, out int wDst, out int hDst) {
      wDst = wSrc;
      hDst = hSrc;
      if(wSrc == 0 || hSrc == 0) {
        return false;
      }

      bool scaled = false;
      double scaleW = wTarget / wSrc;
      double scaleH = hTarget / hSrc;
      double scale = Math.Min(scaleW, scaleH);
      if(scale < 1.0) {
        // The cast truncates, so the result may be up to one pixel short of the target.
        wDst = (int)(scale * wSrc);
        hDst = (int)(scale * hSrc);
        scaled = true;
      }

      return scaled;
    }
  }

  public struct DataImageHeightVariant {
    public static int Small {
      get;
    } = 240;

    public static int Large {
      get;
    } = 720;
  }

  public struct DataImageFormat {
    public static string Webp {
      get;
    } = ".webp";

    public static string Dflt {
      get;
    } = ".dflt";
  }

  public class ImageSize {
    [JsonPropertyName("w")]
    public int Width {
      get; set;
    }
    [JsonPropertyName("h")]
    public int Height {
      get; set;
    }
  }
}
