using LordaNia.Common;

namespace LordaNia.Data;

/// <summary>The fontset kept in the user's account at the service.</summary>
public static class ServiceFontset
{
    /// <summary>The account's font style codes and null, or an empty list and an error text.</summary>
    public static async Task<(List<string>, string?)> GetServiceFontset()
    {
        var (status, body) = await Service.Call("fontset", FontsetData.Token);
        // A status other than 200, or a null from FromJson, takes the error branch and returns an
        // empty list.
        var codes = status == 200 ? Service.FromJson<List<string>>(body) : null;
        return codes != null ? (codes, null) : ([], Service.ErrorText(status, UI.RemFavFailed));
    }
}
