/*
 * Hashes passwords with a per-user GUID salt, and checks a password by recomputing that hash from
 * the user's GUID and comparing it with the stored hash.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Expand.Data.Objects;

namespace Expand.Security.Authentication
{
    public static class AuthenticationModule
    {
        /// <summary>
        /// Base64 SHA-256 of the salt bytes followed by the UTF-8 password.
        /// </summary>
        public static string HashPassword(Guid salt, string password)
        {
            return Convert.ToBase64String(SHA256.HashData(salt.ToByteArray().Concat(Encoding.UTF8.GetBytes(password)).ToArray()));
        }

        public static bool ValidateUserPassword(User user, string password)
        {
            // A null password throws in Encoding.GetBytes rather than returning false.
            return HashPassword(user.GUID, password) == user.PasswordHash;
        }
    }
}
