/*
 * Keeps the application's local SQLite store. It creates the database file from an embedded
 * template, then opens a fresh connection on each call to read or change login rows, the game
 * list, app settings, per-game control settings, rollback versions and game network details. Most
 * writes go through executeQuery, which reports true only when at least one row changed and
 * disposes the command afterwards. The static gameSettingDetails list is a cache that
 * getSingleGameSettings fills and that the update methods patch after a successful write, so a
 * game's settings are loaded before they are edited. Errors caught inside the methods are logged
 * and returned as false, null or empty results.
 */
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Models.Api;
using IXLANO.Models.Dashboard;
using IXLANO.Models.GameControl;
using IXLANO.Models.Setting;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using static IXLANO.Api.Log;

namespace IXLANO.Database
{
    public class Database
    {
        #region variables
        /// <summary>
        /// Static, so every Database instance shares one cache. getSingleGameSettings replaces it
        /// with the rows of a single game and subtype. updateVibrationIntensity,
        /// updateSingleGameSettings and setGameSettingDetailData then edit the matching entries,
        /// which keeps the cached models in step with the database without a reload.
        /// updateVibrationIntensityForAllControls edits it without writing to the database.
        /// </summary>
        public static List<GameSettingDetailsModel> gameSettingDetails { get; set; } = new List<GameSettingDetailsModel>();
        private CommonFunctions commonFunctions;
        /// <summary>
        /// Built once per instance from the configured folder and file name, so createDatabase and
        /// every query use the same file. An instance keeps the path it was built with.
        /// </summary>
        private string connectionString = $"Data Source={Path.Combine(Constant.ApplicationDatabasePath, Constant.LocalDBName)};";
        #endregion

        #region Getter Setter
        #endregion

        #region construction
        /// <summary>
        /// create an object of project route
        /// </summary>
        public Database()
        {
            // Registers the native SQLite provider that Microsoft.Data.Sqlite needs. It must run
            // before the first connection is opened, which is why it is in the constructor, ahead
            // of any method.
            SQLitePCL.Batteries.Init();
            commonFunctions = new CommonFunctions();
        }
        #endregion

        #region Actions
        /// <summary>
        /// create database 
        /// </summary>
        public void createDatabase()
        {
            // The folder is created first so that the file write below has somewhere to go. An
            // empty folder constant skips folder creation, and Path.Combine then gives just the
            // file name, which resolves against the working directory.
            try
            {
                if (!string.IsNullOrEmpty(Constant.ApplicationDatabasePath))
                {
                    if (!Directory.Exists(Constant.ApplicationDatabasePath))
                    {
                        Directory.CreateDirectory(Constant.ApplicationDatabasePath);
                    }
                }

                // An existing database file is left untouched, so stored user data survives
                // restarts. Only a missing file gets the embedded UserDB template written out.
                if (!File.Exists(Path.Combine(Constant.ApplicationDatabasePath, Constant.LocalDBName)))
                {
                    commonFunctions.writeFileIfNotExists(Path.Combine(Constant.ApplicationDatabasePath, Constant.LocalDBName), BRIVODOR.Properties.Resources.UserDB);
                }
            }
            catch (System.Exception ex)
            {
                // The error is logged and swallowed. A failed creation therefore shows up later,
                // as failing queries in the other methods.
                Log.writeLog(nameof(createDatabase), ex, LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// execute sql querys
        /// </summary>
        /// <param name="command"></param>
        /// <returns></returns>
        private bool executeQuery(SqliteCommand command)
        {
            // Shared runner for single non-query commands. From here on it owns the command: the
            // finally block disposes it whatever the outcome, so callers must not reuse the
            // command after this returns.
            try
            {
                // Prepare compiles the statement against the command's connection. Callers must
                // therefore assign Connection and open it before calling here.
                command.Prepare();
                // Success means at least one row changed. A DELETE on an empty table, or an UPDATE
                // whose WHERE matches nothing, returns false even though no error occurred.
                return command.ExecuteNonQuery() > 0;
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(executeQuery), ex, LogLeval.ERROR, true);
                return false;
            }
            finally { command.Dispose(); }
        }

        /// <summary>
        /// save login details
        /// </summary>
        /// <param name="userDetailModel"></param>
        /// <returns></returns>
        public bool addLoginDetails(UserDetailModel userDetailModel)
        {
            // Adds one row to the settings table for the signed-in user, including the token that
            // getUserToken reads back by id. Earlier rows are not removed here;
            // deleteLoginUserToken clears the table.
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                using (SqliteCommand command = new SqliteCommand())
                {
                    try
                    {
                        conn.Open();

                        command.CommandText = @"INSERT INTO settings(created_at, email, email_verified_at, id, name, profile_pic, role_id, status, token, updated_at) 
                                           VALUES (@created_at, @email, @email_verified_at, @id, @name, @profile_pic, @role_id, @status, @token, @updated_at)";

                        command.Parameters.AddWithValue("@created_at", userDetailModel.createdAt);
                        command.Parameters.AddWithValue("@email", userDetailModel.email);
                        command.Parameters.AddWithValue("@email_verified_at", userDetailModel.emailVerifiedAt);
                        command.Parameters.AddWithValue("@id", userDetailModel.id);
                        command.Parameters.AddWithValue("@name", userDetailModel.name);
                        // The picture column is always written as an empty string, whatever the
                        // model holds.
                        command.Parameters.AddWithValue("@profile_pic", string.Empty);
                        command.Parameters.AddWithValue("@role_id", userDetailModel.roleId);
                        command.Parameters.AddWithValue("@status", userDetailModel.status);
                        command.Parameters.AddWithValue("@token", userDetailModel.token);
                        command.Parameters.AddWithValue("@updated_at", userDetailModel.updatedAt);

                        command.Connection = conn;

                        // Returns true once the row is inserted. An error raised during execution
                        // is logged inside executeQuery and comes back as false rather than
                        // reaching the catch below.
                        return executeQuery(command);
                    }
                    catch (System.Exception ex)
                    {
                        Log.writeLog(nameof(addLoginDetails), ex, LogLeval.ERROR, true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// delete login user token
        /// </summary>
        /// <returns></returns>
        public bool deleteLoginUserToken()
        {
            // Removes every row of settings, not just the token, so all stored user details are
            // cleared. When the table is already empty this returns false, because executeQuery
            // counts changed rows.
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                using (SqliteCommand command = new SqliteCommand())
                {
                    try
                    {
                        conn.Open();

                        command.CommandText = "DELETE FROM settings";

                        command.Connection = conn;

                        return executeQuery(command);
                    }
                    catch (System.Exception ex)
                    {
                        Log.writeLog(nameof(deleteLoginUserToken), ex, LogLeval.ERROR, true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// update application settings
        /// </summary>
        /// <param name="settingID"></param>
        /// <param name="settingValue"></param>
        /// <returns></returns>
        public bool updateAppSettings(int settingID, bool settingValue)
        {
            // Returns false when no IXLANOSettings row has this ID, because then no row changes.
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                using (SqliteCommand command = new SqliteCommand())
                {
                    try
                    {
                        conn.Open();

                        // The bool parameter is stored as 1 or 0, which getIXLANOSetting reads back
                        // by comparing with 1.
                        command.CommandText = "UPDATE IXLANOSettings SET Setting_Value = @SetValue WHERE ID = @ID";
                        command.Parameters.AddWithValue("@SetValue", settingValue);
                        command.Parameters.AddWithValue("@ID", settingID);

                        command.Connection = conn;

                        return executeQuery(command);
                    }
                    catch (System.Exception ex)
                    {
                        Log.writeLog(nameof(updateAppSettings), ex, LogLeval.ERROR, true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// update vibration intensity
        /// </summary>
        /// <param name="intensity"></param>
         public bool updateVibrationIntensity(int gameSettingID, int intensity, int gameID, int subTypeId)
        {
            // gameID is matched against Game.Map_id, not Game_Id, and gameSettingID against GMSID,
            // which getSingleGameSettings exposes as Game_Setting_Id. The row must also belong to
            // the given subtype, so the same setting under another subtype is left alone.
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                using (SqliteCommand command = new SqliteCommand())
                {
                    try
                    {
                        conn.Open();

                        command.CommandText = @"UPDATE Game_Settings 
                                          SET VibrationIntensity = @VibrationIntensity 
                                          WHERE GMSID = @Game_Setting_Id AND sub_type_id = @subTypeId
                                          AND Game_Id IN (SELECT Game_Id FROM Game WHERE Map_id = @Game_Id)";
                        command.Parameters.AddWithValue("@VibrationIntensity", intensity);
                        command.Parameters.AddWithValue("@Game_Setting_Id", gameSettingID);
                        command.Parameters.AddWithValue("@Game_Id", gameID);
                        command.Parameters.AddWithValue("@subTypeId", subTypeId);

                        command.Connection = conn;

                        bool result = executeQuery(command);
                        if (result)
                        {
                            // The cache is patched only after the database write changed a row.
                            // The filter uses the setting id alone, so it matches the database
                            // rows only while the cache holds the game and subtype passed here, as
                            // last loaded by getSingleGameSettings.
                            foreach (GameSettingDetailsModel model in gameSettingDetails.Where(s => s.Game_Setting_Id == gameSettingID))
                            {
                                model.VibrationIntensity = intensity;
                            }
                        }
                        return result;
                    }
                    catch (System.Exception ex)
                    {
                        Log.writeLog(nameof(updateVibrationIntensity), ex, LogLeval.ERROR, true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// update vibration intensity for all settings
        /// </summary>
        /// <param name="intensity"></param>
        /// <returns></returns>
        public bool updateVibrationIntensityForAllControls(int intensity)
        {
            // Changes only the cached models' Intensity, the game-level value read from
            // Game_Intensity. It does not touch VibrationIntensity or the database;
            // updateIntensity is the method that writes Game_Intensity. With an empty cache it
            // still returns true.
            try
            {
                foreach (GameSettingDetailsModel model in gameSettingDetails)
                {
                    model.Intensity = intensity;
                }
                return true;
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(updateVibrationIntensityForAllControls), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// update game settings
        /// </summary>
        /// <param name="gameSettingID"></param>
        /// <param name="value"></param>
        /// <param name="gameID"></param>
        /// <param name="subTypeId"></param>
        /// <returns></returns>
        public bool updateSingleGameSettings(int gameSettingID, bool value, int gameID, int subTypeId)
        {
            // Uses the same row matching as updateVibrationIntensity (Map_id, GMSID, subtype) but
            // writes the on/off [value] column. The bool is bound as 1 or 0, and
            // getSingleGameSettings reads it back as settingValue == 1.
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                using (SqliteCommand command = new SqliteCommand())
                {
                    try
                    {
                        conn.Open();

                        command.CommandText = @"UPDATE Game_Settings 
                                          SET [value] = @SettingDetails 
                                          WHERE GMSID = @Game_Setting_Id AND sub_type_id = @subTypeId
                                          AND Game_Id IN (SELECT Game_Id FROM Game WHERE Map_id = @Game_Id)";
                        command.Parameters.AddWithValue("@SettingDetails", value);
                        command.Parameters.AddWithValue("@Game_Setting_Id", gameSettingID);
                        command.Parameters.AddWithValue("@Game_Id", gameID);
                        command.Parameters.AddWithValue("@subTypeId", subTypeId);

                        command.Connection = conn;

                        bool result = executeQuery(command);
                        if (result)
                        {
                            // Every cached detail row of this setting shares the setting's value,
                            // so all of them are updated. This happens only after the write
                            // succeeded.
                            foreach (GameSettingDetailsModel model in gameSettingDetails.Where(s=> s.Game_Setting_Id == gameSettingID))
                            {
                                model.value = value;
                            }
                        }
                        return result;
                    }
                    catch (System.Exception ex)
                    {
                        Log.writeLog(nameof(updateSingleGameSettings), ex, LogLeval.ERROR, true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// save games
        /// </summary>
        /// <param name="data"></param>
        public bool addGame(GameItemModel data)
        {
            string sql;

            // Chooses between insert and update by looking the id up first, since getSingleGame
            // returns a model with id 0 when no row exists. For example, if data.id 42 is absent
            // the lookup gives id 0 and an INSERT runs; if it is present, every column of row 42
            // is overwritten. The lookup and the write use separate connections with no
            // transaction between them.
            if (getSingleGame(data.id).id == 0)
            {
                sql = @"INSERT INTO Gameitem(id, name, image_name, updated_id, status, created_at, updated_at, deleted_at, game_id, category_id)
                  VALUES (@id, @name, @image_name, @updated_id, @status, @created_at, @updated_at, @deleted_at, @game_id, @category_id)";
            }
            else
            {
                sql = @"UPDATE Gameitem 
                  SET name = @name, image_name = @image_name, updated_id = @updated_id, status = @status, 
                      created_at = @created_at, updated_at = @updated_at, deleted_at = @deleted_at, 
                      game_id = @game_id, category_id = @category_id 
                  WHERE id = @id";
            }
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                try
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@id", data.id);
                        command.Parameters.AddWithValue("@name", data.name);
                        // An empty or null image name is replaced by the bundled placeholder pack
                        // URI, the same one getAllGames substitutes on read.
                        command.Parameters.AddWithValue("@image_name", !string.IsNullOrEmpty(data.imageName) ? data.imageName : "pack://application:,,,/IXLANO;component/Images/no_image.png");
                        command.Parameters.AddWithValue("@updated_id", data.updatedId);
                        command.Parameters.AddWithValue("@status", data.status);
                        // Empty or null dates are stored as empty strings, so these three columns
                        // never receive a null from here.
                        command.Parameters.AddWithValue("@created_at", !string.IsNullOrEmpty(data.createdAt) ? data.createdAt : "");
                        command.Parameters.AddWithValue("@updated_at", !string.IsNullOrEmpty(data.updatedAt) ? data.updatedAt : "");
                        command.Parameters.AddWithValue("@deleted_at", !string.IsNullOrEmpty(data.deletedAt) ? data.deletedAt : "");
                        command.Parameters.AddWithValue("@game_id", data.gameId);
                        // The category list is stored as text. For example, [3, 7] becomes "3,7"
                        // and an empty list becomes "". getAllGames and getSingleGame split it
                        // back and drop the empty entries.
                        command.Parameters.AddWithValue("@category_id", string.Join(",", data.categoryId));

                        return executeQuery(command);
                    }
                }
                catch (System.Exception ex)
                {
                    Log.writeLog(nameof(addGame), ex, LogLeval.ERROR, true);
                    return false;
                }
            }
        }

        /// <summary>
        /// Reads every Gameitem row into dashboard models, and each row also triggers a
        /// localized-title lookup through isActionRequiredButtonVisibility. An empty table gives an
        /// empty collection; any read or parse error gives null, so callers must check for null.
        /// </summary>
        public ObservableCollection<DashboadGameListModel> getAllGames()
        {
            ObservableCollection<DashboadGameListModel> gamesList = new ObservableCollection<DashboadGameListModel>();
            string sql = "SELECT * FROM Gameitem";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        // CloseConnection closes the connection as soon as the reader is disposed,
                        // before the outer using block ends.
                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                // category_id text such as "3,7" parses to [3, 7]. A non-numeric
                                // piece makes int.Parse throw, which ends the whole read and
                                // returns null. Every row starts with isVisible set to the string
                                // "Collapsed".
                                DashboadGameListModel gameItemModel = new DashboadGameListModel()
                                {
                                    iD = Convert.ToInt32(rdr["id"]),
                                    gameName = Convert.ToString(rdr["name"]),
                                    image = !string.IsNullOrEmpty(Convert.ToString(rdr["image_name"])) ? Convert.ToString(rdr["image_name"]) : "pack://application:,,,/IXLANO;component/Images/no_image.png",
                                    categoryId = Convert.ToString(rdr["category_id"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList(),
                                    isVisible = "Collapsed",
                                    actionRequiredButtonVisibility = isActionRequiredButtonVisibility(Convert.ToInt32(rdr["id"]))
                                };
                                gamesList.Add(gameItemModel);
                            }
                        }
                    }
                }
                return gamesList;   
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(getAllGames), ex, LogLeval.ERROR, true);
                return null;
            }
        }

        /// <summary>
        /// remove all games
        /// </summary>
        /// <returns></returns>
        public bool removeAllGames()
        {
            // Deletes the whole game list in one statement. It returns false when the table was
            // already empty, because no row was deleted.
            string sql = "DELETE FROM Gameitem";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        return executeQuery(command);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(removeAllGames), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// remove all versions
        /// </summary>
        /// <returns></returns>
        public bool removeAllVersions()
        {
            // Deletes every stored rollback entry. As with the other deletes, an already empty
            // table gives false.
            string sql = "DELETE FROM RollbackVersions";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        return executeQuery(command);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(removeAllVersions), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// add versions
        /// </summary>
        /// <param name="rollbackVersionModel"></param>
        /// <returns></returns>
        public bool addVersions(RollbackVersionModel rollbackVersionModel)
        {
            // Appends one rollback entry. No duplicate check is made here, so each call adds a row
            // even for a version text already stored.
            using (SqliteConnection conn = new SqliteConnection(connectionString))
            {
                using (SqliteCommand command = new SqliteCommand())
                {
                    try
                    {
                        conn.Open();

                        command.CommandText = @"INSERT INTO RollbackVersions(version,versionurl) 
                                           VALUES (@version,@versionurl)";

                        command.Parameters.AddWithValue("@version", rollbackVersionModel.Version);
                        command.Parameters.AddWithValue("@versionurl", rollbackVersionModel.VersionUrl);

                        command.Connection = conn;

                        return executeQuery(command);
                    }
                    catch (Exception ex)
                    {
                        Log.writeLog(nameof(addVersions), ex, LogLeval.ERROR, true);
                        return false;
                    }
                }
            }
        }

        /// <summary>
        /// import game settings
        /// </summary>
        /// <param name="exportImportDatas"></param>
        /// <returns></returns>
        public bool importGameSettings(List<ExportImportDataModel> exportImportDatas)
        {
            // Applies exported rows back to three tables. One command is reused, and for each item
            // it carries three UPDATE statements that share a single parameter set. There is no
            // transaction: if item 5 of 10 throws, items 1 to 4 stay written, the rest are skipped
            // and false is returned. True means no exception occurred, not that any row matched.
            try
            {
                using (var conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (var command = new SqliteCommand())
                    {
                        command.Connection = conn;

                        // Update Game_Setting_Details, Game_Settings and Game
                        foreach (var item in exportImportDatas)
                        {
                            // Game_Settings rows are matched by their own Game_Setting_Id plus
                            // Game_Id, the keys exportGameSettings writes out. This differs from
                            // the GMSID and Map_id matching that the other update methods use.
                            command.CommandText = @"
                            UPDATE Game_Setting_Details
                            SET 
                                IsFirstMotorOn = @IsFirstMotorOn,
                                IsSecondMotorOn = @IsSecondMotorOn,
                                IsThirdMotorOn = @IsThirdMotorOn,
                                IsFourthMotorOn = @IsFourthMotorOn,
                                IsFifthMotorOn = @IsFifthMotorOn,
                                IsSixethMotorOn = @IsSixethMotorOn,
                                IsSeventhMotorOn = @IsSeventhMotorOn,
                                IsEightMotorOn = @IsEightMotorOn
                            WHERE 
                                Game_SD_Id = @Game_SD_Id;

                            UPDATE Game_Settings
                            SET 
                                Value = @Value,
                                VibrationIntensity = @VibrationIntensity
                            WHERE 
                                Game_Setting_Id = @Game_Setting_Id AND Game_Id = @Game_Id;

                            UPDATE Game
                            SET 
                                Game_Ip = @Game_Ip,
                                Game_Port = @Game_Port,
                                Game_Intensity = @Game_Intensity
                            WHERE 
                                Game_Id = @Game_Id;
                        ";
                            // Clearing first is required because the command is reused; without it
                            // the second item's AddWithValue calls would repeat names already
                            // bound by the first item.
                            command.Parameters.Clear();
                            // Motor flags are bound as explicit 1 or 0, the form every reader in
                            // this class compares against.
                            command.Parameters.AddWithValue("@IsFirstMotorOn", item.IsFirstMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsSecondMotorOn", item.IsSecondMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsThirdMotorOn", item.IsThirdMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsFourthMotorOn", item.IsFourthMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsFifthMotorOn", item.IsFifthMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsSixethMotorOn", item.IsSixethMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsSeventhMotorOn", item.IsSeventhMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@IsEightMotorOn", item.IsEightMotorOn ? 1 : 0);
                            command.Parameters.AddWithValue("@Game_SD_Id", item.Game_SD_Id);
                            command.Parameters.AddWithValue("@Value", item.Value);
                            command.Parameters.AddWithValue("@VibrationIntensity", item.VibrationIntensity);
                            command.Parameters.AddWithValue("@Game_Setting_Id", item.Game_Setting_Id);
                            command.Parameters.AddWithValue("@Game_Id", item.Game_Id);
                            command.Parameters.AddWithValue("@Game_Ip", item.GameIp);
                            command.Parameters.AddWithValue("@Game_Port", item.GamePort);
                            command.Parameters.AddWithValue("@Game_Intensity", item.Intensity);
                            // ExecuteNonQuery runs all three statements. Its row count is ignored,
                            // so an item whose ids match nothing is skipped without any signal.
                            command.ExecuteNonQuery();
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(importGameSettings), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// set game setting detail
        /// </summary>
        /// <returns></returns>
        public bool setGameSettingDetailData(int gamesettingDetailsId, int btnNumber, int setValue)
        {
            // The index is btnNumber - 1, so btnNumber must be 1 to 8; anything else throws
            // IndexOutOfRangeException, which is logged and gives false. Positions 3 and 4 hold
            // IsFourthMotorOn and IsThirdMotorOn in that order, so button 3 writes the
            // IsFourthMotorOn column and button 4 writes IsThirdMotorOn.
            string[] columnsName = { "IsFirstMotorOn", "IsSecondMotorOn", "IsFourthMotorOn", "IsThirdMotorOn", "IsFifthMotorOn", "IsSixethMotorOn", "IsSeventhMotorOn", "IsEightMotorOn" };
            try
            {
                // The column name comes only from the fixed array above, so the concatenated SQL
                // never contains caller text. Both values still go through parameters.
                string sql = "UPDATE Game_Setting_Details SET " + columnsName[btnNumber - 1] + "=@SetValue WHERE Game_SD_Id=@Game_Setting_Id";
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@SetValue", setValue);
                        command.Parameters.AddWithValue("@Game_Setting_Id", gamesettingDetailsId);

                        bool result = executeQuery(command);
                        if (result)
                        {
                            // Button 3 sets the cached IsThirdMotorOn, which getSingleGameSettings
                            // fills from the IsFourthMotorOn column, so cache and database stay
                            // paired. Convert.ToBoolean maps any nonzero setValue to true: 2 gives
                            // true, 0 gives false. The cache changes only when the write changed a
                            // row.
                            foreach (GameSettingDetailsModel settingsModel in gameSettingDetails.Where(s => s.Game_SD_Id == gamesettingDetailsId))
                            {

                                switch (btnNumber)
                                {
                                    case 1:
                                        settingsModel.IsFirstMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 2:
                                        settingsModel.IsSecondMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 3:
                                        settingsModel.IsThirdMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 4:
                                        settingsModel.IsFourthMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 5:
                                        settingsModel.IsFifthMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 6:
                                        settingsModel.IsSixethMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 7:
                                        settingsModel.IsSeventhMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                    case 8:
                                        settingsModel.IsEightMotorOn = Convert.ToBoolean(setValue);
                                        break;
                                }
                            }
                        }
                        return result;
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(setGameSettingDetailData), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// retrives ixlano settings
        /// </summary>
        /// <returns></returns>
        public IEnumerable<SettingModel> getIXLANOSetting()
        {
            List<SettingModel> lstSettingModel = new List<SettingModel>();
            // Only rows with IsActive = 1 are listed.
            string sql = "SELECT * FROM IXLANOSettings Where IsActive=1";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                string displayValue;
                                int settingID = Convert.ToInt32(rdr["ID"]);
                                // Known IDs get a localized title from a resource key. IDs 4, 6
                                // and 7 are matched as literal numbers. Any other ID, 5 included,
                                // shows the Settings_Name stored in the row.
                                switch (settingID)
                                {
                                    case (int)IXLANOSetting.START_WITH_WINDOWS:
                                        displayValue = commonFunctions.getTitleFromKey("StartWithWindows");
                                        break;
                                    case (int)IXLANOSetting.MINIMIZE_IN_TRAY:
                                        displayValue = commonFunctions.getTitleFromKey("StartMinimized");
                                        break;
                                    case (int)IXLANOSetting.CLOSE_IN_TRAY:
                                        displayValue = commonFunctions.getTitleFromKey("CloseInTray");
                                        break;
                                    case 4:
                                        displayValue = commonFunctions.getTitleFromKey("AutoDetectCurrentGame");
                                        break;                                  
                                    case 6:
                                        displayValue = commonFunctions.getTitleFromKey("ResetToInstallDefaultSetting");
                                        break;
                                    case 7:
                                        displayValue = commonFunctions.getTitleFromKey("RelaunchWalkthrough");
                                        break;
                                    default:
                                        displayValue = Convert.ToString(rdr["Settings_Name"]);
                                        break;
                                }

                                // Only a stored 1 reads as on; 0, 2 or any other number reads as
                                // off.
                                bool setValue = Convert.ToInt32(rdr["Setting_Value"]) == 1;

                                lstSettingModel.Add(new SettingModel(settingID, displayValue, setValue));
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Unlike most readers in this class, an error does not lead to null. The rows read
                // before the failure are still returned, so the list may be partial.
                Log.writeLog(nameof(getIXLANOSetting), ex, LogLeval.ERROR, true);
            }
            return lstSettingModel;
        }

        /// <summary>
        /// gets user token
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public string getUserToken(int id)
        {
            // Starts empty, so a missing row or an error both give an empty string. When several
            // rows share the id, the last one read wins.
            string accesToken = string.Empty;
            string sql = $"SELECT * FROM settings WHERE id = @userid";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@userid", id);

                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                // Side effect: for each row read, that row's email is copied into
                                // the application's default settings object.
                                BRIVODOR.Properties.Settings.Default.email = Convert.ToString(rdr["email"]);
                                accesToken = Convert.ToString(rdr["token"]);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(getUserToken), ex, LogLeval.ERROR, true);
                return string.Empty;
            }
            return accesToken;
        }

        /// <summary>
        /// retrives game settings + game details for a particular game
        /// </summary>
        public List<GameSettingDetailsModel> getSingleGameSettings(int gameID, int subTypeId)
        {
            // gameID is the Map_id. Details are joined on game, setting and the setting's current
            // Effect_Mode, so only the detail rows of the active effect mode come back;
            // updateEffectMode therefore changes which rows the next load returns. GMSID is
            // aliased to Game_Setting_Id, the key the update methods filter on. Inactive settings
            // are excluded, and rows come ordered by game, setting and detail.
            string sql = @"SELECT g.Game_Name, gs.Setting_Name, gs.sub_type_id,gs.value AS settingValue, gs.GMSID AS Game_Setting_Id, gsd.Game_SD_Id,
                            gsd.ControlName, gsd.IsFirstMotorOn, gsd.IsSecondMotorOn, gsd.Effect_Mode,
                            gsd.IsThirdMotorOn, gsd.IsFourthMotorOn, gsd.IsFifthMotorOn, gsd.IsSixethMotorOn, gsd.IsSeventhMotorOn, gsd.IsEightMotorOn, gs.VibrationIntensity,
                            g.Game_Ip, g.Game_Port, g.Game_Intensity, g.Config_Required, gms.description
                     FROM Game g
                     INNER JOIN Game_Settings gs ON g.game_id = gs.game_id AND gs.sub_type_id = @subTypeID
                     INNER JOIN GameMasterSetting gms ON gms.GMS_ID = gs.GMSID
                     INNER JOIN Game_Setting_Details gsd ON g.game_id = gsd.game_id AND gs.Game_Setting_Id = gsd.Game_Setting_Id AND gs.Effect_Mode= gsd.Effect_Mode
                     WHERE gs.IsActive = 1 AND g.Map_id = @gameID
                     ORDER BY g.Game_Id, gs.Game_Setting_Id, gsd.Game_SD_Id";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    // The static cache is replaced before the connection opens. If the read then
                    // fails, the cache is left empty or partial while the method returns null.
                    gameSettingDetails = new List<GameSettingDetailsModel>();
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@gameID", gameID);
                        command.Parameters.AddWithValue("@subTypeID", subTypeId);

                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                // Each flag is true only for a stored 1. IsThirdMotorOn is read
                                // from the IsFourthMotorOn column and IsFourthMotorOn from
                                // IsThirdMotorOn, the same pairing that setGameSettingDetailData
                                // uses.
                                GameSettingDetailsModel gameSettingDetailsModel = new GameSettingDetailsModel()
                                {
                                    Game_Name = Convert.ToString(rdr["Game_Name"]),
                                    value = Convert.ToInt32(rdr["settingValue"]) == 1,
                                    Game_Setting_Id = Convert.ToInt32(rdr["Game_Setting_Id"]),
                                    ControlName = Convert.ToString(rdr["ControlName"]),
                                    Game_SD_Id = Convert.ToInt32(rdr["Game_SD_Id"]),
                                    Setting_Name = Convert.ToString(rdr["Setting_Name"]),
                                    IsFirstMotorOn = Convert.ToInt32(rdr["IsFirstMotorOn"]) == 1,
                                    IsSecondMotorOn = Convert.ToInt32(rdr["IsSecondMotorOn"]) == 1,
                                    IsThirdMotorOn = Convert.ToInt32(rdr["IsFourthMotorOn"]) == 1,
                                    IsFourthMotorOn = Convert.ToInt32(rdr["IsThirdMotorOn"]) == 1,
                                    IsFifthMotorOn = Convert.ToInt32(rdr["IsFifthMotorOn"]) == 1,
                                    IsSixethMotorOn = Convert.ToInt32(rdr["IsSixethMotorOn"]) == 1,
                                    IsSeventhMotorOn = Convert.ToInt32(rdr["IsSeventhMotorOn"]) == 1,
                                    IsEightMotorOn = Convert.ToInt32(rdr["IsEightMotorOn"]) == 1,
                                    VibrationIntensity = Convert.ToInt32(rdr["VibrationIntensity"]),
                                    IpAddress = rdr["Game_Ip"] != "" ? Convert.ToString(rdr["Game_Ip"]) : "",
                                    PortNumber = rdr["Game_Port"] != "" ? Convert.ToInt32(rdr["Game_Port"]) : 0,
                                    Intensity = Convert.ToInt32(rdr["Game_Intensity"]),
                                    Description = Convert.ToString(rdr["description"]),
                                    SubTypeId = Convert.ToInt32(rdr["sub_type_id"]),
                                    EffectMode = Convert.ToInt32(rdr["Effect_Mode"]),
                                    ConfigRequired = Convert.ToInt32(rdr["Config_Required"]) == 1
                                };
                                gameSettingDetails.Add(gameSettingDetailsModel);
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(getSingleGameSettings), ex, LogLeval.ERROR, true);
                return null;
            }
            return gameSettingDetails;
        }

        /// <summary>
        /// export game settings
        /// </summary>
        /// <param name="gameID"></param>
        /// <returns></returns>
        public ExportDataStructureModel exportGameSettings(int gameID)
        {
            // Collects every setting and detail row of one game into one structure tagged with the
            // map id, across all subtypes and effect modes and including inactive settings.
            // Details are joined on Game_Setting_Id only. Here Game_Setting_Id is the real
            // Game_Settings key, and together with Game_SD_Id it is what importGameSettings
            // matches on. A game with no rows gives an empty list; an error gives null.
            ExportDataStructureModel exportDataStructureModel = new ExportDataStructureModel();
            string sql = @"
        SELECT GS.Game_Setting_Id, GS.Game_Id, GS.Setting_Name, GS.Value, GS.IsActive, GS.GMSID, GSD.Game_SD_Id, GSD.ControlName,
               GSD.IsFirstMotorOn, GSD.IsSecondMotorOn, GSD.IsThirdMotorOn,
               GSD.IsFourthMotorOn, GSD.IsFifthMotorOn, GSD.IsSixethMotorOn, GSD.IsSeventhMotorOn, GSD.IsEightMotorOn, GS.VibrationIntensity,GSD.Effect_Mode,
               g.Game_Ip, g.Game_Port, g.Game_Intensity
        FROM Game g
        INNER JOIN Game_Settings GS ON g.game_id = GS.game_id
        INNER JOIN Game_Setting_Details GSD ON GS.Game_Setting_Id = GSD.Game_Setting_Id
        WHERE g.Map_id = @gameID";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@gameID", gameID);

                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            List<ExportImportDataModel> exportImportDatas = new List<ExportImportDataModel>();
                            while (rdr.Read())
                            {
                                ExportImportDataModel exportImportDataModel = new ExportImportDataModel()
                                {
                                    Game_Setting_Id = Convert.ToInt32(rdr["Game_Setting_Id"]),
                                    Game_Id = Convert.ToInt32(rdr["Game_Id"]),
                                    Setting_Name = Convert.ToString(rdr["Setting_Name"]),
                                    Value = Convert.ToInt32(rdr["Value"]) == 1,
                                    IsActive = Convert.ToInt32(rdr["IsActive"]) == 1,
                                    GMSID = Convert.ToInt32(rdr["GMSID"]),
                                    Game_SD_Id = Convert.ToInt32(rdr["Game_SD_Id"]),
                                    ControlName = Convert.ToString(rdr["ControlName"]),
                                    IsFirstMotorOn = Convert.ToInt32(rdr["IsFirstMotorOn"]) == 1,
                                    IsSecondMotorOn = Convert.ToInt32(rdr["IsSecondMotorOn"]) == 1,
                                    IsThirdMotorOn = Convert.ToInt32(rdr["IsThirdMotorOn"]) == 1,
                                    IsFourthMotorOn = Convert.ToInt32(rdr["IsFourthMotorOn"]) == 1,
                                    IsFifthMotorOn = Convert.ToInt32(rdr["IsFifthMotorOn"]) == 1,
                                    IsSixethMotorOn = Convert.ToInt32(rdr["IsSixethMotorOn"]) == 1,
                                    IsSeventhMotorOn = Convert.ToInt32(rdr["IsSeventhMotorOn"]) == 1,
                                    IsEightMotorOn = Convert.ToInt32(rdr["IsEightMotorOn"]) == 1,
                                    VibrationIntensity = Convert.ToInt32(rdr["VibrationIntensity"]),
                                    GameIp = rdr["Game_Ip"] != "" ? Convert.ToString(rdr["Game_Ip"]) : "",
                                    GamePort = rdr["Game_Port"] != "" ? Convert.ToInt32(rdr["Game_Port"]) : 0,
                                    Intensity = Convert.ToInt32(rdr["Game_Intensity"]),
                                    EffectMode = Convert.ToInt32(rdr["Effect_Mode"])
                                };
                                exportImportDatas.Add(exportImportDataModel);
                            }
                            exportDataStructureModel.Game_Map_Id = gameID;
                            exportDataStructureModel.exportImportDatas = exportImportDatas;
                        }
                    }
                }
                return exportDataStructureModel;
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(exportGameSettings), ex, LogLeval.ERROR, true);
                return null;
            }
        }

        /// <summary>
        /// retrives one game
        /// </summary>
        public GameItemModel getSingleGame(int ID)
        {
            // Starts as a blank model whose id stays 0 when no row matches, which addGame relies
            // on to choose between insert and update. Null is returned only on error. If several
            // rows match, the fields of the last row read remain.
            GameItemModel gameItemModel = new GameItemModel();
            string sql = $"SELECT * FROM Gameitem WHERE id = @ID";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@ID", ID);

                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                gameItemModel.id = Convert.ToInt32(rdr["id"]);
                                gameItemModel.name = Convert.ToString(rdr["name"]);
                                gameItemModel.imageName = Convert.ToString(rdr["image_name"]);
                                gameItemModel.updatedId = Convert.ToInt32(rdr["updated_id"]);
                                gameItemModel.status = Convert.ToInt32(rdr["status"]);
                                gameItemModel.createdAt = Convert.ToString(rdr["created_at"]);
                                gameItemModel.updatedAt = Convert.ToString(rdr["updated_at"]);
                                gameItemModel.deletedAt = Convert.ToString(rdr["deleted_at"]);
                                gameItemModel.gameId = Convert.ToInt32(rdr["game_id"]);
                                // The stored text is split back into numbers: "3,7" gives [3, 7]
                                // and an empty string gives an empty list.
                                gameItemModel.categoryId = Convert.ToString(rdr["category_id"]).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToList();

                            }
                        }
                    }
                }
                return gameItemModel;
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(getSingleGame), ex, LogLeval.ERROR, true);
                return null;
            }
        }

        /// <summary>
        /// update ip and port
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="port"></param>
        /// <param name="gameId"></param>
        /// <returns></returns>
        public bool updateIpAndPort(string ipAddress, int port, int gameId)
        {
            // gameId is matched against Map_id, so every Game row with that map id gets the same
            // IP and port, and false means none matched. The cached models keep their old
            // IpAddress and PortNumber until getSingleGameSettings runs again.
            string sql = "UPDATE Game SET Game_Ip = @Game_Ip, Game_Port = @Game_Port WHERE Map_id = @Game_Id";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@Game_Ip", ipAddress);
                        command.Parameters.AddWithValue("@Game_Port", port);
                        command.Parameters.AddWithValue("@Game_Id", gameId);

                        return executeQuery(command);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(updateIpAndPort), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        /// <summary>
        /// update intensity
        /// </summary>
        /// <param name="intensity"></param>
        /// <returns></returns>
        public bool updateIntensity(int intensity)
        {
            // There is no WHERE clause, so the intensity is written to every Game row at once. The
            // result is true whenever at least one Game row exists.
            string sql = "UPDATE Game SET Game_Intensity = @Game_Intensity";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@Game_Intensity", intensity);
                        return executeQuery(command);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(updateIntensity), ex, LogLeval.ERROR, true);
                return false;
            }
        }

        // Method to determine if action required button visibility
        public bool isActionRequiredButtonVisibility(int gameId)
        {
            // Check the visibility of the button based on the game ID
            return !string.IsNullOrEmpty(commonFunctions.getTitleFromKey($"GameID{gameId}"));
        }

        /// <summary>
        /// Lists the subtypes of one game, matched through Game.Map_id. sub_type_name is used as a
        /// resource key, so VehicalValue holds the localized title found under that key. A game
        /// with no subtypes gives an empty collection; an error gives null.
        /// </summary>
        public ObservableCollection<VehicalTypeModel> getGameSubType(int gameID)
        {
            ObservableCollection<VehicalTypeModel> vehicalTypeModels = new ObservableCollection<VehicalTypeModel>();
            string sql = @"SELECT gs.* FROM game_subtype gs JOIN Game g ON gs.Game_Id = g.Game_Id WHERE g.Map_id = @gameID;";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@gameID", gameID);

                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                VehicalTypeModel vehicalTypeModel = new VehicalTypeModel()
                                {
                                    Id = Convert.ToInt32(rdr["id"]),
                                    GameId = Convert.ToInt32(rdr["Game_Id"]),
                                    VehicalValue = commonFunctions.getTitleFromKey(Convert.ToString(rdr["sub_type_name"]))
                                };
                                vehicalTypeModels.Add(vehicalTypeModel);
                            }
                        }
                    }
                }
                return vehicalTypeModels;
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(getGameSubType), ex, LogLeval.ERROR, true);
                return null;
            }
        }

        /// <summary>
        /// get version list
        /// </summary>
        /// <returns></returns>
        public ObservableCollection<RollbackVersionModel> getVersionList()
        {
            // Reads every stored rollback entry in whatever order SQLite returns, since there is
            // no ORDER BY. An empty table gives an empty collection; an error gives null.
            ObservableCollection<RollbackVersionModel> rollbackVersionModels = new ObservableCollection<RollbackVersionModel>();
            string sql = "SELECT * From RollbackVersions";
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        using (SqliteDataReader rdr = command.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            while (rdr.Read())
                            {
                                RollbackVersionModel rollbackVersionModel = new RollbackVersionModel()
                                {
                                    Id = Convert.ToInt32(rdr["id"]),
                                    Version = Convert.ToString(rdr["version"]),
                                    VersionUrl = Convert.ToString(rdr["versionurl"])
                                };
                                rollbackVersionModels.Add(rollbackVersionModel);
                            }
                        }
                    }
                }
                return rollbackVersionModels;
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(getVersionList), ex, LogLeval.ERROR, true);
                return null;
            }
        }

        /// <summary>
        /// Sets the effect mode for a device.
        /// </summary>
        /// <param name="gameId">The game ID.</param>
        /// <param name="settingId">The setting ID.</param>
        /// <param name="effectMode">The effect mode to set.</param>
        public bool updateEffectMode(int gameId, int settingId, int subTypeId, int effectMode)
        {
            // SQL update query
            string sql = "UPDATE Game_Settings SET Effect_Mode = @Effect_Mode WHERE sub_type_id = @sub_type_id AND GMSID = @Game_Setting_Id AND Game_Id = (SELECT Game_Id FROM Game WHERE Map_id = @Map_Id);";
            // Game_Id is compared with a scalar subquery, so when several Game rows share the
            // Map_id, SQLite uses the first Game_Id it returns; the other updates in this class
            // use IN. The cache is not touched. Because getSingleGameSettings joins details on
            // Effect_Mode, the rows for the new mode appear only after a reload.
            try
            {
                using (SqliteConnection conn = new SqliteConnection(connectionString))
                {
                    conn.Open();

                    using (SqliteCommand command = new SqliteCommand(sql, conn))
                    {
                        command.Parameters.AddWithValue("@Effect_Mode", effectMode);
                        command.Parameters.AddWithValue("@sub_type_id", subTypeId);
                        command.Parameters.AddWithValue("@Game_Setting_Id", settingId);
                        command.Parameters.AddWithValue("@Map_Id", gameId);

                        // Returns false when no Game_Settings row matches the subtype, GMSID and
                        // game, because no row changes.
                        return executeQuery(command);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.writeLog(nameof(updateEffectMode), ex, LogLeval.ERROR, true);
                return false;
            }
        }
        #endregion
    }
}
