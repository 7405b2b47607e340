/*
 * Hosts a collapsible song-list panel beside a column of navigation buttons, plus content slots
 * filled through bindable properties. Setting CollapseMenu slides the list panel in or out through
 * OpenSongList, which then writes the result back to IsCollapsed. Setting IsSongListLoaded to true
 * builds one button per leading character from the grouped SongListView held in
 * ListOfGrouppedSongsViewContent, so that slot must be filled first. Each button's command scrolls
 * that list to its first song, resets button backgrounds and reopens the panel.
 */
using SongTextBook.Contracts;
using SongTextBook.Helpers;
using SongTextBook.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectionView : StackLayout
    {
        /// <summary>
        /// CollapseMenu is the input side: its validation callback does the work, and IsCollapsed
        /// reports the outcome.
        /// </summary>
        public static readonly BindableProperty CollapseMenuProperty =
            BindableProperty.Create(nameof(CollapseMenu), typeof(bool), typeof(SelectionView), false,
                validateValue: CheckMenuCollapsing, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Used as a side-effect hook rather than a check: true means collapse, so the panel is
        /// opened for false and closed for true, and the value is always accepted.
        /// </summary>
        private static bool CheckMenuCollapsing(BindableObject bindable, object value)
        {
            SelectionView view = (SelectionView)bindable;
            view.OpenSongList(!(bool)value);
            return true;
        }

        public bool CollapseMenu
        {
            get { return (bool)GetValue(CollapseMenuProperty); }
            set { SetValue(CollapseMenuProperty, value); }
        }

        /// <summary>
        /// Written by OpenSongList once the panel's visibility is settled, so bindings see the
        /// state after any slide animation.
        /// </summary>
        public static readonly BindableProperty IsCollapsedProperty =
            BindableProperty.Create(nameof(IsCollapsed), typeof(bool), typeof(SelectionView), false, BindingMode.TwoWay);

        public bool IsCollapsed
        {
            get { return (bool)GetValue(IsCollapsedProperty); }
            set { SetValue(IsCollapsedProperty, value); }
        }

        public static readonly BindableProperty IsSongListLoadedProperty =
            BindableProperty.Create(nameof(IsSongListLoaded), typeof(bool), typeof(SelectionView), false, BindingMode.TwoWay,
                validateValue: ValidateValue);

        /// <summary>
        /// True rebuilds the navigation buttons before showing their container; false only hides it
        /// and leaves the old buttons in place.
        /// </summary>
        private static bool ValidateValue(BindableObject bindable, object value)
        {
            var view = (SelectionView)bindable;
            if ((bool)value)
                view.CreateNavigation();
            view.NavContainer.IsVisible = (bool)value;
            return true;
        }

        public bool IsSongListLoaded
        {
            get { return (bool)GetValue(IsSongListLoadedProperty); }
            set { SetValue(IsSongListLoadedProperty, value); }
        }

        public bool OrientationChanged(double height, double width, bool isLandscape)
        {
            return true;
        }

        public static readonly BindableProperty DeviceOrientationProperty =
            BindableProperty.Create(nameof(DeviceOrientation), typeof(DeviceOrientations), typeof(SelectionView), DeviceOrientations.Portrait, BindingMode.TwoWay);

        public DeviceOrientations DeviceOrientation
        {
            get { return (DeviceOrientations)GetValue(DeviceOrientationProperty); }
            set { SetValue(DeviceOrientationProperty, value); }
        }

        /// <summary>
        /// Plain pass-through to the SubMenuView slot; unlike the list slots it is not bindable.
        /// </summary>
        public View SubMenuViewContent
        {
            get { return SubMenuView.Content; }
            set { SubMenuView.Content = value; }
        }

        public static readonly BindableProperty ListOfGrouppedSongsViewContentProperty =
            BindableProperty.Create(nameof(ListOfGrouppedSongsViewContent), typeof(View), typeof(SelectionView), null, BindingMode.TwoWay,
                validateValue: CheckListValue);

        /// <summary>
        /// Shared by the three list slots: each non-null assignment appends the view to
        /// ListContentView without removing an earlier one; null is accepted and adds nothing.
        /// </summary>
        private static bool CheckListValue(BindableObject bindable, object value)
        {
            if (value == null)
                return true;
            SelectionView sv = (SelectionView)bindable;
            sv.ListContentView.Children.Add((View)value);
            return true;
        }

        public View ListOfGrouppedSongsViewContent
        {
            get { return (View)GetValue(ListOfGrouppedSongsViewContentProperty); }
            set { SetValue(ListOfGrouppedSongsViewContentProperty, value); }
        }

        public static readonly BindableProperty GroupingListViewContentProperty =
            BindableProperty.Create(nameof(GroupingListViewContent), typeof(View), typeof(SelectionView), null, BindingMode.TwoWay,
                validateValue: CheckListValue);

        public View GroupingListViewContent
        {
            get { return (View)GetValue(GroupingListViewContentProperty); }
            set { SetValue(GroupingListViewContentProperty, value); }
        }

        public static readonly BindableProperty SetSongsViewContentProperty =
            BindableProperty.Create(nameof(SetSongsViewContent), typeof(View), typeof(SelectionView), null, BindingMode.TwoWay,
                validateValue: CheckListValue);

        public View SetSongsViewContent
        {
            get { return (View)GetValue(SetSongsViewContentProperty); }
            set { SetValue(SetSongsViewContentProperty, value); }
        }

        public View FilterButtonsContentViewContent
        {
            get { return FilterButtonsContentView.Content; }
            set { FilterButtonsContentView.Content = value; }
        }

        public SelectionView()
        {
            InitializeComponent();
            // Matches the arrow to the panel's initial visibility from the XAML: left when open,
            // right when collapsed.
            SwitchSongListContainer.Image = SongListContainer.IsVisible ? "arrowleft.png" : "arrowright.png";
        }

        /// <summary>
        /// Returns an empty list while the navigation is hidden, otherwise a new list, so changes
        /// to it leave NavContainer untouched. Every child must be a SelectionButton or the cast in
        /// the loop throws.
        /// </summary>
        public List<SelectionButton> GetAllNaviButtons()
        {
            List<SelectionButton> buttons = new List<SelectionButton>();
            if (!NavContainer.IsVisible)
                return buttons;
            foreach (SelectionButton btn in NavContainer.Children)
                buttons.Add(btn);
            return buttons;
        }

        private void CreateNavigation()
        {
            Boolean numberSet = false;
            // The explicit cast throws if another View type was put in this slot; null content or
            // a null ItemsSource returns early and leaves the existing buttons untouched.
            SongListView sv = (SongListView)ListOfGrouppedSongsViewContent;
            if (sv?.ItemsSource == null)
                return;
            Dictionary<string, Song> abcDict = new Dictionary<string, Song>();
            // Groups whose keys start with a digit share one "#" button pointing at the first song
            // of the first such group; every other group adds a button keyed by its first
            // character. Example: keys "1", "7", "A", "Bb" give "#", "A" and "B". Two non-numeric
            // keys with the same first character make Add throw.
            foreach (Grouping<string, Song> group in sv.ItemsSource.Cast<Grouping<string, Song>>())
            {
                if (string.IsNullOrEmpty(group.Key))
                    continue;
                if (IsKeyNumber(group.Key))
                {
                    if (!numberSet)
                    {
                        abcDict.Add("#", group[0]);
                        numberSet = true;
                    }
                }
                else
                    abcDict.Add(group.Key[0].ToString(), group[0]);
            }

            // Cleared only after the dictionary is complete, so an exception above leaves the
            // previous buttons.
            NavContainer.Children.Clear();
            foreach (var keyValuePair in abcDict)
            {
                SelectionButton selBt = new SelectionButton()
                {
                    Text = keyValuePair.Key,
                    FirstSongInList = keyValuePair.Value,
                };
                // Each button gets its own Command around ScrollToSong.
                selBt.ScrollToSongCommand = new Command(ScrollToSong);
                NavContainer.Children.Add(selBt);
            }
        }

        /// <summary>
        /// Hidden navigation is left as is.
        /// </summary>
        public void DeselectAllNaviBt()
        {
            if (!NavContainer.IsVisible)
                return;
            foreach (var selectionButton in NavContainer.Children)
            {
                ((SelectionButton)selectionButton).ResetBackgroundColor();
            }
        }

        private void ScrollToSong(object obj)
        {
            // The parameter must be a Song; the list is scrolled so that song sits at the top,
            // animated.
            var song = (Song)obj;
            ((SongListView)ListOfGrouppedSongsViewContent)?.ScrollTo(song, position: ScrollToPosition.Start, animated: true);

            // A button whose text equals the song's AbcKey keeps its background; the others are
            // reset.
            foreach (SelectionButton selectionButton in NavContainer.Children)
            {
                if (IsKeyNumber(song.AbcKey) && selectionButton.Text != "#")
                    selectionButton.ResetBackgroundColor();
                else if (song.AbcKey != selectionButton.Text)
                    selectionButton.ResetBackgroundColor();
            }
            // Ensures the panel is open after scrolling, so the target song is visible.
            OpenSongList(true);
        }

        private bool IsKeyNumber(string key)
        {
            // True only when the key starts with an ASCII digit; an empty key gives false.
            return key.StartsWith("0") || key.StartsWith("1") || key.StartsWith("2") || key.StartsWith("3") ||
                   key.StartsWith("4") || key.StartsWith("5") || key.StartsWith("6") || key.StartsWith("7") ||
                   key.StartsWith("8") || key.StartsWith("9");
        }

        private async void SwitchSongListContainer_OnClicked(object sender, EventArgs e)
        {
            // Toggles the panel based on its current visibility.
            OpenSongList(!SongListContainer.IsVisible);
        }

        private async void OpenSongList(bool open)
        {
            // Closing slides the panel left by its width minus the splitter's width over 150 ms
            // before hiding it; for example, a width of 300 and a splitter of 20 move it to -280.
            // Opening skips the animation and shows it immediately.
            if (!open)
                await SongListContainer.TranslateTo(-SongListContainer.Width + Splitter.Width, SongListContainer.TranslationY, 150,
                    Easing.SpringIn);
            SongListContainer.IsVisible = open;
            SwitchSongListContainer.Image = open ? "arrowleft.png" : "arrowright.png";
            // Once hidden, the translation is reset at once (0 ms) so the panel reappears at its
            // normal position the next time it opens.
            if (!SongListContainer.IsVisible)
                await SongListContainer.TranslateTo(0, 0, 0, Easing.SpringOut);
            // Set last, after any animation has finished, so IsCollapsed reflects the final
            // visibility.
            IsCollapsed = !SongListContainer.IsVisible;
        }
    }
}
