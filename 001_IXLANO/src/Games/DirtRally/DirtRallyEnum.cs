/*
 * Describes the telemetry datagram layout: DirtRallyTelematry gives each field's byte offset,
 * DirtRallGameData holds one float per field under the same name, and ByteArrayManager reads a
 * 4-byte float at an offset. The three are tied together only by names and values, which the
 * connection matches through reflection, so an enum member, its offset and its property must
 * change together.
 */
using System;

namespace IXLANO.Games.DirtRally
{
    /// <summary>
    /// Holds only the nested types; DirtRallyConnection imports it with using static so it can name
    /// them without qualification.
    /// </summary>
    public class DirtRallyEnum
    {
        public DirtRallyEnum()
        {
        }
        /// <summary>
        /// Each value is the offset in bytes of a 4-byte float in the datagram. They run from 0 to
        /// 260 in steps of 4, 66 fields in all, with no gaps between them.
        /// </summary>
        public enum DirtRallyTelematry
        {
            run_time = 0,
            lap_time = 4,
            distance = 8,
            progress = 12,
            pos_x = 16,
            pos_y = 20,
            pos_z = 24,
            speed_ms = 28,
            vel_x = 32,
            vel_y = 36,
            vel_z = 40,
            roll_x = 44,
            roll_y = 48,
            roll_z = 52,
            pitch_x = 56,
            pitch_y = 60,
            pitch_z = 64,
            susp_rl = 68,
            susp_rr = 72,
            susp_fl = 76,
            susp_fr = 80,
            susp_vel_rl = 84,
            susp_vel_rr = 88,
            susp_vel_fl = 92,
            susp_vel_fr = 96,
            wsp_rl = 100,
            wsp_rr = 104,
            wsp_fl = 108,
            wsp_fr = 112,
            throttle = 116,
            steering = 120,
            brakes = 124,
            clutch = 128,
            /// <summary>
            /// Gear is carried as a float like every other field, not as an integer.
            /// </summary>
            gear = 132,
            g_force_lat = 136,
            g_force_lon = 140,
            current_lap = 144,
            rpm = 148,
            sli_pro_support = 152,
            car_pos = 156,
            kers_level = 160,
            kers_max_level = 164,
            drs = 168,
            traction_control = 172,
            anti_lock_brakes = 176,
            fuel_in_tank = 180,
            fuel_capacity = 184,
            in_pit = 188,
            sector = 192,
            sector_1_time = 196,
            sector_2_time = 200,
            brakes_temp_rl = 204,
            brakes_temp_rr = 208,
            brakes_temp_fl = 212,
            brakes_temp_fr = 216,
            tyre_pressure_rl = 220,
            tyre_pressure_rr = 224,
            tyre_pressure_fl = 228,
            tyre_pressure_fr = 232,
            laps_completed = 236,
            total_laps = 240,
            track_length = 244,
            last_lap_time = 248,
            max_rpm = 252,
            idle_rpm = 256,
            /// <summary>
            /// The last field: 260 + 4 = 264, the exact datagram length DirtRallyConnection
            /// accepts, so a member placed past this offset would lie outside every datagram it
            /// decodes.
            /// </summary>
            max_gears = 260
        }

        /// <summary>
        /// Every property name must equal a DirtRallyTelematry member name exactly, because the
        /// connection finds the property with GetProperty(name). An enum member without a matching
        /// property sets nothing, and a property without a matching member stays 0.
        /// </summary>
        public class DirtRallGameData
        {
            public float run_time { get; set; }
            public float lap_time { get; set; }
            public float distance { get; set; }
            public float progress { get; set; }
            public float pos_x { get; set; }
            public float pos_y { get; set; }
            public float pos_z { get; set; }
            public float speed_ms { get; set; }
            public float vel_x { get; set; }
            public float vel_y { get; set; }
            public float vel_z { get; set; }
            public float roll_x { get; set; }
            public float roll_y { get; set; }
            public float roll_z { get; set; }
            public float pitch_x { get; set; }
            public float pitch_y { get; set; }
            public float pitch_z { get; set; }
            public float susp_rl { get; set; }
            public float susp_rr { get; set; }
            public float susp_fl { get; set; }
            public float susp_fr { get; set; }
            public float susp_vel_rl { get; set; }
            public float susp_vel_rr { get; set; }
            public float susp_vel_fl { get; set; }
            public float susp_vel_fr { get; set; }
            public float wsp_rl { get; set; }
            public float wsp_rr { get; set; }
            public float wsp_fl { get; set; }
            public float wsp_fr { get; set; }
            public float throttle { get; set; }
            public float steering { get; set; }
            public float brakes { get; set; }
            public float clutch { get; set; }
            public float gear { get; set; }
            public float g_force_lat { get; set; }
            public float g_force_lon { get; set; }
            public float current_lap { get; set; }
            public float rpm { get; set; }
            public float sli_pro_support { get; set; }
            public float car_pos { get; set; }
            public float kers_level { get; set; }
            public float kers_max_level { get; set; }
            public float drs { get; set; }
            public float traction_control { get; set; }
            public float anti_lock_brakes { get; set; }
            public float fuel_in_tank { get; set; }
            public float fuel_capacity { get; set; }
            public float in_pit { get; set; }
            public float sector { get; set; }
            public float sector_1_time { get; set; }
            public float sector_2_time { get; set; }
            public float brakes_temp_rl { get; set; }
            public float brakes_temp_rr { get; set; }
            public float brakes_temp_fl { get; set; }
            public float brakes_temp_fr { get; set; }
            public float tyre_pressure_rl { get; set; }
            public float tyre_pressure_rr { get; set; }
            public float tyre_pressure_fl { get; set; }
            public float tyre_pressure_fr { get; set; }
            public float laps_completed { get; set; }
            public float total_laps { get; set; }
            public float track_length { get; set; }
            public float last_lap_time { get; set; }
            public float max_rpm { get; set; }
            public float idle_rpm { get; set; }
            public float max_gears { get; set; }
        }
        public class ByteArrayManager
        {
            /// <summary>
            /// Reads the float stored at indexNumber, e.g. index 148 in a 264-byte datagram takes
            /// bytes 148 to 151, in the machine's byte order as BitConverter uses it. Returns 0
            /// when data is null or indexNumber is beyond its length.
            /// </summary>
            public static float getValueFromByte(int indexNumber, byte[] data)
            {
                if (data != null)
                {
                    if (data.Length >= indexNumber)
                    {
                        return BitConverter.ToSingle(data, indexNumber);
                    }
                    return 0;
                }

                return 0;

            }
        }
    }
}
