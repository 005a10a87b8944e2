/*
 * Carries one media post's user, location, image and video URLs with their aspect ratios, caption,
 * creation time and counts.
 */
namespace CustomerPortal.Models
{
    public class InstagramItem
    {
        public string UserName { get; set; }
        public string LocationName { get; set; }
        public string ProfilePicture { get; set; }
        public string ThumbnailUrl { get; set; }
        public string ImageLowResolutionUrl { get; set; }
        public string ImageStandardResolutionUrl { get; set; }
        public double ImageStandardResolutionAspect { get; set; }
        public string VideoLowResolutionUrl { get; set; }
        public string VideoStandardResolutionUrl { get; set; }
        public double VideoStandardResolutionAspect { get; set; }
        public string Text { get; set; }
        public string CreatedTime { get; set; }
        public int LikesCount { get; set; }
        public int CommentsCount { get; set; }
        /// <summary>
        /// Inserts UserName between %2F escapes, which form the encoded path /UserName/, as the
        /// login page's next parameter.
        /// </summary>
        public string FollowURL => $"https://www.instagram.com/accounts/login/?next=%2F{this.UserName}%2F&source=follow";
    }
}
