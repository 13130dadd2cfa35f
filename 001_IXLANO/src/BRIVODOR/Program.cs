using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using System;

namespace BRIVODOR
{
    static class Program
    {
        /// <summary>
        /// The app's entry: log folder, database, language list, then the main window. The WPF
        /// Application object makes the views' pack URIs (/Images/..., /IXLANO;component/...)
        /// resolve inside the WinForms host.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Log.setLogFile(Log.checkLogfilePath());
            new IXLANO.Database.Database().createDatabase();
            new CommonFunctions().addLanguageToList(Settings.Default.StartLanguage);
            new System.Windows.Application();
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.Run(new MainPage());
        }
    }
}
