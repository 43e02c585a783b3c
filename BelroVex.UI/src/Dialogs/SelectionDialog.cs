/*
 * Themed list dialogs, where the non-generic base holds one static IsShowing flag. Because the
 * flag lives on the base, every SelectionDialog<T> shares it whatever T is. A SelectionDialog<T>
 * sets the flag in its constructor, and its Dismiss override clears it. Header and footer views
 * dismiss the dialog when clicked. The setters return the dialog so calls can be chained.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace BelroVex.UI.Dialogs
{
    public class SelectionDialog : Dialog
    {
        public SelectionDialog(Context context) :
            base(context, Resource.Style.DialogTheme)
        {
        }

        /// <summary>
        /// Static and shared by all instances, so it says whether any selection dialog is open, not
        /// a particular one.
        /// </summary>
        public static bool IsShowing { get; protected set; }
    }

    public class SelectionDialog<T> : SelectionDialog
    {
        private ListView _list;

        public Func<T, bool> Filter { get; set; }

        public Action<T> SelectListener { get; set; }

        public SelectionDialog(Context context) : base(context)
        {
            // The flag is set on construction, before Show is called.
            IsShowing = true;
            // The content is set in the constructor so _list exists before any header, footer or
            // adapter is added.
            SetContentView(Resource.Layout.each_list);
            _list = FindViewById<ListView>(Resource.Id.listview);
        }

        public SelectionDialog<T> SetFooterView(View view)
        {
            _list.AddFooterView(view);
            // A click on the footer only closes the dialog. It does not reach SelectListener.
            view.Click += (sender, e) => Dismiss();
            return this;
        }

        public SelectionDialog<T> SetHeaderView(View view)
        {
            _list.AddHeaderView(view);
            view.Click += (sender, e) => Dismiss();
            return this;
        }

        public SelectionDialog<T> SetAdapter(SelectionDialogAdapter<T> adapter)
        {
            _list.Adapter = adapter;
            return this;
        }

        /// <summary>
        /// Only closes made through this method clear IsShowing.
        /// </summary>
        public override void Dismiss()
        {
            base.Dismiss();
            IsShowing = false;
        }
    }
}
