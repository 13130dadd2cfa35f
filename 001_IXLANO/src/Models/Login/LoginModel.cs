/*
 * Carries the sign-in screen's text, error flags and labels in LoginModel, and the email, password
 * and isNew sent to the server in LoginApiModel. Neither class raises change notices, and in a new
 * LoginModel every string is null and every flag false, so no warning, unmasked box, progress bar
 * or popup flag starts on.
 */
namespace IXLANO.Models.Login
{
    /// <summary>
    /// Sign-in screen state and labels. The view model raises the change notifications.
    /// </summary>
    public class LoginModel
    {
        public string email { get; set; }
        public string emailErrorWarning { get; set; }
        public bool emailErrorWarningVisibility { get; set; }
        public string password { get; set; }
        public string passwordErrorWarning { get; set; }
        public bool passwordErrorWarningVisibility { get; set; }
        public bool passwordUnMaskBoxVisibility { get; set; }
        public bool rememberMe { get; set; }
        public bool progressBarVisibility { get; set; }
        public bool accNotVerifiedPopup { get; set; }
        public string appVersion { get; set; }
        public string newUserLabel { get; set; }
        public string registerNowLabel { get; set; }
        public string forgotPasswordLabel { get; set; }
        public string linkForgotpasswordLabel { get; set; }
        public string rememberMeLabel { get; set; }
        public string loginLabel { get; set; }
    }

    /// <summary>
    /// Body of the sign-in request.
    /// </summary>
    public class LoginApiModel
    {
        public string email { get; set; }
        public string password { get; set; }
        public int isNew { get; set; }
    }
}
