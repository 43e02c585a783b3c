/*
 * Shared base for fragments that provides a dialog manager and the API service. It handles the
 * logout menu item the same way for every subclass.
 */
using Android.OS;
using Android.Support.V4.App;
using Android.Views;
using BelroVex.UI.Dialogs;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common;

namespace BelroVex.UI.Fragments.Common
{
    public abstract class FragmentBase : Fragment
    {
        protected BelroVex.UI.Dialogs.DialogManager DialogManager { get; private set; }
        /// <summary>
        /// Resolved in the field initializer, so it is available from construction, before
        /// OnCreate.
        /// </summary>
        protected ApiService ApiService = Container.Resolve<ApiService>();

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Built here because Activity is only attached by this point. The property stays null
            // before OnCreate.
            DialogManager = new DialogManager(Activity);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            if (item.ItemId == Resource.Id.actionLogout)
            {
                Activity.LogOut(DialogManager, true);
                return true;
            }

            // Any item other than logout goes to the base handler, so subclasses can override this
            // and fall back here.
            return base.OnOptionsItemSelected(item);
        }
    }
}
