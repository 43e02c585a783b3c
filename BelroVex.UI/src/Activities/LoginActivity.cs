/*
 * Shows the login screen: a three-page swipeable preview, member id and password fields prefilled
 * from stored values, a captcha, and sign-up and login buttons. BuildPage does all the view setup.
 * It runs in OnCreate and again on every OnStart, so each time it rebinds views, re-subscribes
 * handlers and carries typed input across. A login tap is accepted only after the captcha view
 * reports that loading has finished. OnLogin validates the input and calls ApiService.Login, and
 * OnFinishLogin then either opens ConfirmPinCodes or calls ContinueToMain. ContinueToMain, reached
 * directly or through OnActivityResult, saves or clears remembered credentials and opens the main
 * navigation activity.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Text;
using Android.Text.Style;
using Android.Views.InputMethods;
using Android.Widget;
using Com.Appsflyer;
using Calvalin.Logging;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.ValueCheckers;
using Log = Calvalin.Logging.Log;
using BelroVex.UI.Adapters;
using BelroVex.UI.Common;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Layout;
using BelroVex.UI.Structs;
using GravityFlags = Android.Views.GravityFlags;

namespace BelroVex.UI.Activities
{
  [Activity(
    Label = "BelroVex",
    Theme = "@style/SherlockActionBarRedLogoBg",
    ScreenOrientation = ScreenOrientation.Nosensor)]
  public class LoginActivity : AppCompatActivity, IVerifiable
  {
    /// <summary>
    /// These are static, so all instances of this activity share them, and both are resolved from
    /// the container again on every BuildPage.
    /// </summary>
    private static ApiService _apiService;
    private static IDevice _device;

    private ViewPager _previewPager;
    private CustomPagerTabStrip _previewStrip;

    private EditText _memberView;
    private EditText _passView;
    private Button _loginButton;
    private Button _signUpButton;
    private DialogManager _dialogManager;
    private CaptchaView _captchaView;
    private CheckBox _rememberPasswordCheckbox;

    public DataVerifier CheckerDictionary { get; set; }

    /// <summary>
    /// Set in BuildPage and used there to choose the text colouring and the button text sizes.
    /// </summary>
    private Language currentLanguage;

    #region Overrides

    [Conditional("TEST")]
    private void InsertDefaultLogPass()
    {
    }

    /// <summary>
    /// This method and its call in BuildPage are compiled only when the TEST symbol is defined;
    /// otherwise the build-timestamp view keeps its layout visibility.
    /// </summary>
    [Conditional("TEST")]
    private void ShowBuildNumber()
    {
      FindViewById<TextView>(Resource.Id.textViewBuildTimestamp).Visibility = Android.Views.ViewStates.Visible;
    }

    protected override void OnCreate(Bundle bundle)
    {
      Log.Trace();
      base.OnCreate(bundle);
      BuildPage();
    }

    private void BuildPage()
    {
      // The language comes from the PM_LOCALE preference, which the sign-up screen's language
      // picker writes; without one, the system locale decides. Enum.Parse throws ArgumentException
      // if the stored text names no Language member.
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

      // The language is switched before SetContentView below inflates the layout.
      LanguageSelector.ChangeLanguage(BaseContext, currentLanguage);

      _apiService = Container.Resolve<ApiService>();
      _device = Container.Resolve<IDevice>();
      // The getter lambda reads _memberView only when the check runs, so it sees whichever view
      // FindViews bound last.
      this.InitVerifier();
      this.SetUpChecker(new DigitStringChecker(), () => _memberView.Text, Resources.GetString(Resource.String.add_number_login));

      _dialogManager = new DialogManager(this);
      // What the user entered survives the rebuild in OnStart (e.g. back from the PIN screen, when
      // ContinueToMain still reads it).
      var entered = _memberView == null ? null : Tuple.Create(_memberView.Text, _passView.Text, _rememberPasswordCheckbox.Checked);
      // SetContentView inflates fresh views and FindViews rebinds every field to them, so the old
      // input has to be captured first. On the very first build _memberView is null and nothing is
      // carried over.
      SetContentView(Resource.Layout.login_page);
      SupportActionBar.Hide();

      FindViews();
      InsertDefaultLogPass();
      // Stored values replace the blank new fields, and a null from either store leaves the
      // field's current text. The checkbox is then checked exactly when a password ended up in the
      // field; for example, a saved password restores Remember as ticked.
      _memberView.Text = LoadMemberId() ?? _memberView.Text;
      _passView.Text = Container.Resolve<SecureStorage>().LoadPassword(this) ?? _passView.Text;
      _rememberPasswordCheckbox.Checked = !string.IsNullOrEmpty(_passView.Text);
      // Input carried from before the rebuild overrides the stored values, including the checkbox
      // state.
      if (entered != null)
      {
        _memberView.Text = entered.Item1;
        _passView.Text = entered.Item2;
        _rememberPasswordCheckbox.Checked = entered.Item3;
      }

      ShowBuildNumber();

      // Keeps the custom strip's indicator in step with the pager while swiping, using the page
      // index plus the fractional offset.
      _previewPager.PageScrolled += (sender, e) =>
      {
        _previewStrip.Position = e.Position;
        _previewStrip.Offset = e.PositionOffset;
      };

      FindViewById<EditText>(Resource.Id.passInput).SetTypeface(Typeface.SansSerif, TypefaceStyle.Bold);

      SpannableString welcomeSpannable = new SpannableString(Strings.WelcomeToBelroVexWallet);
      // The span ranges are character offsets into the localized strings and are applied only for
      // English and Russian; in other languages the text stays uncoloured. ExclusiveExclusive
      // keeps the colour from spreading to text inserted at either end.
      if (currentLanguage == Language.English || currentLanguage == Language.Russian)
      {
        welcomeSpannable.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.red)), 11, 32, SpanTypes.ExclusiveExclusive);
      }
      SpannableString travelTipsSpannable = new SpannableString(Strings.SpeedMakeFastMoneyTransfers);
      if (currentLanguage == Language.English || currentLanguage == Language.Russian)
      {
        travelTipsSpannable.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.red)), 0, 6, SpanTypes.ExclusiveExclusive);
      }
      SpannableString safeguardSpannable = new SpannableString(Strings.SecureYourBusiness);
      if (currentLanguage == Language.English || currentLanguage == Language.Russian)
      {
        safeguardSpannable.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.red)), 0, 6, SpanTypes.ExclusiveExclusive);
        safeguardSpannable.SetSpan(new ForegroundColorSpan(Resources.GetColor(Resource.Color.red)), 36, 50, SpanTypes.ExclusiveExclusive);
      }

      var pages = new[]
      {
        PreviewPage.CreateView(
          this,
          new PreviewPageContent(
            BitmapFactory.DecodeResource(Resources, Resource.Drawable.welcome_icon),
            welcomeSpannable)),
        PreviewPage.CreateView(
          this,
          new PreviewPageContent(
            BitmapFactory.DecodeResource(Resources, Resource.Drawable.travel_tips_icon),
            travelTipsSpannable)),
        PreviewPage.CreateView(
          this,
          new PreviewPageContent(
            BitmapFactory.DecodeResource(Resources, Resource.Drawable.safeguard_icon),
            safeguardSpannable))
      };
      // The strip's count and the adapter's pages come from the same array, so they always match.
      _previewStrip.ViewCount = pages.Length;
      _previewPager.Adapter = new PreviewPageAdapter(pages);

      // Removing before adding leaves at most one subscription of the handler per button, however
      // many times BuildPage runs.
      _signUpButton.Click -= HandleSignUpClick;
      _signUpButton.Click += HandleSignUpClick;
      // These languages get smaller button text; every other language keeps the layout's size.
      if (currentLanguage == Language.Danish || currentLanguage == Language.Italian || currentLanguage == Language.French
        || currentLanguage == Language.Serbian)
      {
        _signUpButton.TextSize = 13;
      }
      if (currentLanguage == Language.Indonesian || currentLanguage == Language.Turkish)
      {
        _loginButton.TextSize = 16;
      }
      // The captcha events gate the login button. BuildPage never subscribes OnLogin itself, so
      // taps do nothing until CaptchaLoadingFinished fires.
      _captchaView.CaptchaLoadingStarted -= CaptchaLoadingStarted;
      _captchaView.CaptchaLoadingStarted += CaptchaLoadingStarted;
      _captchaView.CaptchaLoadingFinished -= CaptchaLoadingFinished;
      _captchaView.CaptchaLoadingFinished += CaptchaLoadingFinished;

      // Right-to-left languages get right-aligned inputs with padding (left, top, right, bottom)
      // of 0, 8, 10, 0.
      if (LanguageSelector.IsRtl())
      {
        _memberView.Gravity = GravityFlags.Right;
        _memberView.SetPadding(0, 8, 10, 0);
        _passView.Gravity = GravityFlags.Right;
        _passView.SetPadding(0, 8, 10, 0);
      }
    }

    /// <summary>
    /// While a new captcha loads, OnLogin is unsubscribed, so taps on Login are ignored.
    /// </summary>
    private void CaptchaLoadingStarted()
    {
      _loginButton.Click -= OnLogin;
    }

    /// <summary>
    /// Removing and then adding leaves exactly one OnLogin subscription even if this event fires
    /// more than once.
    /// </summary>
    private void CaptchaLoadingFinished()
    {
      _loginButton.Click -= OnLogin;
      _loginButton.Click += OnLogin;
    }

    /// <summary>
    /// The page is rebuilt before the captcha load starts, so TryLoadCaptcha acts on the freshly
    /// bound captcha view, whose events were just wired to this activity's handlers.
    /// </summary>
    protected override void OnStart()
    {
      BuildPage();
      base.OnStart();
      _captchaView.TryLoadCaptcha();
    }

    #endregion

    private void FindViews()
    {
      _memberView = FindViewById<EditText>(Resource.Id.loginInput);
      _passView = FindViewById<EditText>(Resource.Id.passInput);
      _loginButton = FindViewById<Button>(Resource.Id.loginButton);
      _signUpButton = FindViewById<Button>(Resource.Id.signupButton);
      _previewPager = FindViewById<ViewPager>(Resource.Id.pagerPreview);
      _previewStrip = FindViewById<CustomPagerTabStrip>(Resource.Id.pagerTabStrip);
      _captchaView = FindViewById<CaptchaView>(Resource.Id.captcha_login);
      _rememberPasswordCheckbox = FindViewById<CheckBox>(Resource.Id.rememberPasswordCheckbox);
    }

    /// <summary>
    /// Returns null when nothing has been saved under PM_USER, and BuildPage then keeps the field's
    /// current text.
    /// </summary>
    private string LoadMemberId()
    {
      return GetSharedPreferences("PM_USER", FileCreationMode.Private).GetString("memberId", null);
    }

    /// <summary>
    /// The optional parameters let this be called directly as well as subscribed to Click. The
    /// checks run in order (member id, password, captcha), and the first failure shows a message
    /// and stops before any request is sent.
    /// </summary>
    private void OnLogin(object sender = null, EventArgs e = null)
    {
      var memberId = _memberView.Text;
      var pass = _passView.Text;
      var captchaValue = _captchaView.Text;

      var memberIdChecker = new MemberIdChecker();
      var passChecker = new PasswordChecker();
      ValueCheckResult result = memberIdChecker.GetValueError(memberId);
      if (result.Status == ValueStatus.Error)
      {
        // The message shows the status, then the checker's text, for example "Error. " followed by
        // the error message.
        PMApplication.ShowMessage(string.Format("{0}. {1}", result.Status, result.ErrorMessage));
        return;
      }

      result = passChecker.GetValueError(pass);
      if (result.Status == ValueStatus.Error)
      {
        PMApplication.ShowMessage(string.Format("{0}. {1}", result.Status, result.ErrorMessage));
        return;
      }

      if (string.IsNullOrEmpty(captchaValue))
      {
        PMApplication.ShowMessage(Resources.GetString(Resource.String.enter_captcha));
        return;
      }

      // show progress
      _dialogManager.ShowIndeterminateProgress();
      // Sends the credentials, the device id and the captcha answer; the result arrives in
      // OnFinishLogin, which passes _dialogManager on to CheckResponse.
      _apiService.Login(memberId, pass, _device.DeviceId, captchaValue, OnFinishLogin);
    }

    private void OnFinishLogin(LoginProcess loginProcess)
    {
      // CheckResponse picks one of the two lambdas. On success, if an SMS or email code is still
      // needed, ConfirmPinCodes starts with both flags passed as "True"/"False" strings and
      // request code 1, and ContinueToMain waits for its result; otherwise login completes at
      // once.
      this.CheckResponse(_dialogManager, loginProcess,
        successLoginProcess =>
        {
          if (loginProcess.NeedSmsCode || loginProcess.NeedEmailCode)
          {
            Intent confirmPinIntent = new Intent(this, typeof(ConfirmPinCodes));
            confirmPinIntent.PutExtra("ConfirmSMSId", loginProcess.NeedSmsCode.ToString());
            confirmPinIntent.PutExtra("ConfirmEMailId", loginProcess.NeedEmailCode.ToString());
            StartActivityForResult(confirmPinIntent, 1);
          }
          else
          {
            ContinueToMain();
          }
        },
        fail =>
        {
          // Every failed attempt reloads the captcha before anything else happens.
          _captchaView.TryLoadCaptcha();
          // If this is about password, then clear password field
          if (fail.ErrorMessage.Contains(BelroVex.Common.Resources.Strings.password))
          {
            _passView.Text = "";
          }
        }
      );
    }

    protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
    {
      // Any Ok result continues, whatever the request code; any other result leaves the user on
      // this page, which OnStart rebuilds with the typed input kept.
      if (resultCode == Result.Ok)
      {
        ContinueToMain();
      }
    }

    // user and pass are validate or came from storage. No need to validate.
    private void ContinueToMain()
    {
      // Finish only schedules the end of the activity, so the view fields stay readable for the
      // storage and tracking calls that follow.
      Finish();
      var secureStorage = Container.Resolve<SecureStorage>();
      // If Remember is ticked, the member id and password are stored; if not, any stored login and
      // password are reset.
      if (_rememberPasswordCheckbox.Checked)
      {
        secureStorage.StoreLoginAndPassword(_memberView.Text, _passView.Text, this);
      }
      else
      {
        secureStorage.ResetPasswordAndLogin(this);
      }

      PMApplication.ClearFields();

      // Reports a Login event to AppsFlyer, tagged with the member id.
      AppsFlyerLib.TrackEvent(this, Strings.Login, new Dictionary<string, Java.Lang.Object> { { "MemberId", _memberView.Text } });

      StartActivity(typeof(MainNavigationActivity));
    }

    private void HandleSignUpClick(object sender, EventArgs e)
    {
      StartActivity(typeof(SignUpActivity));
    }
  }
}
