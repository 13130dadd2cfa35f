/*
 * Drives Counter-Strike 2 and GTA V telemetry end to end into a Pad's effects, and runs the jobs
 * that prepare each game's folder. cs2State builds game-state JSON that is POSTed to
 * CounterStrike2Connector on a free loopback port. GTA V blocks are written by a
 * GTAVTelemetryClient and picked up by GtaVConnection. pulses reduces the pad's queue to distinct
 * (duration, amplitude) pairs so the asserts don't depend on motor or order. InstalledGame
 * registers a temp folder under the uninstall key so configureGameById can find the install.
 */
using BRIVODOR.Properties;
using GTA;
using GTA.Math;
using GTAVTelemetryPlugin;
using IXLANO.Common;
using IXLANO.Constants;
using IXLANO.Games.CounterStrike2;
using IXLANO.Games.CounterStrike2.Events;
using IXLANO.Games.CounterStrike2.Nodes;
using IXLANO.Games.GTAV;
using Microsoft.Win32;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace IXLANO.Tests
{
    /// <summary>
    /// Counter-Strike 2 (game-state POSTs to the connector on 127.0.0.1) and GTA V (the plug-in's
    /// blocks read from the named maps in this process), and their configure jobs against game
    /// folders made for the test and registered in Mono's file-backed registry.
    /// </summary>
    public class OtherGamesTests
    {
        static bool waitFor(Func<bool> condition)
        {
            // Polls up to 300 times at 10 ms, about three seconds, then returns the condition's
            // last value, so a caller can assert on it or ignore a timeout.
            for (int i = 0; i < 300 && !condition(); i++) Thread.Sleep(10);
            return condition();
        }

        /// <summary>The distinct (duration, amplitude) pulses, whatever the motors.</summary>
        static (uint, uint)[] pulses(List<(int motor, uint duration, uint amplitude)> queued)
        {
            // The motor is dropped before Distinct, so the same pulse on several motors counts
            // once.
            return queued.Select(p => (p.duration, p.amplitude)).Distinct().OrderBy(p => p).ToArray();
        }

        static int freePort()
        {
            // Port 0 makes the OS pick a free port, which is read back before the listener stops.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>
        /// A game folder in the temp folder, registered under the uninstall key with the display
        /// name the configure job looks for; the topmost key that did not exist is removed again.
        /// </summary>
        sealed class InstalledGame : IDisposable
        {
            /// <summary>
            /// The GUID keeps each game folder unique.
            /// </summary>
            public readonly string path = Path.Combine(Path.GetTempPath(), "ixlano-game-" + Guid.NewGuid().ToString("N"));
            readonly string created;

            public InstalledGame(string displayName)
            {
                Directory.CreateDirectory(path);
                // A unique subkey name, so test entries never overwrite real installs.
                string entry = Constant.uninstallKey + @"\IXLANO.Tests." + Guid.NewGuid().ToString("N");
                created = entry;
                // Walks up from the entry's parent while the key is missing, so created ends as
                // the topmost key CreateSubKey will add. If only the uninstall key's parent
                // exists, created becomes the uninstall key itself; if the parent already exists,
                // created stays the entry.
                for (string parent = entry.Substring(0, entry.LastIndexOf('\\')); parent.Length > 0 && Registry.LocalMachine.OpenSubKey(parent) == null; parent = parent.Contains("\\") ? parent.Substring(0, parent.LastIndexOf('\\')) : "") created = parent;
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(entry))
                {
                    key.SetValue("DisplayName", displayName);
                    key.SetValue("InstallLocation", path);
                }
            }

            public void Dispose()
            {
                // Deleting that topmost key removes every key the constructor added and none that
                // existed before.
                Registry.LocalMachine.DeleteSubKeyTree(created);
                Directory.Delete(path, true);
            }
        }

        static string cs2State(int health, int armor, int flashed, int burning, string weaponState, int clip, string roundPhase, string winTeam = null, string roundWins = "")
        {
            // win_team is left out when winTeam is null. previously always records the round phase
            // as live, which RoundPhaseChangedEventArgs reports as PreviousPhase.
            return "{\"provider\":{\"name\":\"Counter-Strike: Global Offensive\",\"appid\":730},"
                + "\"map\":{\"name\":\"de_dust2\",\"phase\":\"live\",\"team_ct\":{\"score\":1},\"team_t\":{\"score\":0},\"round_wins\":{" + roundWins + "}},"
                + "\"round\":{\"phase\":\"" + roundPhase + "\"" + (winTeam == null ? "" : ",\"win_team\":\"" + winTeam + "\"") + "},"
                + "\"player\":{\"name\":\"test\",\"state\":{\"health\":" + health + ",\"armor\":" + armor + ",\"helmet\":true,\"flashed\":" + flashed + ",\"smoked\":0,\"burning\":" + burning + "},"
                + "\"weapons\":{\"weapon_0\":{\"name\":\"weapon_knife\",\"type\":\"Knife\",\"state\":\"holstered\"},"
                + "\"weapon_1\":{\"name\":\"weapon_mp9\",\"type\":\"Submachine Gun\",\"ammo_clip\":" + clip + ",\"ammo_clip_max\":30,\"state\":\"" + weaponState + "\"}}},"
                + "\"previously\":{\"round\":{\"phase\":\"live\"}}}";
        }

        [Fact]
        public void CounterStrike2PostsReachTheEffects()
        {
            using (var pad = new Pad(GameList.COUNTER_STRIKE_2, Effects.WEAPON_FIRE, Effects.RECEIVE_DAMAGE, Effects.FLASHED, Effects.BURNING))
            {
                int savedPort = CounterStrike2Connector.port;
                // The connector listens on the static port, which the finally below restores.
                CounterStrike2Connector.port = freePort();
                var connector = new CounterStrike2Connector();
                var states = new ConcurrentQueue<GameState>();
                connector.connect();
                // As the game page joins them.
                connector.receiveCs2Data += pad.Effects.telemetryCounterStrike2;
                connector.receiveCs2Data += states.Enqueue;
                try
                {
                    string[] posts =
                    {
                        cs2State(100, 100, 0, 0, "active", 30, "live"),
                        // Two shots: 60 ms at the SMG's weight, 160.
                        cs2State(100, 100, 0, 0, "active", 28, "live"),
                        // 40 of health and armor lost: 255 * 40 / 100 * 2 = 204; flashed: 255.
                        cs2State(70, 90, 255, 0, "reloading", 28, "live"),
                        // 30 lost: 153; burning: 120.
                        cs2State(40, 90, 0, 120, "active", 30, "live"),
                        cs2State(40, 90, 0, 0, "holstered", 30, "over", "CT", "\"2\":\"t_win_bomb\",\"1\":\"ct_win_elimination\""),
                    };
                    using (var client = new WebClient())
                    {
                        foreach (string post in posts)
                        {
                            // UploadString is synchronous, so the posts arrive one after another
                            // in this order.
                            client.UploadString("http://127.0.0.1:" + CounterStrike2Connector.port + "/", "POST", post);
                        }
                    }
                    Assert.True(waitFor(() => states.Count == posts.Length));

                    // The first post only sets the baseline and adds no pulse; the other
                    // amplitudes are those worked out beside the posts.
                    Assert.Equal(new[] { (60u, Pad.full(120)), (60u, Pad.full(153)), (60u, Pad.full(160)), (60u, Pad.full(204)), (60u, Pad.full(255)) }, pulses(pad.played(0)));

                    GameState roundOver = states.Last();
                    // In the last post the MP9 is holstered, so no weapon is active, with an
                    // Undefined type and a clip of -1.
                    Assert.Equal(WeaponType.Undefined, roundOver.Player.Weapons.ActiveWeapon.Type);
                    Assert.Equal(-1, roundOver.Player.Weapons.ActiveWeapon.AmmoClip);
                    Assert.Equal(RoundPhase.Over, roundOver.Round.Phase);
                    var roundEnd = new RoundEndEventArgs(roundOver);
                    Assert.Equal(RoundWinTeam.CT, roundEnd.Winner);
                    // Winner comes from round.win_team, while Reason matches the "2" entry of
                    // round_wins, not the "1" one.
                    Assert.Equal(RoundWinReason.TWinBomb, roundEnd.Reason);
                    Assert.Equal(RoundPhase.Live, new RoundPhaseChangedEventArgs(roundOver).PreviousPhase);
                }
                finally
                {
                    connector.disConnect();
                    CounterStrike2Connector.port = savedPort;
                }
            }
        }

        [Fact]
        public void GtaVPluginBlocksReachTheEffects()
        {
            using (var pad = new Pad(GameList.GTA_5, Effects.WEAPON_FIRE, Effects.WANTED, Effects.SPEED, Effects.RPMS, Effects.GEAR_SHIFT))
            {
                // Connected before the plug-in has written anything, so it first reads zeroed
                // blocks.
                var connection = new GtaVConnection();
                connection.connect();
                // As the game page joins them.
                connection.receiveGTAVData += data =>
                {
                    if (data is GTAVPlayerData)
                    {
                        pad.Effects.telemetryGTA5Player((GTAVPlayerData)data);
                    }
                    else if (data is GTAVVehicleData)
                    {
                        pad.Effects.telemetryGTA5Vehicle((GTAVVehicleData)data);
                    }
                };
                GTAVTelemetryClient plugin = new GTAVTelemetryClient();
                try
                {
                    // Until the plug-in writes, the blocks are zeros and nothing is raised.
                    Thread.Sleep(100);
                    Assert.Empty(pad.played(0));

                    Ped ped = new Ped { Health = 150, Armor = 20, IsAlive = true };
                    ped.CurrentVehicle = new Vehicle { Speed = 25f, CurrentRPM = 0.6f, CurrentGear = 3 };
                    ped.Weapons.Current = new Weapon { Ammo = 60, AmmoInClip = 9 };
                    Game.Player = new Player { Character = ped, WantedLevel = 2 };
                    plugin.DoTick();
                    // On every read: speed 25 * 3.6 = 90, RPM 0.6 * 255 = 153; the first gear seen:
                    // 30 ms at 255; two stars: a burst of 156, then 176 230 ms later.
                    var queued = new List<(int, uint, uint)>();
                    // Each played call's result is appended, because later calls must see only new
                    // pulses.
                    waitFor(() => { queued.AddRange(pad.played(0)); return pulses(queued).Length >= 5; });
                    // Speed and RPM repeat on every read, but Distinct leaves one pair each.
                    Assert.Equal(new[] { (1u, Pad.full(90)), (1u, Pad.full(153)), (1u, Pad.full(156)), (1u, Pad.full(176)), (30u, Pad.full(255)) }, pulses(queued));

                    // Out of the car, one shot: 60 ms at 255; then nothing, the car's effects
                    // waiting for the player to get back in.
                    ped.CurrentVehicle = null;
                    ped.Weapons.Current.AmmoInClip = 8;
                    plugin.DoTick();
                    queued.Clear();
                    Assert.True(waitFor(() => { queued.AddRange(pad.played(0)); return pulses(queued).Contains((60u, Pad.full(255))); }));
                    // Lets any pulses still due from the shot reach the queue, which the next
                    // played call then discards.
                    Thread.Sleep(100);
                    pad.played(0);
                    Thread.Sleep(200);
                    // After the discard, 200 ms with the player on foot must add nothing.
                    Assert.Empty(pad.played(0));
                }
                finally
                {
                    connection.disConnect();
                    plugin.Abort();
                    Game.Player = null;
                }
            }
        }

        [Fact]
        public void GtaVDamagePlaysWithinTheEffectsStrength()
        {
            using (var pad = new Pad(GameList.GTA_5, Effects.RECEIVE_DAMAGE))
            {
                // Called directly without a connection: only the difference between the two
                // readings matters.
                pad.Effects.telemetryGTA5Player(new GTAVPlayerData { Health = 150, Armor = 20 });
                pad.Effects.telemetryGTA5Player(new GTAVPlayerData { Health = 130, Armor = 20 });
                // 20 points lost: 0.2 * 50 * 255, capped at 255.
                Assert.Equal(new[] { (1u, Pad.full(255)) }, pulses(pad.played(8)));
            }
        }

        [Fact]
        public async Task ConfigureCounterStrike2WritesTheConfigNamingTheConnectorPort()
        {
            using (var game = new InstalledGame("Counter-Strike 2"))
            {
                // A CS2 install has game\csgo\cfg; the job adds the older csgo\cfg.
                Directory.CreateDirectory(Path.Combine(game.path, "game", "csgo", "cfg"));
                // The job must succeed when it finds the registered install.
                Assert.True(await new InitializeGames().configureGameById(69));

                // The config file has to be written to both the existing and the added folder.
                foreach (string folder in new[] { Path.Combine(game.path, "csgo", "cfg"), Path.Combine(game.path, "game", "csgo", "cfg") })
                {
                    string cfg = File.ReadAllText(Path.Combine(folder, "gamestate_integration_IXLANO.cfg"));
                    Assert.Equal(Resources.gamestate_integration_IXLANO, cfg);
                    // The uri in the config names the connector's current port on 127.0.0.1.
                    Assert.Equal("http://127.0.0.1:" + CounterStrike2Connector.port, Regex.Match(cfg, "\"uri\"\\s+\"([^\"]*)\"").Groups[1].Value);
                    foreach (string data in new[] { "map", "map_round_wins", "round", "player_state", "player_weapons" })
                    {
                        // Each data section the connector reads must be switched on with "1".
                        Assert.Matches("\"" + data + "\"\\s+\"1\"", cfg);
                    }
                }
            }
        }

        [Fact]
        public async Task ConfigureGta5InstallsThePluginAndKeepsTheHostFiles()
        {
            using (var game = new InstalledGame("Grand Theft Auto V"))
            {
                string plugin = Path.Combine(game.path, "Scripts", "GTAVTelemetryPlugin.dll");
                Directory.CreateDirectory(Path.GetDirectoryName(plugin));
                // A stale plug-in and a player's args.txt already exist, to check what the job
                // replaces and what it leaves alone.
                File.WriteAllText(plugin, "old build");
                File.WriteAllText(Path.Combine(game.path, "args.txt"), "-player's own");

                Assert.True(await new InitializeGames().configureGameById(70));

                // The plug-in is the one built from 003, replaced on every run.
                Assert.Equal(File.ReadAllBytes(typeof(GTAVTelemetryClient).Assembly.Location), File.ReadAllBytes(plugin));
                foreach (string file in new[] { "ScriptHookV.dll", "xinput1_4.dll", "dinput8.dll", "ScriptHookVDotNet3.dll", "ScriptHookVDotNet.asi", "ScriptHookVDotNet.ini" })
                {
                    // The file name is the assert message, so a failure names the missing file.
                    Assert.True(File.Exists(Path.Combine(game.path, file)), file);
                }
                // The job must leave the player's own arguments unchanged.
                Assert.Equal("-player's own", File.ReadAllText(Path.Combine(game.path, "args.txt")));
            }
        }
    }
}
