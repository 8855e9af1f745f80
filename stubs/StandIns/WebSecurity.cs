// Stand-in for WebMatrix.WebData.WebSecurity, the membership helper, which no registry serves.
// It keeps the accounts in memory for the life of the site: sequential int ids, salted password hashes.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Security;

namespace WebMatrix.WebData
{
    /// <summary>
    /// Unlike the library's WebSecurity, which throws until InitializeDatabaseConnection has been
    /// called, this stub works with no setup; its CreateUserAndAccount takes no profile values and
    /// returns nothing where the library's returns a string, and its Login has no persistCookie
    /// argument, always setting a session cookie.
    /// </summary>
    public static class WebSecurity
    {
        private class Account
        {
            public int Id;
            public string Name;
            public byte[] Salt;
            public byte[] Hash;
        }

        private static readonly List<Account> Accounts = new List<Account>();

        public static string CurrentUserName
        {
            get
            {
                var context = HttpContext.Current;
                return context != null && context.User != null ? context.User.Identity.Name : "";
            }
        }

        public static int CurrentUserId
        {
            get { return GetUserId(CurrentUserName); }
        }

        public static int GetUserId(string userName)
        {
            var account = FindAccount(userName);
            return account == null ? -1 : account.Id;
        }

        public static void CreateUserAndAccount(string userName, string password)
        {
            lock (Accounts)
            {
                if (FindAccount(userName) != null)
                    throw new MembershipCreateUserException(MembershipCreateStatus.DuplicateUserName);
                var salt = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(salt);
                Accounts.Add(new Account { Id = Accounts.Count + 1, Name = userName, Salt = salt, Hash = Hash(password, salt) });
            }
        }

        public static bool Login(string userName, string password)
        {
            var account = FindAccount(userName);
            if (account == null || !account.Hash.SequenceEqual(Hash(password, account.Salt)))
                return false;
            FormsAuthentication.SetAuthCookie(account.Name, false);
            return true;
        }

        public static void Logout()
        {
            FormsAuthentication.SignOut();
        }

        private static Account FindAccount(string userName)
        {
            lock (Accounts)
                return Accounts.FirstOrDefault(x => string.Equals(x.Name, userName, StringComparison.OrdinalIgnoreCase));
        }

        private static byte[] Hash(string password, byte[] salt)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password ?? "", salt, 10000))
                return pbkdf2.GetBytes(32);
        }
    }
}
