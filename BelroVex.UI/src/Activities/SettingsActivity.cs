/*
 * Profile editing screen. OnCreate fills the fields from the cached user, sets up checkers for the
 * required fields and the e-mail, and fetches the country list so the profile's country can be
 * shown by name. Picking a country stores it in _selectedCountry. Saving validates the fields,
 * compares the two password fields and sends each field through Changed, so unchanged values go as
 * null. The country code goes only when it differs, and the password only when one is typed. A
 * successful save shows a message and closes the screen.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Widget;
using BelroVex.Common.Resources;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// The member's profile, opened from the account page's menu. Saving sends only the fields that
    /// differ from the profile; an empty password field keeps the password.
    /// </summary>
    [Activity(Theme = "@style/SherlockActionBarEmptyBg", Icon = "@drawable/smalllogo_noback",
        ScreenOrientation = ScreenOrientation.Nosensor, Label = "@string/SettingsTitle")]
    public class SettingsActivity : ActivityWithBackButton, IVerifiable
    {
        /// <summary>
        /// Null until the user picks a country; after that the pick wins over the profile's
        /// country, both on screen and when saving.
        /// </summary>
        private Country _selectedCountry;

        public DataVerifier CheckerDictionary { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.settings);

            var user = ApiService.User;
            SetText(Resource.Id.accountName, user.UserAccountName);
            SetText(Resource.Id.name, user.UserName);
            SetText(Resource.Id.city, user.City);
            SetText(Resource.Id.address, user.Address);
            SetText(Resource.Id.zipPostal, user.ZipOrPostalCode);
            SetText(Resource.Id.email, user.Email);
            SetText(Resource.Id.phoneFax, user.PhoneOrFax);

            // The same fields are required as at sign-up; account name, address and phone may be
            // empty.
            this.InitVerifier();
            // One checker instance serves all three fields; each SetUpChecker gets its own getter,
            // so each field's text is read when the check runs.
            var defaultChecker = new EmptyStringChecker(Strings.ThisFieldCannotBeEmpty);
            this.SetUpChecker(defaultChecker, () => GetText(Resource.Id.name));
            this.SetUpChecker(defaultChecker, () => GetText(Resource.Id.city));
            this.SetUpChecker(defaultChecker, () => GetText(Resource.Id.zipPostal));
            this.SetUpChecker(new EmailChecker(), () => GetText(Resource.Id.email));

            FindViewById(Resource.Id.country).Click += (sender, e) =>
                ListDialog.ShowCountries(this, DialogManager, country =>
                {
                    _selectedCountry = country;
                    SetText(Resource.Id.country, country.Name);
                });
            FindViewById<Button>(Resource.Id.saveButton).Click += OnSaveClick;

            // The profile holds only the country code; its name comes from the country list.
            DialogManager.ShowIndeterminateProgress(Strings.GettingCountries);
            ApiService.GetCountries(this.CheckResponseCurried<CountryList>(DialogManager, countries =>
            {
                // Matched by code; if the list has no such code, the field keeps its current text.
                var country = countries.CountriesList.FirstOrDefault(c => c.CountryCode == user.Country);
                // If the user has already picked a country before the list arrives, the pick is
                // not overwritten.
                if (country != null && _selectedCountry == null)
                {
                    SetText(Resource.Id.country, country.Name);
                }
            }));
        }

        /// <summary>
        /// Both helpers expect the id to name an EditText in the settings layout.
        /// </summary>
        private string GetText(int id)
        {
            return FindViewById<EditText>(id).Text;
        }

        private void SetText(int id, string text)
        {
            FindViewById<EditText>(id).Text = text;
        }

        /// <summary>
        /// The field's text when it differs from the profile's value, else null (not sent).
        /// </summary>
        private string Changed(int id, string profileValue)
        {
            var text = GetText(id);
            // A null profile value counts as empty, so an empty field that was never filled is not
            // sent. For example, profile City null and field "" gives null; profile "Paris" and
            // field "Pari" gives "Pari". Clearing a field that had a value sends "".
            return text == (profileValue ?? "") ? null : text;
        }

        private void OnSaveClick(object sender, EventArgs e)
        {
            // Validation runs first, so a failing checker stops the save before the passwords are
            // compared.
            if (!this.StateIsValid())
            {
                return;
            }

            var password = GetText(Resource.Id.password);
            // Two empty fields pass, meaning the password does not change; a mismatch stops here
            // with a message.
            if (password != GetText(Resource.Id.passwordRepeat))
            {
                PMApplication.ShowMessage(Resource.String.IdenticalPassword);
                return;
            }

            var user = ApiService.User;
            // Stays null, so the country is not sent, unless the picked country has a different
            // code from the profile's.
            int? country = null;
            if (_selectedCountry != null && _selectedCountry.CountryCode != user.Country)
            {
                country = _selectedCountry.CountryCode;
            }

            DialogManager.ShowIndeterminateProgress();
            // The arguments are positional, so their order must line up with the parameters of
            // ApiService.UpdateProfile.
            ApiService.UpdateProfile(
                this.CheckResponseCurried<ApiResponse>(DialogManager, response =>
                {
                    PMApplication.ShowMessage(Resource.String.ProfileSaved);
                    Finish();
                }),
                Changed(Resource.Id.accountName, user.UserAccountName),
                Changed(Resource.Id.name, user.UserName),
                Changed(Resource.Id.city, user.City),
                Changed(Resource.Id.address, user.Address),
                country,
                Changed(Resource.Id.zipPostal, user.ZipOrPostalCode),
                Changed(Resource.Id.email, user.Email),
                Changed(Resource.Id.phoneFax, user.PhoneOrFax),
                string.IsNullOrEmpty(password) ? null : password);
        }
    }
}
