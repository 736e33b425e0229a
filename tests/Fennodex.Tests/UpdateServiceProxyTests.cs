/*
 * Each test gets a fresh temp folder and an HttpListener on a free loopback port, which serves the
 * folder's files by their last URL segment. UpdateServiceProxy.UpdateRoot is pointed at it, so the
 * proxy's fetches read what the test wrote.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Fennodex.WinUpdater;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// Serves files that the tests write from a local HttpListener and points UpdateServiceProxy at it.
  /// </summary>
  public class UpdateServiceProxyTests : IDisposable
  {
    private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
    private readonly HttpListener listener = new HttpListener();
    private readonly Thread server;

    public UpdateServiceProxyTests()
    {
      Directory.CreateDirectory(folder);
      // Binding to port 0 lets the OS pick a free port; the probe is stopped so the HttpListener
      // can take that port.
      var probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      int port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      listener.Prefixes.Add($"http://127.0.0.1:{port}/updates/");
      listener.Start();
      server = new Thread(Serve) { IsBackground = true };
      server.Start();
      // UpdateRoot is static, so each test's constructor repoints it at that test's own listener.
      UpdateServiceProxy.UpdateRoot = $"http://127.0.0.1:{port}/updates";
    }

    private void Serve()
    {
      while (listener.IsListening)
      {
        HttpListenerContext context;
        // GetContext blocks until a request arrives and throws once Dispose closes the listener,
        // which ends the thread.
        try { context = listener.GetContext(); }
        catch (Exception) { return; }
        // Only the file name is used, so a request for /updates/latest-version.txt reads
        // latest-version.txt from the folder.
        string path = Path.Combine(folder, context.Request.Url.Segments[context.Request.Url.Segments.Length - 1]);
        if (File.Exists(path))
        {
          byte[] body = File.ReadAllBytes(path);
          context.Response.OutputStream.Write(body, 0, body.Length);
        }
        else
        {
          // A missing file answers 404, which the failed-fetch test relies on.
          context.Response.StatusCode = 404;
        }
        context.Response.Close();
      }
    }

    public void Dispose()
    {
      listener.Close();
      Directory.Delete(folder, true);
    }

    [Fact]
    public void NewerVersionIsOfferedAndItsNotesAndInstallerAreFound()
    {
      File.WriteAllText(Path.Combine(folder, "latest-version.txt"), "2.10.0\n");
      File.WriteAllText(Path.Combine(folder, "release-notes-2.10.0.json"), "{\"features\":[\"f\"],\"bugfixes\":[]}");
      File.WriteAllText(Path.Combine(folder, "FennodexSetup-2.10.0.exe"), "installer");

      // 2.10.0 is offered over 2.9.3, so versions are not compared as plain strings, where
      // "2.10.0" would sort before "2.9.3".
      string version = UpdateServiceProxy.FetchNewerVersion("2.9.3");

      Assert.Equal("2.10.0", version);
      Assert.Equal("{\"features\":[\"f\"],\"bugfixes\":[]}", UpdateServiceProxy.FetchUpdateNotes(version));
      using (var wc = new WebClient())
      {
        Assert.Equal("installer", wc.DownloadString($"{UpdateServiceProxy.UpdateRoot}/{UpdateServiceProxy.InstallerFilename(version)}"));
      }
    }

    [Theory]
    [InlineData("2.10.0", "2.10.0")]
    [InlineData("not a version", "1.0")]
    public void SameOrUnreadableVersionIsNotOffered(string latest, string installed)
    {
      File.WriteAllText(Path.Combine(folder, "latest-version.txt"), latest);

      Assert.Null(UpdateServiceProxy.FetchNewerVersion(installed));
    }

    [Fact]
    public void FailedFetchGivesNoVersionAndNoNotes()
    {
      // The folder is empty, so both requests get 404 and each call returns null rather than
      // throwing.
      Assert.Null(UpdateServiceProxy.FetchNewerVersion("1.0"));
      Assert.Null(UpdateServiceProxy.FetchUpdateNotes("1.0"));
    }
  }
}
