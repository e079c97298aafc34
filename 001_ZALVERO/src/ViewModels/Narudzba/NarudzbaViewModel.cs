/*
 * Declares a view model with only an empty constructor.
 */
namespace ZALVERO.ViewModels.Narudzba
{
    public class NarudzbaViewModel : BaseViewModel
    {
        public NarudzbaViewModel()
        {
        }
    }
}
