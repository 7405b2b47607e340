/*
 * Hosts a caller-supplied view as toolbar content: setting ToolBarContent runs the property's
 * validation callback, which puts the view into the XAML-defined ToolBarContainer and makes it
 * visible.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppBaseViewToolBar : ContentView
    {
        public readonly static BindableProperty ToolBarContentProperty =
           BindableProperty.Create(nameof(ToolBarContent), typeof(View),
               typeof(AppBaseViewToolBar), default(View), BindingMode.OneWay, ValidateToolbar);
        /// <summary>
        /// Gets or sets the toolbar content.
        /// </summary>
        /// <value>The toolbar content.</value>
        public View ToolBarContent
        {
            get { return (View)GetValue(ToolBarContentProperty); }
            set { SetValue(ToolBarContentProperty, value); }
        }


        /// <summary>
        /// Registered as the validate callback, so it runs before the value is stored; it always
        /// returns true and never rejects a value. A null value leaves the container's visibility
        /// and earlier content as they were.
        /// </summary>
        private static bool ValidateToolbar(BindableObject bindable, object value)
        {
            AppBaseViewToolBar baseViewToolBar = (AppBaseViewToolBar)bindable;

            View newToolbarContent = (View)value;

            if (value != null)
            {
                baseViewToolBar.ToolBarContainer.IsVisible = true;
                baseViewToolBar.ToolBarContainer.BackgroundColor = Color.Transparent;
                baseViewToolBar.ToolBarContainer.Content = newToolbarContent;

            }

            return true;
        }

        public AppBaseViewToolBar()
        {
            // Creates ToolBarContainer from the XAML, which ValidateToolbar dereferences when
            // ToolBarContent is set.
            InitializeComponent();
            

           
        }
    }
}
