/*
 * Groups the app's enumerations as types nested in Enums, so code refers to them as
 * Enums.SongFormat, Enums.Clouds and so on. Most end with a NONE member.
 */
namespace SongTextBook.Model
{
    public class Enums
    {
        public Enums()
        {
        }
        public enum AppState
        {
            Resumed,
            Suspended,
            NONE
        }

        public enum AvailibleLists
        {
            SongsList,
            BookList,
            BookSongList,
            SetSongList,
            SetsList,
            NONE
        }

        public enum Clouds
        {
            Local,
            Dropbox,
            GoogleDrive,
            ICloud,
            OneDrive,
            NONE
        }

        public enum IconType
        {
            SmallIcon,
            MediumIcon,
            BigIcon,
            NONE
        }

        public enum MyList
        {
            BookList,
            SetsList,
            NONE
        }

        /// <summary>
        /// Song stores this value in its Format column.
        /// </summary>
        public enum SongFormat
        {
            /// <summary>
            /// NONE comes first here, so it is the zero value and the default for an unset Format.
            /// </summary>
            NONE,
            txt,
            chopro,
            chordpro,
            crd,
            pro,
            cho,
            cpm,
            doc,
            docx,
            pdf,
            jpg,
            jpeg,
            png,
            HEIC,
            HEIF,
            bmp,
            rtf,
            others,
            NOTALLOWD
        }
    }
}
