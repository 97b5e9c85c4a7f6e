using System;
using System.Security.Cryptography;
using System.Text;

namespace PribeMex.Common.Helpers
{
    /// <summary>
    /// Encrypts with the current user's data protection, so only that user on this machine can read
    /// the text back.
    /// </summary>
    public static class DataEncryption
    {
        public static string EncryptString(string text)
        {
            var data = ProtectedData.Protect(Encoding.UTF8.GetBytes(text), null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(data);
        }

        public static string DecryptString(string encrypted)
        {
            var data = ProtectedData.Unprotect(Convert.FromBase64String(encrypted), null, DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(data);
        }
    }
}
