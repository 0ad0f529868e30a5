using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using LordaNia.Data;

namespace LordaNia.Common;

/// <summary>HTTP calls to the font service (ServiceData.ServiceUrl) and its CDN.</summary>
public static class Service
{
    /// <summary>
    /// One client shared by every call.
    /// </summary>
    private static readonly HttpClient client = new();
    /// <summary>
    /// Web defaults: camelCase property names, with case-insensitive matching when reading.
    /// </summary>
    private static readonly JsonSerializerOptions json = new(JsonSerializerDefaults.Web);

    /// <summary>True when the service answers within a short time.</summary>
    public static bool IsInternetOn()
    {
        try
        {
            // A blocking call that gives up after two seconds.
            using var cancel = new CancellationTokenSource(TimeSpan.FromSeconds(2));
            using var response = client.Send(new HttpRequestMessage(HttpMethod.Get, ServiceData.ServiceUrl + "config"), cancel.Token);
            return response.IsSuccessStatusCode;
        }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException or InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>The bytes at url, or null; with cache they are kept in (and read again from) the image cache.</summary>
    public static async Task<byte[]?> GetByteArray(string url, bool cache)
    {
        string path = Storage.GetCacheFilePath(url);
        try
        {
            // A cached copy is returned as it is, without asking the server.
            if (cache && File.Exists(path))
            {
                return await File.ReadAllBytesAsync(path);
            }

            byte[] data = await client.GetByteArrayAsync(url);
            if (cache)
            {
                // CreateDirectory does nothing when the folder already exists.
                Directory.CreateDirectory(Storage.ImageCacheFolder);
                await File.WriteAllBytesAsync(path, data);
            }
            return data;
        }
        catch (Exception e) when (e is HttpRequestException or IOException or OperationCanceledException or InvalidOperationException or UriFormatException)
        {
            // Network, file and bad-URL failures all give null; other exceptions pass through.
            return null;
        }
    }

    /// <summary>Calls an endpoint of the service (POST when there is a body): the status (0 when it did not answer) and the body.</summary>
    internal static async Task<(int Status, byte[] Body)> Call(string path, string? token = null, object? body = null)
    {
        // A path such as "config" is appended directly, so ServiceUrl needs its trailing slash.
        using var request = new HttpRequestMessage(body == null ? HttpMethod.Get : HttpMethod.Post, ServiceData.ServiceUrl + path);
        if (token != null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        if (body != null)
        {
            request.Content = JsonContent.Create(body, options: json);
        }

        try
        {
            // Error statuses do not throw here: the status goes back to the caller with the body.
            using var response = await client.SendAsync(request).ConfigureAwait(false);
            return ((int)response.StatusCode, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false));
        }
        catch (Exception e) when (e is HttpRequestException or OperationCanceledException or InvalidOperationException)
        {
            // 0 is neither 200 nor 401, so callers see it as a plain failure.
            return (0, []);
        }
    }

    internal static async Task<T?> GetJson<T>(string path, string? token = null)
    {
        var (status, body) = await Call(path, token).ConfigureAwait(false);
        // Only a 200 is read as JSON; any other status, or unreadable JSON, gives default (null
        // for classes).
        return status == 200 ? FromJson<T>(body) : default;
    }

    internal static T? FromJson<T>(byte[] body)
    {
        try
        {
            return JsonSerializer.Deserialize<T>(body, json);
        }
        catch (JsonException)
        {
            // Malformed or mistyped JSON gives default instead of throwing.
            return default;
        }
    }

    /// <summary>The text for a failed call: the token refused, or the failure (with the connection's state).</summary>
    internal static string ErrorText(int status, string failure) =>
        status == 401 ? UI.NotAuthorized : UI.TextWithInternetStatus(failure);
}

/// <summary>
/// The body of a sign-in refused with 401; its Error text is shown as it is.
/// </summary>
internal record ErrorAnswer(string? Error);
