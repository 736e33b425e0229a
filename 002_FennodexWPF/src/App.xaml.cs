using System.Windows;

namespace Fennodex.UI
{
    public partial class App : Application
    {
        public string TempHostServer { get; set; }
    }
}
