using IXLANO.Api;
using IXLANO.Common;
using System;
using System.Windows.Forms;

namespace IXLANO.Games
{
    /// <summary>
    /// This class will connect any USB device change to the software. Connected BRIVODOR seat controller via USB port will be updated and we can use that to initialise the driver
    /// </summary>

    class UsbConnector : NativeWindow, IDisposable
    {
        private SeatStatus seatStatus;
        /// <summary>
        /// WParam of this message carries the DBT_ event code that is compared below.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;  // Windows message for device change
        private const int DBT_DEVICEARRIVAL = 0x8000;  // Device added
        private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;  // Device removed
        public UsbConnector(SeatStatus seatStatus)
        {
            try
            {
                // CreateHandle gives this object a hidden message-only window, so WndProc receives
                // the broadcast device-change messages.
                this.seatStatus = seatStatus;
                // Register for window messages
                CreateParams cp = new CreateParams();
                // Assign a window handle to the NativeWindow instance
                CreateHandle(cp);
            }
            catch(Exception ex)
            {
                Log.writeLog("Constructor of the UsbConnector", ex, Log.LogLeval.ERROR, true);
            }
        }

       
                /// <summary>
                /// Any device arrival or removal is reported as a seat status change, not only the
                /// seat controller.
                /// </summary>
                protected override void WndProc(ref Message m)
        {
            if (m.Msg == WM_DEVICECHANGE)
            {
                try
                {
                    if (m.WParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
                    {
                        seatStatus?.updateSeatStatus(false);
                    }

                    if (m.WParam.ToInt32() == DBT_DEVICEARRIVAL)
                    {
                        seatStatus?.updateSeatStatus(true);
                    }
                }
                catch (Exception ex)
                {
                    Log.writeLog("WndProc of UsbConnector", ex, Log.LogLeval.ERROR, true);
                    MessageBox.Show(ex.Message + " : "+ex.InnerException?.ToString()+ " : "+ex.StackTrace);
                }

            }

            // Every message is passed to the base procedure, device-change messages included, so
            // default handling still runs.
            base.WndProc(ref m);
        }

        
        public void Dispose()
        {
            this.DestroyHandle();
        }
    }
}
