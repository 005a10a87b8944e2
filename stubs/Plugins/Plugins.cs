// Stand-in for the device plug-ins the app calls: Plugin.Connectivity, Plugin.Geolocator, PCLStorage,
// Xamarin.Auth's Account, FormsVideoLibrary and Xamarin.Essentials' SecureStorage and Launcher. Each
// answers from the phone stand-in (DeviceStandIn.Phone): its network, location, files and browser.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using DeviceStandIn;
using Xamarin.Forms;

namespace Plugin.Connectivity.Abstractions
{
    /// <summary>
    /// Every call here completes at once through Task.FromResult or Task.CompletedTask, or throws
    /// from the call itself, so the app's awaits never wait on a device, and each interface carries
    /// only the members shown.
    /// </summary>
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    public static class CrossConnectivity
    {
        public static Abstractions.IConnectivity Current { get; } = new PhoneConnectivity();

        class PhoneConnectivity : Abstractions.IConnectivity
        {
            public bool IsConnected => Phone.IsConnected;
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        bool IsGeolocationEnabled { get; }
        Task<Position> GetPositionAsync(TimeSpan? timeout = null);
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(string message) : base(message) { }
    }
}

namespace Plugin.Geolocator
{
    using Plugin.Geolocator.Abstractions;

    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new PhoneGeolocator();

        class PhoneGeolocator : IGeolocator
        {
            public bool IsGeolocationEnabled => Phone.Location != null;

            /// <summary>
            /// The timeout is ignored and the position comes at once from Phone.Location, unlike
            /// the real plug-in, which waits for a fix up to the timeout.
            /// </summary>
            public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
            {
                var location = Phone.Location ?? throw new GeolocationException("Location service is off.");
                return Task.FromResult(new Position(location[0], location[1]));
            }
        }
    }

    public static class GeolocatorUtils
    {
        public enum DistanceUnits { Kilometers, Miles }

        /// <summary>Great-circle distance (haversine) between two positions.</summary>
        public static double CalculateDistance(this Position from, Position to, DistanceUnits units = DistanceUnits.Kilometers)
        {
            double Radians(double degrees) => degrees * Math.PI / 180;
            var dLat = Radians(to.Latitude - from.Latitude);
            var dLon = Radians(to.Longitude - from.Longitude);
            var a = Math.Pow(Math.Sin(dLat / 2), 2) + Math.Cos(Radians(from.Latitude)) * Math.Cos(Radians(to.Latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            var kilometers = 6371 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Kilometers ? kilometers : kilometers / 1.609344;
        }
    }
}

namespace PCLStorage
{
    public enum CreationCollisionOption { GenerateUniqueName, ReplaceExisting, FailIfExists, OpenIfExists }

    public enum FileAccess { Read, ReadAndWrite }

    public interface IFile
    {
        Task<Stream> OpenAsync(FileAccess fileAccess);
    }

    public interface IFolder
    {
        Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option);
        Task<IFile> GetFileAsync(string name);
    }

    public class FileSystem
    {
        public static FileSystem Current { get; } = new FileSystem();
        public IFolder LocalStorage => new PhoneFolder(Path.Combine(Phone.Storage, "files"));

        class PhoneFolder : IFolder
        {
            readonly string _path;
            public PhoneFolder(string path) { _path = path; }

            public Task<IFile> CreateFileAsync(string desiredName, CreationCollisionOption option)
            {
                Directory.CreateDirectory(_path);
                var path = Path.Combine(_path, desiredName);
                if (File.Exists(path) && option == CreationCollisionOption.FailIfExists) throw new IOException(path + " exists.");
                // GenerateUniqueName opens the existing file here, as OpenIfExists does, where
                // PCLStorage would create the file under a new name.
                if (option == CreationCollisionOption.ReplaceExisting || !File.Exists(path)) File.WriteAllBytes(path, new byte[0]);
                return Task.FromResult<IFile>(new PhoneFile(path));
            }

            public Task<IFile> GetFileAsync(string name)
            {
                var path = Path.Combine(_path, name);
                if (!File.Exists(path)) throw new FileNotFoundException(name);
                return Task.FromResult<IFile>(new PhoneFile(path));
            }
        }

        class PhoneFile : IFile
        {
            readonly string _path;
            public PhoneFile(string path) { _path = path; }
            public Task<Stream> OpenAsync(FileAccess fileAccess) =>
                Task.FromResult<Stream>(File.Open(_path, FileMode.Open, fileAccess == FileAccess.Read ? System.IO.FileAccess.Read : System.IO.FileAccess.ReadWrite));
        }
    }
}

namespace Xamarin.Auth
{
    public class Account
    {
        public string Username { get; set; }
        public Dictionary<string, string> Properties { get; set; } = new Dictionary<string, string>();
    }
}

namespace FormsVideoLibrary
{
    public class VideoSource
    {
        public string Uri { get; private set; }
        public static VideoSource FromUri(string uri) => new VideoSource { Uri = uri };
        public override string ToString() => Uri;
    }

    /// <summary>The video itself is drawn and played by the platform; the page only places it.</summary>
    public class VideoPlayer : View
    {
        public VideoSource Source { get; set; }
        public bool AutoPlay { get; set; } = true;
    }
}

namespace Xamarin.Essentials
{
    /// <summary>The phone's key store: one file a key in the phone stand-in's storage.</summary>
    public static class SecureStorage
    {
        static string Folder => Path.Combine(Phone.Storage, "secure");
        /// <summary>
        /// Values are kept as plain text files named by the key's Base64, unlike
        /// Xamarin.Essentials, which encrypts them with the Android key store.
        /// </summary>
        static string PathOf(string key) => Path.Combine(Folder, Convert.ToBase64String(Encoding.UTF8.GetBytes(key)).Replace('/', '_'));

        public static Task<string> GetAsync(string key) =>
            Task.FromResult(File.Exists(PathOf(key)) ? File.ReadAllText(PathOf(key)) : null);

        public static Task SetAsync(string key, string value)
        {
            Directory.CreateDirectory(Folder);
            File.WriteAllText(PathOf(key), value);
            return Task.CompletedTask;
        }

        public static bool Remove(string key)
        {
            var exists = File.Exists(PathOf(key));
            File.Delete(PathOf(key));
            return exists;
        }

        public static void RemoveAll()
        {
            if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            // Only records the address through Phone.Open, where the real Launcher hands it to
            // another app.
            Phone.Open(uri.ToString());
            return Task.CompletedTask;
        }
    }
}
