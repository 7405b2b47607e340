/*
 * Enumerates device orientations, with Undefined as the default value.
 */
namespace SongTextBook.Contracts
{
    public enum DeviceOrientations
    {
        Undefined,
        Landscape,
        Portrait
    }
}
