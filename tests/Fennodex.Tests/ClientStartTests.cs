using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using Fennodex.WPF;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// The client's launch arguments and the single-instance hand-off, as App's start-up uses them.
  /// </summary>
  public class ClientStartTests
  {
    [Fact]
    public void RoomLinkOpensTheRoomOnItsHost()
    {
      var options = new ArgumentOptions(new[] { "Fennodex.WPF.exe", "fennodex://acme/rooms/h4sh" });

      Assert.True(options.OpenRoom);
      Assert.Equal("h4sh", options.OpenRoomHash);
      Assert.Equal("acme", options.OpenHostSubDomain);
      Assert.Equal("https://acme.meetings-host.example/rooms/h4sh", options.OpenRoomFullLink);
      Assert.False(options.SSOLogin);
      Assert.False(options.ForceNewInstance);
    }

    [Fact]
    public void SsoCallbackAndForceNewInstanceAreFlagged()
    {
      var options = new ArgumentOptions(new[] { "fennodex://login/sso?code=42", "--force-new-instance" });

      Assert.True(options.SSOLogin);
      Assert.True(options.ForceNewInstance);
      Assert.False(options.OpenRoom);
    }

    [Theory]
    [InlineData(null)]
    [InlineData("https://acme/rooms/h4sh")]
    [InlineData("fennodex://acme/rooms/h4sh/extra")]
    public void EmptyOrGarbledArgumentsAreIgnored(string argument)
    {
      var options = new ArgumentOptions(new[] { argument });

      Assert.False(options.OpenRoom);
      Assert.False(options.SSOLogin);
    }

    [Fact]
    public void SecondLaunchHandsItsArgumentsToTheFirst()
    {
      var first = new RunningInstanceHandler();
      var second = new RunningInstanceHandler();
      // The first instance's own listener can't run under Mono: a pipe server there stays
      // IsConnected after the client closes, so its read loop never ends. The test reads the
      // first instance's pipe as that listener does on Windows.
      var lines = new List<string>();
      var listener = new Thread(() =>
      {
        using (var server = new NamedPipeServerStream("fennodex-windows-client"))
        using (var reader = new StreamReader(server))
        {
          server.WaitForConnection();
          for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
          {
            lines.Add(line);
          }
        }
      });
      listener.Start();
      Thread.Sleep(500);

      Assert.True(first.IsFirstInstance);
      Assert.False(second.IsFirstInstance);
      Assert.True(second.PassArgumentsToFirstInstance(new[] { "Fennodex.WPF.exe", "fennodex://acme/rooms/h4sh" }));
      Assert.True(listener.Join(TimeSpan.FromSeconds(10)));
      Assert.Equal("h4sh", new ArgumentsReceivedEventArgs(lines.ToArray()).Options.OpenRoomHash);
    }
  }
}
