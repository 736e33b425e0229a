using System;
using System.IO;
using System.Linq;
using System.Windows;

namespace Fennodex.WinUpdater
{
  /// <summary>
  /// Started by the client as "Fennodex.WinUpdater.exe [force]". Shows MainWindow only when the
  /// update service has a version newer than the installed one that the user has not skipped;
  /// "force" shows it even for a skipped version.
  /// </summary>
  public partial class App : Application
  {
    private static readonly string SkipVersionFile = Path.Combine(
      Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Fennodex", "skipped-version.txt");

    public static string UpdatedVersion { get; private set; }

    public static bool ForceUpdate { get; private set; }

    /// <summary>
    /// The release notes JSON, {"features":[…],"bugfixes":[…]}, or null when they could not be fetched.
    /// </summary>
    public static string ReleaseNotes { get; private set; }

    /// <summary>
    /// Where ProgressDialog saves the installer.
    /// </summary>
    public static string InstallerPath { get; private set; }

    public static void StoreSkipVersion(string version)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(SkipVersionFile));
      File.WriteAllText(SkipVersionFile, version);
    }

    protected override void OnStartup(StartupEventArgs e)
    {
      base.OnStartup(e);
      ForceUpdate = e.Args.Contains("force");

      string installedVersion;
      try
      {
        // The client writes the same file in its (and so this process's) working directory.
        installedVersion = File.ReadAllText("desktop-current-version.txt").Trim();
      }
      catch (IOException)
      {
        Shutdown();
        return;
      }

      UpdatedVersion = UpdateServiceProxy.FetchNewerVersion(installedVersion);
      string skippedVersion = File.Exists(SkipVersionFile) ? File.ReadAllText(SkipVersionFile) : null;
      if (UpdatedVersion == null || (!ForceUpdate && UpdatedVersion == skippedVersion))
      {
        Shutdown();
        return;
      }

      ReleaseNotes = UpdateServiceProxy.FetchUpdateNotes(UpdatedVersion);
      InstallerPath = Path.Combine(Path.GetTempPath(), UpdateServiceProxy.InstallerFilename(UpdatedVersion));
      MainWindow = new MainWindow();
      MainWindow.Show();
    }
  }
}
