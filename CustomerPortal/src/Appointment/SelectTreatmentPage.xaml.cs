/*
 * Shows the bookable treatments as category groups, lets the user pick them, and hands the picks
 * to SelectEmployeePage. On first appearance the page fills a static treatment cache from the API,
 * shared by every instance until ClearTreatments runs. It filters that cache by the gender and
 * hair-length indicators of the current customer or hairstyle choice, then groups it by category.
 * The Advice group stays off the main list and is offered through its own layout. Tap, checkbox
 * and label handlers toggle IsSelected on the cached Treatment objects and call
 * IsTreatmentSelected, which keeps one pick per category and updates the view model's IsSelected.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Newtonsoft.Json;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CustomerPortal.Extensions;
using CustomerPortal.Models;
using CustomerPortal.Resources;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectTreatmentPage : ContentPage
    {
        private const string _url = "https://api.salon.example/appointment/[token]/FetchTreatments";

        /// <summary>
        /// Bound as the page's binding context; the selection handlers write its IsSelected after
        /// each change.
        /// </summary>
        private SelectDefaultPageViewModel _context = new SelectDefaultPageViewModel();

        /// <summary>
        /// Static, so a later instance of this page reuses the list without a network call. The
        /// grouping code rewrites Category and clears IsSelected on these same objects.
        /// </summary>
        private static List<Treatment> _treatments;

        public SelectTreatmentPage()
        {
            InitializeComponent();
            BindingContext = _context;
        }

        /// <summary>
        /// After this, the next FetchTreatmentGroups call goes back to the API.
        /// </summary>
        public static void ClearTreatments()
        {
            _treatments = null;
        }

        protected override async void OnAppearing()
        {
            // A non-null ItemsSource means this instance has already loaded, so returning to the
            // page keeps the user's picks and skips the fetch.
            if (listViewTreatments.ItemsSource != null)
            {
                base.OnAppearing();
                return;
            }

            layoutSelectTreatment.Opacity = 0.3;
            activityIndicator.IsVisible = true;
            base.OnAppearing();

            // Returns null when nothing could be loaded, and the list then stays empty.
            var treatmentGroups = await FetchTreatmentGroups();

            if (treatmentGroups?.Count > 0)
            {
                // Advice is left out of the list here; LoadAdvice decides whether to show it
                // separately.
                listViewTreatments.ItemsSource = new ObservableCollection<TreatmentGroup>(
                    treatmentGroups.Where(s => s.Category != "Advice").ToList());

                LoadAdvice(treatmentGroups);
            }

            layoutSelectTreatment.Opacity = 1;
            activityIndicator.IsVisible = false;
        }

        protected override void OnDisappearing()
        {
            LoginPage.UserNavigate = true;
            base.OnDisappearing();
        }

        private void LoadAdvice(ObservableCollection<TreatmentGroup> treatmentGroups)
        {
            // Advice group names are never mapped to resource text in FilterAndGroupTreatments, so
            // the literal "Advice" still matches here.
            var advicetreatmentGroup = treatmentGroups.FirstOrDefault(f => f.Category == "Advice");

            if (advicetreatmentGroup == null)
            {
                layoutAdvice.IsVisible = false;
            }
            else
            {
                if (SelectFamilyMemberPage.CurrentCustomer != null)
                {
                    DateTime lastVisit = SelectFamilyMemberPage.CurrentCustomer.LastVisit.ToDateTimeFromISO();
                    // With a known customer, advice appears only when the last visit is more than
                    // 182 days before today; otherwise the method returns and leaves layoutAdvice
                    // as it is.
                    var loadAdvice = (DateTime.Today - lastVisit).TotalDays > 182;

                    if (loadAdvice == false) return;
                }

                layoutAdvice.IsVisible = true;

                if (advicetreatmentGroup.Count > 0 && advicetreatmentGroup[0].Price > 0)
                {
                    labelAdvice.Text = AppResources.label_for_a;
                    // Price is in hundredths, so a price of 2500 is shown as " (25.00)", with
                    // separators from the current culture.
                    labelAdvicePrice.Text = $" ({(advicetreatmentGroup[0].Price / 100.0):N2})";
                }

                labelAdviceDescription.Text = advicetreatmentGroup[0].DescriptionTranslated + " ";
            }
        }

        private List<Treatment> TreatmentsSelected
        {
            get
            {
                var treatmentsSelected = new List<Treatment>();
                // Relies on OnAppearing having set ItemsSource to an ObservableCollection of
                // TreatmentGroup.
                var treatmentGroups = (ObservableCollection<TreatmentGroup>)listViewTreatments.ItemsSource;

                foreach (var treatmentGroup in treatmentGroups)
                {
                    foreach (var treatment in treatmentGroup)
                    {
                        if (treatment.IsSelected)
                        {
                            treatmentsSelected.Add(treatment);
                        }
                    }
                }

                return treatmentsSelected;
            }
        }

        /// <summary>
        /// A new group starts whenever the category differs from the previous kept treatment.
        /// Treatments of one category therefore share a group only if they are adjacent in the
        /// input.
        /// </summary>
        private ObservableCollection<TreatmentGroup> FilterAndGroupTreatments(List<Treatment> treatments, char indicatorGender, char? indicatorHairlength)
        {
            ObservableCollection<TreatmentGroup> treatmentGroups = new ObservableCollection<TreatmentGroup>();
            string category = null;
            TreatmentGroup treatmentGroup = null;

            foreach (var treatment in treatments)
            {
                // Clears earlier picks on the shared cached objects, so each regroup starts with
                // nothing selected.
                treatment.IsSelected = false;

                switch (treatment.Category)
                {
                    case "Basic":
                        treatment.Category = AppResources.treatment_basic;
                        break;
                    case "Colour":
                        treatment.Category = AppResources.treatment_color;
                        break;
                    case "Styling & Waving":
                        treatment.Category = AppResources.treatment_styling;
                        break;
                    case "Beauty":
                        treatment.Category = AppResources.treatment_beauty;
                        break;
                    case "Abonnementen":
                        treatment.Category = AppResources.treatment_subscription;
                        break;
                    case "Special":
                        treatment.Category = AppResources.treatment_specials;
                        break;
                }

                // A treatment is dropped only when both it and the customer have a hair length and
                // the two differ. With 'A' against 'B' it is skipped; with no length on either
                // side it is kept.
                if (treatment.IndicatorHairlength.HasValue && indicatorHairlength.HasValue && treatment.IndicatorHairlength != indicatorHairlength) continue;

                if (treatmentGroup == null || category != treatment.Category)
                {
                    treatmentGroup = new TreatmentGroup(treatment.Category);
                    category = treatment.Category;

                    // A gender of 0 on a treatment means it is shown for every gender, and 'O' as
                    // the customer's indicator shows all treatments. A group whose first treatment
                    // fails this test is created but not yet added.
                    if (treatment.IndicatorGender == 0 || treatment.IndicatorGender == indicatorGender || indicatorGender == 'O')
                        treatmentGroups.Add(treatmentGroup);
                }

                if (treatment.IndicatorGender == 0 || treatment.IndicatorGender == indicatorGender || indicatorGender == 'O')
                {
                    treatmentGroup.Add(treatment);

                    // Adds a group held back above once one of its later treatments passes the
                    // gender test, so no empty group reaches the list.
                    if (treatmentGroups.IndexOf(treatmentGroup) == -1) treatmentGroups.Add(treatmentGroup);
                }
            }

            foreach (var item in treatmentGroups)
            {
                switch (item.Category)
                {
                    case "Basic":
                        item.Category = AppResources.treatment_basic;
                        break;
                    case "Colour":
                        item.Category = AppResources.treatment_color;
                        break;
                    case "Styling & Waving":
                        item.Category = AppResources.treatment_styling;
                        break;
                    case "Beauty":
                        item.Category = AppResources.treatment_beauty;
                        break;
                    case "Abonnementen":
                        item.Category = AppResources.treatment_subscription;
                        break;
                    case "Special":
                        item.Category = AppResources.treatment_specials;
                        break;
                }
            }

            return treatmentGroups;
        }

        private async Task<ObservableCollection<TreatmentGroup>> FetchTreatmentGroups()
        {
            // An empty cache counts as not loaded, so the API is called again.
            if (_treatments == null || !(_treatments.Count > 0))
            {
                var response = await ConnectionWrapper.GetData(this, _url, ConnectionWrapper.SuppressError.None);

                // A null response gets exactly one retry before the method gives up.
                if (response == null)
                    response = await ConnectionWrapper.GetData(this, _url, ConnectionWrapper.SuppressError.None);

                if (response == null)
                    return null;

                // If both deserialization attempts below fail, the cache stays this empty list and
                // the check after them returns null.
                _treatments = new List<Treatment>();

                try
                {
                    _treatments = JsonConvert.DeserializeObject<List<Treatment>>(response);
                }
                catch
                {
                    // A response that fails to parse triggers one fresh request; a second parse
                    // failure is logged, not thrown.
                    response = await ConnectionWrapper.GetData(this, _url, ConnectionWrapper.SuppressError.None);

                    if (response != null)
                    {
                        try
                        {
                            _treatments = JsonConvert.DeserializeObject<List<Treatment>>(response);
                        }
                        catch (Exception exception)
                        {
                            LogService.LogError(exception, nameof(FetchTreatmentGroups));
                        }
                    }
                }

                if (_treatments == null || _treatments.Count == 0)
                    return null;
            }

            // A selected family member's indicators take priority over those chosen on
            // SelectHairstylePage.
            var indicatorGender = (SelectFamilyMemberPage.CurrentCustomer != null) ? SelectFamilyMemberPage.CurrentCustomer.IndicatorGender : SelectHairstylePage.IndicatorGender;
            var indicatorHairlength = (SelectFamilyMemberPage.CurrentCustomer != null) ? SelectFamilyMemberPage.CurrentCustomer.IndicatorHairlength : SelectHairstylePage.IndicatorHairlength;

            var treatmentGroups = FilterAndGroupTreatments(_treatments, indicatorGender, indicatorHairlength);

            return treatmentGroups;
        }

        /// <summary>
        /// Searches the whole cache, including treatments that filtering hid, and returns null when
        /// the cache is empty.
        /// </summary>
        private Treatment FindTreatment(Guid guid)
        {
            if (_treatments == null || !(_treatments.Count > 0))
                return null;

            foreach (var item in _treatments)
            {
                if (Equals(item.Id, guid))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// With no argument it only reports whether anything is selected.
        /// </summary>
        private bool IsTreatmentSelected(Treatment treatmentSelected = null)
        {
            var treatmentGroups = (ObservableCollection<TreatmentGroup>)listViewTreatments.ItemsSource;

            // Puts the given treatment's new state into effect and unchecks every other treatment
            // in its category, leaving one pick per category.
            if (treatmentSelected != null)
            {
                foreach (var treatmentGroup in treatmentGroups)
                {
                    if (treatmentGroup.Category == treatmentSelected.Category)
                    {
                        foreach (var treatment in treatmentGroup)
                        {
                            if (treatment == treatmentSelected)
                                treatment.IsSelected = treatmentSelected.IsSelected;
                            else
                                treatment.IsSelected = false;
                        }
                    }
                }
            }

            foreach (var treatmentGroup in treatmentGroups)
            {
                foreach (var treatment in treatmentGroup)
                {
                    if (treatment.IsSelected)
                        return true;
                }
            }

            return false;
        }

        private async void buttonContinue_Clicked(object sender, EventArgs e)
        {
            // Continue does nothing until at least one treatment is checked.
            if (IsTreatmentSelected() == false) return;

            var selectEmployeePage = new SelectEmployeePage(TreatmentsSelected);

            await Navigation.PushAsync(selectEmployeePage);
        }

        private void listViewTreatments_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var treatmentSelected = (Treatment)e.Item;

            if (treatmentSelected == null) return;

            // The tapped row toggles, and IsTreatmentSelected then clears the rest of its
            // category.
            treatmentSelected.IsSelected = !treatmentSelected.IsSelected;
            _context.IsSelected = IsTreatmentSelected(treatmentSelected);
        }

        private void CheckBoxTreatment_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var addToAppointment = (CheckBox)sender;
            // ClassId must hold the treatment's Id as a GUID string; new Guid throws
            // FormatException otherwise.
            var treatmentId = addToAppointment.ClassId;

            var treatment = FindTreatment(new Guid(treatmentId));
            if (treatment == null) return;

            // Only a box that became checked applies the rule; a box that the rule itself unchecked
            // would otherwise clear its category again, the new choice included.
            _context.IsSelected = IsTreatmentSelected(e.Value ? treatment : null);
        }

        private void SelectTreatment_Tapped(object sender, EventArgs e)
        {
            var addToAppointment = (Label)sender;
            var treatmentId = addToAppointment.ClassId;

            var treatment = FindTreatment(new Guid(treatmentId));
            if (treatment == null) return;

            // Same toggle as a row tap, reached through the label with the treatment Id in
            // ClassId.
            treatment.IsSelected = !treatment.IsSelected;
            _context.IsSelected = IsTreatmentSelected(treatment);
        }

        private async void SelectAdvice_Tapped(object sender, EventArgs e)
        {
            var treatments = new List<Treatment>();
            // Regroups from the cache, since the displayed list no longer holds the Advice group.
            // Regrouping clears IsSelected on the cached treatments, so the list's choices are
            // put back.
            var selected = TreatmentsSelected;
            var treatmentGroups = await FetchTreatmentGroups();
            selected.ForEach(t => t.IsSelected = true);

            // Stops after the picks are restored when the treatments cannot be loaded.
            if (treatmentGroups == null) return;

            TreatmentGroup treatmentGroup = treatmentGroups.FirstOrDefault(f => f.Category == "Advice");

            if (treatmentGroup == null) return;

            // Only the first treatment of the Advice group is booked, and the list's other picks
            // are not passed on.
            if (treatmentGroup.Count > 0) treatments.Add(treatmentGroup[0]);

            var selectEmployeePage = new SelectEmployeePage(treatments);

            await Navigation.PushAsync(selectEmployeePage);
        }
    }
}
