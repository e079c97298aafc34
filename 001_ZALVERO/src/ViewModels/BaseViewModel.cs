/*
 * Base class for view models that notifies bindings of property changes. Setters skip equal values
 * so an event fires only on a real change, and IsBusy also announces IsNotBusy.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

using Xamarin.Forms;

namespace ZALVERO.ViewModels
{
    public class BaseViewModel : INotifyPropertyChanged
    {
        private string _title;
        public string Title
        {
            get => _title;
            set
            {
                if (_title == value)
                {
                    return;
                }

                _title = value;
                OnPropertyChanged();
            }
        }

        private bool _isBusy;
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy == value) 
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged();
                // IsNotBusy has no backing field or setter of its own, so it must be announced
                // here or bindings to it would keep the old value.
                OnPropertyChanged(nameof(IsNotBusy));
            }
        }

        public bool IsNotBusy => !IsBusy;

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When called from a property setter, CallerMemberName fills in that property's name. Pass
        /// a name explicitly to announce some other property.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
