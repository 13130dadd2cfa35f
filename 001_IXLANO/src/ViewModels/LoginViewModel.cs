/*
 * Drives the WPF login screen: each bound property reads or writes a field of a LoginModel and
 * raises a change notification, and commands handle typing, login, password reveal, navigation and
 * the not-verified popup. A login click checks the email and then the password locally, sends the
 * request on a thread-pool thread while the progress flag is set, and branches on the response
 * code. On success the user is stored in the local database and application settings, and the
 * callback switches to the dashboard. An unverified account opens a popup that can resend the
 * verification email or be closed; other codes show the server's message.
 */
using System;
using System.Net.Http;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Text.Json;
using System.Reflection;
using System.Threading.Tasks;

using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Models.ResendEmail;
using IXLANO.Models.Login;
using IXLANO.Models.Api;
using IXLANO.Api;
using IXLANO.Database;


namespace IXLANO.ViewModels
{
    public class LoginViewModel: BaseViewModel
    {
        /// <summary>
        /// Supplies the email and password format checks and the translated label lookups.
        /// </summary>
        CommonFunctions commonFunctions;
        /// <summary>
        /// Backing store for every bound property below; it must exist before any setter runs.
        /// </summary>
        public LoginModel loginModel;
        /// <summary>
        /// Receives the user details after a successful login.
        /// </summary>
        Database.Database database;
        /// <summary>
        /// Navigation sink: every screen change in this view model goes through its changePage.
        /// </summary>
        ICallBack callBack;      

        /// <summary>
        /// Each command is created in the constructor and bound by the view to a handler method
        /// further down.
        /// </summary>
        public ICommand emailTextChangedCommand { get; private set; }
        public ICommand passwordChangedCommand { get; private set; }
        public ICommand loginButtonCommand { get; private set; }
        public ICommand eyeButtonCommand { get; private set; }
        public ICommand registerNow { get; private set; }
        public ICommand verifyPopupClose { get; private set; }
        public ICommand resendButtonPopup { get; private set; }
        public ICommand forgotPasswordCommand { get; private set; }

        /// <summary>
        /// Each property here forwards to the same-named LoginModel field and calls
        /// OnPropertyChanged with its own name, so the view refreshes; the name strings must stay
        /// in step with the property names.
        /// </summary>
        public string email
        {
            get
            {
                return loginModel.email;
            }
            set
            {
                loginModel.email = value;
                OnPropertyChanged("email");
            }
        }
        public string emailErrorWarning
        {
            get
            {
                return loginModel.emailErrorWarning;
            }
            set
            {
                loginModel.emailErrorWarning = value;
                OnPropertyChanged("emailErrorWarning");
            }
        }
        public bool emailErrorWarningVisibility
        {
            get
            {
                return loginModel.emailErrorWarningVisibility;
            }
            set
            {
                loginModel.emailErrorWarningVisibility = value;
                OnPropertyChanged("emailErrorWarningVisibility");
            }
        }
        public string password
        {
            get
            {
                return loginModel.password;
            }
            set
            {
                loginModel.password = value;
                OnPropertyChanged("password");
            }
        }
        public string passwordErrorWarning
        {
            get
            {
                return loginModel.passwordErrorWarning;
            }
            set
            {
                loginModel.passwordErrorWarning = value;
                OnPropertyChanged("passwordErrorWarning");
            }
        }
        public bool passwordErrorWarningVisibility
        {
            get
            {
                return loginModel.passwordErrorWarningVisibility;
            }
            set
            {
                loginModel.passwordErrorWarningVisibility = value;
                OnPropertyChanged("passwordErrorWarningVisibility");
            }
        }
        public bool passwordUnMaskBoxVisibility
        {
            get
            {
                return loginModel.passwordUnMaskBoxVisibility;
            }
            set
            {
                loginModel.passwordUnMaskBoxVisibility = value;
                OnPropertyChanged("passwordUnMaskBoxVisibility");
            }
        }
        public bool rememberMe
        {
            get
            {
                return loginModel.rememberMe;
            }
            set
            {
                loginModel.rememberMe = value;
                OnPropertyChanged("rememberMe");
            }
        }

        public bool progressBarVisibility
        {
            get
            {
                return loginModel.progressBarVisibility;
            }
            set
            {
                loginModel.progressBarVisibility = value;
                OnPropertyChanged("progressBarVisibility");
            }
        }
        /// <summary>
        /// When true, the view shows the account-not-verified popup; the login and resend handlers
        /// set it, and closing the popup clears it.
        /// </summary>
        public bool accNotVerifiedPopup
        {
            get
            {
                return loginModel.accNotVerifiedPopup;
            }
            set
            {
                loginModel.accNotVerifiedPopup = value;
                OnPropertyChanged("accNotVerifiedPopup");
            }
        }
        public string appVersion
        {
            get
            {
                return loginModel.appVersion;
            }
            set
            {
                loginModel.appVersion = value;
                OnPropertyChanged("appVersion");
            }
        }

        /// <summary>
        /// The label properties stay at LoginModel's initial values until getLabelsByLanguage fills
        /// them.
        /// </summary>
        public string newUserLabel
        {
            get
            {
                return loginModel.newUserLabel;
            }
            set
            {
                loginModel.newUserLabel = value;
                OnPropertyChanged("newUserLabel");
            }
        }
        public string registerNowLabel
        {
            get
            {
                return loginModel.registerNowLabel;
            }
            set
            {
                loginModel.registerNowLabel = value;
                OnPropertyChanged("registerNowLabel");
            }
        }
        public string forgotPasswordLabel
        {
            get
            {
                return loginModel.forgotPasswordLabel;
            }
            set
            {
                loginModel.forgotPasswordLabel = value;
                OnPropertyChanged("forgotPasswordLabel");
            }
        }
        public string linkForgotpasswordLabel
        {
            get
            {
                return loginModel.linkForgotpasswordLabel;
            }
            set
            {
                loginModel.linkForgotpasswordLabel = value;
                OnPropertyChanged("linkForgotpasswordLabel");
            }
        }
        public string rememberMeLabel
        {
            get
            {
                return loginModel.rememberMeLabel;
            }
            set
            {
                loginModel.rememberMeLabel = value;
                OnPropertyChanged("rememberMeLabel");
            }
        }
        public string loginLabel
        {
            get
            {
                return loginModel.loginLabel;
            }
            set
            {
                loginModel.loginLabel = value;
                OnPropertyChanged("loginLabel");
            }
        }

        /// <summary>
        /// Fixed path of the loading animation; the setter discards anything assigned.
        /// </summary>
        public string imageLoaderSource
        {
            get
            {
                return @"/Images/progress_ring.gif";
            }
            set
            {
               
            }
        }

        public LoginViewModel(ICallBack callBack)
        {
            commonFunctions = new CommonFunctions();
            database = new Database.Database();

            emailTextChangedCommand = new RelayCommand<TextBox>(emailTextChanged);
            // PasswordBox.Password is not a dependency property and cannot be bound directly, so
            // the command receives the control itself and copies its text.
            passwordChangedCommand = new RelayCommand<PasswordBox>(passwordTextChanged);
            loginButtonCommand = new RelayCommand<object>(loginButtonClicked);
            eyeButtonCommand= new RelayCommand<object>(eyeButtonClicked);
            registerNow = new RelayCommand<object>(registerClicked);
            verifyPopupClose = new RelayCommand<object>(verifyPopupCloseClicked);
            resendButtonPopup = new RelayCommand<object>(resendPopupButtonClicked);
            forgotPasswordCommand = new RelayCommand<object>(forgotPasswordClicked);
            loginModel = new LoginModel();
            appVersion = "VERSION " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.callBack = callBack;
        }
        private void emailTextChanged(TextBox parameter)
        {
            email = parameter.Text;
        }
        private void passwordTextChanged(PasswordBox parameter)
        {
            password = parameter.Password;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, so at most one warning appears per
        /// click; the email counts as missing when it is empty or still equals the placeholder
        /// text.
        /// </summary>
        public async void loginButtonClicked(object parameter)
        {
            try
            {
                if (string.IsNullOrEmpty(loginModel.email) || loginModel.email == Constant.defaultEmaliText)
                {
                    emailErrorWarning = Constant.emptyEmailAlertMsg;
                    emailErrorWarningVisibility = true;
                    return;
                }
                else if (!commonFunctions.checkEmailFormate(loginModel.email))
                {
                    emailErrorWarning = Constant.emailFormatAlertMsg;
                    emailErrorWarningVisibility = true;
                    return;
                }

                // The password is validated only after the email passes, with the same
                // empty-or-placeholder rule, and a bad format also opens a dialog.
                if (string.IsNullOrEmpty(loginModel.password) || loginModel.password == Constant.defaultPasswordText)
                {
                    passwordErrorWarning = Constant.emptyPasswordAlertMsg;
                    passwordErrorWarningVisibility = true;
                    return;
                }
                else if (!commonFunctions.checkPasswordFormate(loginModel.password))
                {
                    passwordErrorWarning = Constant.passwordFormatAlertMsg;
                    passwordErrorWarningVisibility = true;
                    MessageBox.Show(Constant.passwordFormatAlertMsgDialog, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // The request runs through Task.Run so the UI thread stays free while the progress
                // indicator is shown; data is captured by the lambda and read after the await.
                progressBarVisibility = true;
                ResponseReturn? data = null; 
                await Task.Run(async () =>
                {
                    data = await callApi();
                });
                progressBarVisibility = false;

                if(data != null && data != null)
                {
                    // The server sends line breaks as a literal backslash followed by n; these
                    // become CRLF so the message box shows separate lines, e.g. "a\nb" as text
                    // turns into two lines. A null msg throws here and lands in the catch block.
                    data.msg = data.msg.Replace("\\n", "\r\n");
                    // ResponseCode values are converted to int so they can be compared with the
                    // numeric code in the response.
                    if (data.code == Convert.ToInt32(ResponseCode.success))
                    {
                        // The data field holds JSON for the user; if it deserializes to null,
                        // nothing further happens and the screen stays as it is.
                        Models.Api.UserDetailModel? userDetail = JsonSerializer.Deserialize<Models.Api.UserDetailModel>(data.data);
                        if (userDetail != null)
                        {
                            // The user is saved locally, then the id, email and remember-me choice
                            // are written to application settings and persisted before navigation.
                            database.addLoginDetails(userDetail);
                            BRIVODOR.Properties.Settings.Default.UserId = userDetail.id;
                            BRIVODOR.Properties.Settings.Default.email = userDetail.email;
                            BRIVODOR.Properties.Settings.Default.IsRemember = loginModel.rememberMe;
                            BRIVODOR.Properties.Settings.Default.Save();
                            // The analytics event is started on its own task and not awaited, so
                            // the move to the dashboard does not wait for it.
                            new Task(() =>
                            {
                                new IXLANO.Api.API()?.googleAds("Login_Success");
                            }).Start();
                            callBack.changePage(ScreenName.DASHBOARD);
                        }
                    }
                    else if (data.code == Convert.ToInt32(ResponseCode.accountNotVerifiedCode))
                    {
                        // An unverified account shows the popup instead of a message box; the
                        // popup's buttons lead to resendPopupButtonClicked or
                        // verifyPopupCloseClicked.
                        accNotVerifiedPopup = true;
                    }
                    else if (data.code == Convert.ToInt32(ResponseCode.notAuthorizedCode))
                    {
                        MessageBox.Show(data.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (data.code == Convert.ToInt32(ResponseCode.accountInactiveCode))
                    {
                        MessageBox.Show(data.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (data.code == Convert.ToInt32(ResponseCode.defaultErrorCode))
                    {
                        MessageBox.Show(data.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else if (data.code == Convert.ToInt32(ResponseCode.errorCode))
                    {
                        MessageBox.Show(data.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                    else
                    {
                        // Unlisted codes show a message only when the server sent a non-empty one;
                        // otherwise the click ends silently.
                        if (!string.IsNullOrEmpty(data.msg))
                        {
                            MessageBox.Show(data.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
                else
                {
                    // No response is reported as the server not responding.
                    MessageBox.Show(Constant.servernotrespondingMsg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Any failure in validation, the request, deserialization or storage ends up here;
                // it is logged and the user is told that something went wrong.
                Log.writeLog("loginButtonClicked", ex, Log.LogLeval.ERROR, true);
                MessageBox.Show(Constant.somethingWentWrongMsg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }
        /// <summary>
        /// Builds the request from the current email and password properties with isNew set to 1
        /// and returns the sendRequest result; any exception is logged and becomes null, which the
        /// caller reports as the server not responding.
        /// </summary>
        public async Task<ResponseReturn?> callApi()
        {
            try
            {
                LoginApiModel loginAPIModel = new LoginApiModel();
                loginAPIModel.email = email;
                loginAPIModel.password =  password;
                loginAPIModel.isNew = 1;
                return new API().sendRequest(BRIVODOR.Properties.Settings.Default.login, loginAPIModel, true);
            }
            catch (Exception ex)
            {
                Log.writeLog("callApi-LoginViewModel", ex, Log.LogLeval.ERROR, true);
                return null;
            }
        }
        /// <summary>
        /// Toggles the unmasked view only when a real password has been typed; with an empty field
        /// or the placeholder text the click does nothing.
        /// </summary>
        private void eyeButtonClicked(object parameter)
        {
            if (!string.IsNullOrEmpty(password) && password != Constant.defaultPasswordText)
            {
                if (passwordUnMaskBoxVisibility == true)
                {
                    hidePassword();
                }
                else
                {
                    showPassword();
                }
            }
        }
        private void registerClicked(object parameter)
        {
            callBack.changePage(ScreenName.REGISTER);
        }
        /// <summary>
        /// Closes the popup and asks the callback to show the login screen.
        /// </summary>
        public async void verifyPopupCloseClicked(object parameter)
        {
            accNotVerifiedPopup = false;

            callBack.changePage(ScreenName.LOGIN);
        }
        /// <summary>
        /// The progress flag is set around the resend call; resendEmailAPICall catches its own
        /// exceptions, so the flag is cleared afterwards even when the request fails.
        /// </summary>
        public async void resendPopupButtonClicked(object parameter)
        {
            progressBarVisibility = true;            
            await resendEmailAPICall();
            progressBarVisibility = false;
        }
        private void forgotPasswordClicked(object parameter)
        {
            callBack.changePage(ScreenName.FORGOTPASSWORD);
        }
        /// <summary>
        /// Sends the current email to the resend-verification endpoint; success closes the popup,
        /// other codes show the server message when one is present, and a null response is reported
        /// as the server not responding.
        /// </summary>
        private async Task resendEmailAPICall()
        {
            try
            {
                ResendEmailApiModel resendEmailApiModel = new ResendEmailApiModel();
                resendEmailApiModel.email = email;
                ResponseReturn? data = new API().sendRequest(BRIVODOR.Properties.Settings.Default.resendVerfication, resendEmailApiModel, true);
                if (data != null)
                {
                    if (data.code == Convert.ToInt32(ResponseCode.success))
                    {
                        accNotVerifiedPopup = false;
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(data.msg))
                        {
                            MessageBox.Show(data.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                        }
                    }
                }
                else
                {
                    // No response is reported as the server not responding.
                    MessageBox.Show(Constant.servernotrespondingMsg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            catch (Exception ex)
            {
                // Failures here are only logged; unlike the login path, no message box is shown.
                Log.writeLog("resendEmailAPICall", ex, Log.LogLeval.ERROR, true);
            }
        }
        /// <summary>
        /// The view shows the unmasked password box while this flag is true.
        /// </summary>
        public void showPassword()
        {
            passwordUnMaskBoxVisibility = true;
        }
        public void hidePassword()
        {
            passwordUnMaskBoxVisibility = false;
        }
        /// <summary>
        /// Looks up each visible label by its fixed key, e.g. "RegisterNow" for the registration
        /// link, and assigns it through the properties so the view updates.
        /// </summary>
        public void getLabelsByLanguage()
        {
            newUserLabel = commonFunctions.getTitleFromKey("NewUser");
            registerNowLabel = commonFunctions.getTitleFromKey("RegisterNow");
            forgotPasswordLabel = commonFunctions.getTitleFromKey("Forgot_Password");
            linkForgotpasswordLabel = commonFunctions.getTitleFromKey("Clickhere");
            rememberMeLabel = commonFunctions.getTitleFromKey("RememberMe");
            loginLabel = commonFunctions.getTitleFromKey("Login");
        }
    }
}
