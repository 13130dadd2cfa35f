/*
 * Base for view models that implement INotifyPropertyChanged; OnPropertyChanged takes the calling
 * member's name through CallerMemberName unless one is passed, and does nothing when nobody has
 * subscribed.
 */
using System.Windows;
using System.Windows.Threading;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace IXLANO.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
