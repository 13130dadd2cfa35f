using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace IXLANO.ViewModels
{
    public class ForgotPasswordViewModel : BaseViewModel
    {
        /// <summary>
        /// Helper that supplies the email format check used by forgotButtonClicked.
        /// </summary>
        Common.CommonFunctions commonFunctions;
        /// <summary>
        /// Backing store for every bound property below, so it must exist before any of those
        /// setters run.
        /// </summary>
        Models.ResendEmail.ResendEmailModel resendEmailModel;
        /// <summary>
        /// Navigation callback supplied by the constructor and used by loginClicked to switch
        /// screens.
        /// </summary>
        Common.ICallBack callBack;

        public ICommand forgotButtonCommand { get; private set; }
        public ICommand emailTextChangedCommand { get; private set; }
        public ICommand loginNow { get; private set; }
        
        /// <summary>
        /// Stores the text in the model and raises the change notification so bound controls
        /// refresh.
        /// </summary>
        public string email
        {
            get { return resendEmailModel.email; }
            set
            {
                resendEmailModel.email = value;
                OnPropertyChanged("email");
            }
        }
        public string emailErrorWarning
        {
            get { return resendEmailModel.emailErrorWarning; }
            set
            {
                resendEmailModel.emailErrorWarning = value;
                OnPropertyChanged("emailErrorWarning");
            }
        }
        public bool emailErrorWarningVisibility
        {
            get { return resendEmailModel.emailErrorWarningVisibility; }
            set
            {
                resendEmailModel.emailErrorWarningVisibility = value;
                OnPropertyChanged("emailErrorWarningVisibility");
            }
        }
        public bool progressBarVisibility
        {
            get { return resendEmailModel.progressBarVisibility; }
            set
            {
                resendEmailModel.progressBarVisibility = value;
                OnPropertyChanged("progressBarVisibility");
            }
        }

        public string appVersion
        {
            get { return resendEmailModel.appVersion; }
            set
            {
                resendEmailModel.appVersion = value;
                OnPropertyChanged("appVersion");
            }

        }

        /// <summary>
        /// The getter returns the same path whatever is assigned, and the setter keeps nothing.
        /// </summary>
        public String imageLoaderSource
        {
            get { return "/Images/ProgressRing.gif"; }
            set
            {

            }

        }

        private Api.API api = new Api.API();
        public Api.API Api
        {
            get { return api; }
            set { api = value; }
        }

        /// <summary>
        /// The model is created before appVersion is set, because that setter writes into the model
        /// and would fail on a null reference.
        /// </summary>
        public ForgotPasswordViewModel(Common.ICallBack callBack)
        {
            imageLoaderSource = "/Images/ProgressRing.gif";
            resendEmailModel = new Models.ResendEmail.ResendEmailModel();
            loginNow = new Common.RelayCommand<object>(loginClicked, null);
            commonFunctions = new Common.CommonFunctions();
            forgotButtonCommand = new Common.RelayCommand<object>(forgotButtonClicked, null);
            emailTextChangedCommand = new Common.RelayCommand<System.Windows.Controls.TextBox>(emailTextChanged, null);
            appVersion = "VERSION " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            this.callBack = callBack;
        }

        /// <summary>
        /// Checks run in order. A null, empty or placeholder email shows the empty-email warning, a
        /// badly formatted one shows the format warning, and only a valid address reaches the
        /// network call.
        /// </summary>
        public async void forgotButtonClicked(object parameter)
        {
            if (string.IsNullOrEmpty(email) || this.email == Constants.Constant.defaultEmaliText)
            {
                emailErrorWarning = Constants.Constant.emptyEmailAlertMsg;
                emailErrorWarningVisibility = true;
            }
            else if (!commonFunctions.checkEmailFormate(email))
            {
                emailErrorWarning = Constants.Constant.emailFormatAlertMsg;
                emailErrorWarningVisibility = true;
            }
            else
            {
                // The progress indicator is hidden again after the await; callApi catches its own
                // exceptions, so this line still runs when the request fails.
                progressBarVisibility = true;
                await callApi();
                progressBarVisibility = false;
            }
        }

        /// <summary>
        /// Copies the TextBox content through the email setter so the model and bindings stay in
        /// step.
        /// </summary>
        private void emailTextChanged(System.Windows.Controls.TextBox parameter)
        {
            email = parameter.Text;
        }

        #region "Network"

        public async Task callApi()
        {
            try
            {

                // The request payload carries only the email address.
                Models.ResendEmail.ResendEmailApiModel resendEmailApiModel = new Models.ResendEmail.ResendEmailApiModel();

                resendEmailApiModel.email = email;
                Api.API api = new Api.API();
                // Task.Run moves the request off the UI thread, so the window stays responsive
                // while waiting.
                var result = await Task.Run(() => api.sendRequest(BRIVODOR.Properties.Settings.Default.forgotPassword, resendEmailApiModel, true));

                if (result !=null)
                {
                    if (result != null)
                    {
                        // The numeric response code is compared with the integer value of the
                        // success enum member; on success the server's own message is shown.
                        if (result.code == Convert.ToInt32(Common.ResponseCode.success))
                        {
                            MessageBox.Show(result.msg, "Alert", MessageBoxButton.OK, MessageBoxImage.None);
                        }
                        else
                        {
                            // On a non-success code, a fixed message appears only when the server
                            // sent a non-empty msg; otherwise nothing is displayed.
                            if (!String.IsNullOrEmpty(result.msg))
                            {
                                MessageBox.Show(Constants.Constant.forgotUserPasswordMsg, "Alert", MessageBoxButton.OK, MessageBoxImage.None);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(Constants.Constant.servernotrespondingMsg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                    }
                }
                else
                {
                    // A null result is reported to the user as a connectivity problem.
                    MessageBox.Show(Constants.Constant.checkInternetMsg, "Alert", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

            }
            catch (Exception ex)
            {
                // Any exception is logged at ERROR level and swallowed, so the user sees no
                // message in that case.
                IXLANO.Api.Log.writeLog("callApi-ForgotPasswordViewModel", ex, IXLANO.Api.Log.LogLeval.ERROR, true);

            }
        }
        #endregion
        
        /// <summary>
        /// Returns to the login screen and records the back action.
        /// </summary>
        private void loginClicked(object parameter)
        {
            // The analytics call runs on a started but unawaited task, so navigation does not wait
            // for it; the null-conditional guards against Api being set to null through its public
            // setter.
            new Task(() =>
            {
                Api?.googleAds("ForgotPassword_Back");
            }).Start();

            // Page switching is delegated to the callback given to the constructor.
            this.callBack.changePage(Common.ScreenName.LOGIN);
        }

    }
}
