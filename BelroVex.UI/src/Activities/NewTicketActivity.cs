/*
 * Builds the screen for creating a support ticket. OnCreate registers required-field checkers for
 * the title and message, then wires up the department field and the create button. Tapping or
 * focusing the department field loads departments from ApiService behind a progress dialog and
 * opens a selection list. Picking an entry fills the field. The create button sends title,
 * department and message only when validation passes. On success the activity sets Result.Ok,
 * shows a confirmation and finishes.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using BelroVex.Common.Resources;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Activities
{
    [Activity(Theme = "@style/SherlockActionBarEmptyBg", Icon = "@drawable/smalllogo_noback",
        ScreenOrientation = ScreenOrientation.Nosensor, Label = "@string/NewTicket")]
    public class NewTicketActivity : ActivityWithBackButton, IVerifiable
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.New_Ticket);
            this.InitVerifier();
            // Each checker gets a lambda rather than the current text, so the field is read when
            // validation runs, not when the activity is created.
            this.SetUpChecker(new EmptyStringChecker(""), () => FindViewById<EditText>(Resource.Id.ticketTitle).Text, Resources.GetString(Resource.String.Title));
            this.SetUpChecker(new EmptyStringChecker(""), () => FindViewById<EditText>(Resource.Id.ticketMessage).Text, Resources.GetString(Resource.String.Message));

            var createButton = FindViewById(Resource.Id.actionButton);
            createButton.Click += OnCreateClick;

            var departmentButton = FindViewById(Resource.Id.departmentEditText);
            departmentButton.Click += OnDepartmentClick;
            // Gaining focus opens the same picker as a click. The null sender and args are fine
            // because OnDepartmentClick ignores them.
            departmentButton.FocusChange += (sender, e) =>
                {
                    if (e.HasFocus)
                        OnDepartmentClick(null, null);
                };

	        Title = Strings.NewTicket;

			// In right-to-left languages only the title and message fields are right-aligned and
			// padded; the department field keeps its layout.
			if (LanguageSelector.IsRtl())
			{
				FindViewById<EditText>(Resource.Id.ticketTitle).Gravity = GravityFlags.Right;
				FindViewById<EditText>(Resource.Id.ticketTitle).SetPadding(14, 11, 14, 0);
				FindViewById<EditText>(Resource.Id.ticketMessage).Gravity = GravityFlags.Right;
				FindViewById<EditText>(Resource.Id.ticketMessage).SetPadding(14, 11, 14, 0);
			}
        }

        private void OnDepartmentClick(object sender, EventArgs e)
        {
            // This guard stops a second request or stacked dialogs when both the click and the
            // focus events fire for one tap.
            if (SelectionDialog.IsShowing || DialogManager.IsShowing)
                return;

            DialogManager.ShowIndeterminateProgress(Strings.LoadingDepartments);
            ApiService.GetDepartments(GetDepartmentsCallback);
        }

        private void GetDepartmentsCallback(DepartmentList departmentList)
        {
            this.CheckResponse(DialogManager, departmentList, response =>
                {
                    // Null, empty and whitespace-only department names are filtered out before the
                    // list is shown.
                    var dialog = DialogManager.ShowSelection(
                        departmentList.Departments.Where(department => !string.IsNullOrEmpty(department) && !string.IsNullOrWhiteSpace(department))
                            .ToArray());
                    dialog.SelectListener += department =>
                        {
                            dialog.Dismiss();
                            FindViewById<TextView>(Resource.Id.departmentEditText).Text = department;
                            FindViewById<EditText>(Resource.Id.ticketMessage).RequestFocus(FocusSearchDirection.Down);
                        };
                });
        }

        private void OnCreateClick(object sender, EventArgs e)
        {
            // Only title and message have checkers, so the department text is sent as it is, even
            // if no department was picked.
            if (this.StateIsValid())
            {
                DialogManager.ShowIndeterminateProgress(Strings.CreatingNewTicket);
                ApiService.CreateTicket(
                    FindViewById<EditText>(Resource.Id.ticketTitle).Text,
                    FindViewById<TextView>(Resource.Id.departmentEditText).Text,
                    FindViewById<EditText>(Resource.Id.ticketMessage).Text,
                    OnCreateTicketCallback);
            }
        }

        private void OnCreateTicketCallback(ApiResponse response)
        {
            this.CheckResponse(DialogManager, response, responseSuccess =>
                {
                    // Result.Ok tells a caller that started this activity for a result that a
                    // ticket was created.
                    SetResult(Result.Ok);
                    PMApplication.ShowMessage(Strings.NewTicketIsCreated);

                    this.Finish();
                });
        }

        public DataVerifier CheckerDictionary { get; set; }
    }
}
