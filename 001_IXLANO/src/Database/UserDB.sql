-- The template database (Resources.UserDB). Database.createDatabase copies it to
-- <StartupPath>/IXLANO/UserDB.db on first start. At build, tools/MakeUserDB runs this
-- file into a new SQLite file, src/BRIVODOR/Resources/UserDB.db, which Resources.resx embeds.
--
-- Ids: Game.Game_Id = Game.Map_id = Common.GameList value (the server's game id);
-- GameMasterSetting.GMS_ID = Game_Settings.GMSID = Common.Effects value;
-- Game_Settings.Game_Setting_Id = Map_id * 1000 + sub_type_id * 100 + GMSID;
-- Game_Setting_Details.Game_SD_Id = Game_Setting_Id * 100 + Effect_Mode * 10 + the control's position.
-- Exported .backhfs files (Resources.iracing_default among them) carry these ids.

-- The signed-in user. No key: addLoginDetails inserts on every login.
CREATE TABLE settings (
  id INTEGER NOT NULL, name TEXT, email TEXT, email_verified_at TEXT, profile_pic TEXT,
  role_id INTEGER, status INTEGER, token TEXT, created_at TEXT, updated_at TEXT);

-- App settings; ID = Common.IXLANOSetting value. Only rows with IsActive = 1 are listed.
CREATE TABLE IXLANOSettings (
  ID INTEGER PRIMARY KEY, Settings_Name TEXT NOT NULL,
  Setting_Value INTEGER NOT NULL DEFAULT 0, IsActive INTEGER NOT NULL DEFAULT 1);

-- The games list from the server; category_id is a comma list such as "3,19".
CREATE TABLE Gameitem (
  id INTEGER PRIMARY KEY, name TEXT, image_name TEXT, updated_id INTEGER NOT NULL DEFAULT 0,
  status INTEGER NOT NULL DEFAULT 0, created_at TEXT, updated_at TEXT, deleted_at TEXT,
  game_id INTEGER NOT NULL DEFAULT 0, category_id TEXT NOT NULL);

-- The versions the rollback popup offers.
CREATE TABLE RollbackVersions (
  id INTEGER PRIMARY KEY AUTOINCREMENT, version TEXT NOT NULL, versionurl TEXT NOT NULL);

-- One row per game: its telemetry endpoint, its strength and whether it has a configure job.
CREATE TABLE Game (
  Game_Id INTEGER PRIMARY KEY, Map_id INTEGER NOT NULL, Game_Name TEXT NOT NULL,
  Game_Ip TEXT NOT NULL DEFAULT '', Game_Port INTEGER NOT NULL DEFAULT 0,
  Game_Intensity INTEGER NOT NULL DEFAULT 100, Config_Required INTEGER NOT NULL DEFAULT 0);

-- One row per effect; Setting_Name and description are language keys once spaces are removed.
CREATE TABLE GameMasterSetting (
  GMS_ID INTEGER PRIMARY KEY, Setting_Name TEXT NOT NULL, description TEXT NOT NULL DEFAULT '');

-- Vehicle sub-types; sub_type_name is a language key.
CREATE TABLE game_subtype (
  id INTEGER PRIMARY KEY, Game_Id INTEGER NOT NULL REFERENCES Game(Game_Id), sub_type_name TEXT NOT NULL);

-- One row per game, sub-type and effect: on/off (value), strength, and the effect mode whose
-- detail rows are shown (ENGINE: 0 = four engines, 1 = two, 3 = one).
CREATE TABLE Game_Settings (
  Game_Setting_Id INTEGER PRIMARY KEY, Game_Id INTEGER NOT NULL REFERENCES Game(Game_Id),
  GMSID INTEGER NOT NULL REFERENCES GameMasterSetting(GMS_ID), Setting_Name TEXT NOT NULL,
  value INTEGER NOT NULL DEFAULT 1, IsActive INTEGER NOT NULL DEFAULT 1,
  VibrationIntensity INTEGER NOT NULL DEFAULT 100, sub_type_id INTEGER NOT NULL DEFAULT 0,
  Effect_Mode INTEGER NOT NULL DEFAULT 0);

-- One row per setting, effect mode and control, with the motors it drives. Columns 1 to 8 drive
-- seat front right, seat front left, seat rear left, seat rear right, then the four back motors
-- (Database.getSingleGameSettings reads IsThirdMotorOn into the model's IsFourthMotorOn and back).
CREATE TABLE Game_Setting_Details (
  Game_SD_Id INTEGER PRIMARY KEY, Game_Id INTEGER NOT NULL REFERENCES Game(Game_Id),
  Game_Setting_Id INTEGER NOT NULL REFERENCES Game_Settings(Game_Setting_Id), ControlName TEXT NOT NULL,
  IsFirstMotorOn INTEGER NOT NULL DEFAULT 0, IsSecondMotorOn INTEGER NOT NULL DEFAULT 0,
  IsThirdMotorOn INTEGER NOT NULL DEFAULT 0, IsFourthMotorOn INTEGER NOT NULL DEFAULT 0,
  IsFifthMotorOn INTEGER NOT NULL DEFAULT 0, IsSixethMotorOn INTEGER NOT NULL DEFAULT 0,
  IsSeventhMotorOn INTEGER NOT NULL DEFAULT 0, IsEightMotorOn INTEGER NOT NULL DEFAULT 0,
  Effect_Mode INTEGER NOT NULL DEFAULT 0);

-- Install defaults, as the reset button sets them: Start with Windows on, the rest off.
-- 4, 6 and 7 have titles in getIXLANOSetting but no toggle in the settings page, so they are not listed.
INSERT INTO IXLANOSettings (ID, Settings_Name, Setting_Value, IsActive) VALUES
  (1, 'Start with Windows', 1, 1), (2, 'Start minimized', 0, 1), (3, 'Close in tray', 0, 1),
  (4, 'Auto detect current game', 0, 0), (5, 'Agree to data collection', 0, 1),
  (6, 'Reset to install default', 0, 0), (7, 'Relaunch walkthrough', 0, 0), (8, 'Aerodynamic alert', 0, 1);

INSERT INTO RollbackVersions (version, versionurl) VALUES ('1.0.0', 'http://127.0.0.1:5080/dl/IXLANO_Setup.zip');

-- Games (Common.GameList but 50 and 51, the truck simulators, which have no effects; plus 53,
-- the sound card, which GameViewModel.connectGame connects).
-- An address and port only where the game's connection takes one; Config_Required where
-- InitializeGames.configureGameById has a configure job.
INSERT INTO Game (Game_Id, Map_id, Game_Name, Game_Ip, Game_Port, Config_Required) VALUES
  (1, 1, 'Assetto Corsa', '', 0, 0),
  (2, 2, 'Assetto Corsa Competizione', '', 0, 0),
  (3, 3, 'iRacing', '', 0, 0),
  (4, 4, 'DiRT Rally 2.0', '127.0.0.1', 20777, 1),
  (6, 6, 'F1 2021', '127.0.0.1', 20777, 0),
  (7, 7, 'Forza Motorsport', '127.0.0.1', 5300, 0),
  (8, 8, 'Forza Horizon 5', '127.0.0.1', 5300, 0),
  (9, 9, 'Automobilista 2', '127.0.0.1', 5606, 0),
  (10, 10, 'X-Plane 11', '127.0.0.1', 49000, 0),
  (11, 11, 'Microsoft Flight Simulator', '', 0, 0),
  (46, 46, 'Project CARS 2', '127.0.0.1', 5606, 0),
  (47, 47, 'Project CARS 3', '127.0.0.1', 5606, 0),
  (48, 48, 'F1 2020', '127.0.0.1', 20777, 0),
  (49, 49, 'KartKraft', '127.0.0.1', 5000, 0),
  (53, 53, 'Sound Card', '', 0, 0),
  (54, 54, 'F1 22', '127.0.0.1', 20777, 0),
  (56, 56, 'rFactor 2', '', 0, 0),
  (59, 59, 'DCS World', '', 0, 1),
  (60, 60, 'F1 23', '127.0.0.1', 20777, 0),
  (61, 61, 'X-Plane 12', '127.0.0.1', 49000, 0),
  (62, 62, 'EA SPORTS WRC', '127.0.0.1', 20777, 1),
  (63, 63, 'F1 24', '127.0.0.1', 20777, 0),
  (64, 64, 'War Thunder', '', 0, 0),
  (65, 65, 'IL-2 Sturmovik: Battle of Stalingrad', '127.0.0.1', 4321, 1),
  (66, 66, 'Microsoft Flight Simulator 2024', '', 0, 0),
  (67, 67, 'Assetto Corsa EVO', '', 0, 0),
  (68, 68, 'RaceRoom Racing Experience', '', 0, 0),
  (69, 69, 'Counter-Strike 2', '', 0, 1),
  (70, 70, 'Grand Theft Auto V', '', 0, 1),
  (71, 71, 'F1 25', '127.0.0.1', 20777, 0),
  (72, 72, 'Le Mans Ultimate', '', 0, 1),
  (73, 73, 'Minecraft', '127.0.0.1', 5500, 1),
  (74, 74, 'BeamNG.drive', '127.0.0.1', 4444, 1),
  (75, 75, 'Assetto Corsa Rally', '', 0, 0);

-- Effects (Common.Effects).
INSERT INTO GameMasterSetting (GMS_ID, Setting_Name) VALUES
  (1, 'Speed'), (2, 'Brake'), (3, 'Gear Shift'), (4, 'RPM Alert'), (5, 'Road Rumble'), (6, 'RPMS'),
  (7, 'Acceleration G Force'), (8, 'Suspension'), (9, 'Traction Loss'), (10, 'Wheel Slip'),
  (11, 'Traction Control'), (12, 'ABS Active'), (13, 'Missed Gear'), (14, 'G Force'), (15, 'Ground Effects'),
  (16, 'Damage'), (17, 'Engine'), (18, 'Flaps'), (19, 'Speed Air Brake'), (20, 'Landing Gear'), (21, 'Stall'),
  (22, 'Static Wind'), (23, 'Incident'), (24, 'Wheel Lock'), (25, 'Sound'), (26, 'Gun Fire'), (27, 'Ejection'),
  (28, 'Healing Gunner'), (29, 'Healing Driver'), (30, 'Crew Member Dead'), (31, 'Driver Dead'),
  (32, 'Gunner Dead'), (33, 'After Burner'), (34, 'Collisions'), (35, 'Bombs'), (36, 'Rockets'),
  (37, 'Weapon Change'), (38, 'Reload'), (39, 'Weapon Fire'), (40, 'Receive Damage'), (41, 'Flashed'),
  (42, 'Smoked'), (43, 'Burning'), (44, 'Blow Horn'), (45, 'Wanted'), (46, 'Movement'), (47, 'Dead'),
  (48, 'Jump'), (49, 'Climb'), (50, 'Fall'), (51, 'Sneak'), (52, 'Swim'), (53, 'Underwater'),
  (54, 'Car Roof State'), (55, 'Sprint'), (56, 'Healing'), (57, 'Hand Swing'), (58, 'Blocking'),
  (59, 'Water'), (60, 'Using Item'), (61, 'Attack'), (62, 'Drop Item'), (63, 'Horizontal Collision'),
  (64, 'Vertical Collision'), (65, 'Entity Collision'), (66, 'Lava');
UPDATE GameMasterSetting SET description = REPLACE(Setting_Name, ' ', '') || 'Description';

-- Sub-types, where GameViewModel picks one from the game's data (War Thunder: army; IL-2: aircraft name).
INSERT INTO game_subtype (id, Game_Id, sub_type_name) VALUES
  (1, 64, 'Tank'), (2, 64, 'Aircraft'), (3, 65, 'Aircraft'), (4, 65, 'Tank');

-- The controls of each kind of effect, with the motors each one drives (columns as above).
CREATE TEMP TABLE layout (kind TEXT, Effect_Mode INTEGER, pos INTEGER, ControlName TEXT,
  m1 INTEGER, m2 INTEGER, m3 INTEGER, m4 INTEGER, m5 INTEGER, m6 INTEGER, m7 INTEGER, m8 INTEGER);
INSERT INTO layout VALUES
  ('ALL', 0, 0, 'ALL', 1, 1, 1, 1, 1, 1, 1, 1),
  ('SOUND', 0, 0, 'SOUND', 1, 1, 1, 1, 1, 1, 1, 1),
  ('CORNERS', 0, 0, 'FRONT LEFT', 0, 1, 0, 0, 0, 0, 0, 0),
  ('CORNERS', 0, 1, 'FRONT RIGHT', 1, 0, 0, 0, 0, 0, 0, 0),
  ('CORNERS', 0, 2, 'REAR LEFT', 0, 0, 1, 0, 0, 0, 0, 0),
  ('CORNERS', 0, 3, 'REAR RIGHT', 0, 0, 0, 1, 0, 0, 0, 0),
  ('FRONT REAR', 0, 0, 'FRONT', 1, 1, 0, 0, 0, 0, 0, 0),
  ('FRONT REAR', 0, 1, 'REAR', 0, 0, 1, 1, 0, 0, 0, 0),
  ('ENGINES', 0, 0, 'FRONT LEFT', 0, 1, 0, 0, 0, 0, 0, 0),
  ('ENGINES', 0, 1, 'FRONT RIGHT', 1, 0, 0, 0, 0, 0, 0, 0),
  ('ENGINES', 0, 2, 'REAR LEFT', 0, 0, 1, 0, 0, 0, 0, 0),
  ('ENGINES', 0, 3, 'REAR RIGHT', 0, 0, 0, 1, 0, 0, 0, 0),
  ('ENGINES', 1, 0, 'LEFT', 0, 1, 1, 0, 0, 0, 0, 0),
  ('ENGINES', 1, 1, 'RIGHT', 1, 0, 0, 1, 0, 0, 0, 0),
  ('ENGINES', 3, 0, 'ALL', 1, 1, 1, 1, 1, 1, 1, 1);

-- The effects each game's GameControlEffects handler looks up, and their kind of controls.
CREATE TEMP TABLE game_effect (Map_id INTEGER, GMSID INTEGER, kind TEXT, Effect_Mode INTEGER NOT NULL DEFAULT 0);
-- Cars: speed, brake, gear shift, RPM alert, RPMS, acceleration, and suspension per corner.
INSERT INTO game_effect (Map_id, GMSID, kind)
  SELECT g.Map_id, e.column1, e.column2 FROM Game g,
    (VALUES (1, 'ALL'), (2, 'ALL'), (3, 'ALL'), (4, 'ALL'), (6, 'ALL'), (7, 'ALL'), (8, 'CORNERS')) e
  WHERE g.Map_id IN (1, 2, 3, 4, 6, 7, 8, 9, 46, 47, 48, 54, 56, 60, 62, 63, 67, 68, 71, 72, 74, 75);
-- Road rumble per corner: all those cars but DiRT Rally 2.0 and WRC.
INSERT INTO game_effect (Map_id, GMSID, kind)
  SELECT Map_id, 5, 'CORNERS' FROM Game
  WHERE Map_id IN (1, 2, 3, 6, 7, 8, 9, 46, 47, 48, 54, 56, 60, 63, 67, 68, 71, 72, 74, 75);
INSERT INTO game_effect (Map_id, GMSID, kind)
  -- ACC, AC, AC EVO, AC Rally: traction loss, wheel slip per corner, traction control, ABS
  SELECT g.column1, e.column1, e.column2 FROM (VALUES (1), (2), (67), (75)) g,
    (VALUES (9, 'ALL'), (10, 'CORNERS'), (11, 'ALL'), (12, 'ALL')) e
  UNION ALL VALUES
  -- iRacing
  (3, 13, 'ALL'), (3, 22, 'ALL'), (3, 23, 'ALL'), (3, 12, 'ALL'),
  (3, 9, 'CORNERS'), (3, 24, 'CORNERS'), (3, 10, 'CORNERS'),
  -- RaceRoom
  (68, 9, 'CORNERS'), (68, 24, 'CORNERS'),
  -- KartKraft
  (49, 13, 'ALL'), (49, 3, 'ALL'), (49, 2, 'ALL'), (49, 1, 'ALL'), (49, 4, 'ALL'), (49, 6, 'ALL'), (49, 7, 'ALL'),
  -- Sound card
  (53, 25, 'SOUND'),
  -- DCS World
  (59, 20, 'ALL'), (59, 18, 'ALL'), (59, 19, 'ALL'), (59, 26, 'ALL'), (59, 27, 'ALL'), (59, 21, 'ALL'),
  (59, 14, 'FRONT REAR'), (59, 16, 'ALL'),
  -- Counter-Strike 2
  (69, 37, 'ALL'), (69, 38, 'ALL'), (69, 39, 'ALL'), (69, 40, 'ALL'), (69, 41, 'ALL'), (69, 42, 'ALL'), (69, 43, 'ALL'),
  -- GTA V, on foot and in a vehicle
  (70, 44, 'ALL'), (70, 39, 'ALL'), (70, 40, 'ALL'), (70, 45, 'ALL'), (70, 46, 'ALL'), (70, 47, 'ALL'),
  (70, 38, 'ALL'), (70, 48, 'ALL'), (70, 49, 'ALL'), (70, 50, 'ALL'), (70, 51, 'ALL'), (70, 52, 'ALL'),
  (70, 53, 'ALL'), (70, 1, 'ALL'), (70, 2, 'ALL'), (70, 3, 'ALL'), (70, 6, 'ALL'), (70, 54, 'ALL'), (70, 10, 'ALL'),
  -- Minecraft
  (73, 46, 'ALL'), (73, 55, 'ALL'), (73, 40, 'ALL'), (73, 56, 'ALL'), (73, 47, 'ALL'), (73, 57, 'ALL'),
  (73, 51, 'ALL'), (73, 58, 'ALL'), (73, 50, 'ALL'), (73, 59, 'ALL'), (73, 60, 'ALL'), (73, 61, 'ALL'),
  (73, 62, 'ALL'), (73, 48, 'ALL'), (73, 63, 'ALL'), (73, 64, 'ALL'), (73, 65, 'ALL'), (73, 66, 'ALL'),
  -- War Thunder (both sub-types; the page greys out what the vehicle lacks)
  (64, 1, 'ALL'), (64, 19, 'ALL'), (64, 26, 'ALL'), (64, 3, 'ALL'), (64, 6, 'ALL'), (64, 28, 'ALL'),
  (64, 29, 'ALL'), (64, 30, 'ALL'), (64, 31, 'ALL'), (64, 32, 'ALL'), (64, 18, 'ALL'), (64, 20, 'ALL'),
  (64, 33, 'ALL'), (64, 21, 'ALL'), (64, 14, 'ALL'),
  -- IL-2 Sturmovik (both sub-types)
  (65, 7, 'ALL'), (65, 20, 'ALL'), (65, 21, 'ALL'), (65, 14, 'ALL'), (65, 18, 'ALL'), (65, 19, 'ALL'),
  (65, 6, 'ALL'), (65, 16, 'ALL'), (65, 34, 'ALL'), (65, 26, 'ALL'), (65, 35, 'ALL'), (65, 36, 'ALL');
-- MSFS 2020 / 2024: the engine effect starts in mode 1 (two engines), as for an unknown engine count.
INSERT INTO game_effect (Map_id, GMSID, kind, Effect_Mode)
  SELECT g.column1, e.column1, e.column2, e.column3 FROM (VALUES (11), (66)) g,
    (VALUES (17, 'ENGINES', 1), (20, 'ALL', 0), (18, 'ALL', 0), (14, 'FRONT REAR', 0), (19, 'ALL', 0),
            (21, 'ALL', 0), (8, 'ALL', 0)) e;
-- X-Plane 11 / 12: the engine effect starts in mode 0 (four engines), as for an unknown engine count.
INSERT INTO game_effect (Map_id, GMSID, kind, Effect_Mode)
  SELECT g.column1, e.column1, e.column2, e.column3 FROM (VALUES (10), (61)) g,
    (VALUES (21, 'ALL', 0), (14, 'FRONT REAR', 0), (15, 'ALL', 0), (16, 'ALL', 0), (17, 'ENGINES', 0),
            (18, 'ALL', 0), (19, 'ALL', 0), (20, 'ALL', 0)) e;

-- One setting per game, sub-type (0 when the game has none) and effect: on, at full strength.
INSERT INTO Game_Settings (Game_Setting_Id, Game_Id, GMSID, Setting_Name, sub_type_id, Effect_Mode)
  SELECT ge.Map_id * 1000 + IFNULL(st.id, 0) * 100 + ge.GMSID, g.Game_Id, ge.GMSID, m.Setting_Name,
         IFNULL(st.id, 0), ge.Effect_Mode
  FROM game_effect ge
  JOIN Game g ON g.Map_id = ge.Map_id
  JOIN GameMasterSetting m ON m.GMS_ID = ge.GMSID
  LEFT JOIN game_subtype st ON st.Game_Id = g.Game_Id;

-- Its controls, for every effect mode of its kind.
INSERT INTO Game_Setting_Details (Game_SD_Id, Game_Id, Game_Setting_Id, ControlName, IsFirstMotorOn,
  IsSecondMotorOn, IsThirdMotorOn, IsFourthMotorOn, IsFifthMotorOn, IsSixethMotorOn, IsSeventhMotorOn,
  IsEightMotorOn, Effect_Mode)
  SELECT gs.Game_Setting_Id * 100 + l.Effect_Mode * 10 + l.pos, gs.Game_Id, gs.Game_Setting_Id, l.ControlName,
         l.m1, l.m2, l.m3, l.m4, l.m5, l.m6, l.m7, l.m8, l.Effect_Mode
  FROM Game_Settings gs
  JOIN game_effect ge ON ge.Map_id = gs.Game_Id AND ge.GMSID = gs.GMSID
  JOIN layout l ON l.kind = ge.kind;

DROP TABLE game_effect;
DROP TABLE layout;
