/*
 * Offers the full version: the buy command opens the app's store page and the cancel command
 * closes this page.
 */
using Prism.Navigation;
using Xamarin.Essentials;

namespace SongTextBook.ViewModels
{
    public class BuyFullversionViewModel : BaseViewModel
    {
        public override bool IsModal => true;
        public override bool IsSaveButtonVisible => false;
        public override bool IsDeleteButtonVisible => false;
        public System.Windows.Input.ICommand BuyCommand { get; }
        public System.Windows.Input.ICommand CancleBuyCommand { get; }
        public BuyFullversionViewModel(INavigationService navigationService) : base(navigationService)
        {
            BuyCommand = new Xamarin.Forms.Command(OpenAppstore);
            CancleBuyCommand = new Xamarin.Forms.Command(CancleBuy);
        }
        void CancleBuy(object obj)
        {
            CloseAsync();
        }
        async void OpenAppstore(object obj)
        {
            // On iOS the store page opens only if the itms-apps scheme can be opened; other
            // platforms get the web store page.
            if (DeviceInfo.Platform == DevicePlatform.iOS)
            {
                if (await Launcher.CanOpenAsync("itms-apps://"))
                {
                    await Launcher.OpenAsync("itms-apps://apps.apple.com/de/app/song-text-book/id1282318608");
                }
            }
            else
            {
                await Launcher.OpenAsync("https://play.google.com/store/apps/details?id=com.songtextbook");
            }
        }
    }
}
