using System.ComponentModel;

namespace Fennodex.WPF.Controls
{
    /// <summary>
    /// Base of the data contexts whose properties raise change notifications by name.
    /// </summary>
    public abstract class BaseDataContext : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
