/*
 * Drives a song page that pairs a list of grouped songs with a collapsible navigation control and
 * a fading top toolbar. Picking a song in the list marks each navigation button whose first song
 * shares its AbcKey. The control's collapse state sets the navigation column's width, and each new
 * page size is passed on to the control with a landscape flag. The toolbar starts hidden; its
 * button shows it, and a timer fades it out again.
 */
using Newtonsoft.Json;
using SongTextBook.Converters;
using SongTextBook.Controls;
using SongTextBook.Helpers;
using SongTextBook.Model;
using SongTextBook.Services.Data;
using SongTextBook.ViewModels;
using SongTextBook.Views;
using Syncfusion.Licensing;
using Syncfusion.SfPdfViewer.XForms;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HomeView : BaseView
    {
        double height;
        double width;

        HomeViewModel vm;
      
        public HomeView()
        {
            InitializeComponent();

            ListOfGroupedSongs.ItemSelected += ListOfGrouppedSongsOnItemSelected;

            NavigationPage.SetHasNavigationBar(this, false);
            vm = (HomeViewModel)BindingContext;

            SelectionViewCtrl.PropertyChanged += SelectionViewCtrl_PropertyChanged;

            // The toolbar starts at zero opacity and hidden, so the first show fades in from
            // nothing.
            SongToolBarTop.FadeTo(0, 200);
            SongToolBarTop.IsVisible = false;     
        }

        private async void HideSongToolBar()
        {
            var fadeOut = SongToolBarTop.FadeTo(0, 200);
            ShowToolBarButton.FadeTo(1, 200);
            // The faded toolbar is hidden so that it takes no taps, unless a new show cut the fade
            // short.
            if (!await fadeOut)
                SongToolBarTop.IsVisible = false;
        }
        private async void ShowSongToolBar()
        {
            SongToolBarTop.IsVisible = true;

            SongToolBarTop.FadeTo(1, 200);
            ShowToolBarButton.FadeTo(0, 200);

            // Each show starts its own four-second wait, so a second show during the wait does not
            // cancel the earlier hide.
            await App.Sleep(4000);             

            HideSongToolBar();
        }

        /// <summary>
        /// Runs on every property change of the control, so the width is re-set from IsCollapsed
        /// each time: 25 when collapsed, 300 otherwise.
        /// </summary>
        private void SelectionViewCtrl_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (SelectionViewCtrl.IsCollapsed)
            {
                NavCol.Width = 25;
            }
            else
            {
                NavCol.Width = 300;
            }
        }
        protected override void OnAppearing()
        {
            
        }
        private void ListOfGrouppedSongsOnItemSelected(object sender, SelectedItemChangedEventArgs changedEvent)
        {
            // All buttons are cleared first, so a null selection leaves none marked.
            SelectionViewCtrl.DeselectAllNaviBt();

            var buttons = SelectionViewCtrl.GetAllNaviButtons();
            
            if(buttons.Count > 0)
            {
                if(changedEvent.SelectedItem != null)
                {
                    foreach (SelectionButton bt in buttons)
                    {
                        // A failed cast or a button with no first song is skipped, and the loop
                        // goes on to the next button.
                        try
                        {
                            if (((Song)changedEvent.SelectedItem).AbcKey == bt.FirstSongInList.AbcKey)
                            {
                                bt.SetSelected();
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }                               
            }     
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Layout can report -1 before a real size is known, and such passes are ignored.
            if (width == -1 || height == -1)
                return;

            SelectionViewCtrl.WidthRequest = 300;

            base.OnSizeAllocated(width, height);

            // The fields start at 0, so the first real size always counts as a change. Height goes
            // before width, so a size of 800 by 600 passes true for landscape.
            if (width != this.width || height != this.height)
            {
                SelectionViewCtrl.OrientationChanged(height, width, width > height);

                this.width = width;
                this.height = height;
            }
        }

        private async void SongToolBarButton_Clicked(object sender, EventArgs e)
        {
            // Each click shows the toolbar and starts another four-second hide timer.
            ShowSongToolBar();
        }
    }
}
