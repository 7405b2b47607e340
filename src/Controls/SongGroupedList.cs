/*
 * Shows SongList as a grouped list, one group per song AbcKey, with caller-supplied header content
 * on the left and right. Setting SongList to a non-null collection triggers Reload, which rebuilds
 * the groups. Tapping a row passes the song to ItemTappedCommand. ShowCheckBox shows or hides the
 * select-all button, and each click of that button flips the selectAll flag and copies it onto
 * every song's IsSelected.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SongTextBook.Helpers;
using SongTextBook.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SongGroupedList : ContentView {
        /// <summary>
        /// Rebuilt from scratch on every Reload and used as the ItemsSource of GroupedSongs.
        /// </summary>
        ObservableCollection<SongsGroupedCollection> songsGrouped;

        public static readonly BindableProperty ShowCheckBoxProperty = BindableProperty.Create(propertyName: "ShowCheckBox",
            returnType: typeof(bool),
            declaringType: typeof(SongGroupedList),
            propertyChanged: ActivateChb,
            defaultValue: false);

        /// <summary>
        /// Starts false, so the first click selects all songs; it is not reset when SongList
        /// changes.
        /// </summary>
        bool selectAll;
        static void ActivateChb(BindableObject bindable,
            object oldvalue, object newvalue) {
            if (oldvalue != newvalue) {
                (bindable as SongGroupedList).SelAllBt.IsVisible = (bool)newvalue;
            }
        }
        public bool ShowCheckBox {
            get => (bool)GetValue(ShowCheckBoxProperty);
            set => SetValue(ShowCheckBoxProperty, value);
        }
        public View RightSideTopContent {
            get {
                return RightSideContentContainer.Content;
            }
            set {
                RightSideContentContainer.Content = value;
            }
        }

        public View LeftSideTopContent {
            get {
                return LeftSideContentContainer.Content;
            }
            set {
                LeftSideContentContainer.Content = value;
            }
        }

        public static BindableProperty ItemTappedCommandProperty =
            BindableProperty.Create(
                propertyName: nameof(ItemTappedCommand),
                returnType: typeof(ICommand),
                declaringType: typeof(SongGroupedList),
                defaultValue: null,
                defaultBindingMode: BindingMode.OneWay
            );
        public ICommand ItemTappedCommand {
            get => (ICommand)GetValue(ItemTappedCommandProperty);
            set => SetValue(ItemTappedCommandProperty, value);
        }

        public static readonly BindableProperty SongListProperty = 
            BindableProperty.Create(
            nameof(SongList), 
            typeof(ObservableCollection<Song>), 
            typeof(SongGroupedList), 
            default(ObservableCollection<Song>), 
            propertyChanged: FillSongs);
        private static void FillSongs(BindableObject bindable, object oldvalue, object newvalue) {
            var control = (SongGroupedList)bindable;
            // Assigning null skips Reload, so the groups already on screen stay visible.
            if (newvalue != null) {
                control.Reload();
            }
        }
        public ObservableCollection<Song> SongList {
            get {
                return (ObservableCollection<Song>)GetValue(SongListProperty);
            }
            set {
                SetValue(SongListProperty, value);
            }
        }

        public SongGroupedList () {
            InitializeComponent();
            // Needed because propertyChanged does not fire for the default value, so ActivateChb
            // never runs unless ShowCheckBox is set.
            SelAllBt.IsVisible = ShowCheckBox;
        }

        public void Reload () {
            songsGrouped = new ObservableCollection<SongsGroupedCollection>();
            // A null or empty SongList leaves songsGrouped empty, which clears the list.
            if ( SongList?.Count > 0)
            {
                // Sorting before grouping keeps names alphabetical inside each group, and groups
                // come out in order of their key's first appearance; for example, "Amen" (key B)
                // and "Bless" (key A) produce group B before group A.
                var groupedSel = from song in SongList
                                 orderby song.Name
                                 group song by song.AbcKey into songkey
                                 select new Grouping<string, Song>(songkey.Key, songkey);
                foreach (Grouping<string, Song> songsGroup in groupedSel) {
                    SongsGroupedCollection newGroup = new SongsGroupedCollection(songsGroup.Key);
                    foreach (Song s in songsGroup) {
                        newGroup.Add(s);
                    }
                    songsGrouped.Add(newGroup);
                }
            }
            GroupedSongs.ItemsSource = songsGrouped;
            // Removing the handler first stops repeated Reload calls from attaching it twice,
            // which would run the command twice per tap.
            GroupedSongs.ItemTapped -= GroupedSongs_ItemTapped;
            GroupedSongs.ItemTapped += GroupedSongs_ItemTapped;

        }

        void GroupedSongs_ItemTapped(object sender, ItemTappedEventArgs e) {
            if (e.Item == null) return;
            // CanExecute receives the event args, while Execute receives only the tapped song.
            if ((ItemTappedCommand != null) && ItemTappedCommand.CanExecute(e)) {
                ItemTappedCommand.Execute(e.Item);
                // The selection highlight is cleared only when the command actually ran.
                GroupedSongs.SelectedItem = null;
            }
        }

        void SelectDeselct_Click(object sender, EventArgs e) {
            selectAll = !selectAll;
            if (selectAll) {
                SelAllBt.Image = SongTextBook.Style.SelectedImg;
            } else {
                SelAllBt.Image = SongTextBook.Style.UnSelectedImg;
            }

            // The groups hold the same Song instances, so their rows see the new IsSelected
            // values.
            if (SongList != null)
                foreach (Song song in SongList) {
                    song.IsSelected = selectAll;
                }
        }
    }
}
