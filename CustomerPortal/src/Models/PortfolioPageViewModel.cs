/*
 * Loads the portfolio gallery. It fetches a server listing as text, pulls quoted .jpg and .png
 * paths out of it and exposes them as image URLs for binding. LoadImages creates the collection
 * first, fills it from GetFiles, then raises PropertyChanged so the view picks up the collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace CustomerPortal.Models
{
    public class PortfolioPageViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<PortfolioImage> PortfolioImages { get; set; }

        public PortfolioPageViewModel() { }

        public async void LoadImages()
        {
            // A non-null collection means loading has already started. Repeated calls, including
            // ones made during an ongoing load, return at once.
            if (this.PortfolioImages != null) return;

            // The base address comes from the "locationOnline" application resource. The listing
            // is requested from its /Content/app/portfolio/ folder, and each path found is
            // appended directly to the base.
            var locationOnline = Application.Current.Resources["locationOnline"].ToString();
            string portfolioUrl = locationOnline + "/Content/app/portfolio/";
            this.PortfolioImages = new ObservableCollection<PortfolioImage>();

            try
            {
                foreach (string file in await GetFiles(portfolioUrl))
                {
                    PortfolioImage portfolioImage = new PortfolioImage($"{locationOnline}{file}");
                    this.PortfolioImages.Add(portfolioImage);
                }

                RaisePropertyChanged("PortfolioImages");
            }
            catch { }
        }

        public void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public static async Task<string[]> GetFiles(string url)
        {
            // 500 is only the starting capacity; the list grows past it.
            List<string> files = new List<string>(500);
            string response;

            using (HttpClient client = new HttpClient())
            {
                // Make sure the server is online.
                client.Timeout = new TimeSpan(0, 0, 5);
                // A request failure or the five-second timeout makes GetFiles return null instead
                // of an array.
                try { response = await client.GetStringAsync(url); }
                catch { return null; }
            }

            // Matches every double-quoted run. E.g. the whole match "/p/a.jpg" with its quotes
            // splits on '"' into "", "/p/a.jpg", "". Element 1 is kept when it contains lower-case
            // .jpg or .png anywhere.
            Regex regex = new Regex("\\\"([^\"]*)\\\"");
            MatchCollection matches = regex.Matches(response);

            if (matches.Count > 0)
            {
                foreach (Match match in matches)
                {
                    if (match.Success)
                    {
                        if (match.Groups.Count < 1) { continue; }
                        string[] matchData = match.Groups[0].ToString().Split('"');
                        if (matchData.Length < 2) { continue; }
                        if (matchData[1].IndexOf(".jpg") != -1 || matchData[1].IndexOf(".png") != -1) files.Add(matchData[1]);
                    }
                }
            }

            return files.ToArray();
        }

        /// <summary>
        /// Wraps one absolute image URL for binding.
        /// </summary>
        public class PortfolioImage
        {
            public string ImageUrl { get; set; }

            public PortfolioImage(string imageUrl)
            {
                this.ImageUrl = imageUrl;
            }
        }
    }
}
