/*
 * Keeps a password and an OTP secret encrypted in Android shared preferences, and the login in its
 * own preference file. Stores go through a PasswordCipher that is created lazily on the first
 * store or load from the Context given to that call, and then reused. Loads read the stored string
 * and decrypt it, returning null when nothing is stored. Resets write null under the key instead
 * of deleting the preference file.
 */
using Android.Content;
using BelroVex.Common.Android;
using BelroVex.UI.Helpers.Extensions;

namespace BelroVex.UI.Common
{
    public class SecureStorage
    {
        /// <summary>
        /// Built on first use and then kept, so the Context passed to that first call is the one
        /// the cipher is constructed with.
        /// </summary>
        private PasswordCipher _passwordCipher;

        /// <summary>
        /// Each Block constant names a separate shared-preferences file, so the password, the
        /// secret and the login are never kept in the same one.
        /// </summary>
        private const string BlockPassword= "PM_PASSWORD";
        private const string BlockSecret = "PM_SECRET";
        private const string BlockUser = "PM_USER";

        public string LoadPassword(Context context)
        {
            return LoadValue(BlockPassword, "password", context);
        }

        public string LoadOtpSecret(Context context)
        {
            return LoadValue(BlockSecret, "secret", context);
        }

        public void ResetOtpSecret(Context context)
        {
            // After null is written here, LoadOtpSecret returns null, because LoadValue treats a
            // missing or null string as no value.
            context.SharedPreferencesTransaction(BlockSecret, pe => pe.PutString("secret", null));
        }

        public void StoreOtpSecret(string secret, Context context)
        {
            EncryptAndStoreValue(BlockSecret, "secret", secret, context);
        }

        public void StoreLoginAndPassword(string login, string password, Context context)
        {
            // The password is encrypted, but the login is written as-is under memberId in the user
            // file.
            EncryptAndStoreValue(BlockPassword, "password", password, context);
            context.SharedPreferencesTransaction(BlockUser, pe => pe.PutString("memberId", login));
        }

        public void ResetPasswordAndLogin(Context context)
        {
            context.SharedPreferencesTransaction(BlockPassword, pe => pe.PutString("password", null));
            context.SharedPreferencesTransaction(BlockUser, pe => pe.PutString("memberId", null));
        }

        private void EncryptAndStoreValue(string blockName, string key, string value, Context context)
        {
            if (_passwordCipher == null)
            {
                _passwordCipher = new PasswordCipher(context);
            }

            var encryptedValue = _passwordCipher.Encrypt(value);

            context.SharedPreferencesTransaction(blockName, pe => pe.PutString(key, encryptedValue));
        }

        private string LoadValue(string blockName, string key, Context context)
        {
            var pref = context.GetSharedPreferences(blockName, FileCreationMode.Private);
            var encodedValue = pref.GetString(key, null);
            // A missing entry returns before any cipher is created, so a load with nothing stored
            // does no decryption.
            if (encodedValue == null)
            {
                return null;
            }

            if (_passwordCipher == null)
            {
                _passwordCipher = new PasswordCipher(context);
            }

            return _passwordCipher.Decrypt(encodedValue);
        }
    }
}
