using System.ComponentModel;

namespace TTCleanStates.ViewModel
{
    /// <summary>
    /// Raises PropertyChanged so the window's bindings read a property again.
    /// </summary>
    public class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
