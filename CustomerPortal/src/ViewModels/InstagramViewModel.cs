/*
 * Fetches a user's media from the Graph API, converts each post into an InstagramItem and exposes
 * the result as a bindable list. InitDataAsync builds the request URL from a token stored in the
 * application resources, downloads and deserializes the JSON, then assigns InstagramItems, whose
 * setter raises PropertyChanged so bound views refresh. InstagramItems stays null until the first
 * load that converts successfully.
 */
using CustomerPortal.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomerPortal.ViewModels
{
    public class InstagramViewModel : INotifyPropertyChanged
    {
        private List<InstagramItem> _instagramItems;
        /// <summary>
        /// The setter raises the change event on every assignment, even when the same list is
        /// assigned again.
        /// </summary>
        public List<InstagramItem> InstagramItems
        {
            get { return _instagramItems; }
            set
            {
                _instagramItems = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Placeholders are replaced by plain string substitution, so the token is inserted without
        /// URL encoding.
        /// </summary>
        private const string _url = "https://graph.facebook.com/v9.0/{instagramUserId}/media?access_token={instagramToken}";

        public InstagramViewModel()
        {
        }

        public async Task InitDataAsync()
        {
            // A non-string resource value fails the cast here, before any request, and the
            // exception reaches the caller.
            var instagramToken = (string)Application.Current.Resources["instagramToken"];

            string url = _url.Replace("{instagramToken}", instagramToken).Replace("{instagramUserId}", "YOUR_INSTAGRAM_USER_ID");
            // The request and deserialization sit outside the try, so network or JSON errors
            // propagate to the caller.
            string json;
            using (var httpClient = new HttpClient())
                json = await httpClient.GetStringAsync(url);
            // A JSON body of "null" yields a null root; the resulting dereference of root.data
            // happens inside the try and is swallowed.
            RootObject root = JsonConvert.DeserializeObject<RootObject>(json);
            try
            {
                List<InstagramItem> instagramItems = new List<InstagramItem>();
                foreach (Datum item in root.data)
                {
                    // Location, videos and caption may be absent and map to null; user, images,
                    // likes and comments are dereferenced directly, so a post missing one throws
                    // and abandons the whole batch. Aspects cast to double before dividing: 1080
                    // by 1350 gives 0.8, where integer division would give 0. Posts without video
                    // get aspect 1.
                    InstagramItem instagramItem = new InstagramItem()
                    {
                        UserName = item.user.username,
                        LocationName = item.location?.name,
                        ProfilePicture = item.user.profile_picture,
                        ImageLowResolutionUrl = item.images.low_resolution.url,
                        ImageStandardResolutionUrl = item.images.standard_resolution.url,
                        ImageStandardResolutionAspect = (double)item.images.standard_resolution.width / item.images.standard_resolution.height,
                        VideoLowResolutionUrl = item.videos?.low_resolution.url,
                        VideoStandardResolutionUrl = item.videos?.standard_resolution.url,
                        VideoStandardResolutionAspect = item.videos != null ? (double)item.videos.standard_resolution.width / item.videos.standard_resolution.height : 1,
                        ThumbnailUrl = item.images.thumbnail.url,
                        Text = item.caption?.text,
                        CreatedTime = item.caption?.created_time,
                        LikesCount = item.likes.count,
                        CommentsCount = item.comments.count,
                    };
                    instagramItems.Add(instagramItem);
                }

                // The list is only published after every post converts, so a failure on one post
                // leaves the previous list in place.
                InstagramItems = instagramItems;
            }
            catch
            {
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so the InstagramItems setter
        /// reports "InstagramItems".
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
