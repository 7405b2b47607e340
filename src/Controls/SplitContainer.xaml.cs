/*
 * Hosts two views in a split layout with a thin divider between them and gives each half of the
 * allocated width. Views assigned to LeftContainer and RightContainer are placed into the
 * LeftContent and RightContent hosts by their property-changed callbacks. On each size allocation
 * the layout orientation is chosen by device idiom and, on phones, by aspect ratio. The size is
 * then recorded in Width and Height for comparison on the next call.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace SongTextBook.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SplitContainer : ContentView
    {
        /// <summary>
        /// Last size handled by OnSizeAllocated; these hide the inherited VisualElement Width and
        /// Height, so reads through this type return the stored values.
        /// </summary>
        public double Height { get; set; }
        public double Width { get; set; }
        public static readonly BindableProperty MinLeftContentWidthProperty = BindableProperty.Create(nameof(MinLeftContentWidth), typeof(int), typeof(SplitContainer), default(int), BindingMode.TwoWay);
        public int MinLeftContentWidth { get { return (int)base.GetValue(MinLeftContentWidthProperty); } set { base.SetValue(MinLeftContentWidthProperty, value); } }

        public SplitContainer ()
		{
			InitializeComponent ();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            // Xamarin.Forms reports -1 before a real size is known, so layout is skipped until
            // then.
            if (width == -1 || height == -1) return;
            base.OnSizeAllocated(width, height);

            // Integer halves of the truncated width: 801.6 becomes 801, giving left 400 and right
            // 401.
            int leftContentWidth = (int)width / 2;
            int rightContentWidth = (int)width - leftContentWidth;
            
            if (Device.Idiom == TargetIdiom.Phone)
            {
                // Orientation is only reconsidered when the size differs from the last one
                // recorded, e.g. rotating from 400x800 to 800x400 switches to side by side.
                if (width != Width || height != Height)
                {
                    if (width > height)
                    {
                        SpltContainer.Orientation = StackOrientation.Horizontal;
                        ContainerSpliter.WidthRequest = 2;
                    }
                    else
                    {
                        ContainerSpliter.HeightRequest = 2;
                        SpltContainer.Orientation = StackOrientation.Vertical;
                    }
                }

            }
            else
            {
                // Non-phone idioms are always side by side, reapplied on every allocation.
                ContainerSpliter.WidthRequest = 2;
                MainConatainer.Orientation = StackOrientation.Vertical;
                SpltContainer.Orientation = StackOrientation.Horizontal;
            }
            


            LeftContent.WidthRequest = leftContentWidth;
            RightContent.WidthRequest = rightContentWidth;

            // Stored last so the next call compares against this allocation.
            Width = width;
            Height = height;

        }



        public View RightContainer
        {
            get { return (View)GetValue(RightContainerProperty); }
            set { SetValue(RightContainerProperty, value); }
        }

        public static readonly BindableProperty RightContainerProperty = BindableProperty.Create(
            propertyName: "RightContainer",
            returnType: typeof(View),
            declaringType: typeof(SplitContainer),
            defaultValue: default(View),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var splitContainer = (SplitContainer)bindable;
                // A null value leaves the host's previous content in place.
                if (newValue != null)
                {
                    splitContainer.RightContent.Content=((View)newValue);
                }
            }
        );

        public View LeftContainer
        {
            get { return (View)GetValue(LeftContainerProperty); }
            set { SetValue(LeftContainerProperty, value); }
        }

        public static readonly BindableProperty LeftContainerProperty = BindableProperty.Create(
            propertyName: "LeftContainer",
            returnType: typeof(View),
            declaringType: typeof(SplitContainer),
            defaultValue: default(View),
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: (bindable, value, newValue) =>
            {
                var splitContainer = (SplitContainer)bindable;
                // A null value leaves the host's previous content in place.
                if (newValue != null)
                {
                    splitContainer.LeftContent.Content = ((View)newValue);
                }
            }
        );
    }
}
