/*
 * Bindable response object whose setters each raise a change notification through BaseViewModel.
 * Status, code, message and version are stored as given. Data and appversion are stored as the
 * result of crypto.DecryptString applied to the assigned value, so their getters return the
 * transformed text rather than the raw input.
 */
using IXLANO.Api;
using IXLANO.ViewModels;
using System;

namespace IXLANO.Models.Api
{
    public class ResponseReturn : BaseViewModel
    {
        Crypto crypto;
        private bool Status;
        private int Code;
        private string Msg;
        private string Version;
        private string Data;
        private string AppVersion;

        public ResponseReturn()
        {
            // The Crypto instance has to exist before any data or appversion assignment, because
            // both of those setters call it.
            crypto = new Crypto();
        }

        public bool status
        {
            get { return Status; }
            set { Status = value; OnPropertyChanged("status"); }
        }

        public int code
        {
            get { return Code; }
            set { Code = value; OnPropertyChanged("code"); }
        }

        public string msg
        {
            get { return Msg; }
            set { Msg = value; OnPropertyChanged("msg"); }
        }

        public string version
        {
            get { return Version; }
            set { Version = value; OnPropertyChanged("version"); }
        }

        public string data
        {
            get { return Data; }
            // Assigning the getter's result back to data runs it through DecryptString a second
            // time, so each assignment should pass the raw value.
            set { Data = crypto.DecryptString(value); OnPropertyChanged("data"); }
        }

        public string appversion
        {
            get { return AppVersion; }
            set { AppVersion = crypto.DecryptString(value); OnPropertyChanged("appversion"); }
        }
    }
}
