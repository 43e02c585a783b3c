/*
 * ListActivity subclass whose only method passes the saved state to the base OnCreate.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace BelroVex.UI
{
    public class TicketListView : ListActivity
    {
        public void onCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
