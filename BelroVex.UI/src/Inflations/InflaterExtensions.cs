/*
 * Builds and fills row views for accounts, tickets, countries, payees, departments, ticket
 * messages, account types and transactions. Most kinds come as a pair. The Create method inflates
 * the row layout and hands it to the Fill method, which writes the item's data into a view it is
 * given. An adapter can therefore inflate new rows and refill ones it reuses; DialogManager passes
 * the department pair to SelectionDialogAdapter this way. All inflation uses no parent view.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;
using Android.Widget;
using BelroVex.Common.Resources;
using BelroVex.UI.Common;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.CommonApiData;
using Calvalin.BelroVex.Common.ApiDataModel.PaymentApiData;
using Calvalin.BelroVex.Common.ApiDataModel.SupportApiData;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI.Inflations
{
    public static class InflaterExtensions
    {
        /// <summary>
        /// Indexed by the numeric value of the account currency, so its order must follow that
        /// enum's values 0 to 3. Any other value throws IndexOutOfRangeException.
        /// </summary>
        static readonly int[] currencyIcons = new int[] { Resource.Drawable.gold, Resource.Drawable.silver, Resource.Drawable.platinum, Resource.Drawable.fractions };

        public static View Inflate(this LayoutInflater inflater, int id)
        {
            // With a null root, the inflated layout is returned on its own and gets no parent
            // layout parameters.
            return inflater.Inflate(id,  null);
        }

        public static View CreateAccountItemView(this LayoutInflater inflater, Account account)
        {
            var view = Inflate(inflater,  Resource.Layout.purse_in_list);
            return FillAccountItemView(inflater, account, view);
        }

        public static View FillAccountItemView(this LayoutInflater inflater, Account account, View view)
        {
            var currencyType = account.AccountCurrency;

            var name = account.AccountName;

            var icon = view.FindViewById<ImageView>(Resource.Id.image_purse);
            // For example, currency value 1 selects the second icon in the array.
            icon.SetImageResource(currencyIcons[(int)currencyType]);

            var nameTextView = view.FindViewById<TextView>(Resource.Id.recent_each_current);
            var valueTextView = view.FindViewById<TextView>(Resource.Id.each_value);

            nameTextView.Text = name;
            valueTextView.Text = account.AmountString;
            return view;
        }

        public static View CreateTicketItemView(this LayoutInflater inflater, Ticket ticket)
        {
            var view = inflater.Inflate(Resource.Layout.each_item_listview_ticket, null);
            return FillTicketItemView(inflater, ticket, view);
        }

        public static View FillTicketItemView(this LayoutInflater inflater, Ticket ticket, View view)
        {
            var newMessageIcon = view.FindViewById<ImageView>(Resource.Id.message_new);
            var nameTextView = view.FindViewById<TextView>(Resource.Id.subject_listview_ticket);
            // The row text is the id, a slash, then the subject, as in "42/Login problem".
            nameTextView.Text = ticket.Id.ToString() + "/" + ticket.Subject;
            // Reads the current thread's culture, so alignment follows the language set by
            // LanguageSelector.ChangeLanguage.
            if (LanguageSelector.IsRtl()) nameTextView.Gravity = GravityFlags.Right;

            // Closed tickets use the standard text style with the new-message icon hidden. Every
            // other status is styled as new, with the icon shown.
            if (ticket.Status == TicketStatus.Closed)
            {
                nameTextView.SetTextAppearance(view.Context, Resource.Style.TextStyleStandard);
                newMessageIcon.Visibility = ViewStates.Gone;
            }
            else
            {
                nameTextView.SetTextAppearance(view.Context, Resource.Style.TextStyleNew);
                newMessageIcon.Visibility = ViewStates.Visible;
            }
            return view;
        }

        public static View CreateCountryItemView(this LayoutInflater inflater, Country country)
        {
            // The cast requires the custom_country layout's root to be a TextView.
            var view = (TextView)Inflate(inflater,  Resource.Layout.custom_country);
            return FillCountryItemView(inflater, country, view);
        }

        public static View FillCountryItemView(this LayoutInflater inflater, Country country, View view)
        {
            ((TextView)view).Text = country.Name;
            return view;
        }

        public static View CreatePayeeItemView(this LayoutInflater inflater, Payee payee)
        {
            var view = Inflate(inflater, Resource.Layout.custom_country);
            return FillPayeeItemView(inflater, payee, view);
        }

        public static View FillPayeeItemView(this LayoutInflater inflater, Payee payee, View view)
        {
            // The name goes into the payeeNameTextView found inside the given view.
            var tw = view.FindViewById<TextView>(Resource.Id.payeeNameTextView);

            tw.Text = payee.Name;
            return view;
        }

        public static View CreateDepartmentListView(this LayoutInflater inflater, string department)
        {
            var view = Inflate(inflater, Resource.Layout.custom_department);
            return FillDepartmentListView(inflater, department, view);
        }

        public static View FillDepartmentListView(this LayoutInflater inflater, string department, View view)
        {
            ((TextView)view).Text = department;
            return view;
        }

        public static View CreateMessageView(this LayoutInflater inflater, TicketMessage message)
        {
            var view = Inflate(inflater, Resource.Layout.item_ticker_message);
            return FillMessageView(inflater, view, message);
        }

        public static View FillMessageView(this LayoutInflater inflater, View view, TicketMessage message)
        {
            var senderTextView = view.FindViewById<TextView>(Resource.Id.sender);
            var textTextView = view.FindViewById<TextView>(Resource.Id.subject_listview_ticket);
            if (LanguageSelector.IsRtl()) textTextView.Gravity = GravityFlags.Right;

            // Only a message from the user is labelled as the user. Any other sender gets the
            // localized support label.
            senderTextView.Text = message.Sender == Sender.User ? Strings.User : Strings.SupportSmall;
            textTextView.Text = message.Text;
            return view;
        }

        public static View CreateAccountTypeItemView(this LayoutInflater inflater, AccountType accountType)
        {
            var view = (TextView)Inflate(inflater, Resource.Layout.custom_account_type);
            // Shows the enum member's name as returned by ToString.
            view.Text = accountType.ToString();
            return view;
        }

        public static View CreateHistoryItemView(this LayoutInflater inflater, Transaction transaction)
        {
            var view = Inflate(inflater, Resource.Layout.item_transfer);
            return FillHistoryItemView(inflater, transaction, view);
        }

        public static View FillHistoryItemView(this LayoutInflater inflater, Transaction transaction, View view)
        {
            var place = transaction.Place;
            var dateTime = transaction.DateTime;
            var account = transaction.AccountName;
            // The currency is worked out from the account name, and the amount is converted to
            // decimal for CurrencyAmount.
            var currencyAmount = new CurrencyAmount(AccountCurrencyHelper.GetByAccountString(account), (decimal)transaction.Amount);

            view.FindViewById<TextView>(Resource.Id.textview_description).Text = place;
            // The "g" format gives the short date and short time in the current culture.
            view.FindViewById<TextView>(Resource.Id.textview_date).Text = dateTime.ToString("g");
            var amount = view.FindViewById<TextView>(Resource.Id.textview_amount);
            // ToStringWithSign supplies the sign, so negative and positive amounts can be told
            // apart.
            amount.Text = currencyAmount.ToStringWithSign();
            var context = Container.Resolve<Context>();
            // Only a negative amount gets the minus color. Zero and positive amounts get the plus
            // color, so -5 is shown in amount_minus and 0 in amount_plus.
            amount.SetTextColor(context.Resources.GetColor(currencyAmount.Amount < 0 ? Resource.Color.amount_minus : Resource.Color.amount_plus));
            view.FindViewById<TextView>(Resource.Id.textview_account).Text = account;
            return view;
        }

        public static View CreateAccountItemViewNonClickable(this LayoutInflater inflater, Account account)
        {
            var view = inflater.CreateAccountItemView(account);
            // The row view itself is marked as not clickable after it is built.
            view.Clickable = false;
            return view;
        }

        public static View CreateHistoryItemViewNonClickable(this LayoutInflater inflater, Transaction transaction)
        {
            var view = inflater.CreateHistoryItemView(transaction);
            view.Clickable = false;
            return view;
        }
    }
}
