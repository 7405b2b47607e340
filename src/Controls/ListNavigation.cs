/*
 * Builds a vertical jump bar of index buttons for a grouped SongListView, with one button per
 * group initial and all digit-led groups sharing a single "#" button. Changes to SongList or
 * IsListVisible call CreateNavigation, which reads the list's groups, replaces this view's Content
 * with a new button stack and sets visibility. Each button's command scrolls the shared SongList
 * to the first song of the group it was built from.
 */
using System;
using System.Linq;
using SongTextBook.Model;
using SongTextBook.Helpers;

using Xamarin.Forms;

namespace SongTextBook.Controls
{
    public class ListNavigation : ScrollView
    {
        /// <summary>
        /// Two-way binding; setting it triggers a rebuild through OnValueChanged.
        /// </summary>
        public static readonly BindableProperty SongListProperty = BindableProperty.Create("SongList", typeof(SongListView), typeof(ListNavigation), null, BindingMode.TwoWay, validateValue: null, propertyChanged: OnValueChanged, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        /// <summary>
        /// This also triggers a rebuild, and that rebuild is what copies the value to IsVisible.
        /// </summary>
        public static readonly BindableProperty IsListVisibleProperty = BindableProperty.Create("IsListVisible", typeof(bool), typeof(ListNavigation), false, BindingMode.TwoWay, validateValue: null, propertyChanged: OnValueChanged, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public static readonly BindableProperty IsGroupingProperty = BindableProperty.Create("IsGrouping", typeof(bool), typeof(ListNavigation), false, BindingMode.OneWay, validateValue: null, propertyChanged: null, propertyChanging: null, coerceValue: null, defaultValueCreator: null);

        public SongListView SongList
        {
            get => (SongListView)GetValue(SongListProperty); set
            {
                SetValue(SongListProperty, value);
            }
        }
        public bool IsListVisible { get => (bool)GetValue(IsListVisibleProperty); set => SetValue(IsListVisibleProperty, value); }
        public bool IsGrouping { get => (bool)GetValue(IsGroupingProperty); set => SetValue(IsGroupingProperty, value); }

        /// <summary>
        /// Rebuilds the bar whenever SongList or IsListVisible changes, after the new value is
        /// stored, so the rebuild sees it.
        /// </summary>
        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ((ListNavigation)bindable).CreateNavigation();
        }

        void CreateNavigation()
        {
            // Records whether the "#" button has been added, so only the first digit-led group in
            // source order gets one.
            bool isNumerical = false;
            // With no list or no items the method returns before touching Content, so any earlier
            // bar stays as it was.
            if (SongList?.ItemsSource == null) return;
            var mainStack = new StackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            // IsGrouping has no change callback, so changing it alone does not rebuild the bar.
            if (!IsGrouping) return;
            // Cast requires every item to be a Grouping<string, Song>; any other item type raises
            // InvalidCastException during enumeration.
            foreach (Grouping<string, Song> nav in SongList.ItemsSource.Cast<Grouping<string, Song>>())
            {
                // Groups with a null or empty key get no button.
                if (!string.IsNullOrEmpty(nav.Key))
                {
                    if (IsKeyNumber(nav.Key))
                    {
                        if (!isNumerical)
                        {
                            mainStack.Children.Add(
                                new Button
                                {
                                    Text = "#",
                                    HeightRequest = 30,
                                    Command = new Command(() =>
                                    {
                                        // nav is the foreach variable, captured fresh on each
                                        // iteration, so each command scrolls to its own group's
                                        // first song.
                                        var x = nav[0];
                                        SongList.ScrollTo(x, ScrollToPosition.Start, true);
                                    })

                                }
                                );
                            isNumerical = true;
                        }
                    }
                    else
                    {
                        // The button text is only the key's first character, so keys "A" and "Ab"
                        // each produce an "A" button.
                        mainStack.Children.Add(
                            new Button
                            {
                                Text = nav.Key[0].ToString(),
                                HeightRequest = 30,
                                Command = new Command(() =>
                                {
                                    var x = nav[0];
                                    SongList.ScrollTo(x, ScrollToPosition.Start, false);
                                })
                            }
                            );
                    }
                }
            }
            // The stack is wrapped in an inner ScrollView that replaces the whole previous
            // Content.
            this.Content = new ScrollView { Content = mainStack, Orientation = ScrollOrientation.Vertical };
            this.IsVisible = IsListVisible;
        }

        /// <summary>
        /// Returns true only when the key begins with an ASCII digit: "3 Songs" counts as numeric,
        /// but "A3" does not. Callers pass only non-empty keys.
        /// </summary>
        bool IsKeyNumber(string key)
        {
            return key.StartsWith("0") || key.StartsWith("1") || key.StartsWith("2") || key.StartsWith("3") || key.StartsWith("4") || key.StartsWith("5") ||
                key.StartsWith("6") || key.StartsWith("7") || key.StartsWith("8") || key.StartsWith("9");
        }
    }
}
