/*
 * Reads which codes are needed, hides the fields of the others and gives each needed field an
 * empty check. A click then checks the fields, shows a progress dialog and sends the codes through
 * ApiService.ConfirmPincodes. A good answer closes the screen with an Ok result;
 * CheckResponseCurried shows any other answer.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// Second login step: the PIN codes the service sent by SMS and/or e-mail. LoginActivity says
    /// which ones are needed ("True"/"False" extras) and goes on to the main screen on an Ok result.
    /// </summary>
    [Activity(Theme = "@style/SherlockActionBarEmptyBg", Icon = "@drawable/smalllogo_noback",
        ScreenOrientation = ScreenOrientation.Nosensor, Label = "@string/ConfirmPinCodesTitle")]
    public class ConfirmPinCodes : ActivityWithBackButton, IVerifiable
    {
        private bool _needSmsCode;
        private bool _needEmailCode;

        public DataVerifier CheckerDictionary { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.confirm_pin_codes);

            // The match is exact and case-sensitive, so a missing extra or "true" counts as not
            // needed.
            _needSmsCode = Intent.GetSavedString("ConfirmSMSId", bundle) == bool.TrueString;
            _needEmailCode = Intent.GetSavedString("ConfirmEMailId", bundle) == bool.TrueString;

            // Only the codes the service asked for are shown and must be filled in.
            this.InitVerifier();
            SetUpCodeField(Resource.Id.smsCode, _needSmsCode, Resource.String.EnterSmsCode);
            SetUpCodeField(Resource.Id.emailCode, _needEmailCode, Resource.String.EnterEmailCode);

            FindViewById<Button>(Resource.Id.confirmPinCodesButton).Click += OnConfirmClick;
        }

        private void SetUpCodeField(int id, bool needed, int emptyMessage)
        {
            if (needed)
            {
                // The text is read each time the check runs, not now, so it sees what the user has
                // typed.
                this.SetUpChecker(new EmptyStringChecker(""), () => FindViewById<EditText>(id).Text, GetString(emptyMessage));
            }
            else
            {
                FindViewById(id).Visibility = ViewStates.Gone;
            }
        }

        private void OnConfirmClick(object sender, EventArgs e)
        {
            // Hidden fields got no check, so only the needed codes can stop the request here.
            if (!this.StateIsValid())
            {
                return;
            }

            DialogManager.ShowIndeterminateProgress();
            // The callback comes first, then the codes; a code that is not needed goes as null,
            // not as the hidden field's text.
            ApiService.ConfirmPincodes(
                this.CheckResponseCurried<LoginProcess>(DialogManager, success =>
                {
                    SetResult(Result.Ok);
                    Finish();
                }),
                _needSmsCode ? FindViewById<EditText>(Resource.Id.smsCode).Text : null,
                _needEmailCode ? FindViewById<EditText>(Resource.Id.emailCode).Text : null);
        }
    }
}
