using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;

using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Dashboard.CreateRoomDialog
{
    /// <summary>
    /// The CreateRoom dialog's context.
    /// </summary>
    public class CreateRoomContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Contain information about a credit.
        /// Created by copying information from the server's CreditsResponse.
        /// </summary>
        public struct Credit
        {
            public string CreditId;
            public string OrganizationId;
            public string OrganizationName;

            /// <summary>
            /// WPF shows ToString for items without a template, so a bare Credit displays as its
            /// organization name.
            /// </summary>
            public override string ToString()
            {
                return OrganizationName;
            }
        }

        /// <summary>
        /// Holds the confirmation text while we're not in an edit operation (which could be cancelled).
        /// </summary>
        private string confirmationText;

        /// <summary>
        /// Holds the display name while we're not in an edit operation (which could be cancelled).
        /// </summary>
        private string displayName;

        /// <summary>
        /// Holds the organization features while we're not in an edit operation.
        /// </summary>
        private RESTApi.FeaturesResponse orgFeatures;

        /// <summary>
        /// Holds the room features while we're not in an edit operation.
        /// </summary>
        private RESTApi.FeaturesResponse roomFeatures;

        /// <summary>
        /// Holds the room access state while we're not in an edit operation (which could be cancelled).
        /// </summary>
        private int roomAccessIndex;


        /// <summary>
        /// Initializes a new instance of the <see cref="CreateRoomContext"/> class.
        /// </summary>
        public CreateRoomContext()
        {
            // Must not be null, because the DisplayName setter calls Equals on it.
            DisplayNameError = string.Empty;
            Updating = false;
            // Created here so that bindings have a collection from the start.
            Credits = new ObservableCollection<Credit>();
        }

        #region PropertyChangeNotifyInterface

        /// <summary>
        /// Triggers when a property is changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets a value indicating whether or not the Room Access state is being modified.
        /// </summary>
        public bool Updating { get; set; }


        /// <summary>
        /// Gets or sets the org features.
        /// </summary>
        /// <remarks>
        /// Will reset the room access state.
        /// </remarks>
        public RESTApi.FeaturesResponse OrgFeatures
        {
            get => orgFeatures;

            set
            {
                orgFeatures = value;
                // Both the private label and the list of access states depend on these features,
                // so both are announced.
                OnPropertyChanged("PrivateRoomStateText");
                OnPropertyChanged("RoomAccessStates");
            }
        }

        /// <summary>
        /// Gets or sets the room features.
        /// </summary>
        /// <remarks>
        /// Will reset the room access state.
        /// </remarks>
        public RESTApi.FeaturesResponse RoomFeatures
        {
            get => roomFeatures;

            set
            {
                roomFeatures = value;
                OnPropertyChanged("PrivateRoomStateText");
                OnPropertyChanged("RoomAccessStates");
            }
        }

        /// <summary>
        /// Gets the user-facing text associated with a public room.
        /// </summary>
        public string PublicRoomStateText => "Open";

        /// <summary>
        /// Gets the public room state based on the list returned by GetPossibleRoomAccessState.
        /// </summary>
        public int PublicRoomStateIndex => RoomAccessStates.IndexOf(PublicRoomStateText);

        /// <summary>
        /// Gets a string that describes the private room state to the user.
        /// </summary>
        public string PrivateRoomStateText
        {
            get
            {
                // MFA Is required in the room.
                if (Updating == true && RoomFeatures != null && RoomFeatures.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA) == true ||
                    Updating == false && OrgFeatures != null && OrgFeatures.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA) == true &&
                    OrgFeatures.IsFeatureConfigurable(RESTApi.Feature.AllowRequiredRoomMFA) == false)
                {
                    return "Private MFA room";
                }

                // Not required at the room level.
                return "Private";
            }
        }

        /// <summary>
        /// Gets or sets the text of the confirmation box.
        /// </summary>
        public string ConfirmationText
        {
            get
            {
                return confirmationText;
            }

            set
            {
                confirmationText = value;
                OnPropertyChanged("ConfirmationText");
            }
        }

        /// <summary>
        /// Gets or sets the id of the canonical room.
        /// </summary>
        public string RoomId { get; set; }

        /// <summary>
        /// Gets or sets the display name.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return displayName;
            }

            set
            {
                displayName = value;
                OnPropertyChanged("DisplayName");

                //Revalidate more aggressively if there's already been an error.
                if (DisplayNameError.Equals(string.Empty) == false)
                {
                    ValidateDisplayName();
                }
            }
        }

        /// <summary>
        /// Gets the list of possible room access states based on the organization's features and its current room state.
        /// </summary>
        public List<string> RoomAccessStates
        {
            get
            {
                // List of states.
                List<string> roomTypes = new List<string>();

                // If we don't have any org features just return an empty list.
                if (OrgFeatures != null)
                {
                    // Private is always allowed.
                    roomTypes.Add(PrivateRoomStateText);

                    // We can also be public if:
                    if (OrgFeatures.HasFeature(RESTApi.Feature.AllowPublicRooms) == true &&

                        // The room allows public rooms and doesn't require MFA, or
                        ((Updating == true &&
                        RoomFeatures != null &&
                        RoomFeatures.HasFeature(RESTApi.Feature.AllowPublicRooms) == true &&
                        RoomFeatures.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA) == false ||

                        //  The org doesn't require MFA, or
                        Updating == false &&
                        OrgFeatures.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA) == false ||

                        //  The org requires MFA but lets the room configure it.
                        Updating == false &&
                        OrgFeatures.HasFeature(RESTApi.Feature.AllowRequiredRoomMFA) == true &&
                        OrgFeatures.IsFeatureConfigurable(RESTApi.Feature.AllowRequiredRoomMFA))
                        ))
                    {
                        // Then we can be public.
                        roomTypes.Add(PublicRoomStateText);
                    }
                }

                return roomTypes;
            }
        }

        /// <summary>
        /// Gets a list of the user's credits.
        /// </summary>
        public ObservableCollection<Credit> Credits { get; set; }

        /// <summary>
        /// Gets the credit that the user has selected.
        /// </summary>
        public Credit SelectedCredit { get; set; }

        /// <summary>
        /// Gets the room that's been created.
        /// </summary>
        public RESTApi.DashboardRoom CreatedRoom { get; set; }

        /// <summary>
        /// Gets or sets the index of the selected room access state.
        /// </summary>
        public int RoomAccessIndex
        {
            get
            {
                return roomAccessIndex;
            }

            set
            {
                roomAccessIndex = value;
                OnPropertyChanged("RoomAccessIndex");
            }
        }

        /// <summary>
        /// Gets or sets the error message for DisplayName.
        /// </summary>
        public string DisplayNameError { get; set; }
        #endregion

        #region Validation

        /// <summary>
        /// Validates the display name.
        /// </summary>
        /// <returns>Whether or not the display name is valid.</returns>
        public bool ValidateDisplayName()
        {
            bool success;

            // Any non-empty string passes, including one made only of spaces.
            if (displayName != null && displayName.Length > 0)
            {
                DisplayNameError = string.Empty;
                success = true;
            }
            else
            {
                DisplayNameError = CreateRoomResources.DisplayNameEmpty;
                success = false;
            }

            // DisplayNameError is an auto-property with no notification, so the change is
            // announced here.
            OnPropertyChanged("DisplayNameError");

            return success;
        }

        /// <summary>
        /// Triggers a PropertyChanged event when the corresponding property has changed.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion
    }
}
