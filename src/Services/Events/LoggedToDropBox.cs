using Prism.Events;

namespace SongTextBook.Services.Events
{
    /// <summary>
    /// Published when the Dropbox sign-in has finished.
    /// </summary>
    public class LoggedToDropBox : PubSubEvent
    {
    }
}
