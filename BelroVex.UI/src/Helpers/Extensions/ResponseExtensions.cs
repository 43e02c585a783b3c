using System;
using Android.App;
using BelroVex.UI.Activities;
using BelroVex.UI.Dialogs;
using Calvalin.Logging;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel;
using Calvalin.BelroVex.Common.Enums;

namespace BelroVex.UI.Helpers.Extensions
{
    public static class ResponseExtensions
    {
        /// <summary>
        /// Runs on the UI thread, since replies arrive on a worker thread. The manager's dialog (if
        /// a manager is given) is dismissed first. On Ok only success runs; otherwise the error is
        /// shown, fail runs, and a SessionExpired answer then ends the session. No response at all
        /// (GetCountries when the download fails) counts as no connection.
        /// </summary>
        public static void CheckResponse<T>(this Activity activity, DialogManager dialogManager, T response, Action<T> success, Action<T> fail = null)
            where T : ApiResponse
        {
            PMApplication.Post(() =>
            {
                if (dialogManager != null)
                {
                    dialogManager.Dismiss();
                }

                if (response?.Status == ResponseStatus.Ok)
                {
                    success(response);
                    return;
                }

                PMApplication.ShowMessage(response == null ? BelroVex.Common.Resources.Strings.YouDontHaveConnectionToInternet : response.ErrorMessage);
                if (fail != null)
                {
                    fail(response);
                }

                // A second expired answer finds the session already ended and leaves the screens be.
                if (response?.Status == ResponseStatus.SessionExpired && Container.Resolve<ApiService>().LoginProcess != null)
                {
                    activity.LogOut(dialogManager, false);
                }
            });
        }

        /// <summary>
        /// CheckResponse as a callback to hand to ApiService.
        /// </summary>
        public static Action<T> CheckResponseCurried<T>(this Activity activity, DialogManager dialogManager, Action<T> success, Action<T> fail = null)
            where T : ApiResponse
        {
            return response => activity.CheckResponse(dialogManager, response, success, fail);
        }

        /// <summary>
        /// With logoff the server is told first, and its reply raises ApiService.UserDataCleared,
        /// on which PMApplication wipes the session. Without it (the server has already dropped
        /// the session) the session is wiped here. Either way every screen closes and login opens.
        /// </summary>
        public static void LogOut(this Activity activity, DialogManager dialogManager, bool logoff)
        {
            Log.Trace();
            if (!logoff)
            {
                PMApplication.Instance.ClearLoginData();
                ShowLogin(activity);
                return;
            }

            dialogManager.ShowIndeterminateProgress();
            Container.Resolve<ApiService>().Logout(response => PMApplication.Post(() =>
            {
                dialogManager.Dismiss();
                ShowLogin(activity);
            }));
        }

        private static void ShowLogin(Activity activity)
        {
            activity.FinishAffinity();
            activity.StartActivity(typeof(LoginActivity));
        }
    }
}
