/*
 * Prepares installed games to exchange data with this program by copying bundled resource files
 * into game or user folders and by patching game config files in XML, Lua, cfg text and JSON.
 * configureGameById is the entry point: it maps a GameList id to one initialize method. Each of
 * those finds its target folder, usually through the shared CommonFunctions instance, and then
 * writes or edits files. Most methods catch every exception, log it through Log.writeLog and
 * return false. Whether a game that is not installed counts as success differs from method to
 * method, as noted on each.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.AccessControl;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml;
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Constants;
using System.Threading.Tasks;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace IXLANO.Common
{
    public class InitializeGames
    {
        /// <summary>
        /// Helper that supplies the logged-in user's path, installed-game folders and
        /// write-if-absent file output. It is created once in the constructor and used by most
        /// methods here.
        /// </summary>
        CommonFunctions commonFunctions;
        public InitializeGames()
        {
            commonFunctions = new CommonFunctions();
        }
        
        /// <summary>
        /// Makes sure the Dirt Rally 2.0 hardware settings file exists under the user's profile. An
        /// existing file is patched, and a missing one is written from the bundled default.
        /// </summary>
        public bool initializeDirtRally()
        {
            try
            {
                string loggedInUserPath = commonFunctions.getCurrentLoggedInUserPath();
                // When the logged-in user's path comes back null or empty, the profile folder of
                // the running process is used instead. initializeDCS and initializeWRC use the
                // same fallback.
                string userProfilePath = string.IsNullOrEmpty(loggedInUserPath) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : loggedInUserPath;
                string dirtRallyPath = Path.Combine(userProfilePath, Constant.DirtRally2_0UDP);

                if (!string.IsNullOrEmpty(dirtRallyPath) && !Directory.Exists(dirtRallyPath))
                {
                    Directory.CreateDirectory(dirtRallyPath);
                }


                // An existing config is edited in place so that the player's other settings
                // survive. Only a missing file is replaced by the bundled copy.
                if (File.Exists(Path.Combine(dirtRallyPath, "hardware_settings_config.xml")))
                {
                    return updateDirtRallyHardWareFile(dirtRallyPath);
                }
                else
                {
                    // The bundled XML text is stored as a string resource, so it is encoded to
                    // UTF-8 bytes before writing.
                    return commonFunctions.writeFileIfNotExists(Path.Combine(dirtRallyPath, "hardware_settings_config.xml"), System.Text.Encoding.UTF8.GetBytes(BRIVODOR.Properties.Resources.hardware_settings_config));
                }

            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// Sets enabled="true" and extradata="3" on root/motion_platform/udp, but only on
        /// attributes that are already present: a missing attribute is not added. Returns true even
        /// when motion_platform is absent, and the file is then left untouched. Returns false if
        /// the file is not well-formed XML, because Load throws.
        /// </summary>
        public bool updateDirtRallyHardWareFile(string dirtRallyPath)
        {
            try
            {

                string dirtRallyHardWareFilePath = Path.Combine(dirtRallyPath, "hardware_settings_config.xml");

                XmlDocument doc = new XmlDocument();
                doc.Load(dirtRallyHardWareFilePath);

                // SelectSingleNode here takes a relative XPath, so only a motion_platform element
                // that is a direct child of the root element is found.
                XmlNode motionPlatformElement = doc.DocumentElement.SelectSingleNode("motion_platform");
                if (motionPlatformElement != null)
                {
                    XmlNode udpElement = motionPlatformElement.SelectSingleNode("udp");
                    if (udpElement != null)
                    {
                        // The null-conditional access keeps a missing attribute from throwing. The
                        // value itself is read only to test that the attribute is present.
                        string enabledAttributeValue = udpElement.Attributes["enabled"]?.Value;
                        string extradataAttributeValue = udpElement.Attributes["extradata"]?.Value;

                        if (enabledAttributeValue != null)
                        {
                            udpElement.Attributes["enabled"].InnerText = "true";
                        }
                        if (extradataAttributeValue != null)
                        {
                            udpElement.Attributes["extradata"].InnerText = "3";
                        }
                    }
                    // Saving happens whenever motion_platform exists, even when no udp element was
                    // found and nothing changed.
                    doc.Save(dirtRallyHardWareFilePath);
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }
        
        /// <summary>
        /// Builds the DCS Scripts folder path under the user's profile. This method has no try
        /// block of its own, so an exception from the path lookup reaches the caller. Exceptions
        /// raised while writing files are caught inside updateDCSFiles.
        /// </summary>
        public bool initializeDCS()
        {
            string loggedInUserPath = commonFunctions.getCurrentLoggedInUserPath();
            string userProfilePath = string.IsNullOrEmpty(loggedInUserPath) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : loggedInUserPath;
            string scriptsFolderPath = Path.Combine(userProfilePath, Constant.DCS);
            return updateDCSFiles(scriptsFolderPath);
        }

        /// <summary>
        /// Makes sure the Scripts folder contains IXLANOExport.lua and that Export.lua loads it. An
        /// existing Export.lua keeps all its lines, and only the two missing lines are appended, so
        /// running this again adds nothing.
        /// </summary>
        private bool updateDCSFiles(string scriptsFolderPath)
        {
            try
            {
                // The dofile line calls HFSlfs.writedir(), so it depends on this require line
                // running first. Both in a new file and when appending, the require line comes
                // before the dofile line.
                string requireLfsLine = @"local HFSlfs=require('lfs');";
                string dofileExportLine = @"dofile(HFSlfs.writedir()..'Scripts/IXLANOExport.lua')";

                if (!Directory.Exists(scriptsFolderPath))
                {
                    Directory.CreateDirectory(scriptsFolderPath);
                }
                    
                string exportLuaPath = Path.Combine(scriptsFolderPath, "IXLANOExport.lua");
                Console.WriteLine("IXLANO Export Path: " + exportLuaPath);

                // An existing IXLANOExport.lua is left as it is. If writing a missing one fails,
                // the method stops before Export.lua is touched.
                if ((!File.Exists(exportLuaPath) && !commonFunctions.writeFileIfNotExists(exportLuaPath,Encoding.UTF8.GetBytes(Resources.export_dcs))))
                {
                    return false;
                }

                string filePath = Path.Combine(scriptsFolderPath, "Export.lua");

                if (!File.Exists(filePath))
                {
                    File.WriteAllText(filePath, $"{requireLfsLine}{Environment.NewLine}{dofileExportLine}");
                }
                else
                {
                    var lines = File.ReadAllLines(filePath).ToList();

                    // The test is a substring match on each line. A line that holds the text plus
                    // something else, such as a Lua comment prefix, also counts as present.
                    bool hasRequireLine = lines.Any(line => line.Contains(requireLfsLine));
                    bool hasDofileLine = lines.Any(line => line.Contains(dofileExportLine));

                    if (!hasRequireLine)
                    {
                        lines.Add(requireLfsLine);
                    }

                    if (!hasDofileLine)
                    {
                        lines.Add(dofileExportLine);
                    }

                    // The whole file is rewritten from the line list, so its line endings become
                    // Environment.NewLine.
                    File.WriteAllLines(filePath, lines);
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }


        /// <summary>
        /// Copies the shared-memory plugin DLL into rFactor 2's Bin64\Plugins folder. Nothing is
        /// reported to the caller: errors are only logged.
        /// </summary>
        public void initializeRFactor2()
        {
            try
            {
                string gamePath = commonFunctions.getInstalledAppPath("rFactor 2");
                string pluginsPath = gamePath + "\\Bin64\\Plugins";

                // The Plugins folder is not created here. If it does not already exist, nothing is
                // written.
                if (!string.IsNullOrEmpty(pluginsPath) && Directory.Exists(pluginsPath))
                {
                    commonFunctions.writeFileIfNotExists(Path.Combine(pluginsPath, "rFactor2SharedMemoryMapPlugin64.dll"), Resources.rFactor2SharedMemoryMapPlugin64);
                }

            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
            }
        }

        
        /// <summary>
        /// Ensures IL-2's data\startup.cfg has telemetrydevice and motiondevice sections that point
        /// at the port from Settings.Default.gamePortNumber. The &amp;&amp; chain short-circuits: a
        /// missing folder or file returns false, and the motiondevice update runs only if the
        /// telemetrydevice update succeeded.
        /// </summary>
        public bool initializeIl2Staurmovik()
        {
            try
            {
                string gamePath = commonFunctions.getInstalledAppPath("IL-2 Sturmovik: Battle of Stalingrad") + "\\data\\";
                
                if (
                    !string.IsNullOrEmpty(gamePath) && Directory.Exists(gamePath) &&
                    File.Exists(Path.Combine(gamePath, "startup.cfg")) &&
                    updateiL2SturmovikBattleofStalingradConfig(Path.Combine(gamePath, "startup.cfg"), Settings.Default.gamePortNumber, "telemetrydevice") &&
                    updateiL2SturmovikBattleofStalingradConfig(Path.Combine(gamePath, "startup.cfg"), Settings.Default.gamePortNumber, "motiondevice")

                    )
                {
                    return true;
                }
                else
                {
                    return false;
                }
               
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }

        public bool updateiL2SturmovikBattleofStalingradConfig(string filePath, int providedPort, string deviceKey)
        {
            try
            {
                string content = File.ReadAllText(filePath);

                // Singleline lets .*? span several lines, and the lazy match stops at the first
                // [END] after the header. Group 1 is therefore the body of that one section only.
                var regex = new System.Text.RegularExpressions.Regex(@"\[KEY = " + deviceKey + @"\](.*?)\[END\]", System.Text.RegularExpressions.RegexOptions.Singleline);
                var match = regex.Match(content);

                if (!match.Success)
                {
                    // If [KEY = DEVICE] section not found, add a new one at the end of the content
                    string newSection = string.Format("\n[KEY = {0}]\r\n\taddr = \"127.0.0.1\"\r\n\tdecimation = 2\r\n\tenable = true\r\n\tport = {1}\r\n[END]\r\n", deviceKey, providedPort);

                    // The new section is appended, not inserted, so any text after it in the file
                    // stays where it was.
                    File.AppendAllText(filePath, newSection);
                    return true;
                }

                // Group 1 holds the section body, which lies between the header's closing bracket
                // and [END].
                string deviceSection = match.Groups[1].Value;
                //  Check if port exists in DEVICE section with the provided port number
                var portRegex = new System.Text.RegularExpressions.Regex(@"port = (\d+)");
                var portMatch = portRegex.Match(deviceSection);

                // Only the first "port = N" line is compared. A port line with a different number
                // is not changed: an extra addr line is added further down instead.
                if (portMatch.Success && int.Parse(portMatch.Groups[1].Value) == providedPort)
                {
                    // Port already exists, no need to modify
                    return true;
                }

                //  Check if any addr entry has the provided port number
                var addrRegex = new System.Text.RegularExpressions.Regex(@"addr(\d*) = ""127\.0\.0\.1:(\d+)""");
                var addrMatches = addrRegex.Matches(deviceSection);

                foreach (System.Text.RegularExpressions.Match m in addrMatches)
                {
                    // int.Parse throws if the digits overflow an int. The exception is caught
                    // below, and the method then returns false.
                    if (int.Parse(m.Groups[2].Value) == providedPort)
                    {
                        // Port already exists with an address, no need to modify
                        return true;
                    }
                }

                //  Port does not exist, so update or add a new addr entry
                int nextAddrNumber = addrMatches.Count + 1;
                string newAddr = string.Format("\n\taddr{0} = \"127.0.0.1:{1}\"\n", nextAddrNumber, providedPort);

                // Append new addr at the end of the DEVICE section
                string modifiedDeviceSection = deviceSection.TrimEnd() + newAddr;

                // Replace the original DEVICE section with the modified one
                content = content.Replace(deviceSection, modifiedDeviceSection);

                //  Write to File
                File.WriteAllText(filePath, content);
                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }

        public bool initializeWRC()
        {
            try
            {
                // Get Current Logged in User path.
                string loggedInUserPath = commonFunctions.getCurrentLoggedInUserPath();
                string userProfilePath = string.IsNullOrEmpty(loggedInUserPath) ? Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) : loggedInUserPath;
                string wrcPath = Path.Combine(userProfilePath, Constant.wRCFolderPath);

                // CreateDirectory creates any missing parent folders and does nothing when the
                // folder already exists.
                Directory.CreateDirectory(wrcPath);

                if (Directory.Exists(wrcPath))
                {
                    //Check if the path With config exsists.
                    string telemetryFolderPath = Path.Combine(wrcPath, "telemetry");
                    string udpFolderPath = Path.Combine(telemetryFolderPath, "udp");

                    Directory.CreateDirectory(telemetryFolderPath);
                    Directory.CreateDirectory(udpFolderPath);

                    // The structure file is written only when it is absent. If that write fails,
                    // the method returns before config.json is read or created.
                    if (!commonFunctions.writeFileIfNotExists(Path.Combine(udpFolderPath, "wrc_ixlano.json"), Encoding.UTF8.GetBytes(Resources.wrc_ixlano)))
                    {
                        return false;
                    }

                    string configJsonPath = Path.Combine(telemetryFolderPath, "config.json");

                    if (File.Exists(configJsonPath))
                    {
                        // Read and parse the existing JSON file.
                        string configText = File.ReadAllText(configJsonPath);
                        // Invalid JSON makes Parse throw. The exception is caught below, the
                        // method returns false, and the file is not rewritten.
                        JsonNode configRoot = JsonNode.Parse(configText);

                        // If the root has no "udp" object, or udp has no "packets" array, the file
                        // is left unchanged and the method still returns true.
                        if (configRoot != null && configRoot["udp"] is JsonObject udpObject)
                        {
                            if (udpObject["packets"] is JsonArray packetsArray)
                            {
                                // The entry is matched on all six fields. An existing wrc_ixlano
                                // entry that differs in any field, such as the port, is kept, and
                                // a second entry is appended next to it.
                                var hasPacket = packetsArray.Any(packet =>
                                    packet?["structure"]?.GetValue<string>() == "wrc_ixlano" &&
                                    packet?["packet"]?.GetValue<string>() == "session_update" &&
                                    packet?["ip"]?.GetValue<string>() == "127.0.0.1" &&
                                    packet?["port"]?.GetValue<int>() == 20777 &&
                                    packet?["frequencyHz"]?.GetValue<int>() == -1 &&
                                    packet?["bEnabled"]?.GetValue<bool>() == true);
                                
                                // If a packet stores one of the six fields as another JSON type,
                                // GetValue throws while the check runs, and the whole method
                                // returns false.
                                if (!hasPacket)
                                {
                                    // Define the new packet object.
                                    var newPacket = new JsonObject
                                    {
                                        { "structure", "wrc_ixlano" },
                                        { "packet", "session_update" },
                                        { "ip", "127.0.0.1" },
                                        { "port", 20777 },
                                        { "frequencyHz", -1 },
                                        { "bEnabled", true }
                                    };

                                    // Add the new packet to the "packets" array.
                                    packetsArray.Add(newPacket);

                                    // Save the updated JSON back to the file.
                                    string updatedJson = configRoot.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
                                    // The whole document is rewritten with indentation, so the
                                    // file's original layout is not kept.
                                    File.WriteAllText(configJsonPath, updatedJson);
                                }
                            }
                        }
                    }
                    else
                    {
                        // Create a new JSON object structure.
                        var jsonObject = new JsonObject
                            {
                                {
                                    "udp", new JsonObject
                                    {
                                        {
                                            "packets", new JsonArray
                                            {
                                                new JsonObject
                                                {
                                                    { "structure", "wrc_ixlano" },
                                                    { "packet", "session_update" },
                                                    { "ip", "127.0.0.1" },
                                                    { "port", 20777 },
                                                    { "frequencyHz", -1 },
                                                    { "bEnabled", true }
                                                }
                                            }
                                        }
                                    }
                                }
                            };

                        // Serialize the JSON object to a string with pretty printing.
                        string jsonString = jsonObject.ToJsonString(new JsonSerializerOptions { WriteIndented = true });

                        // Write the JSON content to the specified file path.
                        File.WriteAllText(configJsonPath, jsonString);
                    }

                }

                

                // Reached both when config.json was created and when an existing file was left
                // unchanged.
                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// Writes the gamestate_integration_IXLANO.cfg file into the csgo\cfg and game\csgo\cfg
        /// folders of the Counter-Strike 2 install. If the game is not found, nothing is written
        /// and the method returns true.
        /// </summary>
        public bool initializeCounterStrike2()
        {
            string gsi_cfg = "";
            try
            {
                string gameDirectory = commonFunctions.getInstalledAppPath("Counter-Strike 2");
                if (!string.IsNullOrEmpty(gameDirectory))
                {
                    string gsiPath = Path.Combine(gameDirectory, "csgo", "cfg");
                    // Only csgo\cfg is created here. The game\csgo\cfg folder used further down is
                    // not created by this method.
                    Directory.CreateDirectory(gsiPath);

                    gsi_cfg = Path.Combine(gameDirectory, "csgo", "cfg", "gamestate_integration_IXLANO.cfg");
                    // This write overwrites any existing file, so the bundled contents replace
                    // edits made at this path on every run.
                    File.WriteAllText(gsi_cfg, Resources.gamestate_integration_IXLANO);


                    // The same path is then passed to writeFileIfNotExists, and its result decides
                    // whether the second folder is tried at all.
                    if (!commonFunctions.writeFileIfNotExists(gsi_cfg, Encoding.UTF8.GetBytes(Resources.gamestate_integration_IXLANO)))
                    {
                        return false;
                    }

                    // The second location is only written, never created. If game\csgo\cfg does
                    // not exist, the helper's result there decides the return value.
                    gsi_cfg = Path.Combine(gameDirectory,"game", "csgo", "cfg", "gamestate_integration_IXLANO.cfg");
                    if (!commonFunctions.writeFileIfNotExists(gsi_cfg, Encoding.UTF8.GetBytes(Resources.gamestate_integration_IXLANO)))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }


        /// <summary>
        /// Installs the shared-memory plugin DLL into Le Mans Ultimate's Plugins folder, creating
        /// the folder if needed. It then registers the plugin in CustomPluginVariables.json.
        /// Returns false if the game is not found or the DLL write fails. Otherwise the config step
        /// gives the result.
        /// </summary>
        public bool initializeLeMansUltimate()
        {
            try
            {

                string gamePath= commonFunctions.getInstalledAppPath("Le Mans Ultimate");
                // A game that is not installed gives an empty path, which would name the working
                // directory: nothing is written then.
                if (string.IsNullOrEmpty(gamePath))
                {
                    return false;
                }
                string pluginsPath = Path.Combine(gamePath, "Plugins"); ;
                Console.WriteLine("Plugin Folder Path: " + pluginsPath);
                if (!string.IsNullOrEmpty(pluginsPath))
                {
                    if (!Directory.Exists(pluginsPath))
                    {
                        System.IO.Directory.CreateDirectory(pluginsPath);
                    }

                    // The same DLL resource and file name are used here as for rFactor 2.
                    if (!commonFunctions.writeFileIfNotExists(Path.Combine(pluginsPath, "rFactor2SharedMemoryMapPlugin64.dll"), Resources.rFactor2SharedMemoryMapPlugin64))
                    {
                        return false;
                    }
                }
                // The config files are updated only after the plugin DLL is in place.
                return configureLeMansUltimateConfig(gamePath);

            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// Updates CustomPluginVariables.json at five candidate locations: the game root,
        /// UserData\player and UserData\Player under the game, and the same two folders under
        /// Documents\Le Mans Ultimate. The folders and files are created even when the game never
        /// reads them. On a case-insensitive file system, the player and Player paths name the same
        /// file, so it is simply written twice.
        /// </summary>
        private bool configureLeMansUltimateConfig(string gameFolderPath)
        {
            try
            {
                bool updated = false;

                string rootConfig = Path.Combine(gameFolderPath, "CustomPluginVariables.json");
                string userDataPlayerConfig = Path.Combine(gameFolderPath, "UserData", "player", "CustomPluginVariables.json");
                string userDataPlayerConfigAlt = Path.Combine(gameFolderPath, "UserData", "Player", "CustomPluginVariables.json");

                // SpecialFolder.Personal is the Documents folder of the user running this process.
                // It is not the logged-in user path used by the other games.
                string documentsFolder = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                string documentsPlayerConfig = Path.Combine(documentsFolder, "Le Mans Ultimate", "UserData", "player", "CustomPluginVariables.json");
                string documentsPlayerConfigAlt = Path.Combine(documentsFolder, "Le Mans Ultimate", "UserData", "Player", "CustomPluginVariables.json");

                // |= does not short-circuit, so all five files are attempted even after one fails.
                // The result is true if at least one upsert succeeded.
                updated |= UpsertLmuPluginJson(rootConfig) ;
                updated |= UpsertLmuPluginJson(userDataPlayerConfig);
                updated |= UpsertLmuPluginJson(userDataPlayerConfigAlt) ;
                updated |= UpsertLmuPluginJson(documentsPlayerConfig) ;
                updated |= UpsertLmuPluginJson(documentsPlayerConfigAlt) ;

                return updated;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// Makes sure the file holds an object entry for the shared-memory plugin with the default
        /// variables below, then rewrites the whole file with indentation. Returns false on any I/O
        /// error or invalid JSON.
        /// </summary>
        private bool UpsertLmuPluginJson(string configFilePath)
        {
            try
            {
                Console.WriteLine("Config File Path: " + configFilePath);

                // The folder is created first so that the write at the end cannot fail on a
                // missing directory.
                string configDir = Path.GetDirectoryName(configFilePath);
                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }

                JsonObject rootObject = null;

                if (File.Exists(configFilePath))
                {
                    // Invalid JSON makes Parse throw, which returns false and leaves the file as
                    // it was. Valid JSON whose root is not an object is replaced by an empty
                    // object, so its contents are lost when the file is saved.
                    JsonNode rootNode = JsonNode.Parse(File.ReadAllText(configFilePath));
                    rootObject = rootNode as JsonObject;
                    if (rootObject == null)
                    {
                        rootObject = new JsonObject();
                    }
                }
                else
                {
                    rootObject = new JsonObject();
                }

                // Plugin Key
                string pluginKey = "rFactor2SharedMemoryMapPlugin64.dll";

                // Default Variables (Updating only the required ones)
                JsonObject defaultVars = new JsonObject
                {
                    [" Enabled"] = 1,                  // Updated
                    ["DebugISIInternals"] = 0,
                    ["DebugOutputLevel"] = 0,
                    ["DebugOutputSource"] = 1,
                    ["DedicatedServerMapGlobally"] = 0,
                    ["EnableDirectMemoryAccess"] = 1,  // Updated
                    ["EnableHWControlInput"] = 1,      // Updated
                    ["EnableRulesControlInput"] = 0,   // Updated
                    ["EnableWeatherControlInput"] = 0,
                    ["UnsubscribedBuffersMask"] = 0
                };

                // Check if plugin entry already exists
                JsonObject existingPlugin = null;
                // A plugin key whose value is not an object gives a null existingPlugin, and the
                // value is then replaced by the full default set.
                if (rootObject.TryGetPropertyValue(pluginKey, out var pluginNode))
                {
                    existingPlugin = pluginNode as JsonObject;
                }

                if (existingPlugin == null)
                {
                    // A new entry receives all ten default variables. Other plugin entries in the
                    // root stay as they are.
                    rootObject[pluginKey] = defaultVars;
                }
                else
                {
                    // Update only the existing variables
                    foreach (var kv in defaultVars)
                    {
                        // Every key in defaultVars is overwritten, and keys found only in the
                        // existing entry are kept. Each value is copied through ToJsonString and
                        // Parse because a JsonNode can have only one parent. Assigning kv.Value
                        // directly would throw, since it already belongs to defaultVars.
                        existingPlugin[kv.Key] = kv.Value == null ? null : JsonNode.Parse(kv.Value.ToJsonString());
                    }
                }

                // Save file
                string json = rootObject.ToJsonString(new JsonSerializerOptions { WriteIndented = true });
                File.WriteAllText(configFilePath, json);

                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }


        /// <summary>
        /// Installs the GTA V telemetry plugin and its script-hook files into each GTA V folder
        /// found. Candidates are the installed-app lookups for the standard and Enhanced editions
        /// plus the fixed Steam folders listed below. Returns false if no folder is found or if any
        /// install fails.
        /// </summary>
        public bool initializeGTA5()
        {
            try
            {
                // Collect Steam and Epic candidates (no Enhanced here)
                var candidates = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

                // Steam (check exe inside method)
                string steamPath = commonFunctions.getInstalledAppPath("Grand Theft Auto V");
                // The case-insensitive set means two lookups that return the same folder in
                // different letter case install there only once.
                if (!string.IsNullOrEmpty(steamPath) && Directory.Exists(steamPath))
                    candidates.Add(steamPath);

                // Enhanced
                string enhancedPath = commonFunctions.getInstalledAppPath("Grand Theft Auto V Enhanced");
                if (!string.IsNullOrEmpty(enhancedPath) && Directory.Exists(enhancedPath))
                    candidates.Add(enhancedPath);

                // Optional known defaults (harmless if none exist)
                string[] defaultSteam = {
        @"C:\Program Files (x86)\Steam\steamapps\common\Grand Theft Auto V",
        @"C:\Program Files (x86)\Steam\steamapps\common\Grand Theft Auto V Enhanced",
        @"D:\SteamLibrary\steamapps\common\Grand Theft Auto V",
        @"D:\SteamLibrary\steamapps\common\Grand Theft Auto V Enhanced",
        @"E:\SteamLibrary\steamapps\common\Grand Theft Auto V",
        @"E:\SteamLibrary\steamapps\common\Grand Theft Auto V Enhanced"
    };
                // Only the folders that already exist are added. Missing fixed paths are skipped
                // without error.
                foreach (var p in defaultSteam)
                    if (Directory.Exists(p)) candidates.Add(p);

                // Install to all unique candidates
                foreach (var root in candidates)
                {
                    // The first failure stops the loop. Folders handled earlier keep the files
                    // already written to them.
                    if (!InstallGTAVFiles(root))
                        return false;
                }

                return candidates.Count > 0;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }



        /// <summary>
        /// Copies the plugin DLL into Scripts and the hook libraries, ASI file, ini and args.txt
        /// into the game root. It returns false at the first write that fails. Only the delete step
        /// has its own try block, so other exceptions reach initializeGTA5's catch, where they are
        /// logged.
        /// </summary>
        private bool InstallGTAVFiles(string appInstallationPath)
        {
            // Ensure base dir and Scripts folder
            string scriptsPath = Path.Combine(appInstallationPath, "Scripts");

            if (!Directory.Exists(scriptsPath))
                Directory.CreateDirectory(scriptsPath);

            // Remove any old DLL that might exist
            try
            {
               
                string existingOldFile = Path.Combine(scriptsPath, "GTAVTelemetryPlugin.dll");
                if(File.Exists(existingOldFile))
                {
                    // Deleting first means the plugin file at this path is always the one written
                    // in this run. A failed delete, for example on a locked file, returns false
                    // before anything is written.
                    File.Delete(existingOldFile);
                }
            }
            catch
            {
                return false;
            }

            // Write hard-coded target files
            if (!commonFunctions.writeFileIfNotExists(Path.Combine(scriptsPath, "GTAVTelemetryPlugin.dll"), Resources.GTAVTelemetryPlugin))
                return false;

            if (!commonFunctions.writeFileIfNotExists(Path.Combine(appInstallationPath, "ScriptHookV.dll"), Resources.ScriptHookV))
                return false;

            if (!commonFunctions.writeFileIfNotExists(Path.Combine(appInstallationPath, "xinput1_4.dll"), Resources.xinput1_4))
                return false;

            if (!commonFunctions.writeFileIfNotExists(Path.Combine(appInstallationPath, "dinput8.dll"), Resources.dinput8))
                return false;

            if (!commonFunctions.writeFileIfNotExists(Path.Combine(appInstallationPath, "ScriptHookVDotNet3.dll"), Resources.ScriptHookVDotNet3))
                return false;

            if (!commonFunctions.writeFileIfNotExists(Path.Combine(appInstallationPath, "ScriptHookVDotNet.asi"), Resources.ScriptHookVDotNet))
                return false;


            string iniPath = Path.Combine(appInstallationPath, "ScriptHookVDotNet.ini");
            // The ini and args.txt are written only when they are absent, so a player's edits to
            // them survive later runs. Both come from text resources and are encoded to UTF-8.
            if (!File.Exists(iniPath))
            {
                byte[] buf = System.Text.Encoding.UTF8.GetBytes(Resources.ScriptHookVDotNet1);
                if (!commonFunctions.writeFileIfNotExists(iniPath, buf))
                {
                    return false;
                }
            }

            string argsPath = Path.Combine(appInstallationPath, "args.txt");
            if (!File.Exists(argsPath))
            {
                byte[] buf = System.Text.Encoding.UTF8.GetBytes(Resources.args);
                if (!commonFunctions.writeFileIfNotExists(argsPath, buf))
                {
                    return false;
                }
            }

            return true;
        }




        /// <summary>
        /// Dispatches to the initialize method for the given GameList id and returns that method's
        /// result. Any id without a case returns false.
        /// </summary>
        public async Task<bool> configureGameById(int gameID)
        {
            switch (gameID)
            {
                case (int)GameList.DIRT_RALLY_2:
                    return initializeDirtRally();

                case (int)GameList.DCS_WORLD:
                    return initializeDCS();

                case (int)GameList.IL_2_STURMOVIK_BATTLE_OF_STALINGRAD:
                    return initializeIl2Staurmovik();

                case (int)GameList.WRC:
                    return initializeWRC();

                case (int)GameList.COUNTER_STRIKE_2:
                    return initializeCounterStrike2();
                case (int)GameList.LE_MANS_ULTIMATE:
                    return initializeLeMansUltimate();

                case (int)GameList.GTA_5:
                    return initializeGTA5();

                case (int)GameList.BEAMNG_DRIVE:
                    return initializeBeamNgDrive();

                case (int)GameList.MINECRAFT:
                    return initializeMinecraftMods();

                default:
                    return false;
            }
        }
        


       
        /// <summary>
        /// Copies the Fabric API jar and the telemetry mod jar into %AppData%\.minecraft\mods. The
        /// folder is created if needed, even when Minecraft is not installed. WriteAllBytes
        /// overwrites both jars on every run. Returns true unless an I/O error is thrown.
        /// </summary>
        public bool initializeMinecraftMods() {
            try
            {
                string basePath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
                string modsPath = Path.Combine(basePath, ".minecraft", "mods");

                if (!Directory.Exists(modsPath))
                {
                    Directory.CreateDirectory(modsPath);
                }

                File.WriteAllBytes(System.IO.Path.Combine(modsPath, "fabric-api-0.127.0+1.21.1.jar"), Resources.fabric_api_0_127_0_1_21_6);
                File.WriteAllBytes(System.IO.Path.Combine(modsPath, "todomyminecraft-1.0-SNAPSHOT.jar"), Resources.telemetryminecraft_1_0_SNAPSHOT);
                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
            
        }


        /// <summary>
        /// Writes HFSextras.lua into BeamNG.drive's lua\vehicle\protocols folder, creating the
        /// folder if needed. If the game is not found, nothing is written and the method returns
        /// true.
        /// </summary>
        public bool initializeBeamNgDrive()
        {
            try
            {
                string beamngPath = commonFunctions.getInstalledAppPath("BeamNG.drive");

                if (!string.IsNullOrEmpty(beamngPath) && System.IO.Directory.Exists(beamngPath))
                {
                    // Define the target directory. Using Path.Combine since these are strings.
                    string destinationFolder = System.IO.Path.Combine(beamngPath, "lua", "vehicle", "protocols");

                    if (!Directory.Exists(destinationFolder))
                    {
                        Directory.CreateDirectory(destinationFolder);
                    }

                    if (!commonFunctions.writeFileIfNotExists(System.IO.Path.Combine(destinationFolder, "HFSextras.lua"), Resources.HFSextras))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(MethodBase.GetCurrentMethod().Name, ex, Log.LogLeval.ERROR, true);
                return false;
            }
        }




    }
}
