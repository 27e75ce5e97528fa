/*
 * Checks sign-up, log-in, password reset, social sign-in, account changes and log-out end to end.
 * Each test drives a DeviceSession by tapping screen text, typing into entries and reading
 * dialogs, then checks what the app wrote to firebase-auth.json and firebase-database.json in the
 * session's data folder. The SignedOutAccount fixture is built once for the class by signing up
 * and logging out through the app itself. Each test that needs an existing account runs on its own
 * copy of that folder, so no test sees another's changes. The assembly attribute below runs all
 * tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace bridavel.Tests
{
    /// <summary>A data folder holding one email account (Email/Password, newsletter off), signed out: made once through the app.</summary>
    public sealed class SignedOutAccount
    {
        public const string Email = "cook@example.com";
        public const string Password = "secret1";
        public string DataDir { get; }

        /// <summary>
        /// xUnit runs this constructor once for AccountTests and hands the same instance to every
        /// test in the class.
        /// </summary>
        public SignedOutAccount()
        {
            // The session is disposed when the constructor ends; only its DataDir outlives it, and
            // that is read before disposal.
            using var device = new DeviceSession();
            AccountTests.SignUp(device, Email, Password, newsletter: false);
            device.Tap("[tab] Extras");
            // Logging out goes through Extras and the confirm dialog's OK. This leaves the account
            // stored with no one signed in, and the assert then looks for the welcome screen's
            // Existing Users tile.
            device.Tap("Logout");
            device.Tap("[ OK ]");
            Assert.True(device.Shows("Existing Users"), device.Screen);
            // Every test here reaches this folder only through Copy, so the fixture stays as
            // built.
            DataDir = device.DataDir;
        }

        /// <summary>A fresh copy of the folder, so each test starts from the same state.</summary>
        public string Copy() => DeviceSession.CopyData(DataDir);
    }

    public class AccountTests : IClassFixture<SignedOutAccount>
    {
        readonly SignedOutAccount account;
        public AccountTests(SignedOutAccount account) { this.account = account; }

        // ---- helpers: the screen as a user reads it ----

        // The welcome screen's tiles are a clear button laid over an icon and a label: TapAt(label, -1) taps the button.

        /// <summary>Types into the entry under the label line that reads exactly this text.</summary>
        internal static string Fill(DeviceSession d, string label, string value)
        {
            // Each screen line is taken to carry a five-character prefix before its text. The
            // first line whose remaining text equals the label exactly is chosen; lines of five
            // characters or fewer are skipped, so Substring(5) cannot throw.
            var i = d.Lines.ToList().FindIndex(l => l.Length > 5 && l.Substring(5) == label);
            Assert.True(i >= 0, "No label \"" + label + "\":\n" + d.Screen);
            // The entry is addressed by the label line's number plus one: a label numbered 7 sends
            // "type 8 " followed by the value. This relies on the entry being printed on the line
            // right after its label.
            return d.Do("type " + (DeviceSession.Number(d.Lines[i]) + 1) + " " + value);
        }

        /// <summary>Reads a dialog's message and closes it with OK.</summary>
        static string Alert(DeviceSession d)
        {
            Assert.True(d.Shows("-- dialog --"), d.Screen);
            // The message is read from the third screen line (index 2), again past the
            // five-character prefix, so this only suits dialogs whose message sits there.
            var message = d.Lines[2].Substring(5);
            d.Tap("[ OK ]");
            return message;
        }

        internal static void SignUp(DeviceSession d, string email, string password, bool newsletter)
        {
            d.TapAt("New Users", -1);
            Fill(d, "Email", email);
            Fill(d, "Repeat Email", email);
            Fill(d, "Password", password);
            Fill(d, "Repeat Password", password);
            // The newsletter switch starts on, so turning it off means tapping the line that shows
            // "Switch: on". The sign-up test then finds "emailSubscribed": false stored.
            if (!newsletter) d.Tap("Switch: on");
            d.Tap("Signup");
            Assert.Equal("You are now signed up to the app, we hope you enjoy it !", Alert(d));
            d.ToTabs();
        }

        static void LogIn(DeviceSession d, string email, string password)
        {
            Fill(d, "Email", email);
            Fill(d, "Password", password);
            d.Tap("ExtraText: Login");
        }

        /// <summary>From the welcome screen: Existing Users, log in, close the welcome message, to the tabs.</summary>
        static void LogInToTabs(DeviceSession d, string email, string password)
        {
            d.TapAt("Existing Users", -1);
            LogIn(d, email, password);
            Alert(d);
            d.ToTabs();
        }

        /// <summary>
        /// Returns the raw file text, so the Contains checks that use it depend on the exact JSON
        /// layout, such as the space after each colon.
        /// </summary>
        static string Stored(DeviceSession d, string file) => File.ReadAllText(Path.Combine(d.DataDir, file));

        // ---- start, skip for now ----

        [Fact]
        public void SignedOutStartShowsTheWelcomeScreen()
        {
            using var device = new DeviceSession();
            Assert.True(device.Shows("Welcome"), device.Screen);
            Assert.True(device.Shows("Skip for now"), device.Screen);
        }

        [Fact]
        public void SkipSignsInAnonymouslyAndTheNextStartGoesStraightToTheTabs()
        {
            string dir;
            using (var device = new DeviceSession())
            {
                // Skip signs in without an account. Extras then offers Login but neither Logout
                // nor User Management, which tells an anonymous user from a signed-in one.
                device.SkipToTabs();
                device.Tap("[tab] Extras");
                Assert.True(device.Shows("Login"), device.Screen);
                Assert.False(device.Shows("Logout") || device.Shows("User Management"), device.Screen);
                dir = device.DataDir;
            }
            // A new session on the same folder is a fresh app start, and landing on the selected
            // Recipes tab shows that the anonymous sign-in was kept.
            using var again = new DeviceSession(dir);
            Assert.True(again.Shows("[tab] Recipes (selected)"), again.Screen);
        }

        // ---- sign up ----

        [Fact]
        public void SignUpStoresTheAccountAndTheNewsletterChoice()
        {
            using var device = new DeviceSession();
            SignUp(device, "new@example.info", "abcdef", newsletter: false);
            device.Tap("[tab] Extras");
            Assert.True(device.Shows("Logout") && !device.Shows("Login"), device.Screen);
            Assert.Contains("\"new@example.info\"", Stored(device, "firebase-auth.json"));
            Assert.Contains("\"emailSubscribed\": false", Stored(device, "firebase-database.json"));
        }

        [Fact]
        public void SignUpRefusesBadInputWithThePagesMessages()
        {
            // Runs on a fixture copy so that the last attempt can collide with the existing
            // account's email.
            using var d = new DeviceSession(account.Copy());
            d.TapAt("New Users", -1);
            // With every field empty, the page answers with the email mismatch message rather than
            // the format one.
            d.Tap("Signup");
            Assert.Equal("Your email addresses do not match", Alert(d));
            Fill(d, "Email", "a@example.com");
            Fill(d, "Repeat Email", "b@example.com");
            d.Tap("Signup");
            Assert.Equal("Your email addresses do not match", Alert(d));
            Fill(d, "Email", "not-an-email");
            Fill(d, "Repeat Email", "not-an-email");
            d.Tap("Signup");
            Assert.Equal("Please enter a valid email address", Alert(d));
            Fill(d, "Email", SignedOutAccount.Email);
            Fill(d, "Repeat Email", SignedOutAccount.Email);
            Fill(d, "Password", "abcdef");
            Fill(d, "Repeat Password", "abcdeg");
            d.Tap("Signup");
            Assert.Equal("Your passwords do not match", Alert(d));
            Fill(d, "Password", "abc");
            Fill(d, "Repeat Password", "abc");
            d.Tap("Signup");
            // "abc" has three characters, under the six the message names; the next fill uses six
            // and gets past this check.
            Assert.Equal("Passwords must be at least six characters long", Alert(d));
            Fill(d, "Password", "abcdef");
            Fill(d, "Repeat Password", "abcdef");
            d.Tap("Signup");
            // This refusal appears as page text rather than as a dialog, so it is checked with
            // Shows and no OK is tapped.
            Assert.True(d.Shows("Sign up failed : The email address is already in use by another account."), d.Screen);
        }

        // ---- log in, forgot password ----

        [Fact]
        public void LogInRefusesAWrongPasswordThenSignsIn()
        {
            using var d = new DeviceSession(account.Copy());
            d.TapAt("Existing Users", -1);
            LogIn(d, SignedOutAccount.Email, "wrong-pw");
            // A failed log-in also stays as page text, so the page remains open and the right
            // password can be entered at once.
            Assert.True(d.Shows("Login failed : The password is invalid"), d.Screen);
            LogIn(d, SignedOutAccount.Email, SignedOutAccount.Password);
            Assert.Equal("You are now logged in, all your old data will shortly synchronize in the app.", Alert(d));
            d.ToTabs();
        }

        [Fact]
        public void LogInChecksTheFields()
        {
            using var d = new DeviceSession(account.Copy());
            d.TapAt("Existing Users", -1);
            d.Tap("ExtraText: Login");
            // With both fields empty, the email format message comes first.
            Assert.Equal("Please Enter a Valid Email Address Format", Alert(d));
            LogIn(d, SignedOutAccount.Email, "abc");
            // Here the email is valid, so the three-character password gives the length message.
            Assert.Equal("Password Has To Be More Than 6 Digits Long", Alert(d));
        }

        [Fact]
        public void ForgotPasswordSendsTheResetEmail()
        {
            using var d = new DeviceSession(account.Copy());
            d.TapAt("Existing Users", -1);
            d.Tap("Forgot Password");
            Assert.Equal("Please Enter a Valid Email Address Format", Alert(d));
            Fill(d, "Email", SignedOutAccount.Email);
            d.Tap("Forgot Password");
            Assert.True(d.Shows("Reset Password Email Sent"), d.Screen);
            // Besides the on-screen notice, the session log must hold the reset line naming the
            // address.
            Assert.Contains("[Firebase Auth] password reset email sent to " + SignedOutAccount.Email, d.Log);
        }

        // ---- Google and Facebook ----

        [Fact]
        public void GoogleOnTheLoginPageAndFacebookOnTheSignUpPageSignIn()
        {
            // These variables name the Google and Facebook accounts the device offers. Each of the
            // two sessions below starts fresh: the first signs in with Google from the login page,
            // the second signs up with Facebook.
            var env = new Dictionary<string, string> { ["BRIDAVEL_GOOGLE_ACCOUNT"] = "g@example.com", ["BRIDAVEL_FACEBOOK_ACCOUNT"] = "f@example.com" };
            using (var d = new DeviceSession(env: env))
            {
                d.TapAt("Existing Users", -1);
                d.Tap("Sign In With Google");
                Assert.Equal("You are now logged in, all your old data will shortly synchronize in the app.", Alert(d));
                d.ToTabs();
                // A Google sign-in is recognised in the stored auth data by its provider id, and
                // the Facebook sign-up by the account's email.
                Assert.Contains("\"google.com\"", Stored(d, "firebase-auth.json"));
            }
            using (var d = new DeviceSession(env: env))
            {
                d.TapAt("New Users", -1);
                d.Tap("Sign Up With Facebook");
                Assert.Equal("You are now signed up to the app, we hope you enjoy it !", Alert(d));
                d.ToTabs();
                Assert.Contains("\"f@example.com\"", Stored(d, "firebase-auth.json"));
            }
        }

        [Fact]
        public void WithoutDeviceAccountsSocialSignInReportsCancelled()
        {
            // Empty values leave the device with no Google or Facebook account, so each sign-in
            // ends as cancelled, with that provider's own message.
            using var d = new DeviceSession(env: new Dictionary<string, string> { ["BRIDAVEL_GOOGLE_ACCOUNT"] = "", ["BRIDAVEL_FACEBOOK_ACCOUNT"] = "" });
            d.TapAt("Existing Users", -1);
            d.Tap("Sign In With Google");
            Assert.True(d.Shows("Login failed : User cancelled Sign in process. Please try again."), d.Screen);
            d.Tap("Sign In With Facebook");
            Assert.True(d.Shows("Login failed : Cancelled"), d.Screen);
            // Both failures leave the login page on screen.
            Assert.True(d.Shows("Sign In With Google"), d.Screen);
        }

        // ---- manage account, log out and in from Extras ----

        [Fact]
        public void ManageAccountChangesEmailPasswordAndNewsletter()
        {
            // On a fixture copy the newsletter switch starts off, and the new email and password
            // change that copy only.
            using var d = new DeviceSession(account.Copy());
            LogInToTabs(d, SignedOutAccount.Email, SignedOutAccount.Password);
            d.Tap("[tab] Extras");
            d.Tap("User Management");
            Assert.True(d.Shows("Switch: off"), d.Screen);
            // The email section is opened with this button and submitted with Change Email
            // Address.
            d.Tap("ExtraText: Change Email}");
            Fill(d, "Email", "moved@example.info");
            Fill(d, "Repeat Email", "moved@example.info");
            d.Tap("Change Email Address");
            Assert.Equal("Email Address Changed", Alert(d));
            d.Tap("ExtraText: Change Password}");
            Fill(d, "Password", "newpass1");
            Fill(d, "Repeat Password", "newpass1");
            // The password section uses the same label to open and to submit, so it is tapped
            // twice.
            d.Tap("ExtraText: Change Password}");
            Assert.Equal("Password Changed", Alert(d));
            d.Tap("Switch: off");
            d.Tap("[ tap area ]");
            Assert.Contains("\"emailSubscribed\": true", Stored(d, "firebase-database.json"));
            d.Tap("Logout");
            d.Tap("[ OK ]");
            // Logging in with the new email and password, and then finding the switch on, proves
            // all three changes were stored and not just shown.
            LogInToTabs(d, "moved@example.info", "newpass1");
            d.Tap("[tab] Extras");
            d.Tap("User Management");
            Assert.True(d.Shows("Switch: on"), d.Screen);
        }

        [Fact]
        public void ChangeEmailAndPasswordRefuseBadInput()
        {
            using var d = new DeviceSession(account.Copy());
            LogInToTabs(d, SignedOutAccount.Email, SignedOutAccount.Password);
            d.Tap("[tab] Extras");
            d.Tap("User Management");
            d.Tap("ExtraText: Change Email}");
            // Only Email is filled and Repeat Email is left empty, so the mismatch message comes
            // first.
            Fill(d, "Email", "x@example.com");
            d.Tap("Change Email Address");
            Assert.Equal("Email Address Does Not Match", Alert(d));
            Fill(d, "Email", "bad");
            Fill(d, "Repeat Email", "bad");
            d.Tap("Change Email Address");
            Assert.Equal("Please Enter a Valid Email Address Format", Alert(d));
            d.Tap("[ tap area ]");
            d.Tap("ExtraText: Change Password}");
            Fill(d, "Password", "abcdef");
            Fill(d, "Repeat Password", "abcdeg");
            d.Tap("ExtraText: Change Password}");
            Assert.Equal("Password Does Not Match", Alert(d));
            Fill(d, "Password", "abc");
            Fill(d, "Repeat Password", "abc");
            d.Tap("ExtraText: Change Password}");
            Assert.Equal("Password Has To Be More Than 6 Digits Long", Alert(d));
        }

        [Fact]
        public void LogOutFromExtrasAndLogInAgain()
        {
            using var d = new DeviceSession(account.Copy());
            // Starting anonymously from the fixture copy, Login under Extras leads back to the
            // welcome screen, where LogInToTabs taps Existing Users.
            d.SkipToTabs();
            d.Tap("[tab] Extras");
            d.Tap("Login");
            LogInToTabs(d, SignedOutAccount.Email, SignedOutAccount.Password);
            d.Tap("[tab] Extras");
            d.Tap("Logout");
            // Cancel on the log-out confirm keeps the user signed in and shows a Remain Logged In
            // notice, which is closed with OK.
            d.Tap("[ Cancel ]");
            Assert.True(d.Shows("Remain Logged In"), d.Screen);
            d.Tap("[ OK ]");
            d.Tap("Logout");
            d.Tap("[ OK ]");
            Assert.True(d.Shows("Existing Users"), d.Screen);
            // After a confirmed log-out the stored auth file holds no current user id, yet the
            // account still accepts the log-in that follows.
            Assert.Contains("\"CurrentUid\": null", Stored(d, "firebase-auth.json"));
            LogInToTabs(d, SignedOutAccount.Email, SignedOutAccount.Password);
            d.Tap("[tab] Extras");
            Assert.True(d.Shows("User Management"), d.Screen);
        }
    }
}
