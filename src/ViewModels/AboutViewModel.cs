/*
 * Backs a modal about screen: the constructor sets a fixed title, and navigation arrival is passed
 * straight to the base view model.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.ViewModels
{
    public class AboutViewModel : BaseViewModel
    {
        public override bool IsModal => true;

        public AboutViewModel(Prism.Navigation.INavigationService navigationService) : base(navigationService)
        {
            // The title is set only here, so later navigation does not change it.
            TitleText = "songtextbook.example";
        }

        public override void OnNavigatedTo(Prism.Navigation.INavigationParameters parameters)
        {
            base.OnNavigatedTo(parameters);
        }
    }
}
