/*
 * Checks that Log accepts a chosen folder and writes a .log file there naming the caller and the
 * exception message. It also checks that a folder which cannot be created is refused with
 * Constant.noWritePermission. A second test checks that, once the saved log path is cleared,
 * checkLogfilePath falls back to a default folder under XDG_DATA_HOME and stores it in the
 * setting. Each test works under its own temp root and resets Log with setLogFile("") before
 * deleting that root.
 */
using BRIVODOR.Properties;
using IXLANO.Api;
using System;
using System.Configuration;
using System.IO;
using Xunit;

namespace IXLANO.Tests
{
    public class LogTests
    {
        [Fact]
        public void EntryIsWrittenIntoTheChosenFolderAndAnUnwritableFolderIsRefused()
        {
            // The GUID keeps concurrent or repeated runs from sharing a folder.
            string root = Path.Combine(Path.GetTempPath(), "ixlano-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                string folder = Path.Combine(root, Log.folderName);
                Assert.True(Log.validateLogPath(folder).isValid);
                Log.setLogFile(folder);
                Log.writeLog("connectGame", new InvalidOperationException("port in use"), Log.LogLeval.ERROR, true);

                // Assert.Single requires exactly one log file in the folder.
                string text = File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*.log")));
                Assert.Contains("connectGame", text);
                Assert.Contains("port in use", text);
                Assert.True(Log.isLogFileAccessible());

                // A folder below a plain file can never be created.
                string blocker = Path.Combine(root, "file");
                File.WriteAllText(blocker, "");
                var (isValid, errorMsg) = Log.validateLogPath(Path.Combine(blocker, Log.folderName));
                Assert.False(isValid);
                Assert.Equal(IXLANO.Constants.Constant.noWritePermission, errorMsg);
            }
            finally
            {
                // Points Log away from the folder before that folder is deleted.
                Log.setLogFile("");
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void ResetShowsTheDefaultFolderAndTheLogIsWrittenThere()
        {
            string root = Path.Combine(Path.GetTempPath(), "ixlano-log-" + Guid.NewGuid().ToString("N"));
            string savedPath = Settings.Default.logFilePath, savedDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            // With XDG_DATA_HOME inside the temp root, the default folder lands where the
            // assertion below expects it.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            // Mono's Save blanks the settings that were not read before it.
            foreach (SettingsProperty property in Settings.Default.Properties) _ = Settings.Default[property.Name];
            try
            {
                // A custom folder, as changeLogfilePathClicked saves it, then SettingViewModel.resetSettingButtonClicked.
                Settings.Default.logFilePath = Path.Combine(root, "custom", Log.folderName);
                Log.setLogFile(Settings.Default.logFilePath);
                // Clearing the setting is the reset; checkLogfilePath then returns the default
                // folder and writes it back into the setting, as the asserts below show.
                Settings.Default.logFilePath = "";
                string shown = Log.checkLogfilePath();
                Log.setLogFile(Settings.Default.logFilePath);

                Assert.Equal(Path.Combine(root, "data", "IXLANO", Log.folderName), shown);
                Assert.Equal(shown, Settings.Default.logFilePath);
                Log.writeLog("resetSettingButtonClicked", new IOException("disk full"), Log.LogLeval.ERROR);
                Assert.Single(Directory.GetFiles(shown, "*.log"));
                // setLogFile on the custom path did not create it; only writing a log does.
                Assert.False(Directory.Exists(Path.Combine(root, "custom")));
            }
            finally
            {
                Settings.Default.logFilePath = savedPath;
                // Saved only after the user's own path is restored, so the settings file keeps
                // that path.
                Settings.Default.Save();
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", savedDataHome);
                Log.setLogFile("");
                Directory.Delete(root, true);
            }
        }
    }
}
