using BRIVODOR.Properties;
using IXLANO.Common;
using System;
using System.Drawing;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace BRIVODOR
{
    /// <summary>
    /// The main window. It hosts the WPF views in an ElementHost and swaps them in changePage; the
    /// tray icon keeps the app running when the window is minimized or closed to the tray.
    /// </summary>
    public class MainPage : Form, ICallBack
    {
        #region Fields
        public static MainPage Instance;
        public Views.Dashboard dashboard;
        public Views.Game game;
        public Label labelAppVersion;
        private ElementHost elementHost;
        private NotifyIcon notifyIcon;
        private bool closeInTray;
        private IXLANO.Database.Database database;
        #endregion

        #region construction
        /// <summary>
        /// Instance is set before any view is built, because the view models reach the window
        /// through it. A remembered login whose user is still stored starts at the dashboard.
        /// </summary>
        public MainPage()
        {
            Instance = this;
            database = new IXLANO.Database.Database();

            Text = "IXLANO";
            ClientSize = new Size(1280, 760);
            StartPosition = FormStartPosition.CenterScreen;
            elementHost = new ElementHost { Dock = DockStyle.Fill };
            labelAppVersion = new Label { Dock = DockStyle.Bottom, TextAlign = ContentAlignment.MiddleRight };
            labelAppVersion.Text = new CommonFunctions().getTitleFromKey("Title") + " v " + Application.ProductVersion;
            Controls.Add(elementHost);
            Controls.Add(labelAppVersion);

            ContextMenuStrip trayMenu = new ContextMenuStrip();
            trayMenu.Items.Add("Open", null, (s, e) => showFromTray());
            trayMenu.Items.Add("Exit", null, (s, e) => Application.Exit());
            notifyIcon = new NotifyIcon { Icon = Icon, Text = Text, ContextMenuStrip = trayMenu, Visible = true };
            notifyIcon.DoubleClick += (s, e) => showFromTray();

            closeInTray = isSettingOn(IXLANOSetting.CLOSE_IN_TRAY);
            Resize += mainPageResize;
            FormClosing += mainPageFormClosing;
            FormClosed += (s, e) => notifyIcon.Dispose();
            Shown += (s, e) =>
            {
                if (isSettingOn(IXLANOSetting.MINIMIZE_IN_TRAY))
                {
                    WindowState = FormWindowState.Minimized;
                }
            };

            bool rememberedLogin = Settings.Default.IsRemember && !string.IsNullOrEmpty(database.getUserToken(Settings.Default.UserId));
            changePage(rememberedLogin ? ScreenName.DASHBOARD : ScreenName.LOGIN);
        }
        #endregion

        #region Navigation
        /// <summary>
        /// Login, ForgotPassword and Setting are built anew on each visit; Dashboard and Game are
        /// built once (Dashboard first, Game reads its view model) and refreshed on each visit.
        /// REGISTER has no screen in the app, so the login screen stays.
        /// </summary>
        public void changePage(ScreenName screenName)
        {
            try
            {
                switch (screenName)
                {
                    case ScreenName.LOGIN:
                        elementHost.Child = new Views.Login(this);
                        break;
                    case ScreenName.FORGOTPASSWORD:
                        elementHost.Child = new Views.ForgotPassword(this);
                        break;
                    case ScreenName.DASHBOARD:
                        if (dashboard == null)
                        {
                            dashboard = new Views.Dashboard(this);
                        }
                        elementHost.Child = dashboard;
                        dashboard.refreshView();
                        break;
                    case ScreenName.SETTINGS:
                        elementHost.Child = new Views.Setting(this);
                        break;
                    case ScreenName.GAMEDETAIL:
                        if (game == null)
                        {
                            game = new Views.Game(this);
                        }
                        elementHost.Child = game;
                        game.refeshView();
                        break;
                    case ScreenName.REGISTER:
                        break;
                }
            }
            catch (Exception ex)
            {
                IXLANO.Api.Log.writeLog(nameof(changePage), ex, IXLANO.Api.Log.LogLeval.ERROR, true);
            }
        }
        #endregion

        #region Tray
        public void SetCloseInTray(bool value)
        {
            closeInTray = value;
        }

        private bool isSettingOn(IXLANOSetting setting)
        {
            return database.getIXLANOSetting().Any(x => x.ID == (int)setting && x.settingValue);
        }

        /// <summary>
        /// With minimize-in-tray on, a minimized window leaves the taskbar and stays in the tray.
        /// </summary>
        private void mainPageResize(object sender, EventArgs e)
        {
            if (WindowState == FormWindowState.Minimized && isSettingOn(IXLANOSetting.MINIMIZE_IN_TRAY))
            {
                Hide();
            }
        }

        /// <summary>
        /// With close-in-tray on, closing the window only hides it; Exit in the tray menu ends the app.
        /// </summary>
        private void mainPageFormClosing(object sender, FormClosingEventArgs e)
        {
            if (closeInTray && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        private void showFromTray()
        {
            Show();
            WindowState = FormWindowState.Normal;
            Activate();
        }
        #endregion

        public bool isInternetConnected()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }
    }
}
