using IXLANO.Api;
using System;
using System.IO;
using Xunit;

namespace IXLANO.Tests
{
    public class LogTests
    {
        [Fact]
        public void EntryIsWrittenIntoTheChosenFolderAndAnUnwritableFolderIsRefused()
        {
            string root = Path.Combine(Path.GetTempPath(), "ixlano-log-" + Guid.NewGuid().ToString("N"));
            try
            {
                string folder = Path.Combine(root, Log.folderName);
                Assert.True(Log.validateLogPath(folder).isValid);
                Log.setLogFile(folder);
                Log.writeLog("connectGame", new InvalidOperationException("port in use"), Log.LogLeval.ERROR, true);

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
                Log.setLogFile("");
                Directory.Delete(root, true);
            }
        }
    }
}
