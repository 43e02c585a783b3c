/*
 * Confirms a payment described by a PaymentConfirmContent that arrives serialized in the Intent.
 * It first settles the fee, then sends the payment, and asks for a code card entry when the server
 * requires one. The fee is zero without a server call when the target is one of the user's own
 * accounts; otherwise it comes from GetPaymentFee. The fee callback stores the fee in _content and
 * shows the amount with the fee. The proceed button sends the payment with that stored fee. A
 * response with a positive CodeCardNumber opens a CodeCardDialog whose code goes to
 * PaymentCardcode; either path ends in ShowFinalMessage, which finishes with Result.Ok.
 */
using System;
using System.Linq;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;

using BelroVex.Common.Resources;
using System.Collections.Generic;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using Com.Appsflyer;
using BelroVex.Common;
using BelroVex.UI.Inflations;
using Activity = Android.App.Activity;
using Android.Content;
using Java.Lang;
using Java.Util;
using System.Globalization;
using Calvalin.BelroVex.Common.Enums;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;

namespace BelroVex.UI.Activities
{
	[Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/ConfirmPayment", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
	public class PaymentConfirm : ActivityWithBackButton
	{
		PaymentConfirmContent _content;

		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);

			SetContentView(Resource.Layout.paymentConfirm);

			// The extra's key is the full type name of PaymentConfirmContent, so the sender must
			// use the same key.
			var content = Intent.GetStringExtra(typeof(PaymentConfirmContent).ToString());
			_content = Serializer.DeserializeObject<PaymentConfirmContent>(content);

			FindViewById<TextView>(Resource.Id.accountName).Text = _content.ToAccount;

			var inflater = LayoutInflater.From(this);
			var fromAccountView = inflater.CreateAccountItemView(_content.FromAccount);

			FindViewById<ViewGroup>(Resource.Id.fromAccount).AddView(fromAccountView);

			FindViewById<Button>(Resource.Id.proceedPayee).Click += ProcessPayee;

			// A target name that matches one of the user's own account names counts as an internal
			// transfer. The callback gets a locally built Ok response with a zero fee, and the
			// return skips the API request.
			if (ApiService.User.Accounts.Select(x => x.AccountName).Contains(_content.ToAccount))
			{
				GetPaymentFeeCallback(new PaymentFee
				{
					Status = ResponseStatus.Ok,
					Fee = 0.0m
				});
				return;
			}
				

			ApiService.GetPaymentFee(_content.Amount, _content.FromAccount.AccountCurrency, GetPaymentFeeCallback);
		}

		void GetPaymentFeeCallback(PaymentFee paymentFee)
		{
			PMApplication.Post(() => FindViewById(Resource.Id.amountFeeLayout).Visibility = ViewStates.Gone);
			this.CheckResponse(DialogManager, paymentFee, successPaymentFee =>
				{
					// Stored so that ProcessPayee and PaymentCardcode send the same fee that was
					// shown.
					_content.Fee = successPaymentFee.Fee;
					// "G29" with the invariant culture drops trailing zeros and uses a dot, so
					// 10.50m becomes "10.5", followed by the currency string.
					var amountWithFeeString = string.Format(
						"{0} {1}",
						_content.AmountWithFee.ToString("G29", CultureInfo.InvariantCulture),
						_content.FromAccount.AccountCurrency.GetString()
					);
					FindViewById<TextView>(Resource.Id.amount).Text = amountWithFeeString;
				}
			);
		}

		void ProcessPayee(object sender, EventArgs e)
		{
			// The text from the notes view is what is sent as the payee name.
			var payeeName = FindViewById<TextView>(Resource.Id.notes).Text;
			DialogManager.ShowIndeterminateProgress();
			// The response goes through CheckResponseCurried with DialogManager before it reaches
			// OnProcessPayeeCallback.
			ApiService.SendPayment(_content.FromAccount.AccountName, _content.ToAccount, _content.Amount, _content.Fee, payeeName, this.CheckResponseCurried<SendPaymentResponse>(DialogManager, OnProcessPayeeCallback));
		}

		void OnProcessPayeeCallback(SendPaymentResponse response)
		{
			// A code card number of zero or less means no code card step, so the payment is
			// treated as finished.
			if (response.CodeCardNumber <= 0)
			{
				ShowFinalMessage();
				return;
			}

			// Declared before it is assigned so the lambda can capture it and hand the dialog to
			// OnConfirmCodeCardNumber.
			CodeCardDialog dialog = null;
			dialog = new CodeCardDialog(
				this,
				response.CodeCardNumber,
				Strings.sendaPayment,
				codeCardNum =>
				{
					DialogManager.ShowIndeterminateProgress();
					// The operation id from the first response links the entered code to the
					// pending payment.
					ApiService.PaymentCardcode(
						codeCardNum,
						response.OperationId,
						_content.FromAccount.AccountName,
						_content.ToAccount,
						_content.Amount,
						_content.Fee,
						successResponse => OnConfirmCodeCardNumber(successResponse, dialog)
					);
				});
			dialog.Show();
		}

		void OnConfirmCodeCardNumber(SendCardCodeResponse response, CodeCardDialog dialog)
		{
			// Clears the code field after every response, so a retry starts with an empty entry;
			// the dialog is not closed here.
			PMApplication.Post(() => ((EditText)dialog.FindViewById(Resource.Id.codecardnumber)).Text = "");
			this.CheckResponse(DialogManager, response, successResponse => ShowFinalMessage());
		}

		void ShowFinalMessage()
		{
			AppsFlyerLib.TrackEvent(this, Strings.PaymentSuccessful2, new Dictionary<string, Java.Lang.Object>() { [Strings.AccountName] = _content.FromAccount.AccountName });
			DialogManager.ShowNotificationModal(
				Strings.PaymentSuccessful,
				PMApplication.GetString(Resource.String.ok),
				() =>
				{
					// Result.Ok tells the calling activity that the payment went through.
					SetResult(Result.Ok, null);
					Finish();
				}
			);
		}
	}
}
