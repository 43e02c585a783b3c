using System;
using System.Security.Cryptography;
using System.Text;
using Android.Content;

namespace BelroVex.Common.Android
{
    /// <summary>
    /// AES with a key made from the device id and the package name, so a stored value can only
    /// be read back by this app on this device. Each value gets a fresh IV, kept in front of it.
    /// </summary>
    public class PasswordCipher
    {
        private readonly byte[] _key;

        public PasswordCipher(Context context)
        {
            _key = SHA256.HashData(Encoding.UTF8.GetBytes(new Device(context).DeviceId + "/" + context.PackageName));
        }

        public string Encrypt(string value)
        {
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                var iv = aes.IV;
                var encrypted = aes.EncryptCbc(Encoding.UTF8.GetBytes(value), iv);
                var result = new byte[iv.Length + encrypted.Length];
                iv.CopyTo(result, 0);
                encrypted.CopyTo(result, iv.Length);
                return Convert.ToBase64String(result);
            }
        }

        public string Decrypt(string value)
        {
            var data = Convert.FromBase64String(value);
            using (var aes = Aes.Create())
            {
                aes.Key = _key;
                var ivLength = aes.BlockSize / 8;
                var decrypted = aes.DecryptCbc(data.AsSpan(ivLength), data.AsSpan(0, ivLength));
                return Encoding.UTF8.GetString(decrypted);
            }
        }
    }
}
