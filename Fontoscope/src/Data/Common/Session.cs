/*
 * Holds three account flags that are set together from one service answer.
 */
namespace LordaNia.Common;

/// <summary>The account's flags, from the service's sign-in and session answers.</summary>
public static class Session
{
    public static bool IsSubscribed { get; private set; }
    public static bool IsAdmin { get; private set; }
    public static bool IsEligibleToSubscribe { get; private set; }

    internal static void Set(SessionAnswer? answer)
    {
        // A null answer, as sign-out passes, clears every flag; each flag is true only when the
        // answer says true.
        IsSubscribed = answer?.Subscribed == true;
        IsAdmin = answer?.Admin == true;
        IsEligibleToSubscribe = answer?.EligibleToSubscribe == true;
    }
}

internal record SessionAnswer(string? Token, bool Subscribed, bool Admin, bool EligibleToSubscribe);
