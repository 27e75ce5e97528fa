// Stands in for Firebase Authentication (Firebase.Auth): a plain sign-in service on this device. It keeps
// the accounts (email/password, anonymous, Google and Facebook) and the signed-in user in a file in the app
// data folder, passwords as given; a Google or Facebook credential carries its account's email. Refusals
// throw FirebaseAuthException with the service's messages. Emails it would send (verification, password
// reset) are printed.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using Google.Services;
using Newtonsoft.Json;
using SysTask = System.Threading.Tasks.Task;

namespace Firebase.Auth
{
    public class FirebaseAuth : Java.Lang.Object
    {
        static readonly object gate = new object();
        static FirebaseAuth instance;

        readonly string file;
        AccountStore store;
        EventHandler<AuthStateEventArgs> authState;

        FirebaseAuth(string file)
        {
            this.file = file;
            store = File.Exists(file) ? JsonConvert.DeserializeObject<AccountStore>(File.ReadAllText(file)) : new AccountStore();
        }

        public static FirebaseAuth Instance
        {
            get
            {
                lock (gate) return instance ?? (instance = new FirebaseAuth(DeviceServices.DataFile("firebase-auth.json")));
            }
        }

        public class AuthStateEventArgs : EventArgs
        {
            public AuthStateEventArgs(FirebaseAuth auth) { Auth = auth; }
            public FirebaseAuth Auth { get; }
        }

        /// Raised once when a handler is added and after each sign-in and sign-out.
        public event EventHandler<AuthStateEventArgs> AuthState
        {
            add
            {
                authState += value;
                DeviceServices.Post(() => value(this, new AuthStateEventArgs(this)));
            }
            remove { authState -= value; }
        }

        public FirebaseUser CurrentUser
        {
            get
            {
                lock (gate)
                {
                    var account = store.Accounts.FirstOrDefault(a => a.Uid == store.CurrentUid);
                    return account == null ? null : new FirebaseUser(this, account.Uid);
                }
            }
        }

        public System.Threading.Tasks.Task<IAuthResult> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            return Run(() =>
            {
                CheckEmail(email);
                CheckPassword(password);
                if (FindByEmail(email) != null)
                    throw EmailInUse();
                var account = NewAccount("password", email);
                account.Password = password;
                return SignIn(account);
            });
        }

        public System.Threading.Tasks.Task<IAuthResult> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            return Run(() =>
            {
                CheckEmail(email);
                var account = FindByEmail(email);
                if (account == null)
                    throw UserNotFound();
                if (account.Password == null || account.Password != password)
                    throw new FirebaseAuthException("The password is invalid or the user does not have a password.");
                return SignIn(account);
            });
        }

        public System.Threading.Tasks.Task<IAuthResult> SignInAnonymouslyAsync()
        {
            return Run(() => SignIn(NewAccount("firebase", null)));
        }

        public System.Threading.Tasks.Task<IAuthResult> SignInWithCredentialAsync(AuthCredential credential)
        {
            return Run(() =>
            {
                if (string.IsNullOrEmpty(credential?.Token))
                    throw new FirebaseAuthException("The supplied auth credential is malformed or has expired.");
                // The credential's token is used as the email, unchecked; the real service
                // verifies the provider's token and takes the email from the verified identity.
                var email = credential.Token;
                var account = store.Accounts.FirstOrDefault(a => a.Provider == credential.Provider && Same(a.Email, email));
                if (account == null)
                {
                    if (FindByEmail(email) != null)
                        throw new FirebaseAuthException("An account already exists with the same email address but different sign-in credentials. Sign in using a provider associated with this email address.");
                    account = NewAccount(credential.Provider, email);
                }
                return SignIn(account);
            });
        }

        /// Prints the reset email it would send; an unknown address fails the task.
        public SysTask SendPasswordResetEmailAsync(string email)
        {
            return Run(() =>
            {
                CheckEmail(email);
                if (FindByEmail(email) == null)
                    throw UserNotFound();
                Console.WriteLine("[Firebase Auth] password reset email sent to " + email);
                return (IAuthResult)null;
            });
        }

        public void SignOut()
        {
            lock (gate)
            {
                store.CurrentUid = null;
                Save();
            }
            RaiseAuthState();
        }

        // ---- used by FirebaseUser ----

        internal Account Find(string uid)
        {
            lock (gate) return store.Accounts.FirstOrDefault(a => a.Uid == uid);
        }

        internal SysTask UpdateEmail(string uid, string email)
        {
            return Run(() =>
            {
                var account = Signed(uid);
                CheckEmail(email);
                var other = FindByEmail(email);
                if (other != null && other != account)
                    throw EmailInUse();
                account.Email = email;
                Save();
                return (IAuthResult)null;
            });
        }

        internal SysTask UpdatePassword(string uid, string password)
        {
            return Run(() =>
            {
                var account = Signed(uid);
                CheckPassword(password);
                account.Password = password;
                Save();
                return (IAuthResult)null;
            });
        }

        internal SysTask Reload(string uid)
        {
            return Run(() =>
            {
                if (File.Exists(file)) store = JsonConvert.DeserializeObject<AccountStore>(File.ReadAllText(file));
                if (Find(uid) == null)
                    throw UserNotFound();
                return (IAuthResult)null;
            });
        }

        internal SysTask SendEmailVerification(string uid)
        {
            return Run(() =>
            {
                var account = Signed(uid);
                if (account.Email != null) Console.WriteLine("[Firebase Auth] verification email sent to " + account.Email);
                return (IAuthResult)null;
            });
        }

        // ---- inside ----

        Account Signed(string uid)
        {
            var account = Find(uid);
            if (account == null || store.CurrentUid != uid)
                throw UserNotFound();
            return account;
        }

        static FirebaseAuthException UserNotFound() =>
            new FirebaseAuthException("There is no user record corresponding to this identifier. The user may have been deleted.");

        static FirebaseAuthException EmailInUse() =>
            new FirebaseAuthException("The email address is already in use by another account.");

        /// <summary>
        /// The work runs under the lock on the calling thread, so every returned task has already
        /// finished, successful or faulted, by the time the method returns; the real SDK's tasks
        /// finish later, once the service has answered.
        /// </summary>
        static System.Threading.Tasks.Task<IAuthResult> Run(Func<IAuthResult> work)
        {
            try
            {
                IAuthResult result;
                lock (gate) result = work();
                return System.Threading.Tasks.Task.FromResult(result);
            }
            catch (Exception ex)
            {
                return System.Threading.Tasks.Task.FromException<IAuthResult>(ex);
            }
        }

        IAuthResult SignIn(Account account)
        {
            store.CurrentUid = account.Uid;
            Save();
            RaiseAuthState();
            return new AuthResult(new FirebaseUser(this, account.Uid));
        }

        void RaiseAuthState()
        {
            var handlers = authState;
            if (handlers != null) DeviceServices.Post(() => handlers(this, new AuthStateEventArgs(this)));
        }

        Account NewAccount(string provider, string email)
        {
            // 28 letters and digits, like the service's user ids.
            const string alphabet = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";
            var bytes = new byte[28];
            using (var random = RandomNumberGenerator.Create()) random.GetBytes(bytes);
            var uid = new string(bytes.Select(b => alphabet[b % alphabet.Length]).ToArray());
            var account = new Account { Uid = uid, Provider = provider, Email = email, Anonymous = email == null && provider == "firebase" };
            store.Accounts.Add(account);
            return account;
        }

        Account FindByEmail(string email) => store.Accounts.FirstOrDefault(a => a.Email != null && Same(a.Email, email));

        static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);

        static void CheckEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                throw new FirebaseAuthException("Given String is empty or null");
            if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                throw new FirebaseAuthException("The email address is badly formatted.");
        }

        static void CheckPassword(string password)
        {
            if (password == null || password.Length < 6)
                throw new FirebaseAuthException("The given password is invalid. [ Password should be at least 6 characters ]");
        }

        void Save() => AndroidStandIn.Host.WriteFile(file, JsonConvert.SerializeObject(store, Formatting.Indented));

        internal class AccountStore
        {
            public string CurrentUid;
            public List<Account> Accounts = new List<Account>();
        }

        internal class Account
        {
            public string Uid;
            public string Provider;
            public string Email;
            public bool Anonymous;
            public string Password;
        }
    }

    public class FirebaseUser : Java.Lang.Object
    {
        readonly FirebaseAuth auth;

        internal FirebaseUser(FirebaseAuth auth, string uid)
        {
            this.auth = auth;
            Uid = uid;
        }

        FirebaseAuth.Account Account => auth.Find(Uid);

        public string Uid { get; }

        public string Email => Account?.Email;

        public bool IsAnonymous => Account?.Anonymous ?? false;

        /// The identities the user signs in with: "password", "google.com", "facebook.com", or "firebase" for an anonymous user.
        public IList<IUserInfo> ProviderData =>
            new List<IUserInfo> { new UserInfo(Account?.Provider ?? "firebase", Uid, Email) };

        public SysTask SendEmailVerification() => auth.SendEmailVerification(Uid);

        public SysTask UpdateEmailAsync(string email) => auth.UpdateEmail(Uid, email);

        public SysTask UpdatePasswordAsync(string password) => auth.UpdatePassword(Uid, password);

        public SysTask ReloadAsync() => auth.Reload(Uid);

        class UserInfo : Java.Lang.Object, IUserInfo
        {
            public UserInfo(string providerId, string uid, string email)
            {
                ProviderId = providerId;
                Uid = uid;
                Email = email;
            }

            public string ProviderId { get; }
            public string Uid { get; }
            public string Email { get; }
        }
    }

    public interface IUserInfo
    {
        string ProviderId { get; }
        string Uid { get; }
        string Email { get; }
    }

    public interface IAuthResult
    {
        FirebaseUser User { get; }
    }

    class AuthResult : Java.Lang.Object, IAuthResult
    {
        public AuthResult(FirebaseUser user) { User = user; }
        public FirebaseUser User { get; }
    }

    public class AuthCredential : Java.Lang.Object
    {
        internal AuthCredential(string provider, string token)
        {
            Provider = provider;
            Token = token;
        }

        internal string Provider { get; }
        internal string Token { get; }
    }

    public static class GoogleAuthProvider
    {
        public const string ProviderId = "google.com";

        /// <summary>
        /// The access token is ignored, and the ID token is kept as the Google account's email,
        /// which SignInWithCredentialAsync then matches against stored accounts; the real provider
        /// passes both tokens to the service for verification.
        /// </summary>
        public static AuthCredential GetCredential(string idToken, string accessToken) => new AuthCredential(ProviderId, idToken);
    }

    public static class FacebookAuthProvider
    {
        public const string ProviderId = "facebook.com";

        /// <summary>
        /// The Facebook access token is kept as the account's email, as Facebook's login result in
        /// this program carries the email as its token; the real service checks the token with
        /// Facebook instead.
        /// </summary>
        public static AuthCredential GetCredential(string accessToken) => new AuthCredential(ProviderId, accessToken);
    }

    public class FirebaseAuthException : FirebaseException
    {
        public FirebaseAuthException(string message) : base(message) { }
    }
}
