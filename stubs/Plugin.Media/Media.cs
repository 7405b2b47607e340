// Stand-in for Xam.Plugin.Media: the device's camera gives the photo the host was told to take next.
using System.IO;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions { }

    public class MediaFile
    {
        public MediaFile(string path) { Path = path; }
        public string Path { get; }
        public Stream GetStream() => File.OpenRead(Path);
    }

    public interface IMedia
    {
        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        /// <summary>Path of the photo the next shot gives; null means the user cancels.</summary>
        public static string NextPhoto { get; set; }

        class MediaImplementation : IMedia
        {
            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                var path = NextPhoto;
                NextPhoto = null;
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }
        }
    }
}
