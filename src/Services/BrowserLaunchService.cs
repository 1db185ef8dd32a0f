using System.Diagnostics;
using TCast.Models;

namespace TCast.Services;

public static class BrowserLaunchService
{
    /// <summary>
    /// Opens the URL in settings.BrowserPath when one is set, else through the shell's default.
    /// </summary>
    public static void OpenUrl(string url, AppSettings settings)
    {
        if (string.IsNullOrWhiteSpace(settings.BrowserPath))
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            return;
        }

        Process.Start(settings.BrowserPath, [url]);
    }
}
