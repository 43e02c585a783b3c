using System;
using Android.Content;

namespace BelroVex.UI.Helpers.Extensions
{
    public static class ContextExtensions
    {
        /// <summary>
        /// Opens the named private preferences file, lets change edit it and commits the edit.
        /// </summary>
        public static void SharedPreferencesTransaction(this Context context, string name, Action<ISharedPreferencesEditor> change)
        {
            var editor = context.GetSharedPreferences(name, FileCreationMode.Private).Edit();
            change(editor);
            editor.Commit();
        }
    }
}
