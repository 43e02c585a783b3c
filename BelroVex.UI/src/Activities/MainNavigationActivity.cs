/*
 * Hosts six fragment pages in a ViewPager with a tab strip and shows the options menu that belongs
 * to the current page. OnCreate starts account auto-update in ApiService, and OnDestroy stops it.
 * It also sets the static DialogManager and registers this activity as the Context in the TinyIoC
 * container. When the page changes, HandlePageSelected records the new index, hides the keyboard
 * and notifies fragments that implement IShowNotified. It then invalidates the menu so that
 * OnCreateOptionsMenu inflates the menu id stored for that index. Pressing back opens a log-out or
 * quit choice instead of leaving.
 */
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.View;
using Android.Support.V7.App;
using Android.Views;
using Android.Views.InputMethods;
using BelroVex.Common;
using BelroVex.Common.Resources;
using BelroVex.UI.Adapters;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Fragments;
using BelroVex.UI.Fragments.Common;
using BelroVex.UI.Helpers.Extensions;
using BelroVex.UI.Structs;
using Calvalin.Logging;
using Calvalin.BelroVex.Common;
using TinyIoC;
using View = Android.Views.View;

namespace BelroVex.UI.Activities
{
	[Activity(
		Label = "BelroVex",
		LaunchMode = LaunchMode.SingleTask,
		ScreenOrientation = ScreenOrientation.Portrait,
		Theme = "@style/SherlockActionBarRedLogoBg"
	)]
	public class MainNavigationActivity : AppCompatActivity
	{
		List<FragmentAdapterPage> _fragmentTypes;
		FixedPagerAdapter _pagerAdapter;
		ViewPager _pager;
		PagerTabStrip _strip;
		int _selectedFragmentNumber;

		protected ApiService ApiService { get; private set; }
		/// <summary>
		/// Static, so other classes see the manager of the most recently created instance; each
		/// OnCreate replaces it.
		/// </summary>
		public static DialogManager DialogManager { get; private set; }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			Log.Trace();

			ApiService = Container.Resolve<ApiService>();
			ApiService.SetAccountsAutoupdate(true);

			base.OnCreate(savedInstanceState);
			SetContentView(Resource.Layout.mainNavigation);

			DialogManager = new DialogManager(this);

			// After this, resolving Context from the current container returns this activity
			// instance.
			TinyIoCContainer.Current.Register<Android.Content.Context>(this);

			FindViews();

			_strip.TabIndicatorColor = Resources.GetColor(Resource.Color.button_background);

			// List order fixes the page indices; _selectedFragmentNumber indexes this list to
			// choose the menu resource.
			_fragmentTypes = new List<FragmentAdapterPage>
			{
				new FragmentAdapterPage(typeof(PaymentFragment), Strings.PAYMENT.ToUpper(), Resource.Menu.confirm),
				new FragmentAdapterPage(typeof(ExchangeFragment), Strings.EXCHANGE.ToUpper(), Resource.Menu.submit),
				new FragmentAdapterPage(typeof(AccountFragment), Strings.ACCOUNT.ToUpper(), Resource.Menu.account),
				new FragmentAdapterPage(typeof(DepositFragment), Strings.DEPOSIT.ToUpper(), Resource.Menu.submit),
				new FragmentAdapterPage(typeof(WithdrawFragment), Strings.WITHDRAW.ToUpper(), Resource.Menu.submit),
				new FragmentAdapterPage(typeof(SupportFragment), Strings.SUPPORT.ToUpper(), Resource.Menu.support)
			};

			_pagerAdapter = new FixedPagerAdapter(_fragmentTypes, SupportFragmentManager);
			_pager.Adapter = _pagerAdapter;

			// Must stay equal to AccountFragment's position in _fragmentTypes, which is 2.
			_selectedFragmentNumber = 2; // Account
			_pager.SetCurrentItem(_selectedFragmentNumber, false);
			// The handler is attached after the initial SetCurrentItem, so that first positioning
			// never runs HandlePageSelected.
			_pager.PageSelected += HandlePageSelected;
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			ApiService.SetAccountsAutoupdate(false);
		}

		void HandlePageSelected(object sender, ViewPager.PageSelectedEventArgs e)
		{
			_selectedFragmentNumber = e.Position;
			var fragment = (FragmentBase)_pagerAdapter.GetItem(_selectedFragmentNumber);
			HideKeyboard();

			if (fragment is IShowNotified)
				((IShowNotified)fragment).OnShow();

			// Makes Android call OnCreateOptionsMenu again, which inflates the newly selected
			// page's menu.
			SupportInvalidateOptionsMenu();
		}

		private void HideKeyboard()
		{
			try
			{
				InputMethodManager inputManager = (InputMethodManager)GetSystemService(InputMethodService);
				View view = CurrentFocus;
				// When nothing has focus, CurrentFocus is null and this line throws; the catch
				// below logs the error instead of crashing.
				inputManager.HideSoftInputFromWindow(view.WindowToken, HideSoftInputFlags.None);
			}
			catch (Exception error)
			{
				Log.Error("Cannot hide keyboard: {0}", error);
			}
		}

		public override void OnBackPressed()
		{
			// Back never leaves directly: the user picks log out (LogOut with true) or
			// FinishAffinity, which finishes this activity and those below it in its task.
			DialogManager.ShowSelection2(
				Strings.PleaseSelectAnActionOrPressBackAgainToCancel,
				Strings.Quit,
				Strings.LogOut,
				() => { this.LogOut(DialogManager, true); },
				Strings.CloseApplication,
				FinishAffinity
			);
		}

		void FindViews()
		{
			_pager = FindViewById<ViewPager>(Resource.Id.pager);
			_strip = FindViewById<PagerTabStrip>(Resource.Id.strip);
		}

		protected override void OnSaveInstanceState(Bundle outState)
		{
			Log.Trace();
			base.OnSaveInstanceState(outState);
		}

		public override bool OnCreateOptionsMenu(IMenu menu)
		{
			var menuId = _fragmentTypes[_selectedFragmentNumber].MenuId;
			MenuInflater.Inflate(menuId, menu);
			return true;
		}
	}
}
