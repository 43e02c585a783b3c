/*
 * Adapts a C# function to Android's View.IOnTouchListener: each touch event goes to the function,
 * and its return value tells Android whether the event was consumed.
 */
using System;
using Android.Views;
using Java.Lang;

namespace BelroVex.UI.Listeners
{
    public class ViewOnTouchListener : Java.Lang.Object, View.IOnTouchListener
    {
        private Func<MotionEvent, bool> _action;

        public bool OnTouch(View v, MotionEvent e)
        {
            return _action(e);
        }

        public ViewOnTouchListener(Func<MotionEvent, bool> action)
        {
            _action = action;
        }
    }
}
