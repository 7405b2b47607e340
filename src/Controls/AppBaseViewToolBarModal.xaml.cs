/*
 * A content view that hosts caller-supplied toolbar content. Assigning ToolBarContent makes the
 * toolbar splitter and container visible and places the view inside the container.
 */
using SongTextBook.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AppBaseViewToolBarModal : ContentView
    {
        

        public AppBaseViewToolBarModal()
        {
            InitializeComponent();
        }


       
        /// <summary>
        /// ValidateToolbar is passed as the validation callback, so the toolbar is shown during
        /// validation, before the value is stored.
        /// </summary>
        public static readonly BindableProperty ToolBarContentProperty = BindableProperty.Create(nameof(ToolBarContent), typeof(View), typeof(AppBaseViewToolBarModal),null,BindingMode.OneWay,ValidateToolbar);


       

        public View ToolBarContent
        {
            get => (View)GetValue(ToolBarContentProperty);
            set => SetValue(ToolBarContentProperty, value);
        }

        private static bool ValidateToolbar(BindableObject bindable, object value)
        {
            var contentView = (AppBaseViewToolBarModal)bindable;

            var view = (View)value;

            // A null value leaves the controls as they are, so earlier content stays visible.
            if (value != null)
            {
                contentView.ToolBarTopSpliter.IsVisible = true;
                contentView.ToolBarContainer.IsVisible = true;
                contentView.ToolBarContainer.Content = view;
            }

            // Always returns true, so no value is rejected.
            return true;
        }
    }
}
