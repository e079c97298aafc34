/*
 * Wraps a sequence of partner DTOs in an observable collection for a bound view. Replacing the
 * whole collection raises a change notification.
 */
using ZALVERO.Models.Dto;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms.Internals;

namespace ZALVERO.ViewModels.Shared
{
    [Preserve(AllMembers = true)]
    public class PretragaPartneraViewModel : BaseViewModel
    {
        private ObservableCollection<PartnerDto> _partneri;
        public PretragaPartneraViewModel(IEnumerable<PartnerDto> partneri)
        {
            // The constructor copies the given sequence into a new collection, so a null argument
            // throws here.
            Partneri = new ObservableCollection<PartnerDto>(partneri);
        }

        public ObservableCollection<PartnerDto> Partneri
        {
            get { return _partneri; }
            set {
                if (_partneri != value)
                {
                    _partneri = value;
                    OnPropertyChanged(nameof(Partneri));
                }
            }
        }
    }
}
