using Android.OS;
using Android.Support.V7.App;
using Android.Views;
using BelroVex.UI.Dialogs;
using Calvalin.Logging;
using Calvalin.BelroVex.Common;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// Base of the screens opened on top of another: the action bar shows Up, and Up closes the
    /// screen. It supplies the API service and a dialog manager of its own.
    /// </summary>
    public abstract class ActivityWithBackButton : AppCompatActivity
    {
        protected ApiService ApiService { get; private set; }
        protected DialogManager DialogManager { get; private set; }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            Log.Trace();
            base.OnCreate(savedInstanceState);

            ApiService = Container.Resolve<ApiService>();
            DialogManager = new DialogManager(this);
            SupportActionBar.SetDisplayHomeAsUpEnabled(true);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Android.Resource.Id.Home)
            {
                Finish();
                return true;
            }

            return base.OnOptionsItemSelected(item);
        }
    }
}
