/*
 * Listens on one UDP port and sorts IL-2 datagrams by the uint read from their first four bytes. A
 * motion packet yields a MotionData holding only accZ. A telemetry packet is read as an indicator
 * list, which becomes one StateData, followed by an optional event list, which becomes one object
 * per known event type. Datagrams with any other id are ignored, and parse errors are logged,
 * dropping the rest of that datagram.
 */
using IXLANO.Api;
using IXLANO.Games.IL_2_Sturmovik.Events;
using IXLANO.Games.IL_2_Sturmovik.Motion;
using IXLANO.Games.IL_2_Sturmovik.State;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace IXLANO.Games.IL_2_Sturmovik
{
    /// <summary>
    /// Receives the datagrams of IL-2's motion device and telemetry device (both set to the same
    /// port in startup.cfg by InitializeGames.initializeIl2Staurmovik) and raises them as
    /// MotionData, StateData and one object per event.
    /// </summary>
    public class IL2Connection : IDisposable
    {
        /// <summary>
        /// Compared with the first four bytes of each datagram, which BinaryReader reads as a
        /// little-endian uint.
        /// </summary>
        private const uint motionPacketId = 0x494C0100;

        private const uint telemetryPacketId = 0x54000101;

        UdpGameConnection _connection;

        public event Action<MotionData> MotionDataReceived;

        public event Action<StateData> StateDataReceived;

        /// <summary>
        /// Raises instances of the classes in the Events namespace, so subscribers tell events
        /// apart by their runtime type.
        /// </summary>
        public event Action<object> EventDataReceived;

        /// <summary>
        /// Vehicle names as the game reports them, with the sub-type each belongs to: 0 aircraft,
        /// 1 tank. GameViewModel compares them with spaces removed.
        /// </summary>
        public static IDictionary<string, int> vehiclesNameIl2 = new Dictionary<string, int>
        {
            { "A-20B", 0 }, { "B-25D", 0 }, { "B-26B-55", 0 }, { "Bf 109 E-7", 0 }, { "Bf 109 F-2", 0 },
            { "Bf 109 F-4", 0 }, { "Bf 109 G-2", 0 }, { "Bf 109 G-4", 0 }, { "Bf 109 G-6", 0 },
            { "Bf 109 G-6 Late", 0 }, { "Bf 109 G-6AS", 0 }, { "Bf 109 G-14", 0 }, { "Bf 109 K-4", 0 },
            { "Bf 110 E-2", 0 }, { "Bf 110 G-2", 0 }, { "C-47A", 0 }, { "Fw 190 A-3", 0 }, { "Fw 190 A-5", 0 },
            { "Fw 190 A-6", 0 }, { "Fw 190 A-8", 0 }, { "Fw 190 D-9", 0 }, { "He 111 H-6", 0 },
            { "He 111 H-16", 0 }, { "Hs 129 B-2", 0 }, { "Hurricane Mk.II", 0 }, { "I-16 type 24", 0 },
            { "Il-2 mod.1941", 0 }, { "Il-2 mod.1942", 0 }, { "Il-2 mod.1943", 0 }, { "Ju 52/3m g4e", 0 },
            { "Ju 87 D-3", 0 }, { "Ju 88 A-4", 0 }, { "Ju 88 C-6", 0 }, { "La-5 ser.8", 0 },
            { "La-5FN ser.2", 0 }, { "LaGG-3 ser.29", 0 }, { "MC.202 ser.VIII", 0 }, { "Me 262 A", 0 },
            { "Me 410 A-1", 0 }, { "MiG-3 ser.24", 0 }, { "P-38J-25", 0 }, { "P-39L-1", 0 }, { "P-40E-1", 0 },
            { "P-47D-22", 0 }, { "P-47D-28", 0 }, { "P-51B-5", 0 }, { "P-51D-15", 0 }, { "Pe-2 ser.35", 0 },
            { "Pe-2 ser.87", 0 }, { "Spitfire Mk.Vb", 0 }, { "Spitfire Mk.IXe", 0 }, { "Spitfire Mk.XIV", 0 },
            { "Tempest Mk.V ser.2", 0 }, { "Typhoon Mk.Ib", 0 }, { "U-2VS", 0 }, { "Yak-1 ser.69", 0 },
            { "Yak-1b ser.127", 0 }, { "Yak-7B ser.36", 0 }, { "Yak-9 ser.1", 0 }, { "Yak-9T ser.1", 0 },
            { "Fokker D.VII", 0 }, { "Fokker Dr.I", 0 }, { "Sopwith Camel", 0 }, { "SPAD 13.C1", 0 },
            { "T-34-76 STZ", 1 }, { "T-34-76 UVZ", 1 }, { "KV-1s", 1 }, { "SU-122", 1 }, { "SU-152", 1 },
            { "M4A2", 1 }, { "T-70", 1 }, { "Churchill Mk.III", 1 }, { "M10", 1 }, { "Pz.Kpfw. III Ausf.L", 1 },
            { "Pz.Kpfw. III Ausf.M", 1 }, { "Pz.Kpfw. IV Ausf.G", 1 }, { "Pz.Kpfw. V Ausf.D", 1 },
            { "Pz.Kpfw. VI Ausf.H1", 1 }, { "StuG III Ausf.F", 1 }, { "Elefant", 1 }, { "Marder III Ausf.H", 1 },
            { "Sd.Kfz.10/4", 1 }, { "GAZ-MM 72-K", 1 }
        };

        public IL2Connection(int port)
        {
            // Only a port is given here, unlike ClsForza, which also passes an IP.
            _connection = new UdpGameConnection(port);
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        /// <summary>
        /// Closing the socket is left to DisconnectUDP, because Dispose(bool) has an empty body.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {

        }

        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                // Reading past the end of the datagram throws EndOfStreamException, which the
                // catch below logs, so a truncated packet is dropped.
                using (BinaryReader reader = new BinaryReader(new MemoryStream(e.gameData)))
                {
                    uint packetId = reader.ReadUInt32();
                    if (packetId == motionPacketId)
                    {
                        // Tick, then yaw, pitch, roll, spin X/Y/Z and acceleration X/Y: accZ is the
                        // ninth float.
                        reader.BaseStream.Position = 8 + 8 * 4;
                        // Position 8 + 8 * 4 = 40, so accZ is taken from bytes 40–43. A motion
                        // packet shorter than 44 bytes throws and is logged.
                        MotionDataReceived?.Invoke(new MotionData { accZ = reader.ReadSingle() });
                    }
                    else if (packetId == telemetryPacketId)
                    {
                        readTelemetry(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("_connection_OnReciveDataFromGame", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Packet size (u16), tick (u32), the indicators (count u8; each: id u16, value count u8,
        /// that many floats), then the events (count u8; each: type u16, size u8, size bytes).
        /// </summary>
        private void readTelemetry(BinaryReader reader)
        {
            // Both values are unused, but they have to be read to move the stream past them to the
            // indicator count.
            reader.ReadUInt16();
            reader.ReadUInt32();

            // The StateData starts with zeroed fields, so any indicator missing from the packet
            // stays 0.
            StateData state = new StateData { indicatorCount = reader.ReadByte() };
            for (int indicator = 0; indicator < state.indicatorCount; indicator++)
            {
                ushort id = reader.ReadUInt16();
                // Every value is read, even for ids the switch ignores, so that the next indicator
                // id starts at the right byte.
                float[] values = new float[reader.ReadByte()];
                for (int i = 0; i < values.Length; i++)
                {
                    values[i] = reader.ReadSingle();
                }

                switch (id)
                {
                    case 0:
                        // EngineCount keeps the reported count, while only the first four RPMs
                        // fit. Example: six engines give EngineCount 6, and RPM holds engines one
                        // to four.
                        state.EngineCount = values.Length;
                        Array.Copy(values, state.RPM, Math.Min(values.Length, state.RPM.Length));
                        break;
                    case 4:
                        state.LandingGearCount = values.Length;
                        Array.Copy(values, state.LandingGearPosition, Math.Min(values.Length, state.LandingGearPosition.Length));
                        break;
                    case 8:
                        // Converts m/s² to g. Example: 19.62 / 9.81 = 2.0. An indicator 8 with
                        // fewer than two values throws IndexOutOfRangeException, and the packet is
                        // dropped.
                        state.Gforce = values[1] / 9.81f;
                        break;
                    case 9:
                        state.StallBuffetAmplitude = values[1];
                        break;
                    case 10:
                        state.AboveGroundLevelMetres = values[0];
                        break;
                    case 11:
                        state.FlapsPosition = values[0];
                        break;
                    case 12:
                        state.AirBrakePosition = values[0];
                        break;
                }
            }
            // StateData is raised before the events are read, so it still reaches subscribers if
            // the event section later fails.
            StateDataReceived?.Invoke(state);

            // Handles a telemetry packet that ends right after its indicators, with no event
            // section.
            if (reader.BaseStream.Position >= reader.BaseStream.Length)
            {
                return;
            }
            byte eventCount = reader.ReadByte();
            for (int index = 0; index < eventCount; index++)
            {
                ushort type = reader.ReadUInt16();
                // The size byte is read first and the payload after it, so the payload is consumed
                // whether or not the type is known.
                byte[] payload = reader.ReadBytes(reader.ReadByte());
                object gameEvent = null;
                switch (type)
                {
                    // The name is payload[0] ASCII characters starting at payload[1], with
                    // trailing NULs trimmed. Example: payload {5,'U','-','2','V','S'} gives
                    // "U-2VS".
                    case 0:
                        // A length byte, then the name in ASCII.
                        gameEvent = new AircraftNameEvent { name = Encoding.ASCII.GetString(payload, 1, payload[0]).TrimEnd('\0') };
                        break;
                    case 4:
                        gameEvent = new BombReleaseEvent();
                        break;
                    case 5:
                        gameEvent = new RocketLaunchEvent();
                        break;
                    case 6:
                        gameEvent = new CollisionEvent();
                        break;
                    case 7:
                        gameEvent = new HitEvent();
                        break;
                    case 8:
                        gameEvent = new DamageEvent();
                        break;
                    case 9:
                        gameEvent = new GunFiredEvent();
                        break;
                }
                // Types outside 0 and 4–9 leave gameEvent null and raise nothing.
                if (gameEvent != null)
                {
                    EventDataReceived?.Invoke(gameEvent);
                }
            }
        }

        /// <summary>
        /// Closes the socket; this instance cannot listen again.
        /// </summary>
        public void DisconnectUDP()
        {
            try
            {
                // The handler is unhooked first so the connection stops calling into this
                // instance.
                _connection.OnReciveDataFromGame -= _connection_OnReciveDataFromGame;
                _connection.DisconnectUDP();
                // A second call finds _connection null, throws NullReferenceException, and the
                // exception is logged.
                _connection = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
