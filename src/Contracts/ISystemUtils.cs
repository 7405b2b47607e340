/*
 * Declares platform hooks that toggle device sleep prevention and report the current orientation.
 */
namespace SongTextBook.Contracts
{
    public interface ISystemUtils
    {
        void PreventDeviceSleep(bool shouldPrevent);

        DeviceOrientations GetOrientation();
    }
}
