/*
 * Exercises the Database class against a real SQLite file in a temp folder. The constructor points
 * the static Constant.ApplicationDatabasePath there and calls createDatabase, which copies the
 * embedded UserDB template. Each test then calls the data methods and reads the results back
 * through the same object. getSingleGameSettings also sets the static Database.gameSettingDetails
 * list, and setGameSettingDetailData changes rows taken from it in memory as well. Dispose
 * restores the path, clears the SQLite connection pools and deletes the temp tree.
 */
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Models.Api;
using IXLANO.Models.Common;
using IXLANO.Models.Dashboard;
using IXLANO.Models.GameControl;
using Microsoft.Data.Sqlite;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// Each test works on its own database, created by createDatabase from the embedded template
    /// in a temporary folder.
    /// </summary>
    public class DatabaseTests : IDisposable
    {
        /// <summary>
        /// The database folder ends in IXLANO under a GUID-named parent, so Dispose can delete the
        /// whole parent.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ixlano-db-" + Guid.NewGuid().ToString("N"), "IXLANO");
        /// <summary>
        /// The path is static, so its value is kept here and put back in Dispose for whatever runs
        /// next.
        /// </summary>
        private readonly string savedPath = Constant.ApplicationDatabasePath;
        private readonly Database.Database dataBase;

        public DatabaseTests()
        {
            Constant.ApplicationDatabasePath = folder;
            dataBase = new Database.Database();
            dataBase.createDatabase();
        }

        public void Dispose()
        {
            Constant.ApplicationDatabasePath = savedPath;
            // Pooled connections keep the database file open, and the folder delete can fail while
            // they do.
            SqliteConnection.ClearAllPools();
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }

        /// <summary>
        /// Picks the single row for an effect and control name, and Single throws on none or
        /// several. ALL is the control name of an effect that has no per-side or per-corner rows.
        /// </summary>
        private GameSettingDetailsModel row(List<GameSettingDetailsModel> rows, Effects effect, string controlName = "ALL")
        {
            return rows.Single(x => x.Game_Setting_Id == (int)effect && x.ControlName == controlName);
        }

        [Fact]
        public void FirstStartCreatesTheDatabaseFromTheTemplateAndNeverOverwritesIt()
        {
            string file = Path.Combine(folder, Constant.LocalDBName);
            // The created file is a byte-for-byte copy of the embedded template.
            Assert.Equal(BRIVODOR.Properties.Resources.UserDB, File.ReadAllBytes(file));

            Assert.True(dataBase.updateAppSettings((int)IXLANOSetting.START_WITH_WINDOWS, false));
            // A second createDatabase on an existing file keeps it. The setting switched off above
            // is still false afterwards.
            new Database.Database().createDatabase();

            Assert.False(dataBase.getIXLANOSetting().Single(x => x.ID == (int)IXLANOSetting.START_WITH_WINDOWS).settingValue);
        }

        [Fact]
        public void SignedInUserIsStoredAndCleared()
        {
            var user = new UserDetailModel { id = 7, roleId = 2, name = "Ann", email = "ann@example.com", status = 1, token = "tok-7", createdAt = new DateTime(2024, 1, 1), updatedAt = new DateTime(2024, 1, 2), emailVerifiedAt = new DateTime(2024, 1, 1) };

            Assert.True(dataBase.addLoginDetails(user));
            // A second login without a logout is stored too.
            Assert.True(dataBase.addLoginDetails(user));
            // Tokens are looked up by user id, and an unknown id gives an empty string rather than
            // null. Storing a login also saves the email into the application settings.
            Assert.Equal("tok-7", dataBase.getUserToken(7));
            Assert.Equal("ann@example.com", BRIVODOR.Properties.Settings.Default.email);
            Assert.Equal("", dataBase.getUserToken(8));

            // The delete returns true only when it removed something, so the second call on an
            // emptied table returns false.
            Assert.True(dataBase.deleteLoginUserToken());
            Assert.Equal("", dataBase.getUserToken(7));
            Assert.False(dataBase.deleteLoginUserToken());
        }

        [Fact]
        public void AppSettingsAreListedWithInstallDefaultsAndToggled()
        {
            var settings = dataBase.getIXLANOSetting().ToList();
            // Only ids 1, 2, 3, 5 and 8 are seeded, listed in ascending order. Start with Windows
            // is on by default and the other four are off.
            Assert.Equal(new[] { 1, 2, 3, 5, 8 }, settings.Select(x => x.ID));
            // The settings page takes the first row for Start with Windows.
            Assert.Equal((int)IXLANOSetting.START_WITH_WINDOWS, settings[0].ID);
            Assert.Equal(new[] { true, false, false, false, false }, settings.Select(x => x.settingValue));
            Assert.Equal("Aerodynamic alert", settings.Single(x => x.ID == (int)IXLANOSetting.AERO_DYNAMIC_ALERT).settingName);

            Assert.True(dataBase.updateAppSettings((int)IXLANOSetting.CLOSE_IN_TRAY, true));
            Assert.True(dataBase.getIXLANOSetting().Single(x => x.ID == (int)IXLANOSetting.CLOSE_IN_TRAY).settingValue);
            // Only seeded rows can be set.
            Assert.False(dataBase.updateAppSettings(99, true));
        }

        [Fact]
        public void GamesListIsReplacedFromTheServerAndReadBackWithCategories()
        {
            // This game is stored before removeAllGames and must not come back. Id 3 is checked as
            // absent at the end.
            Assert.True(dataBase.addGame(new GameItemModel { id = 3, name = "iRacing", imageName = "", updatedId = 1, status = 1, gameId = 3, categoryId = new List<int> { 3 } }));
            Assert.True(dataBase.removeAllGames());
            Assert.True(dataBase.addGame(new GameItemModel { id = 70, name = "GTA", imageName = "gta.png", updatedId = 1, status = 1, createdAt = "2024-01-01T10:00:00Z", gameId = 70, categoryId = new List<int> { 3, 19 } }));
            Assert.True(dataBase.addGame(new GameItemModel { id = 64, name = "War Thunder", imageName = "", updatedId = 1, status = 1, gameId = 64, categoryId = new List<int> { 2 } }));
            // The same id again updates the stored game.
            Assert.True(dataBase.addGame(new GameItemModel { id = 70, name = "Grand Theft Auto V", imageName = "gta.png", updatedId = 2, status = 1, gameId = 70, categoryId = new List<int> { 3, 19 } }));

            // The games are sorted by iD so the checks do not depend on the order getAllGames
            // returns.
            List<DashboadGameListModel> games = dataBase.getAllGames().OrderBy(x => x.iD).ToList();
            Assert.Equal(new[] { 64, 70 }, games.Select(x => x.iD));
            Assert.Equal("Grand Theft Auto V", games[1].gameName);
            // Category ids are read back as a list in their stored order.
            Assert.Equal(new[] { 3, 19 }, games[1].categoryId);
            Assert.Equal(new[] { 2 }, games[0].categoryId);
            // An empty imageName is read back as the packaged no_image resource URI.
            Assert.Equal("pack://application:,,,/IXLANO;component/Images/no_image.png", games[0].image);

            GameItemModel single = dataBase.getSingleGame(70);
            // The update wrote updatedId 2. Its createdAt was left null, and the read gives an
            // empty string, not the value from the first insert, so the update replaces that
            // column too.
            Assert.Equal(2, single.updatedId);
            Assert.Equal("", single.createdAt);
            // An id that is not stored yields a model with id 0 rather than null.
            Assert.Equal(0, dataBase.getSingleGame(3).id);
        }

        [Fact]
        public void GameWithoutCategoriesIsReadBackWithAnEmptyList()
        {
            // categoryId is left null on this insert.
            Assert.True(dataBase.addGame(new GameItemModel { id = 5, name = "Forza Horizon 5", imageName = "", updatedId = 1, status = 1, gameId = 5 }));

            // Both readers turn a game without categories into an empty list, never null.
            Assert.Empty(dataBase.getAllGames().Single(x => x.iD == 5).categoryId);
            Assert.Empty(dataBase.getSingleGame(5).categoryId);
        }

        [Fact]
        public void GameSettingsAreReadForOneSubType()
        {
            List<GameSettingDetailsModel> aircraft = dataBase.getSingleGameSettings((int)GameList.WAR_THUNDER, 2);
            // The returned list is the static instance itself. After a read, the static holds the
            // rows of that read, as the last check of the endpoint test shows.
            Assert.Same(Database.Database.gameSettingDetails, aircraft);
            Assert.All(aircraft, x => Assert.Equal(2, x.SubTypeId));
            Assert.Contains(aircraft, x => x.Game_Setting_Id == (int)Effects.AFTER_BURNER);
            Assert.Equal("War Thunder", aircraft[0].Game_Name);
            // Sub-type 0 yields nothing for a game whose rows all carry a sub-type.
            Assert.Empty(dataBase.getSingleGameSettings((int)GameList.WAR_THUNDER, 0));

            List<GameSettingDetailsModel> f1 = dataBase.getSingleGameSettings((int)GameList.F1_24, 0);
            // A per-corner effect has one row per corner, in this order.
            Assert.Equal(new[] { "FRONT LEFT", "FRONT RIGHT", "REAR LEFT", "REAR RIGHT" }, f1.Where(x => x.Game_Setting_Id == (int)Effects.Suspension).Select(x => x.ControlName));
            GameSettingDetailsModel speed = row(f1, Effects.SPEED);
            Assert.True(speed.value);
            // These are the seeded defaults of this effect: on, loopback address, port 20777 and
            // intensity 100.
            Assert.Equal("127.0.0.1", speed.IpAddress);
            Assert.Equal(20777, speed.PortNumber);
            Assert.Equal(100, speed.Intensity);
            Assert.Equal("SpeedDescription", speed.Description);
            // The rear right corner drives motor 3, seat rear right (model IsThirdMotorOn).
            Assert.True(row(f1, Effects.Suspension, "REAR RIGHT").IsThirdMotorOn);
        }

        [Fact]
        public void EffectIntensityOnOffAndMotorsAreStored()
        {
            int iracing = (int)GameList.IRACING;
            // This read fills the static list that frontLeft is taken from below.
            dataBase.getSingleGameSettings(iracing, 0);
            // Intensity and on/off are keyed by effect, game and sub-type, so every control row of
            // the rumble effect is switched off, as the reread shows.
            Assert.True(dataBase.updateVibrationIntensity((int)Effects.GEAR_SHIFT, 40, iracing, 0));
            Assert.True(dataBase.updateSingleGameSettings((int)Effects.ROAD_RUMBLE, false, iracing, 0));
            GameSettingDetailsModel frontLeft = row(Database.Database.gameSettingDetails, Effects.WHEEL_LOCK, "FRONT LEFT");
            // setGameSettingDetailData takes a row id, a motor number and 1 or 0. It also updates
            // the row object in memory, so IsThirdMotorOn is true without a reread.
            Assert.True(dataBase.setGameSettingDetailData(frontLeft.Game_SD_Id, 3, 1));
            Assert.True(frontLeft.IsThirdMotorOn);
            Assert.True(dataBase.setGameSettingDetailData(frontLeft.Game_SD_Id, 2, 0));
            // Motors are numbered 1 to 8.
            Assert.False(dataBase.setGameSettingDetailData(frontLeft.Game_SD_Id, 9, 1));
            // A sub-type the game does not have changes nothing.
            Assert.False(dataBase.updateVibrationIntensity((int)Effects.GEAR_SHIFT, 10, iracing, 1));

            List<GameSettingDetailsModel> reread = dataBase.getSingleGameSettings(iracing, 0);
            Assert.Equal(40, row(reread, Effects.GEAR_SHIFT).VibrationIntensity);
            Assert.All(reread.Where(x => x.Game_Setting_Id == (int)Effects.ROAD_RUMBLE), x => Assert.False(x.value));
            // A motor flag that was not touched keeps its seeded value, here motor 4 on the rear
            // left rumble row.
            Assert.True(row(reread, Effects.ROAD_RUMBLE, "REAR LEFT").IsFourthMotorOn);
            frontLeft = row(reread, Effects.WHEEL_LOCK, "FRONT LEFT");
            Assert.True(frontLeft.IsThirdMotorOn);
            // Clearing motor 2 leaves motor 3 set.
            Assert.False(frontLeft.IsSecondMotorOn);
            Assert.False(frontLeft.IsFourthMotorOn);
        }

        [Fact]
        public void GameIntensityEndpointAndEffectModeAreStored()
        {
            int msfs = (int)GameList.MICROSOFT_FLIGHT_SIMULATOR;
            List<GameSettingDetailsModel> engine = dataBase.getSingleGameSettings(msfs, 0).Where(x => x.Game_Setting_Id == (int)Effects.ENGINE).ToList();
            // Before the mode change the engine effect has one row per side.
            Assert.Equal(new[] { "LEFT", "RIGHT" }, engine.Select(x => x.ControlName));

            // Mode 3 for sub-type 0 replaces the per-side rows with a single ALL row carrying that
            // mode.
            Assert.True(dataBase.updateEffectMode(msfs, (int)Effects.ENGINE, 0, 3));
            // updateIntensity takes no game and sets the intensity on every game's rows, as the
            // other game's row reading 70 shows.
            Assert.True(dataBase.updateIntensity(70));
            // Address and port change only for the given game.
            Assert.True(dataBase.updateIpAndPort("127.0.0.2", 20800, msfs));

            List<GameSettingDetailsModel> reread = dataBase.getSingleGameSettings(msfs, 0);
            GameSettingDetailsModel single = Assert.Single(reread, x => x.Game_Setting_Id == (int)Effects.ENGINE);
            Assert.Equal("ALL", single.ControlName);
            Assert.Equal(3, single.EffectMode);
            Assert.All(reread, x => Assert.Equal(70, x.Intensity));
            Assert.All(reread, x => Assert.Equal("127.0.0.2", x.IpAddress));
            Assert.All(reread, x => Assert.Equal(20800, x.PortNumber));
            Assert.Equal(70, dataBase.getSingleGameSettings((int)GameList.IRACING, 0)[0].Intensity);
            // The static list now holds the other game's rows, whose address stays empty.
            Assert.Equal("", Database.Database.gameSettingDetails[0].IpAddress);
        }

        [Fact]
        public void VehicleSubTypesAreListedWithTheirTitles()
        {
            // Constant.languages is static and maps each sub-type key to its displayed title. It
            // is saved and restored so other tests see the original list.
            List<LanguageModel> savedLanguages = Constant.languages;
            Constant.languages = new List<LanguageModel> { new LanguageModel { key = "Tank", value = "Ground vehicle" }, new LanguageModel { key = "Aircraft", value = "Plane" } };
            try
            {
                var subTypes = dataBase.getGameSubType((int)GameList.WAR_THUNDER).ToList();
                Assert.Equal(new[] { 1, 2 }, subTypes.Select(x => x.Id));
                Assert.Equal(new[] { "Ground vehicle", "Plane" }, subTypes.Select(x => x.VehicalValue));
                Assert.All(subTypes, x => Assert.Equal((int)GameList.WAR_THUNDER, x.GameId));
                // This game lists the same two sub-types with the aircraft one first.
                Assert.Equal(new[] { "Plane", "Ground vehicle" }, dataBase.getGameSubType((int)GameList.IL_2_STURMOVIK_BATTLE_OF_STALINGRAD).Select(x => x.VehicalValue));
                // A game without sub-types gives an empty list.
                Assert.Empty(dataBase.getGameSubType((int)GameList.IRACING));
            }
            finally
            {
                Constant.languages = savedLanguages;
            }
        }

        [Fact]
        public void ExportedSettingsImportBack()
        {
            int f1 = (int)GameList.F1_23;
            // The export is serialized before any change, as a file the user would save.
            string file = JsonSerializer.Serialize(dataBase.exportGameSettings(f1));

            List<GameSettingDetailsModel> rows = dataBase.getSingleGameSettings(f1, 0);
            dataBase.updateVibrationIntensity((int)Effects.BREAK, 15, f1, 0);
            dataBase.updateSingleGameSettings((int)Effects.SPEED, false, f1, 0);
            // Each kind of stored value is changed: vibration intensity, on/off, a motor flag, and
            // address with port.
            dataBase.setGameSettingDetailData(row(rows, Effects.Suspension, "FRONT LEFT").Game_SD_Id, 2, 0);
            dataBase.updateIpAndPort("127.0.0.5", 20999, f1);

            ExportDataStructureModel imported = JsonSerializer.Deserialize<ExportDataStructureModel>(file);
            Assert.Equal(f1, imported.Game_Map_Id);
            // The exported game has 14 setting rows.
            Assert.Equal(14, imported.exportImportDatas.Count);
            Assert.True(dataBase.importGameSettings(imported.exportImportDatas));

            // After the import, the export serializes exactly as before, so every changed value,
            // address and port included, is restored.
            Assert.Equal(file, JsonSerializer.Serialize(dataBase.exportGameSettings(f1)));
            GameSettingDetailsModel frontLeft = row(dataBase.getSingleGameSettings(f1, 0), Effects.Suspension, "FRONT LEFT");
            Assert.True(frontLeft.IsSecondMotorOn);
            Assert.Equal(20777, frontLeft.PortNumber);
        }

        [Fact]
        public void BundledIRacingProfileImportsIntoTheIRacingSettings()
        {
            int iracing = (int)GameList.IRACING;
            // The bundled default profile resource is JSON in the same shape as an export.
            var profile = JsonSerializer.Deserialize<ExportDataStructureModel>(BRIVODOR.Properties.Resources.iracing_default);
            Assert.Equal(iracing, profile.Game_Map_Id);
            // The profile names every row the iRacing settings have.
            Assert.Equal(dataBase.exportGameSettings(iracing).exportImportDatas.Select(x => x.Game_SD_Id).OrderBy(x => x), profile.exportImportDatas.Select(x => x.Game_SD_Id).OrderBy(x => x));

            Assert.True(dataBase.importGameSettings(profile.exportImportDatas));

            var stored = dataBase.exportGameSettings(iracing).exportImportDatas;
            // Both sides are sorted by row id before comparing, so their own orders do not matter.
            Assert.Equal(JsonSerializer.Serialize(profile.exportImportDatas.OrderBy(x => x.Game_SD_Id)), JsonSerializer.Serialize(stored.OrderBy(x => x.Game_SD_Id)));
            List<GameSettingDetailsModel> rows = dataBase.getSingleGameSettings(iracing, 0);
            Assert.False(row(rows, Effects.SPEED).value);
            Assert.Equal(80, row(rows, Effects.GEAR_SHIFT).VibrationIntensity);
        }

        [Fact]
        public void RollbackVersionsAreListed()
        {
            // The template holds exactly one rollback version.
            var version = Assert.Single(dataBase.getVersionList());
            Assert.Equal("1.0.0", version.Version);
            Assert.Equal("http://127.0.0.1:5080/dl/IXLANO_Setup.zip", version.VersionUrl);
        }
    }
}
