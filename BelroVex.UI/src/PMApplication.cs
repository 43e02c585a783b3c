/*
 * Application subclass that holds the process-wide instance and, on startup, sets up the
 * dependency container, API service, logging and saved login state. It also offers static helpers
 * for posting work, showing one shared toast and tracking connectivity. Those helpers quietly do
 * nothing until OnCreate has created the handler and toast. Login data is kept as XML in private
 * shared preferences. It is rewritten whenever the API service reports updated user data, and it
 * is erased together with static Activity fields when the service reports the data cleared.
 */
using System;
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang.Reflect;
using BelroVex.Common.Android;
using BelroVex.UI.Activities;
using BelroVex.UI.Common;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.Logging;
using Calvalin.BelroVex.Common;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using Exception = Java.Lang.Exception;
using Object = Java.Lang.Object;
using Int64 = System.Int64;

namespace BelroVex.UI
{
    [Application(Debuggable = false, Label = "BelroVex", Theme ="@style/SherlockActionBarRedLogoBg", Icon = "@drawable/icon")]
    public class PMApplication : Application
    {
        /// <summary>
        /// Set in the JNI constructor, which runs before OnCreate, so Instance can be non-null
        /// while _handler and _toast are still null.
        /// </summary>
        public static PMApplication Instance { get; private set; }

        public static string GetString(int id)
        {
            return Instance.Resources.GetString(id);
        }

        /// <summary>
        /// If the application or its handler does not exist yet, the action is dropped without
        /// error.
        /// </summary>
        public static void Post(Action action)
        {
            if (Instance == null)
            {
                return;
            }
            var handler = Instance._handler;
            if (handler == null)
            {
                return;
            }
            handler.Post(action);
        }

        /// <summary>
        /// delay is in milliseconds, as Handler.PostDelayed takes it, and the action is dropped in
        /// the same cases as in Post.
        /// </summary>
        public static void PostDelayed(Action action, long delay)
        {
            if (Instance == null)
            {
                return;
            }
            var handler = Instance._handler;
            if (handler == null)
            {
                return;
            }
            handler.PostDelayed(action, delay);
        }

        private Handler _handler;

        private ApiService _apiService;

        private NetworkStateListener _networkStateListener;

        /// <summary>
        /// One Toast is reused, so a new message replaces the text of one already showing instead
        /// of stacking.
        /// </summary>
        private Toast _toast;

        public static event Action<bool> ConnectionChanged;

        public PMApplication(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
        {
            Instance = this;
        }

        public static void ShowMessage(string message)
        {
            if (Instance == null || Instance._toast == null)
            {
                return;
            }
            Instance._toast.SetText(message);
            Instance._toast.Show();
        }

        public static void ShowMessage(int messageId)
        {
            ShowMessage(GetString(messageId));
        }

        /// <summary>
        /// The container must be initialized before ApiService is resolved from it. The handler and
        /// toast exist only after this method, so Post and ShowMessage are no-ops before it runs.
        /// </summary>
        public override void OnCreate()
        {
            Log.Trace();
            InitializeContainer();
            _apiService = Container.Resolve<ApiService>();
            base.OnCreate();

            _handler = new Handler();
            _toast = Toast.MakeText(this, "", ToastLength.Long);
            _networkStateListener = new NetworkStateListener(this, HandleNetworkStateChange);
            ZXing.Mobile.MobileBarcodeScanner.Initialize(this);

            //try to disable hardware menu key in some phones
            try
            {
                // Sets a private framework field through reflection so the device is treated as
                // having no permanent menu key. Any exception, for example from a field that does
                // not exist on this platform version, is swallowed and startup continues.
                ViewConfiguration config = ViewConfiguration.Get(this);
                Field menuKeyField = Java.Lang.Class.FromType(typeof(ViewConfiguration)).GetDeclaredField("sHasPermanentMenuKey");
                if (menuKeyField != null)
                {
                    menuKeyField.Accessible = true;
                    menuKeyField.SetBoolean(config, false);
                }
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Last state reported by the network listener; it starts true, matching the listener's
        /// initial assumption.
        /// </summary>
        public static bool Connected = true;

        private void HandleNetworkStateChange(bool connected)
        {
            // The static flag is updated before ConnectionChanged is raised, so handlers that read
            // Connected see the new value.
            Connected = connected;
            if (ConnectionChanged != null)
            {
                ConnectionChanged(connected);
            }
        }

        private void HandleSidExpired()
        {
            ClearLoginData();
        }

        /// <summary>
        /// Registers the device, secure storage and a single ApiService instance, then wires that
        /// service's user-data events. It then restores any saved login from the preferences file
        /// named after LoginProcess's full type name. An empty stored string deserializes to null,
        /// and the service is then left without a login process.
        /// </summary>
        private void InitializeContainer()
        {
            TinyIoC.TinyIoCContainer tinyIoCContainer = TinyIoC.TinyIoCContainer.Current;
            Container.Init(new TinyIocAdapter(tinyIoCContainer));

            Device device = new Device(this);
            SecureStorage secureStorage = new SecureStorage();

            tinyIoCContainer.Register<IDevice>(device);
            ApiService apiService = new ApiService("a.1.1");

            tinyIoCContainer.Register(apiService);
            tinyIoCContainer.Register(secureStorage);

            apiService.UserDataUpdated += SaveUserInfo;
            apiService.UserDataCleared += HandleSidExpired;

            var loginPreferences = GetSharedPreferences(typeof(LoginProcess).ToString(), FileCreationMode.Private);
            LoginProcess loginProcess = Serializer.DeserializeObject<LoginProcess>(loginPreferences.GetString("SharedPreferencesSerializeId",""));

            if (loginProcess != null)
            {
                Log.Debug("Reset ok");
                apiService.SetLoginProcess(loginProcess);
            }

            // Log settings take the package version name and the device OS name and version.
            LogManager.InitWith(CreateLogSettings(device));
            Calvalin.Logging.UnhandledExceptions.AutoLog();
        }

        private void SaveUserInfo()
        {
            LoginProcess loginProcessForSave = _apiService.LoginProcess;
            var loginProcessXmlText = Serializer.SerializeObject(loginProcessForSave);

            // The file name comes from the runtime type, which matches the name read in
            // InitializeContainer when the object's type is LoginProcess itself.
            this.SharedPreferencesTransaction(loginProcessForSave.GetType().ToString(),
                (pe) =>
                {
                    // Clearing first leaves the file holding only the latest XML under the one
                    // key.
                    pe.Clear();
                    pe.PutString("SharedPreferencesSerializeId", loginProcessXmlText);
                });
        }

        private LogSettings CreateLogSettings(IDevice device)
        {
            LogSettings logSettings = new LogSettings {AppName = "BelroVex"};
            var packageInfo = PackageManager.GetPackageInfo(
                                      PackageName, 
                                      Android.Content.PM.PackageInfoFlags.MetaData);

            logSettings.AppVersion = packageInfo.VersionName;
            logSettings.OSName = device.OsName;
            logSettings.OSVersion = device.OsVersion;
            return logSettings;
        }

        public static void ClearFields()
        {
            FormActivity.ClearAll();
            // Walks every type whose full name contains "Activities" and resets to null each
            // public static field that is neither readonly nor const.
            foreach (var type in Assembly.GetExecutingAssembly().GetTypes().Where(t => t.FullName.Contains("Activities")))
            {
                foreach (var field in type.GetFields().Where(fi => (fi.IsStatic && fi.IsPublic && !fi.IsInitOnly &&!fi.IsLiteral)))
                {
                    field.SetValue(null, null);
                }
            }
        }

        /// <summary>
        /// Erases the saved login XML, then resets the API service and static screen state; it also
        /// runs when the service raises UserDataCleared.
        /// </summary>
        public void ClearLoginData()
        {
            this.SharedPreferencesTransaction(
                typeof(LoginProcess).ToString(),
                (pe) =>
                {
                    pe.Clear();
                });
            _apiService.Clear();
            PMApplication.ClearFields();
        }
    }
}
