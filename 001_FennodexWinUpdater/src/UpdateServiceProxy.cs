using System;
using System.Configuration;
using System.Net;

namespace Fennodex.WinUpdater
{
  /// <summary>
  /// The update service is a set of plain files under UpdateRoot: latest-version.txt holds the
  /// newest version, release-notes-{version}.json its notes and FennodexSetup-{version}.exe its
  /// installer. Used by the updater and by the client's About dialog.
  /// </summary>
  public static class UpdateServiceProxy
  {
    /// <summary>
    /// The service's base address, without a trailing '/'. Read from the UpdateRoot setting of
    /// the updater's own config file, which the client finds beside the updater assembly too.
    /// </summary>
    public static string UpdateRoot { get; set; } = ReadUpdateRoot();

    private static string ReadUpdateRoot()
    {
      var config = ConfigurationManager.OpenExeConfiguration(typeof(UpdateServiceProxy).Assembly.Location);
      return config.AppSettings.Settings["UpdateRoot"]?.Value.TrimEnd('/');
    }

    public static string InstallerFilename(string version)
    {
      return $"FennodexSetup-{version.Trim()}.exe";
    }

    /// <summary>
    /// Returns the release notes JSON of the version, or null when it can't be fetched.
    /// </summary>
    public static string FetchUpdateNotes(string version)
    {
      return Fetch($"release-notes-{version.Trim()}.json");
    }

    /// <summary>
    /// Returns the service's newest version when it is newer than installedVersion, else null
    /// (also when either version can't be read).
    /// </summary>
    public static string FetchNewerVersion(string installedVersion)
    {
      string latest = Fetch("latest-version.txt")?.Trim();
      if (Version.TryParse(latest, out var latestVersion)
        && Version.TryParse(installedVersion.Trim(), out var installed)
        && latestVersion > installed)
      {
        return latest;
      }
      return null;
    }

    private static string Fetch(string file)
    {
      try
      {
        using (WebClient wc = new WebClient())
        {
          return wc.DownloadString($"{UpdateRoot}/{file}");
        }
      }
      catch (WebException)
      {
        return null;
      }
    }
  }
}
