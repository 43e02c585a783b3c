/*
 * Shows a dialog that asks for one code-card number, with a heading built from the given number
 * and action description. The confirm button checks the typed text with DigitStringChecker. If the
 * check reports an error, a message is shown and the dialog stays open. Otherwise the raw text
 * goes to confirmAction. The dialog never dismisses itself, so closing it is left to confirmAction
 * or the caller.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using BelroVex.Common;
using Calvalin.BelroVex.Common.Enums;
using BelroVex.Common.Resources;
using Calvalin.BelroVex.ValueCheckers;

namespace BelroVex.UI.Dialogs
{
    public class CodeCardDialog : Dialog
    {
        public CodeCardDialog(Context context, int number, string actionDescription, Action<string> confirmAction)
            : base(context, Resource.Style.DialogTheme)
        {
            var view = LayoutInflater.From(context).Inflate(Resource.Layout.enter_code_card_dialog, null);
            SetContentView(view);

            // The localized format string receives the number as text and the description, in that
            // argument order.
            view.FindViewById<TextView>(Resource.Id.num).Text = string.Format(context.Resources.GetString(Resource.String.TheNCodewordOperation),
                number.ToString(), actionDescription);

            var codeCardNumber = view.FindViewById<EditText>(Resource.Id.codecardnumber);

            view.FindViewById<Button>(Resource.Id.confirmcodecard).Click += (sender, e) =>
            {
                var codeCardNumberStr = codeCardNumber.Text;
                // The text is read at click time, so it is checked as the user sees it. A fresh
                // checker is made on each click.
                if (new DigitStringChecker().GetValueError(codeCardNumberStr).Status == ValueStatus.Error)
                {
                    PMApplication.ShowMessage(Strings.IncorrectCodeCardNumber);
                    return;
                }

                // The text passed on is exactly what was validated. Nothing here closes the dialog
                // after confirming.
                confirmAction(codeCardNumberStr);
            };
        }
    }
}
