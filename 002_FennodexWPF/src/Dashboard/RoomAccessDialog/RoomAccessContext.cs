/*
 * View model for the room access dialog. It holds the room's link, id and privacy flag, the email
 * being typed with its validation message, and an invite list sorted by email, and it raises
 * PropertyChanged so bound controls refresh. Each invite method calls a native GraphQL function
 * that returns a result handle. It reads that vector by size and index, frees the handle, then
 * replaces RoomInvites with the new list. The special invite link stays empty until
 * GenerateRoomInvite stores a code, which it does only when the room's features do not require
 * MFA.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

using Fennodex.UI.NativeMethods;
namespace Fennodex.WPF.Dashboard.RoomAccessDialog
{
    public class RoomAccessContext: INotifyPropertyChanged
    {
        private string _specialInviteCode;
        private string _emailToAdd;
        private string _emailToAddError;
        private List<RoomInviteListItem> _roomInvites;
        public RoomAccessContext(string hostname, Room room)
        {
            Hostname = hostname;
            // The room link is built from the hostname and the room's hash, while RoomId keeps the
            // room's separate id for API calls.
            RoomLink = $"https://{hostname}/rooms/{room.Hash}";
            RoomId = room.Id;
            RoomIsPrivate = !(room.IsPublic);
            // Starting with an empty error means the bound message shows nothing until a
            // validation fails.
            EmailToAddError = string.Empty;
        }

        public string Hostname { get; set; }
        public string RoomLink { get; set; }
        public string RoomId { get; set; }
        public bool RoomIsPrivate { get; set; }
        public bool RoomRequiresMFA { get; set; }

        public string SpecialInviteLink
        {
            // An empty string, not null, is returned until a code is stored, so the dialog's copy
            // command stays disabled for this link.
            get { return string.IsNullOrEmpty(_specialInviteCode) ? "" : $"https://{Hostname}/accept_special_invite/{_specialInviteCode}?roomId={RoomId}"; }
        }

        public string EmailToAdd
        {
            get { return _emailToAdd; }
            // Assigning any new value clears the previous error message, and clearing the email
            // after a successful add does the same.
            set { _emailToAdd = value; OnPropertyChanged("EmailToAdd"); EmailToAddError = string.Empty;  }
        }

        public string EmailToAddError 
        {
            get { return _emailToAddError; }
            set { _emailToAddError = value; OnPropertyChanged("EmailToAddError"); }
        }

        public List<RoomInviteListItem> RoomInvites
        {
            get { return _roomInvites; }
            set {
                // The incoming list is sorted in place with a culture-aware comparison before
                // being stored; a null list is stored without sorting.
                value?.Sort((lh, rh) => string.Compare(lh.Email, rh.Email));
                _roomInvites = value;
                OnPropertyChanged("RoomInvites");
            }
        }

        public bool EmailAlreadyInvited(string email)
        {
            // Matching is exact and case-sensitive, and it needs RoomInvites to have been loaded
            // by an earlier invite update.
            return RoomInvites.Exists(invite => (invite.Email == email));
        }

        public void UpdateRoomInvites()
        {
            // Each element is wrapped in a RoomInviteListItem before the handle is released, so no
            // element is read after dealloc.
            var invitesResultHandle = GraphQL.GraphQLClient_RoomInvites(RoomId);
            var size = GraphQL.GraphQLClient_RoomInvitesVectorSize(invitesResultHandle);
            var invites = new List<RoomInviteListItem>();
            for(var i = 0; i < size; i++) {
                var invite = GraphQL.GraphQLClient_RoomInvitesVectorAt(invitesResultHandle, i);
                invites.Add(new RoomInviteListItem(invite));
            }
            GraphQL.GraphQLClient_RoomInvitesVectorDealloc(invitesResultHandle);

            RoomInvites = invites;
        }

        public void AddRoomInvite(string email)
        {
            // The create call returns the room's invite list in the same vector form, and that
            // list replaces the current one.
            var invitesResultHandle = GraphQL.GraphQLClient_CreateRoomInvite(RoomId, new[] { email }, 1);
            var size = GraphQL.GraphQLClient_RoomInvitesVectorSize(invitesResultHandle);
            var invites = new List<RoomInviteListItem>();
            for (var i = 0; i < size; i++)
            {
                var invite = GraphQL.GraphQLClient_RoomInvitesVectorAt(invitesResultHandle, i);
                invites.Add(new RoomInviteListItem(invite));
            }
            GraphQL.GraphQLClient_RoomInvitesVectorDealloc(invitesResultHandle);

            RoomInvites = invites;
        }

        public void RemoveRoomInvites(string inviteId)
        {
            // As with creation, the delete call's result is read as the remaining invite list.
            var invitesResultHandle = GraphQL.GraphQLClient_DeleteRoomInvite(RoomId, inviteId);
            var size = GraphQL.GraphQLClient_RoomInvitesVectorSize(invitesResultHandle);
            var invites = new List<RoomInviteListItem>();
            for (var i = 0; i < size; i++)
            {
                var invite = GraphQL.GraphQLClient_RoomInvitesVectorAt(invitesResultHandle, i);
                invites.Add(new RoomInviteListItem(invite));
            }
            GraphQL.GraphQLClient_RoomInvitesVectorDealloc(invitesResultHandle);

            RoomInvites = invites;
        }

        public void GenerateRoomInvite()
        {
            var featuresPromise = RESTApi.FeaturesByRoomID(RoomId);
            var generateInvitePromise = RESTApi.GenerateSpecialInvite(RoomId);

            // Both requests start before the wait, so they run at the same time; WaitAll blocks
            // the calling thread, which in the dialog is a background worker.
            Task.WaitAll(featuresPromise, generateInvitePromise);

            var features = featuresPromise.Result;
            var generateInvite = generateInvitePromise.Result;

            if (features.Status == RESTApi.StatusCode.Success)
            {
                // If the features request fails, RoomRequiresMFA keeps its previous value, which
                // is false for a new context.
                RoomRequiresMFA = features.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA);
                OnPropertyChanged("RoomRequiresMFA");
            }

            // When MFA is required or generation fails, no code is stored, and the link keeps
            // whatever value it had before.
            if (!RoomRequiresMFA && generateInvite.Status == RESTApi.StatusCode.Success)
            {
                _specialInviteCode = generateInvite.SpecialInviteCode;
                OnPropertyChanged("SpecialInviteLink");
            }
        }

        /// <summary>
        /// The currently stored code is sent, and on success only the SpecialInviteLink
        /// notification is raised; the code itself is not changed here.
        /// </summary>
        public async void ActivateRoomInvite()
        {
            var response = await RESTApi.ActivateSpecialInvite(RoomId, _specialInviteCode);
            if (response.Status == RESTApi.StatusCode.Success)
            {
                OnPropertyChanged("SpecialInviteLink");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string name)
        {
            // The handler is copied to a local so that an unsubscribe between the null check and
            // the call cannot leave a null delegate to invoke.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
