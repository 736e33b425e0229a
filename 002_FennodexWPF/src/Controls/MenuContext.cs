using Fennodex.UI.NativeMethods;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Data context of the MenuBar: whether the menu is open and the signed-in user's name.
    /// </summary>
    public class MenuContext : BaseDataContext
    {
        private bool showMenu;
        private string userName;

        /// <summary>
        /// Bound two-way to the menu popup's IsOpen.
        /// </summary>
        public bool ShowMenu
        {
            get { return showMenu; }
            set
            {
                showMenu = value;
                OnPropertyChanged("ShowMenu");
            }
        }

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                OnPropertyChanged("UserName");
            }
        }

        /// <summary>
        /// Re-reads the display name, e.g. after a login or after it was changed in the settings.
        /// </summary>
        public void Refresh()
        {
            UserName = GraphQL.CStringToStringUni(GraphQL.GraphQLClient_GetDisplayName(), true);
        }
    }
}
