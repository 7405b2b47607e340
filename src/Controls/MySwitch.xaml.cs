/*
 * Wraps a switch, a label and a splitter in one view whose bindable properties push their values
 * onto those child controls through property-changed callbacks. The toggle state flows both ways:
 * setting IsToggled moves the inner switch, and the switch's Toggled handler writes its state back
 * to IsToggled so two-way bindings see user taps.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MySwitch : ContentView
	{
		public static readonly BindableProperty IsSplitterVisibleProperty = BindableProperty.Create(nameof(IsSplitterVisible), typeof(bool), typeof(MySwitch),false,BindingMode.OneWay, null, (bindable, value, newValue) => ((MySwitch)bindable).SpliterCtrl.IsVisible = ((bool)newValue));
		
		public static readonly BindableProperty LabelTextColorProperty= BindableProperty.Create(nameof(LabelTextColor), typeof(Color), typeof(MySwitch), SongTextBook.Style.AppFontColor, BindingMode.OneWay, null, (bindable, value, newValue) => ((MySwitch)bindable).LabelCtrl.TextColor = (Color)newValue);
		
		public static readonly BindableProperty LabelTextProperty = BindableProperty.Create(nameof(LabelText), typeof(string), typeof(MySwitch),"", BindingMode.TwoWay, null, (bindable, value, newValue) =>
		{
			MySwitch sw = (MySwitch) bindable;
			
			// Null or empty text is ignored, so the label keeps whatever it showed before;
			// non-empty text also sets a smaller font on Android (10) than elsewhere (12).
			if (newValue!=null && !string.IsNullOrEmpty(newValue.ToString()))
			{
				sw.LabelCtrl.Text = (string) newValue;
				sw.LabelCtrl.FontSize = Device.RuntimePlatform == Device.Android ? 10 : 12;
			}
		});
		
		public static readonly BindableProperty LabelTextMarginProperty = BindableProperty.Create(nameof(LabelTextMargin), typeof(Thickness), typeof(MySwitch),new Thickness(0), BindingMode.TwoWay, null, (bindable, value, newValue) =>
		{
			MySwitch sw = (MySwitch) bindable;
			
			if (newValue!=null)
				sw.LabelCtrl.Margin = (Thickness) newValue;
			else
				sw.LabelCtrl.Margin = new Thickness(0);
		});
		
		public static readonly BindableProperty IsToggledProperty = BindableProperty.Create(nameof(IsToggled), typeof(bool), typeof(MySwitch),true,BindingMode.TwoWay, null, (bindable, value, newValue) => ((MySwitch)bindable).SwitchCtrl.IsToggled = ((bool)newValue));

		public bool IsSplitterVisible
		{
			get => (bool) GetValue(IsSplitterVisibleProperty);
			set => SetValue(IsSplitterVisibleProperty, value);
		}
		
		public Color LabelTextColor
		{
			get => (Color) GetValue(LabelTextColorProperty);
			set => SetValue(LabelTextColorProperty, value);
		}

		public string LabelText
		{
			get => (string) GetValue(LabelTextProperty);
			set => SetValue(LabelTextProperty, value);
		}
		
		public Thickness LabelTextMargin
		{
			get => (Thickness) GetValue(LabelTextMarginProperty);
			set => SetValue(LabelTextMarginProperty, value);
		}

		public bool IsToggled
		{
			get => (bool) GetValue(IsToggledProperty);
			set => SetValue(IsToggledProperty, value);
		}
		
		public MySwitch ()
		{
			InitializeComponent ();

			// Property-changed callbacks do not run for default values, so the splitter's hidden
			// state and the label colour are applied here directly.
			SpliterCtrl.IsVisible = false;

			LabelCtrl.TextColor = SongTextBook.Style.AppFontColor;
		}
		
		/// <summary>
		/// Writing IsToggled here runs its callback only when the value differs, and that callback
		/// sets the inner switch to the state it already has, so no further Toggled loop follows.
		/// </summary>
		private void SwitchCtrl_OnToggled(object sender, ToggledEventArgs e)
		{
			IsToggled = SwitchCtrl.IsToggled;
		}
	}
}
