/*
 * Walks each tab of the main page on a new phone: the customer card from Home after signing in,
 * branch distances with and without a device location, the Facebook address, the Instagram feed
 * and its follow link, and the portfolio images. Two tests call PortfolioPageViewModel.GetFiles
 * and InstagramViewModel directly, to check the listing parse and the mapping of a post. Tests
 * that change the server's shared data put it back in a finally block.
 */
using System.Linq;
using System.Threading.Tasks;
using CustomerPortal.Models;
using CustomerPortal.ViewModels;
using DeviceStandIn;
using Xunit;

namespace CustomerPortal.Tests
{
    public class TabTests
    {
        [Fact]
        public void J3_ASignedInCustomerWithACardOpensItFromHome()
        {
            Start.NewPhone();
            Start.SignIn("sanne@example.nl", "welkom01");
            Screen.Tap("Home");
            Assert.DoesNotContain("(Customercard)", Screen.Show());

            // The first account's sign-in gives no card, and a new phone that is not signed in
            // shows none either; only the second account opens one.
            Start.NewPhone();
            Assert.DoesNotContain("(Customercard)", Screen.Show());
            Start.SignIn("jan@example.nl", "geheim123");
            Screen.Tap("Home");
            Screen.Tap("Customercard");

            var card = Screen.Show();
            Assert.Contains("== Customercard ==", card);
            Assert.Contains("Jan de Vries", card);
            Assert.Contains("2000000012345", card);
            Assert.Contains("12", card);
            Screen.Tap("buttonClose");
            Assert.Contains("Tabs: [Home]", Screen.Show());
        }

        [Fact]
        public void J4_LocationsShowEachBranchsDistanceFromTheDeviceOrUnknown()
        {
            Start.NewPhone();
            Screen.Tap("Locations");
            Assert.Contains("- Salon Centrum | onbekend, zet a.u.b. locatievoorzieningen aan.", Screen.Show());

            // Latitude first, then longitude.
            Phone.Location = new[] { 52.10, 5.12 };
            Screen.Tap("Home");
            Screen.Tap("Locations");
            // Keeps only the branch rows, which start with "- "; the nearer branch is expected
            // first, 0.7 km before 1 km.
            var lines = Screen.Show().Split('\n').Where(l => l.StartsWith("- ")).ToList();
            Assert.Equal("- Salon Noord | 0.7 km. - Zonstraat 3, Utrecht | 030-7654321", lines[0].TrimEnd());
            Assert.StartsWith("- Salon Centrum | 1 km. - Oudegracht 12, Utrecht", lines[1]);
        }

        [Fact]
        public void J5_FacebookShowsTheFacebookAddress()
        {
            Start.NewPhone();
            Screen.Tap("Facebook");
            Assert.Contains("[web https://www.facebook.com/salon.example]", Screen.Show());
        }

        [Fact]
        public void J6_InstagramShowsThePostsAndFollowOpensTheProfile()
        {
            Start.NewPhone();
            Screen.Tap("Instagram");
            var feed = Screen.Show();
            Assert.Contains("salon.example |  •  | Volgen | Salon Centrum | [image https://www.salon.example/ig/1.jpg] | 1,234 vind-ik-leuks | |  56 commentaren | Nieuwe wintercollectie", feed);
            Assert.Contains("[VideoPlayer https://www.salon.example/ig/2.mp4] | 88 vind-ik-leuks", feed);

            Screen.Tap("Volgen");
            // Single also checks that exactly one address was opened.
            Assert.Equal("https://www.instagram.com/accounts/login/?next=%2Fsalon.example%2F&source=follow", Phone.Opened.Single());

            // The second post's caption is removed to check that the feed still renders the post
            // without one. It is put back afterwards so later tests see the full data.
            var video = SalonApi.Server.Data["Instagram"]["data"][1].AsObject();
            var caption = video["caption"];
            video.Remove("caption");
            try
            {
                Screen.Tap("Home");
                Screen.Tap("Instagram");
                Assert.Contains("[VideoPlayer https://www.salon.example/ig/2.mp4] | 88 vind-ik-leuks", Screen.Show());
            }
            finally
            {
                video["caption"] = caption;
            }

            // An expired token makes the feed fetch fail with a connection alert; the token is
            // reset afterwards.
            SalonApi.Server.Data["InstagramToken"] = "expired";
            try
            {
                Screen.Tap("Home");
                Screen.Tap("Instagram");
                Start.Shown("ALERT Verbindingsfout");
            }
            finally
            {
                SalonApi.Server.Data["InstagramToken"] = "IGQVJ-salon";
            }
        }

        [Fact]
        public void J7_PortfolioShowsTheImagesOfTheFolder()
        {
            Start.NewPhone();
            Screen.Tap("Portfolio");
            var page = Screen.Show();
            foreach (var file in new[] { "kapsel-1.jpg", "kapsel-2.png", "kapsel-3.jpg" })
                Assert.Contains($"[image https://www.salon.example/Content/app/portfolio/{file}]", page);
        }

        [Fact]
        public async Task GetFilesKeepsTheQuotedImageNamesOfAListingAndGivesNullWhenUnreachable()
        {
            // GetFiles is static, so only the server is started and no phone is needed.
            SalonApi.Server.Start();
            Assert.Equal(new[] { "/Content/app/portfolio/kapsel-1.jpg", "/Content/app/portfolio/kapsel-2.png", "/Content/app/portfolio/kapsel-3.jpg" },
                await PortfolioPageViewModel.GetFiles("https://www.salon.example/Content/app/portfolio/"));
            // An address without a listing gives null rather than an empty array.
            Assert.Null(await PortfolioPageViewModel.GetFiles("https://www.salon.example/missing/"));
        }

        [Fact]
        public async Task InstagramMapsAPostWithoutVideoToItsImageAndAspectOne()
        {
            Start.NewPhone();
            var model = new InstagramViewModel();
            await model.InitDataAsync();

            var post = model.InstagramItems[0];
            Assert.Equal("Salon Centrum", post.LocationName);
            Assert.Equal(0.8, post.ImageStandardResolutionAspect);
            Assert.Null(post.VideoStandardResolutionUrl);
            // With no video the video aspect is 1, while the image aspect comes from the data as
            // 0.8.
            Assert.Equal(1, post.VideoStandardResolutionAspect);
            Assert.Equal("Nieuwe wintercollectie", post.Text);
            Assert.Null(model.InstagramItems[1].LocationName);
        }
    }
}
