/*
 * Android screens for the certified-partner list, support tickets, splash start and one-time
 * passwords. The ticket messages screen loads one ticket's messages, sends replies and closes the
 * ticket. It passes a chosen message to the details screen as serialized JSON in an intent extra.
 * The password generator reads a stored secret, asks the server for its time, builds a TOTP
 * generator from the two and refreshes code and countdown each second while resumed. The init
 * screen saves a secret typed into its field or scanned from a barcode, and the generator reads it
 * back on its next resume.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Net;
using Android.Support.V7.App;
using Android.Views;
using Android.Widget;
using Com.Appsflyer;
using OtpNet;
using BelroVex.Common.Resources;
using BelroVex.UI.Common;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.Logging;
using Calvalin.BelroVex;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.Common.ApiDataModel.TransferApiData;
using Calvalin.BelroVex.Common.Enums;
using Fragment = Android.Support.V4.App.Fragment;
using ZXing.Mobile;
using static Android.Views.View;

namespace BelroVex.UI.Activities
{
    [Activity (
		  Icon = "@drawable/smalllogo_noback"
		  , Label = "@string/CertifiedPartners"
		  , Theme = "@style/SherlockActionBarEmptyBg"
		  , ScreenOrientation = ScreenOrientation.Landscape)]
    public class PartnersActivity : ActivityWithBackButton
    {
        /// <summary>
        /// Set by ReceivePartners and passed to the adapter, so HandleItemClick can index it by the
        /// clicked list position.
        /// </summary>
        List<Partner> items;
        protected override void OnCreate (Bundle bundle)
        {
            base.OnCreate (bundle);
			SetContentView (Resource.Layout.PartnersActivity);

			var dialogManager = new DialogManager (this);
			ApiService apiService = Container.Resolve<ApiService> ();
			dialogManager.ShowIndeterminateProgress (Strings.FetchingPartnersList);
			// The reply goes through CheckResponseCurried with the same dialog manager that shows
			// the progress, and ReceivePartners receives the typed PartnerList.
			apiService.GetCertifiedPartners (this.CheckResponseCurried<PartnerList> (dialogManager, ReceivePartners));
			Title = Strings.CertifiedPartners;
		}

		void ReceivePartners(PartnerList typedResponse)
		{
			items = typedResponse.Partners;

			var listView = FindViewById<ListView> (Resource.Id.PartnersListView);
			listView.Adapter = new ArrayAdapter<Partner> (this, Resource.Layout.PartnerListItem, Resource.Id.TextView , items);
			// The click handler is attached only after items is set, so a click cannot index a
			// list that has not arrived yet.
			listView.ItemClick += HandleItemClick;
		}

		void HandleItemClick (object sender, AdapterView.ItemClickEventArgs e) {
			// Each partner's Link is parsed as a URI and opened with ActionView, leaving the
			// choice of app to the system.
			var uri = Android.Net.Uri.Parse (items[e.Position].Link);
			var intent = new Intent(Intent.ActionView, uri);
			StartActivity(intent);
		}
    }

    [Activity (
		  Icon = "@drawable/smalllogo_noback"
		  , Label = "@string/Messages"
		  , Theme = "@style/SherlockActionBarEmptyBg"
		  , ScreenOrientation = ScreenOrientation.Landscape)]
    public class TicketMessagesActivity : ActivityWithBackButton, IVerifiable
	{
		/// <summary>
		/// Ticket state read from the intent; TicketStatus is changed locally after a close and
		/// drives the send button, the menu and the checks in SendMessage.
		/// </summary>
		TicketMessagesContent _content;
		MessageListAdapter _messageListAdapter;
		/// <summary>
		/// Row shown at the bottom of the list while messages load: GetMessages adds it and the
		/// load callback removes it.
		/// </summary>
		View _footer;

		/// <summary>
		/// Backs the IVerifiable extension calls InitVerifier, SetUpChecker and StateIsValid used
		/// in this class.
		/// </summary>
		public DataVerifier CheckerDictionary { get; set; }

		protected override void OnCreate (Bundle bundle)
		{
			Log.Trace ();
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.MessagesActivity);

			_footer = LayoutInflater.From (this).Inflate (Resource.Layout.TicketDetailsListItem, null);
			var str = Intent.GetStringExtra (typeof(TicketMessagesContent).ToString ());
			// The ticket arrives as serialized JSON in an extra keyed by the content type's full
			// name. OnListItemClick uses the same pattern for the details screen.
			_content = Serializer.DeserializeObject<TicketMessagesContent> (str);
			Title = String.Format ("{0}/{1}", _content.TicketId, _content.Subject);

			this.InitVerifier ();
			// The message text is read through the lambda each time the checker runs, so the
			// field's current input is checked, with EmptyMessage as the error text.
			this.SetUpChecker (
				new Calvalin.BelroVex.ValueCheckers.EmptyStringChecker(""),
				() => FindViewById<EditText>(Resource.Id.MessageText_).Text,
				Resources.GetString(Resource.String.EmptyMessage));

			_messageListAdapter = new MessageListAdapter (this, new List<TicketMessage> (), OnListItemClick);
			var listView = FindViewById<ListView> (Resource.Id.MessageListView);
			listView.AddFooterView (_footer);
			listView.Adapter = _messageListAdapter;


            // Right-to-left languages get a right-aligned input; SetPadding takes left, top, right
            // and bottom in pixels.
            if (LanguageSelector.IsRtl())
            {
                FindViewById<EditText>(Resource.Id.MessageText_).Gravity = GravityFlags.Right;
             	FindViewById<EditText>(Resource.Id.MessageText_).SetPadding(14, 11, 14, 0);
            }
            
			// Runs before the first load, so a ticket that is not Opened starts with its input and
			// send button disabled.
			SyncUIWithClosedStatus ();
			GetMessages(true);
		}

		void SyncUIWithClosedStatus()
		{
			var btn = FindViewById<Button> (Resource.Id.SendButton_);

			// Any status other than Opened disables the input, not only Closed.
			if (_content.TicketStatus != TicketStatus.Opened)
			{
				var txt = FindViewById<EditText> (BelroVex.UI.Resource.Id.MessageText_);
				txt.Enabled = false;
				txt.Hint = this.Resources.GetString (BelroVex.UI.Resource.String.MessageIsClosed);

				// Removing before any add keeps at most one SendMessage subscription, since this
				// method runs again after a close.
				btn.Click -= SendMessage;
				btn.Enabled = false;
				btn.Invalidate ();
			}
			else
			{
				btn.Click -= SendMessage;
				btn.Click += SendMessage;
			}
		}

		void OnListItemClick(TicketMessage message)
		{
			var intent = new Intent (this, typeof (MessageDetailsActivity));

			// Only subject, department, status and the message text go to the details screen,
			// keyed by the content type's full name, which MessageDetailsActivity reads back.
			var content = new MessageDetailsContent
			{
				Subject = _content.Subject,
				Department = _content.Department,
				TicketStatus= _content.TicketStatus,
				Message=message.Text,
			};

			var s=Serializer.SerializeObject(content);
			intent.PutExtra (content.GetType().ToString(), s);
			StartActivity (intent);
		}

		/// <summary>
		/// serverRequest is passed through to GetTicketMessages; OnCreate and the refresh option
		/// pass true, the reload after a send passes false.
		/// </summary>
		void GetMessages(bool serverRequest)
		{
			_messageListAdapter.Clear ();

			var listView = FindViewById<ListView> (Resource.Id.MessageListView);
			// Removing first keeps a single footer when a new load starts while the previous one's
			// footer is still attached.
			listView.RemoveFooterView (_footer);
			listView.AddFooterView (_footer);

			ApiService.GetTicketMessages (_content.TicketId,OnLoadMessagesCallback, serverRequest);
		}

		void OnLoadMessagesCallback(TicketMessages messages)
		{
			PMApplication.Post (() =>
			{
				var listView = FindViewById<ListView> (Resource.Id.MessageListView);
				// The footer is removed before CheckResponse, so it disappears on a failed
				// response too.
				if (listView != null) listView.RemoveFooterView (_footer);
				this.CheckResponse (this.DialogManager, messages, (TicketMessages response) =>
				{
					if (messages.Messages != null)
					{
						try
						{
							// Dates are numeric strings parsed as long and sorted oldest first;
							// the sort runs in ToList before the Clear below, so a bad date throws
							// before anything is added and the adapter stays as GetMessages left
							// it, empty.
							var list = messages.Messages.OrderBy ((TicketMessage p) => long.Parse(p.Date))
								.ToList ();
							_messageListAdapter.Clear ();

							foreach (var item in list)
							{
								_messageListAdapter.Add (item);

								// A stored answer is shown as its own entry right after the
								// message it answers, with the sender flipped, dated one millisecond
								// (in the ticks that Date counts) after it.
								if (!string.IsNullOrEmpty (item.Answer))
								{
									// Example: a customer message dated "5000000" with an answer
									// yields a support entry dated "5010000", since
									// TicksPerMillisecond is 10000.
									var newMessage = new TicketMessage ()
									{
										Date = (long.Parse(item.Date) + TimeSpan.TicksPerMillisecond).ToString(),
										Sender = item.Sender == Sender.Customer ? Sender.Support : Sender.Customer,
										Text = item.Answer
									};

									_messageListAdapter.Add (newMessage);
								}
							}
						}
						catch (System.Exception ex)
						{
							// Any exception while building the list, such as an unparsable date,
							// is shown through the Strings.Exception format with its message.
							PMApplication.ShowMessage(System.String.Format(Strings.Exception, ex.Message));
						}
					} ;
				});
			});
		}

		public override bool OnCreateOptionsMenu (IMenu menu)
		{
			// The close option is offered only for an open ticket whose sender is the customer;
			// OnCloseTicketCallback invalidates the menu so this runs again with the new status.
			if(_content.TicketStatus == TicketStatus.Opened && _content.TicketSender == Sender.Customer)
			{
				this.MenuInflater.Inflate (Resource.Menu.MessagesActivityMenu, menu);
			}
			else
			{
				this.MenuInflater.Inflate (Resource.Menu.MessagesActivityMenuNotOpenned, menu);
			}
			return base.OnCreateOptionsMenu (menu);
		}

		public override bool OnOptionsItemSelected (IMenuItem item)
		{
			switch (item.ItemId) 
			{
				case Resource.Id.CloseTicketButton_:
				CloseTicket ();
				return true;
				case Resource.Id.RefreshButton_:
				RefreshMessages();
				return true;
				default:
				return base.OnOptionsItemSelected (item);
			}
		}

		void CloseTicket()
		{
			DialogManager.ShowIndeterminateProgress(Strings.Closingticket);
			// CloseTicket shows progress and routes the reply through CheckResponseCurried, so
			// OnCloseTicketCallback runs with the checked ApiResponse.
			ApiService.CloseTicket (_content.TicketId, this.CheckResponseCurried<ApiResponse> (DialogManager, OnCloseTicketCallback));
		}

		void OnCloseTicketCallback(ApiResponse response)
		{
			PMApplication.ShowMessage (Resources.GetString(Resource.String.TicketWasClosedSuccessfull));
			// The status is changed locally rather than reloaded, and SetResult(Ok) goes to
			// whichever activity started this one for a result.
			_content.TicketStatus = TicketStatus.Closed;
			SetResult (Result.Ok);
			this.SupportInvalidateOptionsMenu ();
			SyncUIWithClosedStatus ();
		}

		void SendMessage(object sender, EventArgs e)
		{
			// A Closed ticket gets a message; other non-Opened states fall through and the check
			// below does nothing.
			if (_content.TicketStatus == TicketStatus.Closed)
			{
				PMApplication.ShowMessage (Resources.GetString(Resource.String.TicketIsClosed));
				return;
			}

			if (this.StateIsValid () && _content.TicketStatus == TicketStatus.Opened)
			{
				// The handler is detached while the request runs so repeated taps cannot send
				// twice; OnSendMessageCallback reattaches it whether or not the send succeeded.
				FindViewById<Button> (Resource.Id.SendButton_).Click -= SendMessage;
				DialogManager.ShowIndeterminateProgress(Strings.SendMessage);
				// Unlike CloseTicket, the callback is passed directly, so the response check
				// happens inside OnSendMessageCallback.
				ApiService.SendAnswer (_content.TicketId, FindViewById<EditText>(Resource.Id.MessageText_).Text, OnSendMessageCallback);
			}
		}

		void OnSendMessageCallback(ApiResponse response)
		{
			PMApplication.Post(() =>
			{
				// Remove-then-add restores exactly one subscription even if one is already
				// attached.
				FindViewById<Button> (Resource.Id.SendButton_).Click -= SendMessage;
				FindViewById<Button> (Resource.Id.SendButton_).Click += SendMessage;
				this.CheckResponse (this.DialogManager, response, (ApiResponse responseSuccess) =>
				{
					// Only on success is the field cleared and the list reloaded, with
					// serverRequest false.
					FindViewById<TextView>(Resource.Id.MessageText_).Text = "";
					GetMessages(false);
				});
			});
		}

		void RefreshMessages()
		{
			GetMessages(true);				
		}
    }

    [Activity (
		  Icon = "@drawable/smalllogo_noback"
		  , Label = "@string/Messages"
		  , Theme = "@style/SherlockActionBarEmptyBg"
		  , ScreenOrientation = ScreenOrientation.Landscape)]
    public class MessageDetailsActivity : ActivityWithBackButton 
	{
		MessageDetailsContent _content;

		protected override void OnCreate (Bundle bundle)
		{
			Log.Trace ();
			base.OnCreate (bundle);
			SetContentView (Resource.Layout.MessageDetailsActivity);

			// Reads the extra written by TicketMessagesActivity.OnListItemClick under the same
			// type-name key.
			var str = Intent.GetStringExtra (typeof(MessageDetailsContent).ToString ());
			_content = Serializer.DeserializeObject<MessageDetailsContent> (str);

			FillView ();
		}

		void FillView()
		{
			FindViewById<TextView> (Resource.Id.SubjectText_).Text=_content.Subject;
			FindViewById<TextView> (Resource.Id.SenderText_).Text=_content.Department;
			// The status shows the enum member's name rather than a resource string.
			FindViewById<TextView> (Resource.Id.StatusText_).Text=_content.TicketStatus.ToString();
			FindViewById<TextView> (Resource.Id.MessageTextDetails_).Text=_content.Message;

			// Same right-to-left alignment and padding as the ticket input, applied to each of the
			// four fields.
			if (LanguageSelector.IsRtl())
			{
                FindViewById<TextView>(Resource.Id.SubjectText_).Gravity = GravityFlags.Right;
                FindViewById<TextView>(Resource.Id.SubjectText_).SetPadding(14, 11, 14, 0);

                FindViewById<TextView>(Resource.Id.SenderText_).Gravity = GravityFlags.Right;
                FindViewById<TextView>(Resource.Id.SenderText_).SetPadding(14, 11, 14, 0);

                FindViewById<TextView>(Resource.Id.StatusText_).Gravity = GravityFlags.Right;
                FindViewById<TextView>(Resource.Id.StatusText_).SetPadding(14, 11, 14, 0);

                FindViewById<TextView>(Resource.Id.MessageTextDetails_).Gravity = GravityFlags.Right;
                FindViewById<TextView>(Resource.Id.MessageTextDetails_).SetPadding(14, 11, 14, 0);

            }
		}
    }
    
    [Activity(Label = "BelroVex"
              ,MainLauncher = true
              ,Theme = "@style/Theme.Splash"
              ,ScreenOrientation = ScreenOrientation.Landscape)]
    public class SplashScreenActivity : AppCompatActivity 
	{
        /// <summary>
        /// Runs on every start: the tracking call is sent, LoginActivity is started and this
        /// activity finishes so Back does not return to the splash.
        /// </summary>
        protected override void OnStart()
        {
            base.OnStart();
            AppsFlyerLib.SetAppsFlyerKey("YOUR_APPSFLYER_DEV_KEY");
            AppsFlyerLib.SendTracking(this);

            StartActivity(typeof(LoginActivity));
            this.Finish();
        }
    }

    [Activity(Icon = "@drawable/smalllogo_noback"
              , Label = "@string/OTPGeneratorTitle"        
              ,Theme = "@style/SherlockActionBarEmptyBg"
              ,ScreenOrientation = ScreenOrientation.Landscape)]
    public class PasswordGeneratorActivity : ActivityWithBackButton
    {
        /// <summary>
        /// Created with the activity on the UI thread, so the tick callbacks posted to it run
        /// there.
        /// </summary>
        private Handler handler = new Handler();
                
        private TextView timerTextView;
        private TextView passwordTextView;

        /// <summary>
        /// Replaced in OnCreate by the DarkGray resource, the color used while more than 10 seconds
        /// remain.
        /// </summary>
        private Color darkGray = Color.Blue;

        /// <summary>
        /// Set in OnResume from storage and cleared when the secret fails to decode; it picks the
        /// visible view, whether a menu exists and whether OnPause stops the timer.
        /// </summary>
        private bool isSecretExists;

        /// <summary>Between OnResume and OnPause: only then may a date reply start the timer.</summary>
        private bool isResumed;

        private ApiService _apiService;

        private DateTime serverTime;
        private TimeSpan differenceBetweenRealAndServerTime;


        /// <summary>
        /// Non-null only between a successful date reply and OnPause; UpdateRemainingTimeAction
        /// stops its loop when it is null.
        /// </summary>
        private Totp totp;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.HomeActivity);

            timerTextView = FindViewById<TextView>(Resource.Id.RemainingTimer_);
            passwordTextView = FindViewById<TextView>(Resource.Id.PasswordView_);
            darkGray = Resources.GetColor(Resource.Color.DarkGray);
            FindViewById<Button>(Resource.Id.GenerateButton_).Click += GenerateClick;
            _apiService = Container.Resolve<ApiService>();
        }

        void GenerateClick(object sender, EventArgs e)
        {
            StartActivity(typeof(InitPasswordActivity));
        }

        protected override void OnDestroy()
        {
            timerTextView = null;
            base.OnDestroy();
        }

        void UpdatePassword ()
		{
			if (totp != null) {
				FindViewById<TextView>(Resource.Id.PasswordView_).Text = totp.ComputeTotp();
			}
		}

        void UpdateRemainingTimeAction()
        {
            // Removing pending callbacks first keeps a single tick loop when OnGotDate calls this
            // directly while a tick is already queued.
            handler.RemoveCallbacks(UpdateRemainingTimeAction);

            if (totp != null) {
                UpdatePassword ();

                // Seconds left in the current 30-second step; at 10 or fewer both views turn red,
                // so 25 shows dark gray and 10 shows red.
                int remainingSeconds = totp.RemainingSeconds();
                if (remainingSeconds <= 10)
                {
                    timerTextView.SetTextColor(Color.Red);
                    passwordTextView.SetTextColor(Color.Red);
                }
                else
                {
                    timerTextView.SetTextColor(darkGray);
                    passwordTextView.SetTextColor(darkGray);
                }

                timerTextView.Text = remainingSeconds.ToString();
            }
            else
            {
                System.Console.WriteLine("ERROR");
                handler.RemoveCallbacks(UpdateRemainingTimeAction);

                return;
            }

            // Re-posts itself every 1000 ms; OnPause ends the loop by nulling totp and removing
            // the callback.
            handler.PostDelayed(UpdateRemainingTimeAction, 1000);
        }

        protected override void OnResume()
        {
            base.OnResume();
            isResumed = true;
            var storage = Container.Resolve<SecureStorage>();

            // Only whether the stored secret is empty is checked here; whether it decodes as
            // Base32 shows up in OnGotDate.
            isSecretExists = !string.IsNullOrEmpty(storage.LoadOtpSecret(this));

            // Makes OnCreateOptionsMenu run again with the new isSecretExists.
            SupportInvalidateOptionsMenu();

            FindViewById<LinearLayout>(Resource.Id.CounterContainer).Visibility = isSecretExists ? ViewStates.Visible : ViewStates.Gone;
            FindViewById<LinearLayout>(Resource.Id.NoSecretView).Visibility = isSecretExists ? ViewStates.Gone : ViewStates.Visible;

            if (isSecretExists)
            {
                DialogManager.ShowIndeterminateProgress();
                // Codes depend on the server's time, so nothing is computed until OnGotDate
                // receives it.
                _apiService.GetDate(OnGotDate);
            }
        }

        protected override void OnPause()
        {
            base.OnPause();
            isResumed = false;

            // Without a secret no timer or progress was started, so there is nothing to stop.
            if (isSecretExists)
            {
                totp = null;
                handler.RemoveCallbacks(UpdateRemainingTimeAction);
                DialogManager.Dismiss();
            }
        }

        void OnGotDate(string dateStr)
        {
            PMApplication.Post(() =>
            {
                // A reply that comes after OnPause is dropped; the next OnResume asks again.
                if (!isResumed)
                {
                    return;
                }

                // An empty reply shows an error whose action finishes the activity.
                if (string.IsNullOrEmpty(dateStr))
                {
                    DialogManager.Dismiss();
                    DialogManager.ShowNotificationModal(Strings.ThereWasAnError, Strings.Error, () => this.Finish());
                    return;
                }

                var storage = Container.Resolve<SecureStorage>();
                var culture = CultureInfo.InvariantCulture;

                try
                {
                    DialogManager.Dismiss();
                    // Only the text before the first comma, or the whole text when it has none, is
                    // parsed, as US-style "M/d/yy h:mm:ss tt" in the invariant culture.
                    DateTime time = DateTime.ParseExact(dateStr.Split(',')[0], "M/d/yy h:mm:ss tt", culture);

                    // 30-second step, SHA-1 and 6 digits; the TimeCorrection built from the server
                    // time shifts the generator's clock so codes follow the server rather than the
                    // device.
                    totp = new Totp (
                        Base32Encoding.ToBytes (storage.LoadOtpSecret (this)),
                        30,
                        OtpHashMode.Sha1,
                        6,
                        new TimeCorrection (time));

                    serverTime = time;
                    differenceBetweenRealAndServerTime = DateTime.Now.Subtract(serverTime);

                    UpdateRemainingTimeAction();
                }
                catch (ArgumentException e)
                {
                    System.Console.WriteLine(e);
                    storage?.ResetOtpSecret(this);
                    DialogManager.Dismiss();
                    isSecretExists = false;
                    SupportInvalidateOptionsMenu();
                    if (FindViewById<LinearLayout>(Resource.Id.CounterContainer) != null && FindViewById<LinearLayout>(Resource.Id.NoSecretView) != null)
                    {
                        FindViewById<LinearLayout>(Resource.Id.CounterContainer).Visibility = ViewStates.Gone;
                        FindViewById<LinearLayout>(Resource.Id.NoSecretView).Visibility = ViewStates.Visible;
                    }
                    DialogManager.ShowNotificationModal(Resources.GetString(Resource.String.InvalidFormatOFOTP), Strings.Error, () => { });
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine(e);
                    DialogManager.Dismiss();
                    DialogManager.ShowNotificationModal(Strings.ThereWasAnError, Strings.Error, () => this.Finish());
                }
            });
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.InitOTPMenu_)
            {
                StartActivity(typeof(InitPasswordActivity));
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Returning false shows no menu when there is no secret; OnResume and the bad-secret
            // path invalidate the menu so this is evaluated again.
            if (isSecretExists)
            {
                this.MenuInflater.Inflate(Resource.Menu.PasswordGeneratorActivityMenu, menu);
                return true;
            }
            else
                return false;
        }
    }

    [Activity(Icon = "@drawable/smalllogo_noback"
              , Label="@string/EnterSecret"
			  , Theme = "@style/SherlockActionBarEmptyBg"
			  , ScreenOrientation = ScreenOrientation.Landscape)]
    public class InitPasswordActivity : ActivityWithBackButton, IOnTouchListener
    {
        EditText secretCode;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.InitSecretActivity);
            secretCode = FindViewById<EditText>(Resource.Id.SecretCodeText_);
            secretCode.SetOnTouchListener(this);

            FindViewById<Button>(Resource.Id.InitSecretButton_).Click += SaveClick;
        }

        void SaveClick(object sender, EventArgs e)
        {
            SaveData();
            Finish();
        }

        /// <summary>
        /// Saving in OnStop keeps whatever was typed when the user leaves by Back or switches apps;
        /// after SaveClick, Finish leads here and the same text is stored again.
        /// </summary>
        protected override void OnStop()
        {
            SaveData();
            base.OnStop();
        }

        void SaveData()
        {
            var s = FindViewById<EditText>(Resource.Id.SecretCodeText_).Text;
            // Empty text is never stored, so clearing the field does not erase a saved secret.
            if (!string.IsNullOrEmpty(s))
            {
                Container.Resolve<SecureStorage>().StoreOtpSecret(s, this);
            }
        }


        public bool OnTouch(View v, MotionEvent e)
        {
            // Index 2 of the compound drawables is the right-hand one. A touch released inside its
            // width (from the field's own right edge) starts the scanner instead of normal editing.
            if (e.Action == MotionEventActions.Up)
            {
                // Example: in a 400-pixel-wide field with a 48-pixel icon, a release at X 352 or
                // more starts the scanner.
                int rightSide = secretCode.GetCompoundDrawables()[2].Bounds.Width();

                if (e.GetX() >= (secretCode.Width - rightSide))
                {
                    scanAsync();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Started from the touch handler without awaiting; a null result leaves the field as it
        /// was, and the scanned text is stored only later by SaveData.
        /// </summary>
        private async void scanAsync()
        {
            var scanner = new MobileBarcodeScanner();
            var result = await scanner.Scan();

            if (result != null)
            {
                secretCode.Text = result.Text;
            }
        }
    }
}
