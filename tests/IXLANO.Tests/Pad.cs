using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BRIVODOR.Properties;
using IXLANO.Api;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games;
using JalreRex;
using Microsoft.Data.Sqlite;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// GameControlEffects on a database of its own with one game's settings rows, every effect off
    /// but the given ones, and what it queues on the pad (JalreRex_Class's static effects queue,
    /// which nothing plays while no pad is open): (motor, duration, amplitude) per vibration.
    /// Shared by the tests that follow a game's telemetry into the effects.
    /// </summary>
    internal sealed class Pad : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "ixlano-pad-" + Guid.NewGuid().ToString("N"), "IXLANO");
        private readonly string savedPath = Constant.ApplicationDatabasePath;

        public readonly GameControlEffects Effects = new GameControlEffects();

        public Pad(GameList game, params Effects[] on) : this(game, 0, on)
        {
        }

        /// <summary>The rows of one vehicle sub-type (game_subtype id) of a game that has them.</summary>
        public Pad(GameList game, int subType, params Effects[] on)
        {
            Constant.ApplicationDatabasePath = folder;
            Log.setLogFile(Path.Combine(folder, Log.folderName));
            var dataBase = new Database.Database();
            dataBase.createDatabase();
            Settings.Default.currentGameId = (int)game;
            dataBase.getSingleGameSettings((int)game, subType);
            foreach (int id in Database.Database.gameSettingDetails.Select(x => x.Game_Setting_Id).Distinct().ToList())
            {
                if (!on.Contains((Effects)id))
                {
                    Assert.True(dataBase.updateSingleGameSettings(id, false, (int)game, subType));
                }
            }
            played(0);
        }

        /// <summary>
        /// At slider 100 and master 100 sendDataToMotors' base amplitude is (int)(2.55 * 100), which is
        /// 254 in double arithmetic; levels it scales (scaleByIntensity) then play 254 * level / 255.
        /// </summary>
        public static uint full(uint level) => 254 * level / 255;

        public List<(int motor, uint duration, uint amplitude)> played(int count)
        {
            var queue = (IList)typeof(JalreRex_Class).GetField("effects", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var result = new List<(int, uint, uint)>();
            for (int i = 0; i < 300 && (i == 0 || result.Count < count); i++)
            {
                if (i > 0)
                {
                    Thread.Sleep(10);
                }
                lock (queue)
                {
                    foreach (object effect in queue)
                    {
                        foreach (object vibration in (IList)effect.GetType().GetField("vibrations").GetValue(effect))
                        {
                            Type type = vibration.GetType();
                            uint zones = (uint)type.GetField("zones").GetValue(vibration);
                            result.Add(((int)Math.Log(zones, 2), ((List<uint>)type.GetField("durations").GetValue(vibration))[0], ((List<uint>)type.GetField("amplitudes").GetValue(vibration))[0]));
                        }
                    }
                    queue.Clear();
                }
            }
            return result;
        }

        public void Dispose()
        {
            Constant.ApplicationDatabasePath = savedPath;
            Log.setLogFile("");
            Database.Database.gameSettingDetails = new List<Models.GameControl.GameSettingDetailsModel>();
            // The state the F1 handlers keep between packets.
            GameControlEffects.maxRpm = 0;
            GameControlEffects.speedF1 = GameControlEffects.throttle = 0;
            GameControlEffects.suspensionFl = GameControlEffects.suspensionFr = GameControlEffects.suspensionRl = GameControlEffects.suspensionRr = 0;
            played(0);
            SqliteConnection.ClearAllPools();
            Directory.Delete(Path.GetDirectoryName(folder), true);
        }
    }
}
