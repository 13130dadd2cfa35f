/*
 * Holds app-wide static values: folder paths, a registry key, relative folder names, language file
 * names, user-facing messages, validation patterns and the fixed category list. The language list
 * is filled at run time by CommonFunctions.addLanguageToList; all the other fields get their
 * values when the type is initialized.
 */
using IXLANO.Models.Common;
using IXLANO.Models.Dashboard;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Forms = System.Windows.Forms;

namespace IXLANO.Constants
{
    public static class Constant
    {
        /// <summary>
        /// Null until addLanguageToList assigns it; getTitleFromKey treats null or empty as having
        /// no text.
        /// </summary>
        public static List<LanguageModel> languages;
        /// <summary>
        /// Folder of the running executable; language files are extracted to and read from here.
        /// </summary>
        public static readonly string ApplicationFolderPath = Forms.Application.StartupPath;
        /// <summary>
        /// Resolves to Downloads\Degrade under the current user's profile folder.
        /// </summary>
        public static readonly string DegradeFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads", "Degrade");
        public static string ApplicationDatabasePath = Path.Combine(ApplicationFolderPath, "IXLANO");

        public static readonly string LocalDBName = "UserDB.db";
        /// <summary>
        /// These paths have no drive or root, so they point somewhere only once combined with a
        /// base folder such as a user profile path.
        /// </summary>
        public static readonly string DirtRally2_0UDP = @"Documents\My Games\DiRT Rally 2.0\hardwaresettings";
        public static readonly string wRCFolderPath = @"Documents\My Games\WRC";
        public static readonly string DCS = @"Saved Games\DCS\Scripts";
        public static readonly string DCS_OpenBeta = @"Saved Games\DCS.openbeta\Scripts";
        /// <summary>
        /// Key scanned under both registry views by getInstalledGamePath.
        /// </summary>
        public static readonly string uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
        /// <summary>
        /// Each name without ".tsv" must match an embedded resource, which createLanguageFile
        /// extracts when the file is missing.
        /// </summary>
        public static readonly string languageFileEnglish = "IXLANO_English.tsv";
        public static readonly string languageFileFrench = "IXLANO_French.tsv";
        public static readonly string languageFileGerman = "IXLANO_German.tsv";
        public static readonly string languageFileJapaneseh = "IXLANO_Japanese.tsv";
        public static readonly string languageFileSpanish = "IXLANO_Spanish.tsv";
        public static readonly string languageFileDutch = "IXLANO_Dutch.tsv";
        public static readonly string languageFileItalian = "IXLANO_Italian.tsv";
        public static string passwordFormatAlertMsg = "Your password must be strong";
        public static string passwordFormatAlertMsgDialog = "Your Password should be between 6 and 40 characters in length";
        public static string servernotrespondingMsg = "server not responding";
        public static string somethingWentWrongMsg = "something went wrong please try again";
        public static string checkInternetMsg = "Please check your Internet connection";
        public static string forgotUserPasswordMsg = "Please check your registered email address";
        public static string emailFormatAlertMsg = "Please enter a valid email address";
        public static string emptyEmailAlertMsg = "Please enter email address";
        public static string emptyPasswordAlertMsg = "Please enter password";
        public static string emptyReEnterPasswordAlertMsg = "Please enter confirm password";
        public static string defaultEmaliText = "E-mail";
        public static string defaultNameText = "Name";
        public static readonly string emailRegex = "^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,})+)$";
        /// <summary>
        /// Accepts any 6 to 40 characters other than newlines.
        /// </summary>
        public static readonly string passwordRegex = "^.{6,40}$";
        public static string defaultPasswordText = "Enter your password";
        public static string emptyNameAlertMsg = "Please enter name";
        public static string defaultReEnterPasswordText = "Re-enter your password";
        public static string passwordsNotMetchAlertMsg = "Password and confirm password do not match";
        public static string noWritePermission = "No write permission for the selected directory.";
        public static string logFilePathSetSuccess = "Log file path changed successfully.";
        public static bool IsiRacingScreen;
        public static string updateUrl = "https://talrevia.com/support-downloads/";


        /// <summary>
        /// Four preset categories with ids 1, 2, 3 and 19, all with status 1 and no timestamps; as
        /// an ObservableCollection it lets bindings see items added or removed at run time.
        /// </summary>
        public static ObservableCollection<CategoryItemModel> categoryList = new ObservableCollection<CategoryItemModel>
            {   new CategoryItemModel{ id = 1, name = "Filter", translatedName = "Filter" ,status = 1, createdAt = null, updatedAt = null, deletedAt = null },
                new CategoryItemModel{ id = 2, name = "Flight Games", translatedName = "FlightGames" , status = 1, createdAt = null, updatedAt = null, deletedAt = null  },
                new CategoryItemModel{ id = 3, name = "Racing Games", translatedName = "RacingGames" , status = 1, createdAt = null, updatedAt = null, deletedAt = null  },
                new CategoryItemModel{ id = 19, name = "Other Games", translatedName = "OtherGames", status = 1, createdAt = null, updatedAt = null, deletedAt = null }
            };

    }

}
