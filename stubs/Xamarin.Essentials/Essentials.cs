// Stand-in for Xamarin.Essentials: the device's part, as an Android phone in portrait.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");
        public static DevicePlatform Unknown { get; } = new DevicePlatform("Unknown");

        public bool Equals(DevicePlatform other) => _name == other._name;
        public override bool Equals(object obj) => obj is DevicePlatform other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DevicePlatform left, DevicePlatform right) => left.Equals(right);
        public static bool operator !=(DevicePlatform left, DevicePlatform right) => !left.Equals(right);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => _name == other._name;
        public override bool Equals(object obj) => obj is DeviceIdiom other && Equals(other);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? "";
        public static bool operator ==(DeviceIdiom left, DeviceIdiom right) => left.Equals(right);
        public static bool operator !=(DeviceIdiom left, DeviceIdiom right) => !left.Equals(right);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Platform and idiom are settable and start as Android phone in this stub; in
        /// Xamarin.Essentials they are read-only and report the running device.
        /// </summary>
        public static DevicePlatform Platform { get; set; } = DevicePlatform.Android;
        public static DeviceIdiom Idiom { get; set; } = DeviceIdiom.Phone;
    }

    public enum DisplayOrientation { Unknown, Portrait, Landscape }

    public readonly struct DisplayInfo
    {
        public DisplayInfo(double width, double height, DisplayOrientation orientation)
        {
            Width = width;
            Height = height;
            Orientation = orientation;
        }

        public double Width { get; }
        public double Height { get; }
        public DisplayOrientation Orientation { get; }
    }

    public static class DeviceDisplay
    {
        public static DisplayInfo MainDisplayInfo { get; set; } = new DisplayInfo(1080, 1920, DisplayOrientation.Portrait);
    }

    public static class AppInfo
    {
        public static string VersionString { get; set; } = "1.0";
    }

    /// <summary>Hands each address to open to the host, which shows it.</summary>
    public static class Launcher
    {
        public static event Action<string> Opened;

        /// <summary>
        /// Only checks that the text parses as an absolute URI, while Xamarin.Essentials asks the
        /// platform whether something can open it.
        /// </summary>
        public static Task<bool> CanOpenAsync(string uri) => Task.FromResult(Uri.TryCreate(uri, UriKind.Absolute, out _));

        /// <summary>
        /// Nothing is opened here: the address only goes to subscribers of Opened.
        /// </summary>
        public static Task OpenAsync(string uri)
        {
            Opened?.Invoke(uri);
            return Task.CompletedTask;
        }
    }
}
