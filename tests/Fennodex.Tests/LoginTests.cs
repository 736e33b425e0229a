/*
 * Feeds room and invite links to JoinRoom.ValidateRoomLink and checks the link type and the parts
 * it returns. It also checks that the login, guest login and create-room contexts reject an empty
 * password, code, display name or room name, set the matching error text, and accept the field
 * once it has content.
 */
using System.Security;
using Fennodex.WPF.Dashboard.CreateRoomDialog;
using Fennodex.WPF.Login;
using Xunit;

namespace Fennodex.Tests
{
  /// <summary>
  /// Link parsing for joining a room, and the validation rules of the login contexts and the create-room dialog.
  /// </summary>
  public class LoginTests
  {
    /// <summary>
    /// Fixed GUIDs, since the room hash, special invite id and roomId query value must be
    /// GUID-shaped for a link to be accepted.
    /// </summary>
    private const string Guid1 = "0f8fad5b-d9cb-469f-a165-70867728950e";
    private const string Guid2 = "7c9e6679-7425-40de-944b-e07fc1f90ae7";

    [Fact]
    public void RoomLinkGivesHostAndHash()
    {
      // A room link yields only the host and the hash; the invite outputs stay null.
      var type = JoinRoom.ValidateRoomLink("https://app.example.com/rooms/" + Guid1, out string host, out string roomHash, out string specialInviteId, out string roomId);

      Assert.Equal(JoinRoom.LinkType.RoomLink, type);
      Assert.Equal("app.example.com", host);
      Assert.Equal(Guid1, roomHash);
      Assert.Null(specialInviteId);
      Assert.Null(roomId);
    }

    [Fact]
    public void InviteLinkGivesHostInviteAndRoom()
    {
      // The invite id comes from the path and the room id from the roomId query parameter, while
      // roomHash stays null.
      var type = JoinRoom.ValidateRoomLink("https://app.example.com/accept_special_invite/" + Guid1 + "?roomId=" + Guid2, out string host, out string roomHash, out string specialInviteId, out string roomId);

      Assert.Equal(JoinRoom.LinkType.InviteLink, type);
      Assert.Equal("app.example.com", host);
      Assert.Null(roomHash);
      Assert.Equal(Guid1, specialInviteId);
      Assert.Equal(Guid2, roomId);
    }

    /// <summary>
    /// Cases, in order: no URL, plain http, a hash that is not a GUID, no path, an unknown path
    /// segment, and an invite whose roomId is not a GUID.
    /// </summary>
    [Theory]
    [InlineData("not a link")]
    [InlineData("http://app.example.com/rooms/" + Guid1)]
    [InlineData("https://app.example.com/rooms/not-a-guid")]
    [InlineData("https://app.example.com")]
    [InlineData("https://app.example.com/other/" + Guid1)]
    [InlineData("https://app.example.com/accept_special_invite/" + Guid1 + "?roomId=nope")]
    public void MalformedLinksAreInvalid(string link)
    {
      var type = JoinRoom.ValidateRoomLink(link, out string host, out _, out _, out _);

      Assert.Equal(JoinRoom.LinkType.Invalid, type);
      // Host stays null on every rejection, even when the link had a readable host.
      Assert.Null(host);
    }

    [Fact]
    public void EmptyPasswordIsRejected()
    {
      var context = new LoginContext();

      Assert.False(context.ValidatePassword());
      Assert.Equal(LoginResources.PasswordEmpty, context.PasswordError);

      var password = new SecureString();
      password.AppendChar('x');
      // One character is enough to pass, and passing clears the error to an empty string.
      context.Password = password;
      Assert.True(context.ValidatePassword());
      Assert.Equal(string.Empty, context.PasswordError);
    }

    [Fact]
    public void EmptyTwoFactorCodeIsRejected()
    {
      var context = new LoginContext { Code2fa = string.Empty };

      Assert.False(context.ValidateCode2fa());
      Assert.Equal(LoginResources.TwoFactorEmpty, context.Code2faError);

      context.Code2fa = "123456";
      Assert.True(context.ValidateCode2fa());
    }

    [Fact]
    public void EmptyGuestDisplayNameIsRejected()
    {
      var context = new GuestLoginContext();

      Assert.False(context.ValidateDisplayName());
      Assert.Equal(LoginResources.DisplayNameEmpty, context.Error);

      context.DisplayName = "Guest";
      Assert.True(context.ValidateDisplayName());
    }

    [Fact]
    public void EmptyRoomNameIsRejected()
    {
      var context = new CreateRoomContext();

      Assert.False(context.ValidateDisplayName());
      Assert.Equal(CreateRoomResources.DisplayNameEmpty, context.DisplayNameError);

      context.DisplayName = "Room";
      Assert.True(context.ValidateDisplayName());
    }
  }
}
