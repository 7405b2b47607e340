/*
 * Hosts navigator, filter and list content views and builds a jump index from a grouped song list.
 * Setting either bool bindable property runs CreateNavigation through its validateValue callback.
 * That method reads the SongListView held in the list container, takes one entry per group
 * initial, folds digit-led keys into "#", and binds the result to NavList. Picking an entry
 * scrolls the list to that group's first song and sets SelectedNaviClicked, which runs
 * CreateNavigation again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SongTextBook.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ItemListView : StackLayout
    {
        /// <summary>
        /// validateValue serves as a change hook: CreateNavigation runs before the value is stored.
        /// </summary>
        public static readonly BindableProperty IsSongListLoadedProperty = BindableProperty.Create(nameof(IsSongListLoaded), typeof(bool), typeof(ItemListView), false, validateValue: ValidateValue);

        /// <summary>
        /// Default width is 30; each change copies the new int into MainGrid.WidthRequest.
        /// </summary>
        public static readonly BindableProperty MainWidthValueProperty = BindableProperty.Create(nameof(MainWidthValue), typeof(int), typeof(ItemListView), 30, propertyChanged: (bindable, oldValue, newValue) => MainWidthValue(bindable, (int)newValue));

        public static readonly BindableProperty SelectedNaviClickedProperty = BindableProperty.Create(nameof(SelectedNaviClicked), typeof(bool), typeof(ItemListView), false, validateValue: ValidateValue);

        private static bool ValidateValue(BindableObject bindable, object value)
        {
            (bindable as ItemListView).CreateNavigation();

            // Every value is accepted; the navigation rebuild above is the only effect.
            return true;
        }

        private static void MainWidthValue(BindableObject bindable, int value)
        {
            (bindable as ItemListView).MainGrid.WidthRequest = value;
        }

        public bool IsSongListLoaded
        {
            get => (bool)GetValue(IsSongListLoadedProperty);
            set { SetValue(IsSongListLoadedProperty, value); }
        }

        public View SongListNavigatorContent
        {
            get => NavigatorContentView.Content;
            set { NavigatorContentView.Content = value; }
        }

        public View SongListFilterContent
        {
            get => FilterContentView.Content;
            set { FilterContentView.Content = value; }
        }

        public View SongListContainerContent
        {
            get => ListContentView.Content;
            set { ListContentView.Content = value; }
        }

        public Color ListBackgroundColor
        {
            get => ListContentView.BackgroundColor;
            set { ListContentView.BackgroundColor = value; }
        }
        public Color FilterListBackgroundColor
        {
            get => FilterContentView.BackgroundColor;
            set { FilterContentView.BackgroundColor = value; }
        }

        public bool SelectedNaviClicked
        {
            get => (bool)GetValue(SelectedNaviClickedProperty);
            set { SetValue(SelectedNaviClickedProperty, value); }
        }

        public ItemListView()
        {
            InitializeComponent();
            // The separator stays hidden until CreateNavigation finds a visible song list.
            NavSpliter.IsVisible = false;
        }

        private void CreateNavigation()
        {
            bool isSetNumberNaviButton = false;

            // Expects a StackLayout whose child at index 1 is a SongListView; any other content
            // type ends in null and the early return below.
            var songList = (SongListContainerContent as StackLayout)?.Children[1] as SongListView;

            if (songList?.ItemsSource == null)
            {
                return;
            }

            Dictionary<string, Song> groupHeaderItems = new Dictionary<string, Song>();

            // ItemsSource must contain Grouping<string, Song> elements; LINQ Cast throws on any
            // other element type.
            foreach (var groupHeader in songList.ItemsSource.Cast<Helpers.Grouping<string, Song>>())
            {
                if (!string.IsNullOrEmpty(groupHeader.Key))
                {
                    // Keys "1990s" and "2Pac" give one "#" entry, which points at the first song
                    // of the first digit group.
                    if (IsKeyNumber(groupHeader.Key))
                    {
                        if (!isSetNumberNaviButton)
                        {
                            groupHeaderItems.Add("#", groupHeader[0]);
                            isSetNumberNaviButton = true;
                        }
                    }
                    else
                    {
                        // Dictionary.Add throws on a repeated key, so non-digit groups must have
                        // distinct first characters; each group also needs at least one song for
                        // index 0.
                        groupHeaderItems.Add(groupHeader.Key[0].ToString(), groupHeader[0]);
                    }
                }
            }

            NavList.ItemsSource = groupHeaderItems;

            // The index and its separator follow the song list's visibility.
            NavSpliter.IsVisible = NavigatorContentView.IsVisible = songList.IsVisible;
        }

        private bool IsKeyNumber(string key)
        {
            // Only ASCII digits count here; any other first character gets its own entry.
            return key.StartsWith("0") || key.StartsWith("1") || key.StartsWith("2") ||
                   key.StartsWith("3") || key.StartsWith("4") || key.StartsWith("5") ||
                   key.StartsWith("6") || key.StartsWith("7") || key.StartsWith("8") ||
                   key.StartsWith("9");
        }

        /// <summary>
        /// The selected item is a KeyValuePair from the dictionary bound in CreateNavigation;
        /// ScrollToPosition.Start puts that group's first song at the top.
        /// </summary>
        private void NavList_OnItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ((SongListContainerContent as StackLayout)?.Children[1] as SongListView).ScrollTo(((KeyValuePair<string, Song>)e.SelectedItem).Value, ScrollToPosition.Start, true);
            // This setter also triggers CreateNavigation through validation.
            SelectedNaviClicked = true;
        }
    }
}
