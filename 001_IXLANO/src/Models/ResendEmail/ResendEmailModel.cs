namespace IXLANO.Models.ResendEmail
{
    /// <summary>
    /// Forgot-password screen state. The view model raises the change notifications.
    /// </summary>
    public class ResendEmailModel
    {
        public string email { get; set; }
        public string emailErrorWarning { get; set; }
        public bool emailErrorWarningVisibility { get; set; }
        public bool progressBarVisibility { get; set; }
        public string appVersion { get; set; }
    }

    /// <summary>
    /// Body of the resend-verification and forgot-password requests.
    /// </summary>
    public class ResendEmailApiModel
    {
        public string email { get; set; }
    }
}
