/*
 * Lists the chain's branches nearest first, using the phone's position when one can be had. The
 * branch list is fetched once and kept, but the distances are worked out again on every
 * appearance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CustomerPortal.Appointment;
using CustomerPortal.Models;
using Newtonsoft.Json;
using Plugin.Geolocator;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class BranchLocatorPage : ContentPage
    {
        private List<Branch> _branches;

        public BranchLocatorPage()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            if (_branches == null)
            {
                var content = await ConnectionWrapper.GetData(this, SelectBranchPage.UrlFetchBranches);
                if (content == null) return;
                _branches = JsonConvert.DeserializeObject<List<Branch>>(content);
            }

            // Without a position from the device the distance stays 0, which Branch shows as unknown.
            Plugin.Geolocator.Abstractions.Position position = null;
            try
            {
                if (CrossGeolocator.Current.IsGeolocationEnabled)
                    position = await CrossGeolocator.Current.GetPositionAsync(TimeSpan.FromSeconds(10));
            }
            catch (Exception exception)
            {
                LogService.LogError(exception, "BranchLocator");
            }

            foreach (var branch in _branches)
                branch.Distance = position == null ? 0 : Math.Round(position.CalculateDistance(branch.Position, GeolocatorUtils.DistanceUnits.Kilometers), 1);

            // OrderBy is a stable sort, so when every distance is 0 the branches keep the order
            // the server sent.
            listViewBranches.ItemsSource = _branches.OrderBy(o => o.Distance).ToList();
        }
    }
}
