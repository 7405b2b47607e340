/*
 * Declares a single platform hook that closes the running application.
 */
namespace SongTextBook.Contracts
{
    public interface IAndroidUtils
    {
        void CloseApp();
    }
}
