using Prism.Events;

namespace SongTextBook.Services.Events
{
    /// <summary>
    /// Published after the song library changed.
    /// </summary>
    public class ReloadSongListEvent : PubSubEvent
    {
    }
}
