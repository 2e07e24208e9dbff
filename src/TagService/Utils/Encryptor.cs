using System;
using System.Security.Cryptography;
using System.Text;

namespace TagService.Utils
{
    /// <summary>
    /// Шифрование пароля БД в config.ini средствами Windows (DPAPI, текущий пользователь)
    /// </summary>
    public static class Encryptor
    {
        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            var bytes = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(bytes);
        }

        /// <summary>
        /// Text that Encrypt did not make, such as a password typed into config.ini by hand, is
        /// returned unchanged.
        /// </summary>
        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            try
            {
                var bytes = ProtectedData.Unprotect(Convert.FromBase64String(text), null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(bytes);
            }
            catch (FormatException)
            {
                return text;
            }
            catch (CryptographicException)
            {
                return text;
            }
        }
    }
}
