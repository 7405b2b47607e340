/*
 * A content view that hosts up to three caller-supplied views (left, right and sub) plus a label
 * and a splitter, each driven by a bindable property. Each property-changed callback pushes the
 * new value straight into the matching element created by InitializeComponent (SpliterCtrl,
 * CtrlContainerLeft, CtrlContainerRight, CtrlContainerSub, LabelCtrl). Those elements therefore
 * mirror the properties, but only after a change. The constructor must build the XAML tree before
 * any callback runs, and it hides the splitter itself.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MyCtrlContainer : ContentView
    {

        #region Bindable Property
        /// <summary>
        /// The callback copies the new value to SpliterCtrl.IsVisible. Bindable properties raise
        /// propertyChanged only when the value actually changes, so the default of false never
        /// reaches the splitter. The constructor hides it explicitly for that reason.
        /// </summary>
        public static readonly BindableProperty IsSplitterVisibleProperty =
            BindableProperty.Create(nameof(IsSplitterVisible), typeof(bool), typeof(MyCtrlContainer), false,
                BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
                {
                    MyCtrlContainer control = bindable as MyCtrlContainer;
                    control.SpliterCtrl.IsVisible = (bool)newValue;
                }
            );

        public bool IsSplitterVisible
        {
            get => (bool)GetValue(IsSplitterVisibleProperty);
            set => SetValue(IsSplitterVisibleProperty, value);
        }


        /// <summary>
        /// A non-null view becomes the content of CtrlContainerRight. The container copies the
        /// view's IsVisible once, at assignment, and does not track later changes to it. Null only
        /// hides the container and leaves the previous content in place. For example, assigning a
        /// button and then null keeps the button as content inside a hidden container.
        /// </summary>
        public static readonly BindableProperty ControlContainerRightProperty =
          BindableProperty.Create(nameof(ControlContainerRight), typeof(View), typeof(MyCtrlContainer), null,
              BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
              {
                  MyCtrlContainer control = bindable as MyCtrlContainer;
                  if (newValue != null)
                  {
                      View view = (View)newValue;
                      control.CtrlContainerRight.Content = view;
                      control.CtrlContainerRight.IsVisible = view.IsVisible;
                  }
                  else
                      control.CtrlContainerRight.IsVisible = false;
              }
          );

        public View ControlContainerRight
        {
            get => (View)GetValue(ControlContainerRightProperty);
            set => SetValue(ControlContainerRightProperty, value);
        }

        /// <summary>
        /// Follows the same rules as ControlContainerRight, applied to CtrlContainerLeft: a view is
        /// shown with its own visibility at assignment time, and null only hides the container.
        /// </summary>
        public static readonly BindableProperty ControlContainerLeftProperty =
          BindableProperty.Create(nameof(ControlContainerLeft), typeof(View), typeof(MyCtrlContainer), default(View),
              BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
              {
                  MyCtrlContainer control = bindable as MyCtrlContainer;
                  if (newValue != null)
                  {
                      View view = (View)newValue;
                      control.CtrlContainerLeft.Content = view;
                      control.CtrlContainerLeft.IsVisible = view.IsVisible;
                  }
                  else
                      control.CtrlContainerLeft.IsVisible = false;
              }
          );

        public View ControlContainerLeft
        {
            get => (View)GetValue(ControlContainerLeftProperty);
            set => SetValue(ControlContainerLeftProperty, value);
        }

        /// <summary>
        /// Follows the same rules again for CtrlContainerSub. Visibility is copied once from the
        /// assigned view, and null hides the container without clearing its content.
        /// </summary>
        public static readonly BindableProperty ControlContainerSubProperty =
         BindableProperty.Create(nameof(ControlContainerSub), typeof(View), typeof(MyCtrlContainer), default(View),
             BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
             {
                 MyCtrlContainer control = bindable as MyCtrlContainer;
                 if (newValue != null)
                 {
                     View view = (View)newValue;
                     control.CtrlContainerSub.Content = view;

                     control.CtrlContainerSub.IsVisible = view.IsVisible;
                 }
                 else
                     control.CtrlContainerSub.IsVisible = false;

             }
         );

        public View ControlContainerSub
        {
            get => (View)GetValue(ControlContainerSubProperty);
            set => SetValue(ControlContainerSubProperty, value);
        }

        /// <summary>
        /// The default comes from SongTextBook.Style.AppFontColor. Only a changed value is copied
        /// to LabelCtrl.TextColor.
        /// </summary>
        public static readonly BindableProperty LabelTextColorProperty =
        BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(MyCtrlContainer), SongTextBook.Style.AppFontColor,
            BindingMode.TwoWay, propertyChanged: (bindable, value, newValue) =>
            {
                MyCtrlContainer Container = bindable as MyCtrlContainer;
                Container.LabelCtrl.TextColor = (Color)newValue;
            });

        public Color LabelTextColor
        {
            get => (Color)GetValue(LabelTextColorProperty);
            set => SetValue(LabelTextColorProperty, value);
        }

        /// <summary>
        /// Null or empty text is ignored, so the label keeps whatever it showed before; assigning
        /// an empty string cannot clear it. A non-empty string also sets the font size: 10 on
        /// Android and 12 on other platforms. The size is applied only alongside text.
        /// </summary>
        public static readonly BindableProperty LabelTextProperty =
         BindableProperty.Create(nameof(LabelText), typeof(string), typeof(MyCtrlContainer), string.Empty,
             BindingMode.OneWay, propertyChanged: (bindable, value, newValue) =>
             {
                 MyCtrlContainer Container = bindable as MyCtrlContainer;

                 if (newValue != null && !String.IsNullOrEmpty(newValue.ToString()))
                 {
                     Container.LabelCtrl.Text = (string)newValue;
                     Container.LabelCtrl.FontSize = Device.RuntimePlatform == Device.Android ? 10 : 12;
                 }
             });

        public string LabelText
        {
            get => (string)GetValue(LabelTextProperty);
            set => SetValue(LabelTextProperty, value);
        }

        /// <summary>
        /// The callback copies the new margin to LabelCtrl, with a zero margin as the fallback when
        /// the value is null.
        /// </summary>
        public static readonly BindableProperty LabelTextMarginProperty =
          BindableProperty.Create(nameof(LabelTextMargin), typeof(Thickness), typeof(MyCtrlContainer), new Thickness(0), BindingMode.OneWay, propertyChanged: (bindable, value, newValue) =>
             {
                 MyCtrlContainer Container = bindable as MyCtrlContainer;

                 if (newValue != null)
                     Container.LabelCtrl.Margin = (Thickness)newValue;
                 else
                     Container.LabelCtrl.Margin = new Thickness(0);
             });

        public Thickness LabelTextMargin
        {
            get => (Thickness)GetValue(LabelTextMarginProperty);
            set => SetValue(LabelTextMarginProperty, value);
        }
        #endregion

        /// <summary>
        /// InitializeComponent has to come first because it creates SpliterCtrl and the other
        /// elements that every callback writes to.
        /// </summary>
        public MyCtrlContainer()
        {
            InitializeComponent();
            // Hides the splitter, because the false default of IsSplitterVisible never triggers
            // its callback.
            SpliterCtrl.IsVisible = false;
        }

    }
}
