// Stand-in for Firebase Authentication (Firebase.Auth): email and password accounts kept in memory, the
// signed-in user, and the StateChanged event. Answers and events come on the frame loop.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;

namespace Firebase.Auth
{
    public sealed class FirebaseUser
    {
        public string UserId { get; }
        public string Email { get; }
        public string DisplayName { get; }

        internal FirebaseUser(string userId, string email, string displayName)
        {
            UserId = userId;
            Email = email;
            DisplayName = displayName;
        }
    }

    public sealed class FirebaseAuth
    {
        private const int MissingEmail = 1, MissingPassword = 2, InvalidEmail = 3, WeakPassword = 4,
            UserNotFound = 5, WrongPassword = 6, EmailAlreadyInUse = 7;

        private sealed class Account
        {
            public string Email, Password, UserId;
        }

        private static readonly FirebaseAuth instance = new FirebaseAuth();
        /// <summary>
        /// Accounts live only in this dictionary, keyed by email without regard to case, and Reset
        /// clears them; Firebase keeps accounts on its servers.
        /// </summary>
        private static readonly Dictionary<string, Account> accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        private static int createdCount;

        static FirebaseAuth()
        {
            Engine.OnReset(Reset);
        }

        private FirebaseAuth() { }

        public static FirebaseAuth DefaultInstance => instance;

        public FirebaseUser CurrentUser { get; private set; }

        /// <summary>Raised on the frame loop after every sign-in and sign-out.</summary>
        public event EventHandler StateChanged;

        public Task<FirebaseUser> SignInWithEmailAndPasswordAsync(string email, string password)
        {
            var answer = new TaskCompletionSource<FirebaseUser>();
            Engine.Post(() =>
            {
                FirebaseException error = CheckInput(email, password, false);
                if (error == null && !accounts.ContainsKey(email))
                    error = new FirebaseException(UserNotFound, "There is no user record corresponding to this identifier. The user may have been deleted.");
                if (error == null && accounts[email].Password != password)
                    error = new FirebaseException(WrongPassword, "The password is invalid or the user does not have a password.");
                if (error != null)
                {
                    answer.SetException(error);
                    return;
                }
                SignIn(accounts[email]);
                answer.SetResult(CurrentUser);
            });
            return answer.Task;
        }

        public Task<FirebaseUser> CreateUserWithEmailAndPasswordAsync(string email, string password)
        {
            var answer = new TaskCompletionSource<FirebaseUser>();
            Engine.Post(() =>
            {
                FirebaseException error = CheckInput(email, password, true);
                if (error == null && accounts.ContainsKey(email))
                    error = new FirebaseException(EmailAlreadyInUse, "The email address is already in use by another account.");
                if (error != null)
                {
                    answer.SetException(error);
                    return;
                }
                // User ids come from a counter in this stub, so the third account created gets
                // uid000003, while Firebase assigns generated opaque ids.
                var account = new Account { Email = email, Password = password, UserId = "uid" + (++createdCount).ToString("D6") };
                accounts[email] = account;
                SignIn(account);
                answer.SetResult(CurrentUser);
            });
            return answer.Task;
        }

        public void SignOut()
        {
            if (CurrentUser == null) return;
            CurrentUser = null;
            Engine.Post(RaiseStateChanged);
        }

        private static FirebaseException CheckInput(string email, string password, bool creating)
        {
            if (string.IsNullOrEmpty(email)) return new FirebaseException(MissingEmail, "An email address must be provided.");
            if (string.IsNullOrEmpty(password)) return new FirebaseException(MissingPassword, "A password must be provided.");
            int at = email.IndexOf('@');
            if (at <= 0 || at != email.LastIndexOf('@') || at == email.Length - 1 || email.Contains(" "))
                return new FirebaseException(InvalidEmail, "The email address is badly formatted.");
            if (creating && password.Length < 6)
                return new FirebaseException(WeakPassword, "The given password is invalid. [ Password should be at least 6 characters ]");
            return null;
        }

        private void SignIn(Account account)
        {
            CurrentUser = new FirebaseUser(account.UserId, account.Email, "");
            RaiseStateChanged();
        }

        private void RaiseStateChanged()
        {
            EventHandler handlers = StateChanged;
            if (handlers == null) return;
            foreach (EventHandler handler in handlers.GetInvocationList())
            {
                try { handler(this, EventArgs.Empty); }
                catch (Exception e) { Engine.ReportException(e); }
            }
        }

        private static void Reset()
        {
            accounts.Clear();
            createdCount = 0;
            instance.CurrentUser = null;
            instance.StateChanged = null;
        }
    }
}
