/*
 * A base page that places caller-supplied body, toolbar and footer views into named containers
 * from its XAML. It picks modal or regular wrappers from the BaseViewModel held in BindingContext.
 * Right after InitializeComponent the constructor casts BindingContext and subscribes to its
 * PropertyChanged, so a BaseViewModel must already be in place by then. Setting ContentContainer,
 * ToolBarContent or FooterContent runs a static callback that rebuilds the matching container. The
 * side menu slides in or out whenever the view model raises "MenuIcon". OnSizeAllocated adjusts
 * the outer margin on iOS phones and records the size it was given.
 */
using SongTextBook.Controls;
using System;
using System.ComponentModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace SongTextBook.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BaseView : ContentPage
    {
        /// <summary>
        /// Cached view model. The constructor sets it and AddToolBar reads it; OpenOrCloseMainMenu
        /// re-reads it.
        /// </summary>
        SongTextBook.ViewModels.BaseViewModel vm;
        /// <summary>
        /// Holds the last size passed to OnSizeAllocated. Declared here, it hides the inherited
        /// VisualElement.Height and Width when accessed through BaseView.
        /// </summary>
        public double Height { get; set; }
        public double Width { get; set; }



        public View ContentContainer
        {
            get => (View)GetValue(ContentContainerProperty);
            set => SetValue(ContentContainerProperty, value);
        }
        /// <summary>
        /// The callback acts only on non-null values, so setting null leaves the previous body in
        /// place. A modal page with ShowContentInScrollView gets a ScrollView with 5-unit side
        /// padding; every other case gets a plain ContentView.
        /// </summary>
        public static readonly BindableProperty ContentContainerProperty =
         BindableProperty.Create(nameof(ContentContainer), typeof(View), typeof(BaseView), null, BindingMode.OneWay,
           null, (bindable, value, newValue) => {
               var page = (BaseView)bindable;
               if (newValue != null)
               {
                   var view = (View)newValue;
                   var vm = (ViewModels.BaseViewModel)page.BindingContext;

                   if (vm.IsModal)
                   {
                       if (vm.ShowContentInScrollView)
                       {
                           var contentContainer = page.MainContentContainer;
                           var child = new ScrollView
                           {
                               HorizontalOptions = LayoutOptions.FillAndExpand,
                               VerticalOptions = LayoutOptions.FillAndExpand,
                               Padding = new Thickness(5, 0, 5, 0),
                               Content = view
                           };
                           contentContainer.Content = child;
                       }
                       else
                       {
                           page.MainContentContainer.Content = new ContentView() { Content = view };
                       }
                   }
                   else
                   {
                       page.MainContentContainer.Content = new ContentView() { Content = view };
                   }
               }
           });



        public View ToolBarContent
        {
            get => (View)GetValue(ToolBarContentProperty);
            set => SetValue(ToolBarContentProperty, value);
        }
        /// <summary>
        /// Validation is used for its side effect: the container is rebuilt before the value is
        /// stored, and true is always returned, so no value is rejected.
        /// </summary>
        public static readonly BindableProperty ToolBarContentProperty = BindableProperty.Create(nameof(ToolBarContent), typeof(View), typeof(BaseView), null, BindingMode.OneWay,
           validateValue: ValidateToolbar);


        public View FooterContent
        {
            get => (View)GetValue(FooterContentProperty);
            set => SetValue(FooterContentProperty, value);
        }
        public static readonly BindableProperty FooterContentProperty = BindableProperty.Create(nameof(FooterContent), typeof(View), typeof(BaseView), null, BindingMode.OneWay,
           validateValue: ValidateFooter);

        /// <summary>
        /// A null value keeps whatever toolbar is already present, such as the default one from
        /// AddToolBar.
        /// </summary>
        static bool ValidateToolbar(BindableObject bindable, object value)
        {
            var page = (BaseView)bindable;

            var view = (View)value;
            if (value != null)
            {
                if (((ViewModels.BaseViewModel)page.BindingContext).IsModal)
                {
                    page.ToolBarCtrlContainer.Content = new AppBaseViewToolBarModal() { ToolBarContent = view };
                }
                else
                {
                    page.ToolBarCtrlContainer.Content = new AppBaseViewToolBar() { ToolBarContent = view };
                }
            }
          
            return true;
        }


        /// <summary>
        /// A non-null footer shows FooterGrid and lets its row size to content. A null footer hides
        /// the grid and collapses the row to zero height, so the body gets the space.
        /// </summary>
        static bool ValidateFooter(BindableObject bindable, object value)
        {
            var page = (BaseView)bindable;

            var view = (View)value;
            if (value != null)
            {
                page.FooterGrid.IsVisible = true;
                page.FooterRow.Height = GridLength.Auto;
                page.FooterCtrlContainer.Content = new ContentView() { Content = view };
            }
            else
            {
                page.FooterGrid.IsVisible = false;
                page.FooterRow.Height = 0;
            }
            return true;
        }



        public BaseView()
        {
            InitializeComponent();
            // The page title follows the view model's TitleText.
            this.SetBinding(ContentPage.TitleProperty, new Binding("TitleText"));
            BackgroundColor = SongTextBook.Style.BaseBgColor;
            Padding = new Thickness(0, 0, 0, 0);

            // Android gets no top margin and other platforms get 20. On iOS phones OnSizeAllocated
            // later replaces this value.
            if (Device.RuntimePlatform == Device.Android)
            {
                BaseContanier.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                BaseContanier.Margin = new Thickness(0, 20, 0, 0);
            }


            vm = (ViewModels.BaseViewModel)this.BindingContext;
            vm.PropertyChanged += Vm_PropertyChanged;

            // A negative left margin equal to the menu's width puts it just off the left edge. For
            // example, WidthRequest 250 gives a margin of -250.
            AppMainMenu.Margin = new Thickness(-AppMainMenu.WidthRequest, 0, 0, 0);
            AppMainMenu.IsVisible = vm.IsMainMenuOpen;

            // Fills the toolbar slot with an empty toolbar, so it has one even if ToolBarContent
            // is never set.
            AddToolBar();
        }

        void AddToolBar()
        {
            if (vm.IsModal)
            {
                ToolBarCtrlContainer.Content = new AppBaseViewToolBarModal();
            }
            else
            {
                ToolBarCtrlContainer.Content = new AppBaseViewToolBar();
            }
        }
        protected override void OnSizeAllocated(double width, double height)
        {
            // Sizes of -1 are skipped entirely: nothing is stored and the base method is not
            // called.
            if(width == -1 || height == -1)
            {
                return;
            }

            // MainDisplayInfo reports pixels. In portrait, a display of 828 by 1792 or any height
            // of at least 2436 sets the flag; landscape checks the same numbers with width and
            // height swapped. For example, a 1125 by 2436 portrait display sets it.
            if (DeviceInfo.Platform == DevicePlatform.iOS && DeviceInfo.Idiom == DeviceIdiom.Phone)
            {
                bool isiPhoneX = false;

                var mainDisplayInfo = DeviceDisplay.MainDisplayInfo;
                if (mainDisplayInfo.Orientation == DisplayOrientation.Portrait)
                {
                    if (mainDisplayInfo.Height == 1792 && mainDisplayInfo.Width == 828)
                    {
                        isiPhoneX = true;
                    }
                    else if (mainDisplayInfo.Height >= 2436)
                    {
                        isiPhoneX = true;
                    }
                }
                else
                {
                    if (mainDisplayInfo.Width == 1792 && mainDisplayInfo.Height == 828)
                    {
                        isiPhoneX = true;
                    }
                    else if (mainDisplayInfo.Width >= 2436)
                    {
                        isiPhoneX = true;
                    }
                }

                if (isiPhoneX)
                {
                    // Landscape here means the allocated width is greater than the height, not the
                    // display's reported orientation. With the flag set, landscape gets 35 on each
                    // side and 20 at the bottom.
                    if (width > height)
                    {
                        //LandScape
                        BaseContanier.Margin = new Thickness(35, 0, 35, 20);
                    }
                    else
                    {
                        //Portrait
                        BaseContanier.Margin = new Thickness(0, 35, 0, 20);
                    }
                }
                else
                {
                    // Without the flag the margins match the constructor's non-Android values:
                    // none in landscape, 20 on top in portrait.
                    if (width > height)
                    {
                        //LandScape
                        BaseContanier.Margin = new Thickness(0, 0, 0, 0);
                    }
                    else
                    {
                        //Portrait
                        BaseContanier.Margin = new Thickness(0, 20, 0, 0);
                    }
                }
            }

            this.Width = width;
            this.Height = height;
            
            base.OnSizeAllocated(width, height);
        }

        private void Vm_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only "MenuIcon" toggles the menu, and the direction comes from IsMainMenuOpen, so
            // the view model must update IsMainMenuOpen before it raises "MenuIcon".
            if (e.PropertyName == "MenuIcon")
            {
                OpenOrCloseMainMenu();
            }
        }

        async void OpenOrCloseMainMenu()
        {
            // Re-reads BindingContext so the toggle uses the current view model.
            vm = (ViewModels.BaseViewModel)BindingContext;
            if (vm.IsMainMenuOpen)
            {
                // The fades are not awaited, so they run alongside the menu's slide.
                ToolBarContent.FadeTo(0.3, 100);
                MainContentContainer.FadeTo(0.3, 100);
                FooterCtrlContainer.FadeTo(0.3, 100);

                ToolBarContent.IsEnabled = false;
                // The footer is optional, so it is null-checked before being disabled.
                if (FooterContent != null)
                    FooterContent.IsEnabled = false;

                AppMainMenu.IsVisible = true;
                // The margin is reset to zero before the translation, so the menu slides from its
                // hidden offset into view.
                AppMainMenu.Margin = new Thickness(0, 0, 0, 0);

                await AppMainMenu.TranslateTo(0, 0, 200, Easing.CubicInOut);
            }
            else
            {
                // The slide-out is awaited first so the menu stays visible while it moves. Only
                // then are its margin restored, the menu hidden and the page content faded back
                // in.
                await AppMainMenu.TranslateTo(-AppMainMenu.WidthRequest, 0, 200, Easing.CubicInOut);
                AppMainMenu.Margin = new Thickness(-AppMainMenu.WidthRequest, 0, 0, 0);

                AppMainMenu.IsVisible = false;
                ToolBarContent.FadeTo(1, 200);
                MainContentContainer.FadeTo(1, 200);
                FooterCtrlContainer.FadeTo(1, 200);


                ToolBarContent.IsEnabled = true;
                if (FooterContent != null)
                    FooterContent.IsEnabled = true;
            }

        }
    }
}
