/*
 * Shows one full-screen dialog at a time for one context, either an indeterminate progress dialog
 * or a message with one or two buttons. The current dialog is kept in _dialog and tracked by
 * IsShowing. Each show method first calls CheckShowing, which throws while a dialog is tracked. It
 * then sets the flag, creates and shows the dialog, stretches its window, and fills in the layout.
 * Dismiss, or any closing of a message dialog, clears that state so the next show can run.
 * ShowSelection creates a SelectionDialog that this tracking does not cover.
 */
using System;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Widget;
using Calvalin.Logging;
using Object = Java.Lang.Object;
using BelroVex.Common;
using Calvalin.BelroVex.Common;
using BelroVex.UI.Inflations;

namespace BelroVex.UI.Dialogs
{
    public class DialogManager
    {
        /// <summary>
        /// Used both to create dialogs and to inflate their layouts.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// The dialog currently tracked, or null when none is.
        /// </summary>
        private Dialog _dialog;

        public bool IsShowing { get; private set; }

        public DialogManager(Context context)
        {
            _context = context;
        }

        /// <summary>
        /// Throws with the localized message when a dialog is already tracked. Otherwise it returns
        /// IsShowing, which is then false, so the callers' early return runs only if that flag
        /// changes.
        /// </summary>
        private bool CheckShowing()
        {
            if (IsShowing)
            {
                Log.Error("Attempt to show 2 dialogs");
                throw new Exception(BelroVex.Common.Resources.Strings.AttemptToShow2Dialogs);
            }

            return IsShowing;
        }

        private void Maximize(Dialog dialog)
        {
            // Called after Show, so the window exists and the stretch to full parent width and
            // height takes effect.
            dialog.Window.SetLayout(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
        }

        private void SetView(Dialog dialog, int layoutId)
        {
            // Inflates with no parent, so the layout's root takes no parent layout parameters.
            dialog.SetContentView(LayoutInflater.From(_context).Inflate(layoutId, null));
        }

        public void ShowIndeterminateProgress(string title = null)
        {
            // A null title falls back to the localized "please wait" text.
            if (title == null) title = BelroVex.Common.Resources.Strings.PleaseWait;
            if (CheckShowing())
            {
                return;
            }

            IsShowing = true;
            _dialog = new ProgressDialog(_context, Resource.Style.DialogTheme)
            {
                Indeterminate = true
            };
            // Android requires window features to be requested before any content is set. SetView
            // runs later, after Show.
            _dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            // Neither Back nor an outside touch can close the progress dialog. With no
            // DismissEvent handler here, only Dismiss clears IsShowing.
            _dialog.SetCancelable(false);
            _dialog.Show();
            Maximize(_dialog);
            SetView(_dialog, Resource.Layout.progress_bar);
            _dialog.FindViewById<TextView>(Resource.Id.pleasewait).Text = title;
        }

        public void ShowNotificationModal(string text, string title = null, Action action = null)
        {
            // A notification is a one-button ShowSelection2 labelled OK. Both second-button
            // arguments are null, so no cancel button appears.
            ShowSelection2(text, title, BelroVex.Common.Resources.Strings.OK, action, null, null);
        }

        public void ShowNotificationModal(int text, int? title = null, Action action = null)
        {
            // The resource ids are turned into strings before delegating. A null title id stays
            // null, so the layout's own title text is kept.
            string titleStr = title != null ? PMApplication.GetString(title.Value) : null;
            ShowNotificationModal(PMApplication.GetString(text), titleStr, action);
        }

        public void ShowSelection2(string text, string title, string button1text, Action button1action, string button2text, Action button2action)
        {
            if (CheckShowing())
            {
                return;
            }

            IsShowing = true;
            _dialog = new Dialog(_context, Resource.Style.DialogTheme);
            _dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            _dialog.Show();
            Maximize(_dialog);
            SetView(_dialog, Resource.Layout.one_action);

            // Null title or text leaves the layout's default text in place.
            if (title != null)
            {
                _dialog.FindViewById<TextView>(Resource.Id.message_title).Text = title;
            }

            if (text != null)
            {
                _dialog.FindViewById<TextView>(Resource.Id.msg).Text = text;
            }

            var btnOk = _dialog.FindViewById<Button>(Resource.Id.btn1);
            btnOk.Text = button1text;
            var btnCancel = _dialog.FindViewById<Button>(Resource.Id.btn2);

            // The second button is hidden only when both its text and its action are null. Either
            // one being set shows it.
            if (button2text == null && button2action == null)
            {
                btnCancel.Visibility = ViewStates.Gone;
                _dialog.FindViewById<View>(Resource.Id.Separator1).Visibility = ViewStates.Gone;
                // With a single button the dialog cannot be cancelled, so the user must press it.
                _dialog.SetCancelable(false);
            }
            else
            {
                btnCancel.Text = button2text;
                btnCancel.Click += (sender, e) =>
                {
                    // Dismiss runs before the action, so the action can show another dialog
                    // through this manager without CheckShowing throwing.
                    Dismiss();
                    if (button2action != null)
                    {
                        button2action();
                    }
                };
            }

            btnOk.Click += (sender, e) =>
            {
                // Same order as the second button: state is cleared first, then the optional
                // action runs.
                Dismiss();
                if (button1action != null)
                {
                    button1action();
                }
            };

            // This covers closing by Back or outside touch, so the flag is cleared however the
            // dialog closes. The event may come after Dismiss, when the manager already shows
            // another dialog: that one is left as it is.
            var shown = _dialog;
            _dialog.DismissEvent += (sender, e) =>
            {
                if (_dialog != shown)
                {
                    return;
                }
                IsShowing = false;
                _dialog = null;
            };
        }

        /// <summary>
        /// A list of texts to pick from; SelectListener gets the picked one. It is tracked by
        /// SelectionDialog.IsShowing, not by this manager.
        /// </summary>
        public SelectionDialog<string> ShowSelection(string[] items)
        {
            // Rows use the department list views, so each string is shown as plain text in a
            // TextView row.
            var inflater = LayoutInflater.From(_context);
            var dialog = new SelectionDialog<string>(_context);
            dialog.SetAdapter(new SelectionDialogAdapter<string>(_context, items, inflater.CreateDepartmentListView,
                inflater.FillDepartmentListView, item => dialog.SelectListener(item)));
            dialog.Show();
            return dialog;
        }

        public void Dismiss()
        {
            // The flag is cleared even when no dialog is tracked, so calling this with nothing
            // showing only resets state.
            IsShowing = false;
            if (_dialog != null)
            {
                _dialog.Dismiss();
                _dialog = null;
            }
        }
    }
}
