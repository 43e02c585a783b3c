/*
 * Wraps a .NET Action as an Android click listener, so each click on a view runs that action.
 */
using Android.Views;
using System;

namespace BelroVex.UI.Listeners
{
    public class ViewOnClickListener : Java.Lang.Object, View.IOnClickListener
    {
        private readonly Action _action;

        public void OnClick(View v)
        {
            _action();
        }

        public ViewOnClickListener(Action action)
        {
            _action = action;
        }
    }
}
