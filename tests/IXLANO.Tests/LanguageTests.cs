using System.IO;
using BRIVODOR.Properties;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Models.Setting;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// The app writes its language files next to its executable (Constant.ApplicationFolderPath); under the
    /// test runner that is the runner's folder, so each test removes the files it makes there.
    /// </summary>
    public class LanguageTests
    {
        [Fact]
        public void StartLanguageFileIsWrittenAndLoadedAndALabelReadsItsValue()
        {
            string file = Path.Combine(Constant.ApplicationFolderPath, Settings.Default.StartLanguage);
            File.Delete(file);
            try
            {
                // The same call Program.Main makes.
                CommonFunctions commonFunctions = new CommonFunctions();
                commonFunctions.addLanguageToList(Settings.Default.StartLanguage);

                // The view models (WPF types, not under Mono) read their labels with getTitleFromKey.
                Assert.True(File.Exists(file));
                Assert.Equal("Remember me", commonFunctions.getTitleFromKey("RememberMe"));
                Assert.Equal("Racing games", commonFunctions.getTitleFromKey("RacingGames"));
            }
            finally
            {
                File.Delete(file);
                Constant.languages = null;
            }
        }

        [Fact]
        public void LanguageSwitchLoadsTheOtherFile()
        {
            string english = Constant.languageFileEnglish;
            string french = new SettingModel().languageMappings["Français"].file;
            CommonFunctions commonFunctions = new CommonFunctions();
            File.Delete(Path.Combine(Constant.ApplicationFolderPath, french));
            try
            {
                commonFunctions.addLanguageToList(english);
                Assert.Equal("Login", commonFunctions.getTitleFromKey("Login"));

                // As SettingViewModel.languageChanged does it.
                commonFunctions.createLanguageFile(french);
                commonFunctions.addLanguageToList(french);

                Assert.True(File.Exists(Path.Combine(Constant.ApplicationFolderPath, french)));
                Assert.Equal("Connexion", commonFunctions.getTitleFromKey("Login"));
                Assert.Equal("Jeux de course", commonFunctions.getTitleFromKey("RacingGames"));
            }
            finally
            {
                File.Delete(Path.Combine(Constant.ApplicationFolderPath, english));
                File.Delete(Path.Combine(Constant.ApplicationFolderPath, french));
                Constant.languages = null;
            }
        }
    }
}
