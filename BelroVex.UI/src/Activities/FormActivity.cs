using System.Collections.Generic;
using Android.OS;

namespace BelroVex.UI.Activities
{
    /// <summary>
    /// A step of a form that may span several screens. Every open step is known here, so ClearAll
    /// closes them together: when the form is done, and at logout.
    /// </summary>
    public abstract class FormActivity : ActivityWithBackButton
    {
        private static readonly List<FormActivity> OpenForms = new List<FormActivity>();

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            lock (OpenForms)
            {
                OpenForms.Add(this);
            }
        }

        protected override void OnDestroy()
        {
            lock (OpenForms)
            {
                OpenForms.Remove(this);
            }
            base.OnDestroy();
        }

        /// <summary>
        /// May be called off the UI thread (logout runs on the reply's thread), so each screen
        /// finishes on its own UI thread.
        /// </summary>
        public static void ClearAll()
        {
            lock (OpenForms)
            {
                foreach (var form in OpenForms)
                {
                    form.RunOnUiThread(form.Finish);
                }
                OpenForms.Clear();
            }
        }
    }
}
