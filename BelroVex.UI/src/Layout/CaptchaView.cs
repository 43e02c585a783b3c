/*
 * Compound view that shows a captcha image, an answer field and a refresh button with a progress
 * bar. TryLoadCaptcha clears the field, shows progress, raises CaptchaLoadingStarted and asks the
 * API service for captcha data. On success the image is downloaded on a background task. The
 * bitmap is then posted back to the main thread, where it replaces and recycles the previous one.
 * Every outcome raises CaptchaLoadingFinished and shows the refresh button again. Nothing loads
 * until TryLoadCaptcha is called, by the host or by the refresh button.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using System.Net;
using Android.Support.V7.App;
using BelroVex.UI.Helpers.Extensions;
using Calvalin.BelroVex.Common;
using System.Threading.Tasks;
using Calvalin.Logging;
using Calvalin.BelroVex.Common.ApiDataModel.UserApiData;
using BelroVex.Common.Android;

namespace BelroVex.UI.Layout
{
    public class CaptchaView : FrameLayout
    {
        public event Action CaptchaLoadingStarted;
        public event Action CaptchaLoadingFinished;

        /// <summary>
        /// Static, so it is shared by every instance. Each constructor reassigns it with the
        /// resolved service.
        /// </summary>
        static ApiService _apiService;

        private EditText _captchaView;
        private ProgressBar _captchaRefreshProgressBar;
        private ImageView _captchaImageView;
        private Bitmap _captchaBitmap;
        private ImageButton _refreshButton;

        public string Text { get { return _captchaView.Text; } }

        public CaptchaView(Context context) : base(context)
        {
            InitializeComponents(context);
        }

        public CaptchaView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            InitializeComponents(context);
        }

        public CaptchaView(Context context, IAttributeSet attrs, int defStyle) : base(context, attrs, defStyle)
        {
            InitializeComponents(context);
        }

        private void InitializeComponents(Context context)
        {
            _apiService = Container.Resolve<ApiService>();

            // Inflates the layout directly into this FrameLayout, so the child lookups below
            // search its own children.
            LayoutInflater.FromContext(context).Inflate(Resource.Layout.captchaView, this);

            _captchaView = FindViewById<EditText>(Resource.Id.eTxtCaptha);
            _captchaImageView = FindViewById<ImageView>(Resource.Id.imageView1);
            _captchaRefreshProgressBar = FindViewById<ProgressBar>(Resource.Id.progressBar);
            _refreshButton = FindViewById<ImageButton>(Resource.Id.ibtnRefresh);

            // Right-aligns the answer field for right-to-left languages.
            if (LanguageSelector.IsRtl())
            {
                _captchaView.Gravity = GravityFlags.Right;
            }

            _refreshButton.Click += TryLoadCaptcha;
        }

        /// <summary>
        /// Takes an object so it fits the Task&lt;Bitmap&gt; constructor that passes a state
        /// argument. Any exception is logged and returned as null, including one from a null URL,
        /// so the continuation sees null instead of a faulted task.
        /// </summary>
        private static Bitmap LoadBitmapFromUrl(object srcObj)
        {
            var src = (string) srcObj;

            using (var client = new WebClient())
            {
                try
                {
                    using (var stream = client.OpenRead(src))
                    {
                        return BitmapFactory.DecodeStream(stream);
                    }
                }
                catch (System.Exception e)
                {
                    Calvalin.Logging.Log.Error("Can't load bitmap ({0})", e);
                    return null;
                }
            }
        }

        public void TryLoadCaptcha(object sender = null, EventArgs e = null)
        {
            // Clears the old answer and image and swaps the refresh button for the progress bar
            // until a finish path restores them.
            _captchaView.Text = "";
            _captchaRefreshProgressBar.Visibility = ViewStates.Visible;
            _refreshButton.Visibility = ViewStates.Gone;
            _captchaImageView.SetImageBitmap(null);

            if (CaptchaLoadingStarted != null)
            {
                CaptchaLoadingStarted();
            }

            GetCaptcha();
        }

        private void GetCaptcha()
        {
            _apiService.GetCaptcha(OnFinishLoadCaptcha);
        }

        private void OnFinishLoadCaptcha(UserCaptcha captcha)
        {
            (Context as AppCompatActivity).CheckResponse(null, captcha,
                (successCaptcha) =>
                {
                    // The download starts from the image view's thread. The continuation calls the
                    // Task overload below on a background thread, which posts its UI work back.
                    _captchaImageView.Post(() =>
                    {
                        // A null captcha gives a null URL, which LoadBitmapFromUrl turns into a
                        // null bitmap and an error message.
                        var url = captcha == null ? null : captcha.FullCaptchaUrl;
                        var loading = new Task<Bitmap>(LoadBitmapFromUrl, url);
                        loading.Start();
                        loading.ContinueWith(OnFinishLoadCaptcha);
                    });
                },
                (fail) =>
                {
                    // Failure path: the image stays cleared and no message is shown here; only the
                    // loading state is reset.
                    if (CaptchaLoadingFinished != null)
                    {
                        CaptchaLoadingFinished();
                    }
                    _captchaRefreshProgressBar.Visibility = ViewStates.Gone;
                    _refreshButton.Visibility = ViewStates.Visible;
                });
        }

        private void OnFinishLoadCaptcha(Task<Bitmap> resultTask)
        {
            PMApplication.Post(() =>
                {
                    // The previous bitmap is recycled even when the new one is null. That is
                    // harmless because TryLoadCaptcha already removed it from the image view.
                    if (_captchaBitmap != null)
                    {
                        _captchaBitmap.Recycle();
                    }

                    _captchaBitmap = resultTask.Result;
                    // Null means the download or decode failed. The user sees an error message and
                    // can press refresh again.
                    if (_captchaBitmap != null)
                    {
                        _captchaImageView.SetScaleType(ImageView.ScaleType.FitXy);
                        _captchaImageView.SetImageBitmap(_captchaBitmap);
                    }
                    else
                    {
                        PMApplication.ShowMessage(BelroVex.Common.Resources.Strings.ErrorWhileLoadingCaptcha);
                    }
                    if (CaptchaLoadingFinished != null)
                    {
                        CaptchaLoadingFinished();
                    }
                    
                    _captchaRefreshProgressBar.Visibility = ViewStates.Gone;
                    _refreshButton.Visibility = ViewStates.Visible;
                });
        }
    }
}
