/*
 * Asks whom the treatments are for and, when needed, the hair length, keeping both in static
 * properties. It then goes on to branch, family-member or treatment choice. Before it navigates,
 * it calls FamilyMembers, which also sets the current customer.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CustomerPortal.Appointment
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectHairstylePage : ContentPage
    {
        /// <summary>
        /// Who the treatments are for: 'M', 'F' or 'O', as RegisterPage's Genders.
        /// </summary>
        public static char IndicatorGender { get; set; }

        /// <summary>
        /// 'S', 'M' or 'L'; null when hair length is not asked.
        /// </summary>
        public static char? IndicatorHairlength { get; set; }

        public SelectHairstylePage()
        {
            InitializeComponent();
        }

        private async void buttonGender_Clicked(object sender, EventArgs e)
        {
            IndicatorGender = sender == buttonMale ? 'M' : sender == buttonFemale ? 'F' : 'O';
            // This is reset so that a length from an earlier pass does not carry over when this
            // pass skips the question.
            IndicatorHairlength = null;

            // The length is asked unless the settings disable it, and never for 'M'. With Settings
            // null, null != true holds, so 'F' or 'O' still shows the question.
            if (App.Settings?.DisableHairLength != true && IndicatorGender != 'M')
            {
                layoutHairlength.IsVisible = true;
                return;
            }

            await NextPage();
        }

        private async void buttonHairlength_Clicked(object sender, EventArgs e)
        {
            IndicatorHairlength = sender == buttonShort ? 'S' : sender == buttonMid ? 'M' : 'L';

            var customer = SelectFamilyMemberPage.CurrentCustomer;
            // The customer's own hair length is filled in only when it is unknown; an existing
            // value is kept.
            if (customer != null && !customer.IndicatorHairlength.HasValue)
                customer.IndicatorHairlength = IndicatorHairlength;

            await NextPage();
        }

        private async Task NextPage()
        {
            var familyMembers = await SelectFamilyMemberPage.FamilyMembers();

            // When the chain has several branches, the branch page comes first and gets the family
            // list to decide its own next step.
            if (App.Settings?.HasMultipleBranches ?? false)
                await Navigation.PushAsync(new SelectBranchPage(familyMembers));
            else if (familyMembers?.Count > 1)
                await Navigation.PushAsync(new SelectFamilyMemberPage());
            else
                await Navigation.PushAsync(new SelectTreatmentPage());
        }
    }
}
