// Stand-in for the host program's URL helper.
namespace Finkit.ManicTime.Shared.Helpers;

public static class UrlHelper
{
    /// <summary>The web address in the text, read as http when it names no scheme; null when there is none.</summary>
    public static Uri ExtractUrl(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }
        text = text.Trim();
        if (!text.Contains("://"))
        {
            text = "http://" + text;
        }
        return Uri.TryCreate(text, UriKind.Absolute, out var uri) && uri.Host.Length > 0 ? uri : null;
    }
}
