/*
 * Holds two bindable flags: IsSelected starts false and IsFullRegister starts true. Each raises
 * PropertyChanged with its own name on every set, even when the value doesn't change.
 */
using System.ComponentModel;

namespace CustomerPortal.Models
{
    public class SelectDefaultPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected = false;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                this._isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private bool _isFullRegister = true;

        public bool IsFullRegister
        {
            get { return _isFullRegister; }
            set
            {
                this._isFullRegister = value;
                RaisePropertyChanged("IsFullRegister");
            }
        }

        /// <summary>
        /// Does nothing when no handler is subscribed.
        /// </summary>
        public void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
