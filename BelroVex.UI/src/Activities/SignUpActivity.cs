/*
 * Builds the sign-up form, lets the user pick country, account type and language from list
 * dialogs, validates the fields and sends ApiService.Register with a captcha answer. BuildPage
 * inflates the layout, rebinds views through FindAllViews, pairs fields with checkers in
 * SetUpValidators and attaches the handlers. It runs once on create and again after each language
 * change. The captcha loading events remove the commit handler while a captcha loads and restore a
 * single one afterwards. The chosen language is saved under the PM_LOCALE preference that
 * LoginActivity also reads.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.Enums;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.ValueCheckers;
using BelroVex.UI.Common;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers;
using BelroVex.UI.Layout;
using GravityFlags = Android.Views.GravityFlags;
using BelroVex.UI.Helpers.Extensions;

namespace BelroVex.UI.Activities
{
  [Activity(
      Icon = "@drawable/smalllogo_noback",
      Label = "@string/SignUp",
      Theme = "@style/SherlockActionBarEmptyBg",
      ScreenOrientation = ScreenOrientation.Nosensor)]
  public partial class SignUpActivity : ActivityWithBackButton
  {
    private EditText _editTextAccountName;
    private EditText _editTextLanguage;
    private EditText _editTextName;
    private EditText _editTextCity;
    private EditText _editTextAddress;
    private EditText _editTextCountry;
    private EditText _editTextZipPostal;
    private EditText _editTextEmail;
    private EditText _editTextPhoneFax;
    private EditText _editTextAccountType;
    private EditText _editTextPassword;
    private EditText _editTextPasswordRepeat;
    /// <summary>
    /// Holds every text field, used only for hint and typeface styling; _validatedEditTexts is the
    /// narrower set that gets checked.
    /// </summary>
    private EditText[] _allEditTexts;

    private Button _commitButton;
    private EditText[] _validatedEditTexts;
    private CaptchaView _captchaView;

    /// <summary>
    /// These are set only by the country and account type pickers, and registration sends the
    /// country code and enum from these fields, not the displayed text.
    /// </summary>
    private Country _selectedCountry;
    private AccountType _selectedAccountType;

    /// <summary>
    /// Runs parallel to _validatedEditTexts: the checker at index i validates the field at index i.
    /// </summary>
    private BaseValueChecker<string>[] _validators;
    private Language currentLanguage;

    protected override void OnCreate(Bundle savedInstanceState)
    {
      base.OnCreate(savedInstanceState);
      BuildPage();
    }

    private void BuildPage()
    {
      SetContentView(Resource.Layout.signup_page);

      FindAllViews();
      SetUpValidators();

      SupportActionBar.SetDisplayHomeAsUpEnabled(true);
      SupportActionBar.Title = Strings.SignUp;

      // Html.FromHtml turns each asterisk in a hint into a small superscript; for example, a hint
      // of "Email*" shows a small raised star after Email.
      foreach (EditText editText in _allEditTexts)
      {
        editText.HintFormatted = Html.FromHtml(editText.Hint.Replace("*", "<small><sup>*</sup></small>"));
        editText.SetTypeface(Android.Graphics.Typeface.SansSerif, Android.Graphics.TypefaceStyle.Bold);
      }

      // The pickers open on click and also when their field gains focus, so moving focus into a
      // picker field from the keyboard opens its list too.
      _editTextCountry.Click += (sender, e) => HandleCountryClick(_editTextCountry);
      _editTextCountry.FocusChange += (sender, e) =>
      {
        if (e.HasFocus)
        {
          HandleCountryClick(_editTextCountry);
        }
      };
      _editTextAccountType.Click += (sender, e) => HandleAccountTypeClick(_editTextAccountType);
      _editTextAccountType.FocusChange += (sender, e) =>
      {
        if (e.HasFocus)
        {
          HandleAccountTypeClick(_editTextAccountType);
        }
      };

      // Right-to-left languages get 42 px of right padding on the three picker fields and
      // right-aligned text on the typed fields.
      if (LanguageSelector.IsRtl())
      {
        _editTextLanguage.SetPadding(0, 0, 42, 0);
        _editTextAccountType.SetPadding(0, 0, 42, 0);
        _editTextCountry.SetPadding(0, 0, 42, 0);
        _editTextPassword.Gravity = GravityFlags.Right;
        _editTextPasswordRepeat.Gravity = GravityFlags.Right;

        _editTextAccountName.Gravity = GravityFlags.Right;
        _editTextName.Gravity = GravityFlags.Right;
        _editTextCity.Gravity = GravityFlags.Right;
        _editTextAddress.Gravity = GravityFlags.Right;
        _editTextZipPostal.Gravity = GravityFlags.Right;
        _editTextEmail.Gravity = GravityFlags.Right;
        _editTextPhoneFax.Gravity = GravityFlags.Right;
      }

      _editTextLanguage.Click += (sender, e) => HandleLanguageClick(_editTextLanguage);
      _editTextLanguage.FocusChange += (sender, e) =>
      {
        if (e.HasFocus)
        {
          HandleLanguageClick(_editTextLanguage);
        }
      };
      // Uses the same lookup as the login screen (the PM_LOCALE preference, else the system
      // locale). Enum.Parse throws ArgumentException if the stored text names no Language member.
      currentLanguage = Language.English;
      string currentUserLocale = GetSharedPreferences("PM_LOCALE", FileCreationMode.Private).GetString("locale", null);

      if (currentUserLocale != null)
      {
        currentLanguage = (Language)Enum.Parse(typeof(Language), currentUserLocale);
      }
      else
      {
        currentLanguage = LanguageSelector.GetCurrentLanguage(Android.Content.Res.Resources.System.Configuration.Locale.Language);
      }

      _editTextLanguage.Text = LanguageSelector.GetCurrentLanguageDisplayName(currentLanguage);

      // This is a plain add because each BuildPage binds a newly inflated button; the loading
      // events then remove this handler and add it back.
      _commitButton.Click += HandleSignupClick;
      _captchaView.CaptchaLoadingStarted -= CaptchaLoadingStarted;
      _captchaView.CaptchaLoadingStarted += CaptchaLoadingStarted;
      _captchaView.CaptchaLoadingFinished -= CaptchaLoadingFinished;
      _captchaView.CaptchaLoadingFinished += CaptchaLoadingFinished;
    }

    /// <summary>
    /// While a captcha is loading, taps on the commit button do nothing.
    /// </summary>
    private void CaptchaLoadingStarted()
    {
      _commitButton.Click -= HandleSignupClick;
    }

    /// <summary>
    /// Removing and then adding keeps a single subscription, including the one BuildPage added.
    /// </summary>
    private void CaptchaLoadingFinished()
    {
      _commitButton.Click -= HandleSignupClick;
      _commitButton.Click += HandleSignupClick;
    }

    /// <summary>
    /// A captcha is requested on every start, and a language change requests one itself after
    /// BuildPage.
    /// </summary>
    protected override void OnStart()
    {
      base.OnStart();
      _captchaView.TryLoadCaptcha();
    }

    /// <summary>
    /// The checks run in order: password match, then each validated field in array order, then the
    /// captcha. The first failure focuses its field (when it has one), shows its message and stops.
    /// </summary>
    private void HandleSignupClick(object sender, EventArgs e)
    {
      string error = null;

      // Compare passwords
      if (_editTextPassword.Text != _editTextPasswordRepeat.Text)
      {
        // String inequality compares values, so the two entries must match character for
        // character; on a mismatch the first password field takes focus.
        error = GetString(Resource.String.IdenticalPassword);
        _editTextPassword.RequestFocus();
      }
      else
      {
        // Validate fields
        var editTextsZippedValidators = _validatedEditTexts.Zip(_validators, Tuple.Create);
        foreach (var tuple in editTextsZippedValidators)
        {
          var et = tuple.Item1;
          var checker = tuple.Item2;
          var result = checker.GetValueError(et.Text);
          if (result.Status != ValueStatus.Ok)
          {
            error = result.ErrorMessage;
            et.RequestFocus();
            break;
          }
        }
      }

      if (error != null)
      {
        PMApplication.ShowMessage(error);
        return;
      }

      // The captcha answer is checked only after every field check has passed.
      var captchaResult = _captchaView.Text;
      if (string.IsNullOrEmpty(captchaResult))
      {
        PMApplication.ShowMessage(Resources.GetString(Resource.String.enter_captcha));
        return;
      }
      // register user
      DialogManager.ShowIndeterminateProgress();
      // Account name, address and phone are sent without any check. CheckResponseCurried makes
      // ReceiveResponse the success path; on failure a new captcha is loaded so the user can try
      // again.
      ApiService.Register(
          _editTextAccountName.Text,
          _editTextName.Text,
          _editTextCity.Text,
          _editTextAddress.Text,
          _selectedCountry.CountryCode,
          _editTextZipPostal.Text,
          _editTextEmail.Text,
          _editTextPhoneFax.Text,
          _selectedAccountType,
          _editTextPassword.Text,
          captchaResult,
          this.CheckResponseCurried<ApiResponse>(DialogManager, ReceiveResponse,
            fail =>
            {
              _captchaView.TryLoadCaptcha();
            })
      );
    }

    private void HandleCountryClick(TextView fieldForResult)
    {
      // On selection, the country's name fills the field and the Country object is kept for its
      // code; focus moves on to the postal code field with the keyboard shown.
      ListDialog.ShowCountries(this, DialogManager, country =>
      {
        fieldForResult.Text = country.Name;
        _selectedCountry = country;
        //next field
        _editTextZipPostal.RequestFocus(FocusSearchDirection.Down);
        Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
      });
    }

    private void HandleAccountTypeClick(TextView fieldForResult)
    {
      // The display names depend on currentLanguage. The chosen name is trimmed before
      // AccountTypeSelector maps it back to an AccountType.
      string[] dataArr = AccountTypeSelector.GetListDisplayName(currentLanguage);
      ListDialog.ShowGeneric<string>(this, dataArr, x =>
      {
        x = x.Trim();
        _editTextAccountType.Text = x;
        _selectedAccountType = AccountTypeSelector.GetAccountTypeByDisplayName(x);
        //next field
        _editTextPassword.RequestFocus(FocusSearchDirection.Down);
        Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
      });
    }

    private void HandleLanguageClick(TextView fieldForResult)
    {
      string[] dataArr = LanguageSelector.GetLanguagesDisplayName();
      ListDialog.ShowGeneric<string>(this, dataArr, x =>
      {
        // A separate DialogManager shows progress over the rebuild and is dismissed once the new
        // page is built and its captcha requested.
        DialogManager dialogManager = new DialogManager(this);
        dialogManager.ShowIndeterminateProgress();

        _editTextLanguage.Text = x;
        currentLanguage = LanguageSelector.GetCurrentLanguageByDisplayName(x);
        // The language is applied and saved to PM_LOCALE before BuildPage runs, because BuildPage
        // reads that preference back to set currentLanguage and the language field's text.
        LanguageSelector.ChangeLanguage(BaseContext, currentLanguage);
        _editTextAccountType.RequestFocus(FocusSearchDirection.Down);
        Window.SetSoftInputMode(SoftInput.StateAlwaysVisible);
        this.SharedPreferencesTransaction("PM_LOCALE", pe =>
        {
          pe.PutString("locale", currentLanguage.ToString());
        });

        // BuildPage inflates a new layout and rebinds every view field, while _selectedCountry and
        // _selectedAccountType are activity fields and keep their values.
        BuildPage();
        // The rebuilt captcha view holds no captcha yet.
        _captchaView.TryLoadCaptcha();
        dialogManager.Dismiss();
      });
    }

    private void SetUpValidators()
    {
      // Order matters here: each entry pairs with the checker at the same index in _validators.
      // Account name, address, phone and language are not in this list.
      _validatedEditTexts = new[]
        {
                    _editTextName,
                    _editTextCity,
                    _editTextCountry,
                    _editTextZipPostal,
                    _editTextEmail,
                    _editTextAccountType,
                    _editTextPassword,
                    _editTextPasswordRepeat,
                };
      // One empty-string checker is shared by name, city and postal code, and one PasswordChecker
      // by both password fields; country and account type each get their own empty check with a
      // specific message.
      var defaultChecker = new EmptyStringChecker(Strings.ThisFieldCannotBeEmpty);
      var passwordChecker = new PasswordChecker();
      _validators = new BaseValueChecker<string>[]
        {
                    defaultChecker,
                    defaultChecker,
                    new EmptyStringChecker(GetString(Resource.String.add_country)),
                    defaultChecker,
                    new EmailChecker(),
                    new EmptyStringChecker(GetString(Resource.String.add_type)),
                    passwordChecker,
                    passwordChecker,
                };
    }

    private void FindAllViews()
    {
      _editTextAccountName = FindViewById<EditText>(Resource.Id.accountName);
      _editTextLanguage = FindViewById<EditText>(Resource.Id.language);
      _editTextName = FindViewById<EditText>(Resource.Id.name);
      _editTextCity = FindViewById<EditText>(Resource.Id.city);
      _editTextAddress = FindViewById<EditText>(Resource.Id.address);
      _editTextCountry = FindViewById<EditText>(Resource.Id.country);
      _editTextZipPostal = FindViewById<EditText>(Resource.Id.zipPostal);
      _editTextEmail = FindViewById<EditText>(Resource.Id.email);
      _editTextPhoneFax = FindViewById<EditText>(Resource.Id.phoneFax);
      _editTextAccountType = FindViewById<EditText>(Resource.Id.accountType);
      _editTextPassword = FindViewById<EditText>(Resource.Id.password);
      _editTextPasswordRepeat = FindViewById<EditText>(Resource.Id.passwordRepeat);
      // This order sets the order in which hints and typefaces are styled; the language field is
      // not included.
      _allEditTexts = new[]
      {
                _editTextAccountName,
                _editTextName,
                _editTextCity,
                _editTextAddress,
                _editTextCountry,
                _editTextZipPostal,
                _editTextEmail,
                _editTextPhoneFax,
                _editTextAccountType,
                _editTextPassword,
                _editTextPasswordRepeat,
            };
      _commitButton = FindViewById<Button>(Resource.Id.commitButton);
      _captchaView = FindViewById<CaptchaView>(Resource.Id.captcha_signup);
    }
  }
}
