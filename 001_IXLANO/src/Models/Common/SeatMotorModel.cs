/*
 * Represents one seat motor as a bindable item that chooses its displayed image from its connected
 * and vibrating flags and offers a command that runs a short test vibration. Setting IsConnected
 * or IsVibrating calls UpdateImageSource, which writes ImageSource and raises that property's
 * change notification. The command runs vibrate, which asks DashboardViewModel.instance to test
 * the motor and keeps IsVibrating true for 300 ms around that call.
 */
using IXLANO.ViewModels;
using System.Threading.Tasks;

namespace IXLANO.Models.Common
{
    public class SeatMotorModel : BaseViewModel
    {
        private bool isConnected;
        private bool isVibrating;
        private string imageSourceDisconnected;
        private string imageSourceConnected;
        private string imageSourceVibrating;
        private string imageSource;

        public int motorId { get; set; }

        public bool IsConnected
        {
            get { return isConnected; }
            set
            {
                isConnected = value;
                OnPropertyChanged(nameof(IsConnected));
                UpdateImageSource();
            }
        }

        public bool IsVibrating
        {
            get { return isVibrating; }
            set
            {
                isVibrating = value;
                OnPropertyChanged(nameof(IsVibrating));
                UpdateImageSource();
            }
        }

        public string ImageSourceDisconnected
        {
            get { return imageSourceDisconnected; }
            set
            {
                imageSourceDisconnected = value;
                OnPropertyChanged(nameof(ImageSourceDisconnected));
            }
        }
        public string ImageSourceConnected
        {
            get { return imageSourceConnected; }
            set
            {
                imageSourceConnected = value;
                OnPropertyChanged(nameof(ImageSourceConnected));
            }
        }
        public string ImageSourceVibrating
        {
            get { return imageSourceVibrating; }
            set
            {
                imageSourceVibrating = value;
                OnPropertyChanged(nameof(ImageSourceVibrating));
            }
        }
        public string ImageSource
        {
            get { return imageSource; }
            set
            {
                imageSource = value;
                OnPropertyChanged(nameof(ImageSource));
            }
        }

        public IXLANO.Common.RelayCommand<object> vibrateCommand { get; private set; }


        public SeatMotorModel(int motorId)
        {
            this.motorId = motorId;
            // This runs while the three image paths are still null, so the ImageSource it computes
            // is null; the explicit UpdateImageSource call after the paths are assigned sets the
            // real disconnected image.
            IsVibrating = false;
            ImageSourceDisconnected = "/IXLANO;component/Images/disconnect_circle.png";
            ImageSourceConnected = "/IXLANO;component/Images/connect_circle.png";
            ImageSourceVibrating = "/IXLANO;component/Images/vibration_circle.png";
            UpdateImageSource();
                    vibrateCommand = new IXLANO.Common.RelayCommand<object>(vibrate, canVibrate);
        }


        private void UpdateImageSource()
        {
            // Vibrating takes priority: with IsVibrating true the vibration image shows even when
            // IsConnected is false, and otherwise IsConnected picks between the connected and
            // disconnected images.
            ImageSource = IsVibrating ? ImageSourceVibrating : (IsConnected ? ImageSourceConnected : ImageSourceDisconnected);
        }

        /// <summary>
        /// Only a motor that is connected and not already vibrating can be triggered.
        /// </summary>
        private bool canVibrate(object parameter)
        {
            return IsConnected && !IsVibrating;
        }

        /// <summary>
        /// The method is async void, so no caller can observe a failure; the catch block is what
        /// stops an exception from leaving IsVibrating true and the vibration image on screen.
        /// </summary>
        public async void vibrate(object parameter)
        {
            try
            {
                // The command parameter must be the motor id as a string, for example "3". Any
                // other type, or text that does not parse as an int, ends the call silently, and
                // the parsed id, not motorId, is what gets sent.
                if (!(parameter is string motorIdString)) return;

                if (!int.TryParse(motorIdString, out int actualMotorId)) return;

                if (!IsConnected) return;

                var vm = DashboardViewModel.instance;


                // Nothing happens unless the dashboard instance exists, has a vibroPadObject and
                // reports seatStatus true.
                if (vm == null || vm.vibroPadObject == null || !vm.seatStatus)
                    return;

                this.IsVibrating = true;
                vm.TestMotorWithEffectGain(actualMotorId);
                // Keeps the vibration image shown for about 300 ms after TestMotorWithEffectGain
                // is called.
                await Task.Delay(300);
                this.IsVibrating = false;
            }
            catch
            {
                this.IsVibrating = false;
            }
        }
    }
}
