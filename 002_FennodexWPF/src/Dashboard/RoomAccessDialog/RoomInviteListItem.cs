/*
 * Wraps one GraphQL room invite, converting its native email and id strings to managed strings
 * once at construction.
 */
using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Dashboard.RoomAccessDialog
{
	public class RoomInviteListItem
	{
		public RoomInviteListItem(GraphQL.RoomInvite roomInvite)
		{
			this.Email = GraphQL.CStringToString(roomInvite.email, false);
			this.Id = GraphQL.CStringToString(roomInvite.id, false);
		}

		public string Id { get; }

		public string Email { get; }
	}
}
