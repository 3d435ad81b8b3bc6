/*
 * Drives the account panel. It owns a set of RegistrationView forms, shows those whose viewType
 * matches the current status and runs sign-up, sign-in and password recovery through
 * AccountManager. Buttons on a form call ViewAction, which either switches status or starts a
 * request, and then copies the email and password into the other forms. Each request checks
 * connectivity, calls BookStore.MobileRegistr when no UserID is stored and retries itself on
 * success, and keeps the shared loading view up while the server call runs. A successful sign-in
 * or sign-up ends in ResetViews, which picks Registered or Registration from UserPreferences.
 */
namespace BookStore
{
    using UnityEngine;
    using UnityEngine.UI;
    using System;
    using EVMETOR;

    public class Registration : MonoBehaviour
    {
        public enum Status
        {
            Registration, Login, ForgotPassword, Registered
        }
        /// <summary>
        /// The field starts at the enum default, Registration. statusApplied makes the first
        /// assignment take effect even when it sets that same value; otherwise no form would be
        /// activated at startup.
        /// </summary>
        private Status curentStatus;
        private bool statusApplied;
        public Status CurentStatus
        {
            get { return curentStatus; }
            set
            {
                // After the first assignment, setting the current status again is a no-op, so the
                // views are not toggled a second time.
                if (curentStatus != value || !statusApplied)
                {
                    curentStatus = value;
                    statusApplied = true;
                    if (views != null)
                    {
                        foreach (RegistrationView r in views)
                        {
                            if (r.viewType == curentStatus)
                            {
                                // The panel's minimum layout height follows the active form; for
                                // example, a login form 400 units tall sets minHeight to 400.
                                layoutElement.minHeight = r.GetHeight();
                                r.gameObject.SetActive(true);

                                // The signed-in form shows the stored email only when the user is
                                // actually signed in.
                                if (curentStatus == Status.Registered && UserPreferences.instance.isSignedIn)
                                {
                                    r.textEmail.text = UserPreferences.instance.UserEmail;
                                }
                            }
                            else
                            {
                                r.gameObject.SetActive(false);
                            }
                        }
                    }
                }
            }
        }

        private LayoutElement layoutElement;

        public RegistrationView[] views;

        /// <summary>
        /// Connects every form's buttons to ViewAction before ResetViews runs. layoutElement must
        /// be fetched first because the status setter writes its minHeight.
        /// </summary>
        private void Awake()
        {
            if (views != null)
            {
                foreach (RegistrationView view in views)
                {
                    view.actionButton = ViewAction;
                }
            }
            
            layoutElement = GetComponent<LayoutElement>();
            ResetViews();
        }

        /// <summary>
        /// The Show actions only change status. Registration, Login and ForgotPassword start the
        /// matching request with the form that raised them.
        /// </summary>
        private void ViewAction(RegistrationView.ActionType type, RegistrationView view)
        {
            if (type == RegistrationView.ActionType.ShowLoginForgotPassword)
            {
                CurentStatus = Status.ForgotPassword;
            }
            else if (type == RegistrationView.ActionType.ShowLogin)
            {
                CurentStatus = Status.Login;
            }
            else if (type == RegistrationView.ActionType.ShowRegistration)
            {
                CurentStatus = Status.Registration;
            }
            else if (type == RegistrationView.ActionType.Registration)
            {
                SignUp(view);
            }
            else if (type == RegistrationView.ActionType.Login)
            {
                SignIn(view);
            }
            else if (type == RegistrationView.ActionType.ForgotPassword)
            {
                ForgotPassword(view);
            }
            
            // Runs after every action, so an email typed on the login form is already filled in
            // after switching to registration or recovery. The acting form is skipped, and forms
            // without a given field are left alone.
            foreach (var v in views)
            {
                if (v.inputEmail != null && view.inputEmail != null && v != view)
                {
                    v.inputEmail.text = view.inputEmail.text;
                }
                if (v.inputPassword != null && view.inputPassword != null && v != view)
                {
                    v.inputPassword.text = view.inputPassword.text;
                }
            }
        }

        /// <summary>
        /// A signed-in user gets the Registered form plus a refresh of books and coins; anyone else
        /// is sent back to the registration form.
        /// </summary>
        public void ResetViews()
        {
            if (UserPreferences.instance.isSignedIn)
            {
                CurentStatus = Status.Registered;
                BookStore.instance.booksM4View.RefreshBooks(false);
                BookStore.instance.booksM4View.RefreshCoins(true);
            }
            else
            {
                CurentStatus = Status.Registration;
            }
        }

        public void SignIn(RegistrationView view)
        {
            // The checks run in this order: connectivity, empty fields, email format. The first
            // one that fails shows its localized message and stops.
            if (!EVMETOR.Misc.InternetAvailable())
            {
                view.ShowError(GetText("error_login_connection"));
                return;
            }
            var email = view.inputEmail.text;
            var password = view.inputPassword.text;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                view.ShowError(GetText("error_empty_email_and_password"));
                return;
            }
            if (!AccountManager.instance.IsValidEmail(email))
            {
                view.ShowError(GetText("error_notvalid_email"));
                return;
            }
            // No request is sent until a UserID exists. MobileRegistr runs first, and on success
            // SignIn is called again with the same form; a failed MobileRegistr is reported as a
            // connection error.
            if (String.IsNullOrEmpty(UserPreferences.instance.UserID))
            {
                BookStore.instance.MobileRegistr((bool res)=> {
                    if (res)
                    {
                        BookStore.instance.booksM4View.RefreshBooks(false);
                        SignIn(view);
                    }
                    else
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                });
                return;
            }

            ShowLoadingView();
            // The loading view stays up until this callback, which hides it on every path.
            AccountManager.instance.SignIn(email, password, (result, success) =>
            {
                if (success)
                {
                    BookStore.instance.booksM4View.RefreshBooks(false);
                    BookStore.instance.booksM4View.RefreshCoins(true);
                    // ResetViews then picks the form from UserPreferences.isSignedIn.
                    ResetViews();
                    view.ShowError(string.Empty);
                }
                else
                {
                    // Failures are sorted by substrings of the result text. A connection error
                    // gets the connection message, a result containing -32005 opens a dialog whose
                    // OK returns to the registration form, and anything else goes through
                    // TranslateError.
                    if (result.Contains("connection_error"))
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                    else if (result.Contains("-32005"))
                    {
                        WindowsController.ShowConnectionError2(GetText("ok"),
                        GetText("alert_need_auth"),
                        () =>
                        {
                            CurentStatus = Status.Registration;
                        });
                    }
                    else
                    {
                        view.ShowError(WindowsController.instance.TranslateError(result));
                    }
                }
                HideLoadingView();
            });
        }

        /// <summary>
        /// True only while a sign-up request is in flight. Validation failures and the
        /// MobileRegistr path never set it, so they are not blocked.
        /// </summary>
        private Boolean _isSigningUp = false;
        public void SignUp(RegistrationView view)
        {
            // Ignores repeated taps while a request is pending, so one form cannot submit two
            // sign-ups.
            if (_isSigningUp) return;

            if (!EVMETOR.Misc.InternetAvailable())
            {
                view.ShowError(GetText("error_login_connection"));
                return;
            }
            var email = view.inputEmail.text;
            var password = view.inputPassword.text;
            if (string.IsNullOrEmpty(email) || string.IsNullOrEmpty(password))
            {
                view.ShowError(GetText("error_empty_email_and_password"));
                return;
            }
            if (!AccountManager.instance.IsValidEmail(email))
            {
                view.ShowError(GetText("error_notvalid_email"));
                return;
            }
            // These length limits apply only to sign-up: the email may have at most 32 characters
            // and the password 6 to 32. For example, a 5-character password fails here and a
            // 33-character one fails the next check.
            if (email.Length > 32)
            {
                view.ShowError(GetText("error_new_email_should_be_at_most"));
                return;
            }
            if (password.Length < 6)
            {
                view.ShowError(GetText("error_new_password_should_be_at_least"));
                return;
            }
            if (password.Length > 32)
            {
                view.ShowError(GetText("error_new_password_should_be_at_most"));
                return;
            }

            if (String.IsNullOrEmpty(UserPreferences.instance.UserID))
            {
                BookStore.instance.MobileRegistr((bool res) => {
                    if (res)
                    {
                        BookStore.instance.booksM4View.RefreshBooks(false);
                        SignUp(view);
                    }
                    else
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                });
                return;
            }

            // Set just before the request, so the guard covers only the server round trip.
            _isSigningUp = true;
            ShowLoadingView();
            AccountManager.instance.SignUp(email, password, (result, success) =>
            {
                if (success)
                {
                    // The registration bonus is claimed asynchronously. When it is granted, its
                    // coin amount is queued as a reward, books and coins are refreshed and the
                    // reward popup is attempted.
                    BookStore.instance.data.bonusManager.UseBonus(BonusManager.BonusType.Register, (res) =>
                    {
                        if (res)
                        {
                            var key = BookStore.instance.data.bonusManager.GetKey(BonusManager.BonusType.Register);
                            var coinsCount = BookStore.instance.data.bonusManager.GetCoins(key);
                            BookStore.instance.bonusRewardController.SetRewardToShow(key, coinsCount);
                            BookStore.instance.booksM4View.RefreshBooks(false);
                            BookStore.instance.booksM4View.RefreshCoins(true);
                            BookStore.instance.bonusRewardController.TryShowReward();
                        }
                    });
                    // Runs without waiting for the bonus callback, so the form switches as soon as
                    // sign-up succeeds.
                    ResetViews();
                    view.ShowError(string.Empty);
                }
                else
                {
                    if (result.Contains("connection_error"))
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                    else
                    {
                        view.ShowError(WindowsController.instance.TranslateError(result));
                    }
                }

                HideLoadingView();
                // Cleared on success and failure alike, which enables sign-up again.
                _isSigningUp = false;
            });
        }

        public void ForgotPassword(RegistrationView view)
        {
            if (!EVMETOR.Misc.InternetAvailable())
            {
                view.ShowError(GetText("error_login_connection"));
                return;
            }
            // Unlike SignIn and SignUp, this method checks the UserID before it reads or validates
            // the email.
            if (String.IsNullOrEmpty(UserPreferences.instance.UserID))
            {
                BookStore.instance.MobileRegistr((bool res) => {
                    if (res)
                    {
                        BookStore.instance.booksM4View.RefreshBooks(false);
                        ForgotPassword(view);
                    }
                    else
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                });
                return;
            }

            var email = view.inputEmail.text;
            if (string.IsNullOrEmpty(email))
            {
                view.ShowError(GetText("error_empty_password_or_password"));
                return;
            }
            if (!AccountManager.instance.IsValidEmail(email))
            {
                view.ShowError(GetText("error_notvalid_email"));
                return;
            }
            ShowLoadingView();
            AccountManager.instance.ForgotPassword(email, (result, success) =>
            {
                if (success)
                {
                    view.ShowError(string.Empty);
                    // On success an alert is shown, and its callback switches the panel to the
                    // login form.
                    EVMETOR.WindowsController.instance.alertMeassage.Show(GetText("alert_recovery_btn_okay"), null,
                        GetText("alert_recovery_password"),
                        GetText("alert_message_title"),
                        () => { CurentStatus = Status.Login; },
                        null, null);
                }
                else
                {
                    if (result.Contains("connection_error"))
                    {
                        view.ShowError(GetText("error_login_connection"));
                    }
                    else
                    {
                        view.ShowError(WindowsController.instance.TranslateError(result));
                    }
                }
                HideLoadingView();
            });
        }

        /// <summary>
        /// Looks up the translation of a localization term through I2 Localization.
        /// </summary>
        string GetText(string term)
        {
            return I2.Loc.LocalizationManager.GetTermTranslation(term);
        }

        private void ShowLoadingView()
        {
            EVMETOR.WindowsController.instance.loading.Show();
        }

        private void HideLoadingView()
        {
            EVMETOR.WindowsController.instance.loading.Hide();
        }

        private void UpdateEmailText(string text)
        {

        }
    }
}
