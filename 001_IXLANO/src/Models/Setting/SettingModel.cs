/*
 * Serves both as the settings screen's state and, through the three-argument constructor, as one
 * row of ixlanoSettingList, which holds further SettingModel objects; RollbackVersionModel rows
 * fill versionList. Nothing here raises change notices. Because one class does both jobs, each row
 * also carries every screen property, including its own languageMappings dictionary.
 */
using IXLANO.Constants;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace IXLANO.Models.Setting
{
    /// <summary>
    /// Settings screen state, and one row of the app settings list (ID, settingName, settingValue).
    /// </summary>
    public class SettingModel
    {
        public SettingModel()
        {
        }

        /// <summary>
        /// Fills only the row fields; the screen fields stay null, false or 0, except
        /// languageMappings, which every instance builds for itself.
        /// </summary>
        public SettingModel(int id, string displayName, bool value)
        {
            ID = id;
            settingName = displayName;
            settingValue = value;
        }

        public int ID { get; set; }
        public string settingName { get; set; }
        public bool settingValue { get; set; }

        /// <summary>
        /// Language shown in the list → (language file, list index).
        /// </summary>
        public Dictionary<string, (string file, int index)> languageMappings { get; set; } = new Dictionary<string, (string file, int index)>
        {
            { "English", (Constant.languageFileEnglish, 0) },
            { "Français", (Constant.languageFileFrench, 1) },
            { "Deutsch", (Constant.languageFileGerman, 2) },
            { "日本語", (Constant.languageFileJapaneseh, 3) },
            { "Español", (Constant.languageFileSpanish, 4) },
            { "Nederlands", (Constant.languageFileDutch, 5) },
            { "Italiano", (Constant.languageFileItalian, 6) }
        };

        /// <summary>
        /// The languageMappings initializer above runs for each instance and calls Add per entry,
        /// so a repeated key would throw ArgumentException whenever any SettingModel is made. Its
        /// indexes run 0 to 6 in entry order, for example Español gives (languageFileSpanish, 4).
        /// </summary>
        public ObservableCollection<string> languages { get; set; }
        public int comboBoxSelectedIndex { get; set; }
        public IEnumerable<SettingModel> ixlanoSettingList { get; set; }
        public string generalSettingLabel { get; set; }
        public string resetToDefaultLabel { get; set; }
        public string rollbackLabel { get; set; }
        public string cancelLabel { get; set; }
        public string rollbackInstructionLabel { get; set; }
        public string selectLanguageLabel { get; set; }
        public string backLabel { get; set; }
        public string contactParagraphLabel { get; set; }
        public string settingLabel { get; set; }
        public string hyperlinkLabel { get; set; }
        public string logFilePathLabel { get; set; }
        public string logFilePath { get; set; }
        public string selectedVersionLabel { get; set; }
        public string unbleAccessLabel { get; set; }
        public int versionSelectedIndex { get; set; }
        public bool popupRollBackVisisbility { get; set; }
        public bool progressbarVisisbility { get; set; }
        public double progressBarValue { get; set; }
        public ObservableCollection<RollbackVersionModel> versionList { get; set; }
    }

    /// <summary>
    /// A version the app can be rolled back to, with its installer address.
    /// </summary>
    public class RollbackVersionModel
    {
        public int Id { get; set; }
        public string Version { get; set; }
        public string VersionUrl { get; set; }
    }
}
