using System;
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

    [Theory]
    [InlineData("fennodex://sso?code=42")]
    [InlineData("fennodex://login/sso?code=42")]
    public void SsoCallbackAndForceNewInstanceAreFlagged(string callback)
    {
      var options = new ArgumentOptions(new[] { callback, "--force-new-instance" });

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
      var received = new ManualResetEventSlim();
      ArgumentOptions options = null;
      first.ArgumentsReceived += (sender, e) =>
      {
        options = e.Options;
        received.Set();
      };
      first.ListenForArgumentsFromSuccessiveInstances();
      // The listener starts on a pool thread, which may start late while other tests run.
      Thread.Sleep(2000);

      Assert.True(first.IsFirstInstance);
      Assert.False(second.IsFirstInstance);
      Assert.True(second.PassArgumentsToFirstInstance(new[] { "Fennodex.WPF.exe", "fennodex://acme/rooms/h4sh" }));
      // The listener reads until the second instance closes the pipe, then hands the lines on.
      Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
      Assert.Equal("h4sh", options.OpenRoomHash);
    }
  }
}
