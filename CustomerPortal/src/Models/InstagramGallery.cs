/*
 * Plain data classes that a JSON deserializer fills from the gallery response. RootObject is the
 * entry point: it holds meta, pagination and a list of Datum posts. Each Datum nests its images,
 * videos, likes, comments, caption, location, owner and tagged user. None of the classes has
 * behavior, and every property has a public setter, so the deserializer can assign fields by name.
 */
using System.Collections.Generic;

namespace CustomerPortal.Models
{
    /// <summary>
    /// These classes mirror the JSON names of the gallery API, so the lower-case property names
    /// must stay as they are.
    /// </summary>
    public class Meta
    {
        /// <summary>
        /// The meta block is read only as this integer code; any other meta fields are not kept.
        /// </summary>
        public int code { get; set; }
    }

    public class Image
    {
        public Likes likes { get; set; }
        public bool user_has_liked { get; set; }
    }

    public class StandardResolution
    {
        public int width { get; set; }
        public string url { get; set; }
        public int height { get; set; }
    }

    public class LowResolution
    {
        public int width { get; set; }
        public string url { get; set; }
        public int height { get; set; }
    }

    public class Thumbnail
    {
        public int width { get; set; }
        public string url { get; set; }
        public int height { get; set; }
    }

    public class Location
    {
        public string name { get; set; }
    }

    public class Comments
    {
        public int count { get; set; }
        /// <summary>
        /// Comment entries stay untyped as List&lt;object&gt;, so only count is usable without
        /// further casting.
        /// </summary>
        public List<object> data { get; set; }
    }

    public class Caption
    {
        public string created_time { get; set; }
        public string text { get; set; }
    }

    public class Likes
    {
        public int count { get; set; }
        public List<object> data { get; set; }
    }

    public class Images
    {
        public LowResolution low_resolution { get; set; }
        public Thumbnail thumbnail { get; set; }
        public StandardResolution standard_resolution { get; set; }
    }

    /// <summary>
    /// The video variants reuse the image resolution classes, so each one carries the same width,
    /// url and height shape.
    /// </summary>
    public class Videos
    {
        public LowResolution low_resolution { get; set; }
        /// <summary>
        /// low_bandwidth shares the LowResolution shape.
        /// </summary>
        public LowResolution low_bandwidth { get; set; }
        public StandardResolution standard_resolution { get; set; }
    }

    /// <summary>
    /// Tag position inside a photo; this is not the geolocator Position used by Branch.
    /// </summary>
    public class Position
    {
        public double y { get; set; }
        public double x { get; set; }
    }

    public class UsersInPhoto
    {
        public Position position { get; set; }
        public User user { get; set; }
    }

    public class User
    {
        public string profile_picture { get; set; }
        public string username { get; set; }
    }

    public class Datum
    {
        public bool attribution { get; set; }
        /// <summary>
        /// Tagged users map to one object here, not a list, so the JSON must supply a single object
        /// for this field to fill.
        /// </summary>
        public UsersInPhoto users_in_photo { get; set; }
        public bool has_audio { get; set; }
        public Image image { get; set; }
        /// <summary>
        /// Tags are kept untyped, like comment and like entries.
        /// </summary>
        public List<object> tags { get; set; }
        public Caption caption { get; set; }
        public string link { get; set; }
        public string filter { get; set; }
        public string type { get; set; }
        public Location location { get; set; }
        public bool can_delete { get; set; }
        public bool is_hidden { get; set; }
        public string id { get; set; }
        public Comments comments { get; set; }
        public bool user_has_liked { get; set; }
        public bool multiple_authors { get; set; }
        public Likes likes { get; set; }
        /// <summary>
        /// The creation time stays a string; nothing here parses it into a date.
        /// </summary>
        public string created_time { get; set; }
        public Images images { get; set; }
        public User user { get; set; }
        public Videos videos { get; set; }
    }

    /// <summary>
    /// Top of the gallery response; data holds the posts.
    /// </summary>
    public class RootObject
    {
        public Pagination pagination { get; set; }
        public Meta meta { get; set; }
        public List<Datum> data { get; set; }
    }

    /// <summary>
    /// Empty, so paging fields are ignored.
    /// </summary>
    public class Pagination
    {
    }
}
