/*
 * Lets the user pick a currency for a new account and asks ApiService to create it. The list rows
 * come from every AccountCurrency value, turned into display strings in the same order, so a
 * tapped row's index also indexes _accountTypes. Tapping a row only records its index. The yes
 * button checks that a row was picked, then detaches itself, shows a progress dialog and calls
 * AddAccount. The response handler either finishes with Result.Ok or re-attaches the button
 * handler so the user can try again.
 */
using System;
using System.Linq;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.Enums;
using AccountCurrency = Calvalin.BelroVex.Common.Enums.AccountCurrency;
using AccountCurrencyHelper = Calvalin.BelroVex.Common.Enums.AccountCurrencyHelper;
using CreatedAccount = Calvalin.BelroVex.Common.ApiDataModel.UserApiData.CreatedAccount;
using Strings = BelroVex.Common.Resources.Strings;
using BelroVex.Common;
using Android.Content;
using BelroVex.UI.Inflations;
using Activity = Android.App.Activity;
using Android.Support.V7.App;

namespace BelroVex.UI.Activities
{
	[Activity(Icon = "@drawable/smalllogo_noback", Label = "@string/AddAccount", ScreenOrientation = Android.Content.PM.ScreenOrientation.Portrait, Theme = "@style/SherlockActionBarEmptyBg")]
	public class AddAccountActivity : AppCompatActivity
	{
		/// <summary>
		/// Enum.GetValues returns values sorted by their underlying number, and
		/// _accountTypesStrings keeps that order, so row i matches _accountTypes[i].
		/// </summary>
		static readonly AccountCurrency[] _accountTypes = (AccountCurrency[])Enum.GetValues(typeof(AccountCurrency));
		static readonly string[] _accountTypesStrings = _accountTypes.Select(AccountCurrencyHelper.GetString).ToArray();

		ViewGroup _accountTypeList;
		View _buttonYes;
		View _buttonNo;
		/// <summary>
		/// Holds -1 until a row is tapped; HandleSelectClick refuses to proceed while it is
		/// negative.
		/// </summary>
		int _selectedIndex;
		private ApiService _apiService;
		private DialogManager _dialogManager;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.addAccount);
			SetTheme(Resource.Style.Theme_SherlockZero_Bg);

			_dialogManager = new DialogManager(this);
			_apiService = Container.Resolve<ApiService>();

			// Must run after _apiService is set, because FindAllViews reads the additional account
			// count from _apiService.User.
			FindAllViews();

			_selectedIndex = -1;
			_accountTypeList.SetViewsFocusable<string>(_accountTypesStrings, CreateItemView, (item, i) => _selectedIndex = i, Resource.Id.yes_ok);
		}

		View CreateItemView(string item, ViewGroup owner)
		{
			var itemV = (TextView)LayoutInflater.From(this).Inflate(
				Resource.Layout.conformation_templates_item,
				owner,
				false);

			itemV.Text = item;

			return itemV;
		}

		void AccountSelected(AccountCurrency accountCurrency)
		{
			// Detaching the handler stops a second tap from sending a duplicate request while this
			// one is pending.
			_buttonYes.Click -= HandleSelectClick;
			_dialogManager.ShowIndeterminateProgress(Strings.CreatingAccount);

			_apiService.AddAccount(accountCurrency, OnCreateAccountCallback);
		}

		void OnCreateAccountCallback(CreatedAccount createdAccount)
		{
			this.CheckResponse(_dialogManager, createdAccount, success =>
			{
				SetResult(Result.Ok);
				Finish();
			}, fail =>
			{
				// Restores the handler that AccountSelected removed, so a failed request can be
				// retried.
				_buttonYes.Click += HandleSelectClick;
			});
		}

		private void FindAllViews()
		{
			var textTitle = FindViewById<TextView>(Resource.Id.text_title);
			textTitle.TextFormatted = Android.Text.Html.FromHtml(textTitle.Text);

			var textDesc = FindViewById<TextView>(Resource.Id.text_description);
			var count = _apiService.User.AdditionalAccountCount;
			// Replaces the "%n" placeholder with the count before parsing as HTML; with a count of
			// 3 every "%n" becomes "3".
			textDesc.TextFormatted = Android.Text.Html.FromHtml(textDesc.Text.Replace("%n", count.ToString()));

			_accountTypeList = FindViewById<ViewGroup>(Resource.Id.accounts_list);
			_buttonYes = FindViewById(Resource.Id.yes_ok);
			_buttonNo = FindViewById(Resource.Id.close_window);
			_buttonNo.Click += (s, e) => Finish();
			_buttonYes.Click += HandleSelectClick;
		}

		void HandleSelectClick(object sender, EventArgs e)
		{
			if (_selectedIndex < 0)
			{
				PMApplication.ShowMessage(Resource.String.SelectAccountType);
				return;
			}

			AccountSelected(_accountTypes[_selectedIndex]);
		}
	}
}
