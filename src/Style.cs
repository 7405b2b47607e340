/*
 * Holds the app's shared look as static read-only values: colors, paddings, button border sizes,
 * font sizes and image file names. All are set once, when the class is first used, and nothing
 * here changes them afterwards. Most colors are parsed from hex strings with Color.FromHex, while
 * the text colors use Color.FromRgba so that their opacity can be set.
 */
using Xamarin.Forms;

namespace SongTextBook
{

    public class Style
    {
        /// <summary>
        /// The platform is checked only once, when the class is initialized. Thickness takes left,
        /// top, right, bottom, so Android gets 5 on every side and other platforms get 10 on the
        /// left and 5 elsewhere.
        /// </summary>
        static public readonly Thickness CellContentPadding = Device.RuntimePlatform == Device.Android ? new Thickness(5) : new Thickness(10, 5, 5, 5);

        static public readonly Color BaseBgColor = Color.FromHex("#275D7F");
        static public readonly Color AppBackgroundColor = Color.FromHex("#292e33");

        static public readonly Color BarBackGroundColor = Color.FromHex("#282e33"); 
        static public readonly Color SubBarBackGroundColor = Color.FromHex("#373e44"); 

        static public readonly Color SpliterColor = Color.FromHex("#4fbbff");

        static public readonly Color AppFontColor = Color.FromHex("#4fbbff");

        static public readonly Color SongTextColor = Color.White;
        static public readonly Color SongChordColor = Color.FromHex("#4fbbff");
        /// <summary>
        /// This string holds the same value as SongChordColor but is stored separately, so changing
        /// one does not update the other.
        /// </summary>
        static public readonly string SongChordColorHex = "#4fbbff";
        static public readonly Color SongTextViewerBgColor = Color.Black;

        static public readonly Color MainBgColor1 = Color.FromHex("#191919");
        static public readonly Color MainBgColor2 = Color.Black;

        static public readonly Color ButtonTextColor = Color.FromHex("#4fbbff");
        static public readonly Color ButtonBackGroundColor = Color.FromHex("#6b747a");
        static public readonly Color SelectionButtonBGColor = Color.FromHex("#48545f");
        static public readonly Color SelectionButtonSelectBGColor = Color.FromHex("#4fbbff");
        static public readonly Color InfoPopupBackGroundColor = Color.FromHex("#7f888e");

        static public readonly Color ButtonBorderColor = Color.FromHex("#647582");
        static public readonly int ButtonBorderRadius = 5;
        static public readonly int ButtonBorderWidth = 1;


        /// <summary>
        /// FromRgba components run from 0 to 1, and the fourth is alpha. Dark text is black at 87%,
        /// 54% or 38% opacity.
        /// </summary>
        static public readonly Color MainDarkTextColor = Color.FromRgba(0.0, 0.0, 0.0, .87);
        static public readonly Color SecondaryDarkTextColor = Color.FromRgba(0.0, 0.0, 0.0, .54);
        static public readonly Color DisabledDarkTextColor = Color.FromRgba(0.0, 0.0, 0.0, .38);
        static public readonly Color LineColor = Color.FromHex("#4fbbff");
        /// <summary>
        /// These are the white counterparts at 100%, 70% and 50% opacity, and light lines use white
        /// at 12%.
        /// </summary>
        static public readonly Color MainLightTextColor = Color.FromRgba(1.0, 1.0, 1.0, 1.0);
        static public readonly Color SecondaryLightTextColor = Color.FromRgba(1.0, 1.0, 1.0, .70);
        static public readonly Color DisabledLightTextColor = Color.FromRgba(1.0, 1.0, 1.0, .50);
        static public readonly Color LineLightColor = Color.FromRgba(1.0, 1.0, 1.0, .12);

        static public readonly Color MainMenuBackGround = Color.FromHex("#212121");

        static public readonly Color MyEntryBackGroundColor = Color.FromHex("#48545f");
        static public readonly Color MyEntryBorderColor = Color.FromHex("#5b5b5b");

        /// <summary>
        /// These are bare file names, not paths.
        /// </summary>
        static public readonly string SelectedImg = "selected.png";
        static public readonly string SelecteddisabledImg = "selecteddisabled.png";
        static public readonly string UnSelectedImg = "unselected.png";
        static public readonly string UnSelecteddisabledImg = "unselecteddisabled.png";

        static public readonly int TextFontsize = 20;
        static public readonly int ChordFontsize = 20;
        static public readonly int TextLineSpacing = 0;
        static public readonly int ChordSpacing = 0;

        /// <summary>
        /// The right inset is 15 here, against 5 on every side for header cells.
        /// </summary>
        static public readonly Thickness SelectableCellContentPadding = new Thickness(5, 5, 15, 5);
        static public readonly Thickness HeaderCellContentPadding = new Thickness(5, 5, 5, 5);
    }


}
