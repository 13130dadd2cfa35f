/*
 * Wraps delegates as WPF commands and gathers helpers used across the app. It finds an installed
 * program's folder through registry uninstall entries and checks email and password patterns. It
 * loads tab-separated language files into the shared Constant.languages list and looks up text by
 * key: readLanguageFile calls createLanguageFile to copy an embedded resource next to the
 * executable when the file is absent, and addLanguageToList must run before getTitleFromKey
 * returns text. It also resolves the profile folder of the user owning an explorer process and
 * grants the current user control of a folder tree. Most methods log exceptions through
 * Api.Log.writeLog and return an empty, null or false value instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using IXLANO.Constants;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security.AccessControl;
using IXLANO.Models.Common;
using System.Text.Json;
using Microsoft.Win32;
using System.Windows.Input;
using System.Threading.Tasks;
namespace IXLANO.Common
{
    /// <summary>
    /// Command whose parameter is cast to T on every call; a parameter of another type, or null
    /// when T is a value type, makes the cast throw, which the catch blocks below turn into a
    /// logged error (false from CanExecute, nothing done by Execute).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        #region Fields

        /// <summary>
        /// Required action, checked for null in the constructor so Execute can always call it.
        /// </summary>
        readonly Action<T> execute;
        /// <summary>
        /// Optional predicate; when it is null the command is always enabled.
        /// </summary>
        readonly Func<T, bool> canExecute;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="RelayCommand{T}"/>.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException("execute");
            this.canExecute = canExecute;
        }

        #endregion // Constructors

        #region ICommand Members

        /// <summary>
        /// Determines whether this <see cref="RelayCommand{T}"/> can execute in its current state.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to a null reference</param>
        /// <returns>True if this command can be executed; otherwise, false.</returns>
        public bool CanExecute(object parameter) 
        {
            try
            {
                // A null predicate means enabled; otherwise the predicate decides using the cast
                // parameter.
                return canExecute == null ? true : canExecute((T)parameter);
            }
            catch(Exception ex)
            {
                // Logging and returning false leaves the bound control disabled instead of letting
                // the exception reach WPF.
                Api.Log.writeLog("CanExecute", ex, Api.Log.LogLeval.ERROR, true);
                return false;
            }
            
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            // Forwarding to CommandManager.RequerySuggested lets WPF re-run CanExecute on its own
            // re-query events, so nothing in this class raises the event itself.
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }
        /// <summary>
        /// Executes the <see cref="RelayCommand{T}"/> on the current command target.
        /// </summary>
        /// <param name="parameter">Data used by the command. If the command does not require data to be passed, this object can be set to a null reference</param>
        public void Execute(object parameter)
        {
            try
            {
                if (execute != null)
                {
                    // Exceptions from the action are logged and swallowed, so callers never see a
                    // failure.
                    execute((T)parameter);
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("Execute", ex, Api.Log.LogLeval.ERROR, true);
            }
        }
        #endregion
    }

    public class CommonFunctions
    {
        #region App install/remove/modify/Repair
        /// <summary>
        /// Native import used to open the access token of another process; a handle it returns must
        /// be released with CloseHandle.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool OpenProcessToken(IntPtr processHandle,
            UInt32 desiredAccess, out IntPtr tokenHandle);
        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool CloseHandle(IntPtr handle);
        /// <summary>
        /// Searches the 64-bit registry view first and tries the 32-bit view only if that gives an
        /// empty string; any failure, such as a missing uninstall key, is logged and gives an empty
        /// string.
        /// </summary>
        public string getInstalledAppPath(string gameName)
        {
            try {
                RegistryKey localKey = null;
                string gamePath = "";
                localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64);
                gamePath = getInstalledGamePath(localKey, gameName);
                if (gamePath == "")
                {
                    localKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32);
                    gamePath = getInstalledGamePath(localKey, gameName);
                }
                return gamePath;
            } catch (Exception ex) {
                Api.Log.writeLog("getInstalledAppPath", ex, Api.Log.LogLeval.ERROR, true);
                return string.Empty;
            }
            
        }

        /// <summary>
        /// Scans every subkey under the uninstall key and compares DisplayName with a
        /// case-sensitive substring test, so "Rally" matches any entry whose name contains it. The
        /// loop does not stop at a hit, so the last matching entry enumerated supplies the result;
        /// no match gives an empty string.
        /// </summary>
        private string getInstalledGamePath(RegistryKey registryKey, string gameName)
        {
            string installLocationPath = "";
            using (RegistryKey key = registryKey.OpenSubKey(Constant.uninstallKey))
            {
                foreach (string subkey_name in key.GetSubKeyNames())
                {
                    using (RegistryKey subkey = key.OpenSubKey(subkey_name))
                    {
                        try
                        {
                            var displayName = subkey.GetValue("DisplayName");
                            if (displayName != null && Convert.ToString(displayName).Contains(gameName))
                            {
                                // An entry without InstallLocation makes ToString throw; the catch
                                // logs it and moves on to the next subkey, keeping any earlier
                                // match.
                                installLocationPath = subkey.GetValue("InstallLocation").ToString();
                            }
                        }
                        catch (Exception ex)
                        {
                            Api.Log.writeLog("getInstalledGamePath", ex, Api.Log.LogLeval.ERROR, true);
                            continue;
                        }
                        
                    }
                }
            }
            return installLocationPath;
        }

        #endregion

        #region ChangeLanguage

        /// <summary>
        /// Static event shared by all instances; notifyLanguageChange calls its subscribers, and
        /// the null-conditional call does nothing when there are none.
        /// </summary>
        public static event Action languageChanged;
        public static void notifyLanguageChange()
        {
            languageChanged?.Invoke();
        }

        /// <summary>
        /// Makes sure the language file exists in the application folder by extracting it from the
        /// embedded resources; an existing file is never overwritten.
        /// </summary>
        public void createLanguageFile(string languageFile)
        {
            try
            {
                if (string.IsNullOrEmpty(languageFile))
                {
                    // An empty name falls back to the English file and also stores that name in
                    // the StartLanguage setting.
                    BRIVODOR.Properties.Settings.Default.StartLanguage = languageFile = Constant.languageFileEnglish;
                }
                if (!string.IsNullOrEmpty(Constant.ApplicationFolderPath))
                {
                    if (Directory.Exists(Constant.ApplicationFolderPath) == false)
                    {
                        Directory.CreateDirectory(Constant.ApplicationFolderPath);
                    }
                }

                if (File.Exists(Path.Combine(Constant.ApplicationFolderPath, languageFile)) == false)
                {
                    // The resource name is the file name without ".tsv", so "IXLANO_French.tsv" is
                    // read from the resource "IXLANO_French". If no such resource exists the
                    // content is null, and writeFileIfNotExists logs the failure and returns
                    // false, which is not checked here.
                    string resourceFileName = languageFile.Replace(".tsv", string.Empty);
                    byte[] languageFileContent = (byte[])BRIVODOR.Properties.Resources.ResourceManager.GetObject(resourceFileName);
                    writeFileIfNotExists(Path.Combine(Constant.ApplicationFolderPath, languageFile), languageFileContent);

                }
            } catch (Exception ex) {
                Api.Log.writeLog("createLanguageFile", ex, Api.Log.LogLeval.ERROR, true);
            }

            
        }
        /// <summary>
        /// Treats only CRLF as a line break and splits each line on tabs into a key and a value, so
        /// "Login\tSign in" adds key "Login" with value "Sign in". Lines with fewer than two
        /// fields, including blank lines, are skipped. Extra columns are ignored and duplicate keys
        /// are all kept. On any error the entries parsed so far are returned.
        /// </summary>
        public List<LanguageModel> readLanguageFile(string languagefile)
        {
            List<LanguageModel> languages = new List<LanguageModel>();
            try {
                if (File.Exists(Path.Combine(Constant.ApplicationFolderPath, languagefile)) == false)
                {
                    createLanguageFile(languagefile);
                }
                string fileText = File.ReadAllText(Path.Combine(Constant.ApplicationFolderPath, languagefile));
                string[] newLine = { "\r\n" };

                string[] lines = fileText.Split(newLine, StringSplitOptions.None);
                {
                    for (int i = 0; i < lines.Count(); i++)
                    {
                        string[] tabSplit = lines[i].Split(new string[] { "\t" }, StringSplitOptions.None);
                        if (tabSplit.Length < 2)
                        {
                            continue;
                        }

                        LanguageModel language = new LanguageModel();

                        language.key = tabSplit[0];
                        language.value = tabSplit[1];
                        languages.Add(language);
                    }
                }
            } catch (Exception ex) {
                Api.Log.writeLog("readLanguageFile", ex, Api.Log.LogLeval.ERROR, true);
            }
            
            return languages;
        }

        /// <summary>
        /// Replaces the shared Constant.languages list with a copy of the parsed entries;
        /// readLanguageFile catches its own errors, so a failed read leaves an empty or partial
        /// list here rather than the previous one.
        /// </summary>
        public void addLanguageToList(string languagefile)
        {
            try {
                Constant.languages = new List<LanguageModel>(readLanguageFile(languagefile));
            } catch (Exception ex) {
                Api.Log.writeLog("addLanguageToList", ex, Api.Log.LogLeval.ERROR, true);
            }
            
        }

        /// <summary>
        /// Returns the value of the first entry whose key matches exactly and case-sensitively. An
        /// unknown key gives null from FirstOrDefault, while a null or empty list gives the empty
        /// string.
        /// </summary>
        public string getTitleFromKey(string key)
        {
            string title = "";
            try {
                if (Constant.languages != null && Constant.languages.Count > 0)
                {
                    title = Constant.languages.Where(x => x.key == key).Select(x => x.value).FirstOrDefault();
                }
            } catch (Exception ex) {
                Api.Log.writeLog("getTitleFromKey", ex, Api.Log.LogLeval.ERROR, true);
            }
            
            return title;
        }

        #endregion

        #region checkEmailPatternMatches
        /// <summary>
        /// Uses Constant.emailRegex; a null email makes Regex.IsMatch throw, and nothing here
        /// catches it.
        /// </summary>
        public bool checkEmailFormate(string email)
        {
            return Regex.IsMatch(email, Constant.emailRegex);
        }
        #endregion

        #region CheckPasswordPatternMatches
        /// <summary>
        /// Uses Constant.passwordRegex, so "abc12" (five characters) fails and "abc123" passes.
        /// </summary>
        public bool checkPasswordFormate(string password)
        {
            return Regex.IsMatch(password, Constant.passwordRegex);
        }
        #endregion

        #region ShowAlertMessage
        public void showAlertMessage(string message, string title = "Alert", MessageBoxImage messageBoxImage = MessageBoxImage.Exclamation)
        {
            try {
                // The box is shown on a thread-pool thread, so this method returns at once without
                // waiting for OK, and an exception thrown inside the task does not reach this
                // catch.
                Task.Run(() =>
                {
                    MessageBox.Show(message, title, MessageBoxButton.OK, messageBoxImage);
                });
            } catch (Exception ex) {
                Api.Log.writeLog("showAlertMessage", ex, Api.Log.LogLeval.ERROR, true);
            }
            
        }
        #endregion

        #region User Profile
        /// <summary>
        /// Queries WMI for local accounts and keeps only names whose Disabled property reads
        /// "False", so only enabled accounts are returned.
        /// </summary>
        private List<string> getAllLocalUsernames()
        {
            var usernames = new List<string>();

            using (var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_UserAccount WHERE LocalAccount=True"))
            {
                foreach (ManagementObject user in searcher.Get())
                {
                    string name = user["Name"]?.ToString();
                    string disabled = user["Disabled"]?.ToString();

                    if (!string.IsNullOrEmpty(name) && disabled == "False")
                    {
                        usernames.Add(name);
                    }
                }
            }

            return usernames;
        }

        /// <summary>
        /// Returns the first ProfileImagePath under ProfileList that ends in a backslash plus the
        /// username, ignoring case, so "C:\Users\Player" matches "player"; returns null if none
        /// matches.
        /// </summary>
        private string getUserProfilePathFromRegistry(string username)
        {
            string profileListPath = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList";

            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(profileListPath))
            {
                foreach (var subKeyName in key.GetSubKeyNames())
                {
                    using (var subKey = key.OpenSubKey(subKeyName))
                    {
                        var profilePath = subKey?.GetValue("ProfileImagePath")?.ToString();
                        if (!string.IsNullOrEmpty(profilePath) && profilePath.EndsWith("\\" + username, StringComparison.OrdinalIgnoreCase))
                            return profilePath;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Takes the user from the first explorer process whose token can be opened for query.
        /// Processes that fail are logged and skipped, and null is returned when none works or no
        /// explorer process is running.
        /// </summary>
        private string getInteractiveLoggedInUsername()
        {
            foreach (var proc in System.Diagnostics.Process.GetProcessesByName("explorer"))
            {
                try
                {
                    if (OpenProcessToken(proc.Handle, (uint)System.Security.Principal.TokenAccessLevels.Query, out IntPtr tokenHandle))
                    {
                        using (var wi = new System.Security.Principal.WindowsIdentity(tokenHandle))
                        {
                            // The identity holds its own duplicate of the token.
                            CloseHandle(tokenHandle);
                            string fullName = wi.Name; // DOMAIN\Username or MACHINE\Username
                            // "PC01\player" gives "player"; a name without a backslash is returned
                            // whole.
                            return fullName.Contains("\\") ? fullName.Split('\\')[1] : fullName;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Api.Log.writeLog("getInteractiveLoggedInUsername", ex, Api.Log.LogLeval.ERROR, true);
                }
                finally
                {
                    // Each process object is disposed whether or not its token was read.
                    proc.Dispose();
                }
            }

            return null;
        }
        /// <summary>
        /// Compares only the last path segment with the username, ignoring case; returns null if
        /// none matches.
        /// </summary>
        private string findUserProfilePathForUsername(List<string> allUserProfiles, string username)
        {
            foreach (var path in allUserProfiles)
            {
                if (string.Equals(Path.GetFileName(path), username, StringComparison.OrdinalIgnoreCase))
                    return path;
            }

            return null;
        }
        /// <summary>
        /// Builds registry profile paths for every enabled local account, then picks the one whose
        /// folder name equals the explorer owner's name. A user with no enabled local account
        /// yields null, and an exception is logged and gives an empty string.
        /// </summary>
        public string getCurrentLoggedInUserPath()
        {
            string userPath = string.Empty;
            try
            {
                List<string> profilePaths = new List<string>();
                string interactiveUser;
                var localUsernames = getAllLocalUsernames();


                foreach (var uname in localUsernames)
                {
                    // An account with no matching ProfileList entry adds null here;
                    // Path.GetFileName returns null for it, so the search below still runs.
                    profilePaths.Add(getUserProfilePathFromRegistry(uname));
                }

                interactiveUser = getInteractiveLoggedInUsername();
                return userPath = findUserProfilePathForUsername(profilePaths, interactiveUser);
            }
            catch (Exception ex)
            {
                Api.Log.writeLog("getCurrentLoggedInUserPath", ex, Api.Log.LogLeval.ERROR, true);
            }
            return userPath;
        }

        /// <summary>
        /// Creates the file and writes all the bytes only when it is missing; an existing file is
        /// left as it is and still counts as success. Errors, including null content, are logged
        /// and give false.
        /// </summary>
        public bool writeFileIfNotExists(string path, byte[] content)
        {
            try {
                if (File.Exists(path) == false)
                {
                    using (FileStream fs = File.Create(path))
                    {
                        fs.Write(content, 0, content.Length);
                    }
                }
                return true;
            } catch (Exception ex) {
                Api.Log.writeLog("writeFileIfNotExists", ex, Api.Log.LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// Adds a full-control allow rule for the account the process runs as, and makes it owner,
        /// on the folder and then on every file and subfolder below it. The rules are added to the
        /// existing ACLs, not put in their place. Items that refuse access are skipped silently;
        /// any other error ends the walk and returns false without logging.
        /// </summary>
        public bool setDirectoryAccess(string path)
        {
            try
            {
                DirectoryInfo dInfo = new DirectoryInfo(path);
                // Full control and ownership go to the user the app runs as, not to every local account.
                SecurityIdentifier securityId = WindowsIdentity.GetCurrent().User;
                DirectorySecurity dSecurity = dInfo.GetAccessControl();

                // Container and object inheritance let new children of this folder pick up the
                // rule.
                dSecurity.AddAccessRule(new FileSystemAccessRule(
                    securityId,
                    FileSystemRights.FullControl,
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                    PropagationFlags.None,
                    AccessControlType.Allow));

                dSecurity.SetOwner(securityId);

                dInfo.SetAccessControl(dSecurity);
                foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
                {
                    try
                    {   
                        FileInfo fileInfo = new FileInfo(file);
                        FileSecurity fileSecurity = fileInfo.GetAccessControl();

                        // A file has no children, so its rule carries no inheritance flags.
                        fileSecurity.AddAccessRule(new FileSystemAccessRule(
                            securityId,
                            FileSystemRights.FullControl,
                            InheritanceFlags.None,
                            PropagationFlags.None,
                            AccessControlType.Allow));

                        fileSecurity.SetOwner(securityId);

                        fileInfo.SetAccessControl(fileSecurity);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                foreach (string dir in Directory.GetDirectories(path, "*", SearchOption.AllDirectories))
                {
                    try
                    {
                        DirectoryInfo dirInfo = new DirectoryInfo(dir);
                        DirectorySecurity dirSecurity = dirInfo.GetAccessControl();

                        dirSecurity.AddAccessRule(new FileSystemAccessRule(
                            securityId,
                            FileSystemRights.FullControl,
                            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                            PropagationFlags.None,
                            AccessControlType.Allow));
                        dirSecurity.SetOwner(securityId);

                        dirInfo.SetAccessControl(dirSecurity);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }

                }
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes every character the platform forbids in file names, so "Stage: 1/2?" becomes
        /// "Stage 12" on Windows; a null input throws.
        /// </summary>
        public string makeValidFileName(string input)
        {
            char[] invalidChars = Path.GetInvalidFileNameChars();
            return new string(input.Where(c => !invalidChars.Contains(c)).ToArray());
        }

        /// <summary>
        /// Only JsonException counts as invalid: an empty string fails parsing and gives false,
        /// while a null argument throws ArgumentNullException, which is not caught here.
        /// </summary>
        public Boolean isValidJson(string jsonString)
        {
            bool isValid = true;
            try
            {
                JsonDocument.Parse(jsonString);
            }
            catch (JsonException)
            {
                isValid = false;
            }

            return isValid;
        }
        
        #endregion
    }
}
