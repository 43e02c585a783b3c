/*
 * Base for menus that are a column of buttons, each starting an activity. Subclasses fill two
 * parallel arrays: one with button labels, one with the activity types to start.
 */
using System;
using Android.Views;
using Android.Widget;
using BelroVex.UI.Helpers.Extensions;

namespace BelroVex.UI.Fragments
{
    public abstract class ActivityListFragment : BelroVex.UI.Fragments.Common.FragmentBase
    {
        /// <summary>
        /// Parallel to ActivityTypes: the label at index i starts the type at index i. Both must be
        /// set before OnCreateView runs.
        /// </summary>
        protected string[] ItemNames;
        protected Type[] ActivityTypes;

        public override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Turns on menu callbacks so the logout item handled in FragmentBase reaches this
            // fragment.
            HasOptionsMenu = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Android.OS.Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.menu, null);
            var layout = view.FindViewById<ViewGroup>(Resource.Id.itemsList);

            //textView text to button
            layout.SetViews(ItemNames, (name) =>
            {
                var textView = (TextView)inflater.Inflate(Resource.Layout.buttonForActivity, null);
                textView.Text = name;
                return textView;
            }, 
            (name, index) =>
            {
                // The click callback's index selects the activity type at the same position as the
                // clicked name.
                Activity.StartActivity(ActivityTypes[index]);
            });

            return view;
        }
    }
}
