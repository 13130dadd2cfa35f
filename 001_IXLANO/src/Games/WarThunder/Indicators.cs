/*
 * Holds one reading of the game's indicators endpoint. WarThunderConnection.getIndicatorsData
 * fills it with System.Text.Json and passes the instance to handlers inside DataEventArgs. With
 * default options a JSON key binds only to the property spelled exactly like it, case included, or
 * to the one named by JsonPropertyName. Keys with no matching property are skipped, and properties
 * whose key is absent stay null. Because every member is nullable, a gauge the current vehicle
 * does not report reads as null rather than zero, so consumers must test each value before use.
 */
namespace IXLANO.Games.WarThunder
{
    using System.Text.Json.Serialization;

    /// <summary>
    /// Public setters let any handler change an instance, and every handler of one event raise
    /// receives the same instance.
    /// </summary>
    public class Indicators
    {
        /// <summary>
        /// A JSON true or false binds here; a number or string under this key makes Deserialize
        /// throw, which getIndicatorsData catches and logs, so that whole reading raises no event.
        /// </summary>
        [JsonPropertyName("valid")]
        public bool? valid { get; set; }

        /// <summary>
        /// A JSON string binds as it is; with default options a number under this key is not
        /// converted to text and makes the whole Deserialize call fail.
        /// </summary>
        [JsonPropertyName("army")]
        public string army { get; set; }

        [JsonPropertyName("type")]
        public string type { get; set; }

        /// <summary>
        /// The attribute names the same key the property name already matches, so attributed and
        /// plain members bind the same way.
        /// </summary>
        [JsonPropertyName("speed")]
        public double? speed { get; set; }

        /// <summary>
        /// Each double? takes a JSON number or null; a quoted number such as "0.5" is not accepted
        /// under default number handling and fails the whole reading.
        /// </summary>
        public double? pedals { get; set; }

        /// <summary>
        /// Numbered variants are separate keys: pedals1 through pedals6 each bind only to their own
        /// spelling, and nothing here relates them to pedals.
        /// </summary>
        public double? pedals1 { get; set; }

        public double? pedals2 { get; set; }

        public double? pedals3 { get; set; }

        public double? pedals4 { get; set; }

        public double? pedals5 { get; set; }

        public double? stick_elevator { get; set; }

        public double? stick_elevator1 { get; set; }

        public double? stick_ailerons { get; set; }

        public double? altitude_hour { get; set; }

        public double? altitude_min { get; set; }

        public double? altitude_10k { get; set; }

        public double? bank { get; set; }

        public double? turn { get; set; }

        public double? compass { get; set; }

        /// <summary>
        /// The three clock parts are stored as separate values; nothing in this class combines them
        /// into a time.
        /// </summary>
        public double? clock_hour { get; set; }

        public double? clock_min { get; set; }

        public double? clock_sec { get; set; }

        public double? manifold_pressure { get; set; }

        [JsonPropertyName("rpm")]
        public double? rpm { get; set; }

        [JsonPropertyName("rpm_hour")]
        public double? rpm_hour { get; set; }

        public double? oil_pressure { get; set; }

        public double? oil_temperature { get; set; }

        public double? head_temperature { get; set; }

        public double? mixture { get; set; }

        /// <summary>
        /// Underscore placement is part of the key, so mixture_1 binds only to "mixture_1" and
        /// never to "mixture1" or "mixture".
        /// </summary>
        public double? mixture_1 { get; set; }

        public double? fuel { get; set; }

        public double? fuel_pressure { get; set; }

        public double? trimmer { get; set; }

        public double? throttle { get; set; }

        public double? throttle_1 { get; set; }

        public double? weapon1 { get; set; }

        public double? weapon3 { get; set; }

        public double? prop_pitch { get; set; }

        public double? ammo_counter1 { get; set; }

        public double? ammo_counter2 { get; set; }

        public double? ammo_counter3 { get; set; }

        public double? ammo_counter4 { get; set; }

        public double? ammo_counter5 { get; set; }

        public double? ammo_counter6 { get; set; }

        public double? ammo_counter7 { get; set; }

        public double? ammo_counter8 { get; set; }

        public double? gears_indicator { get; set; }

        public double? gears_indicator1 { get; set; }

        public double? g_meter { get; set; }

        public double? g_meter_max { get; set; }

        public double? speed_01 { get; set; }

        public double? vario { get; set; }

        public double? compass1 { get; set; }

        public double? water_temperature { get; set; }

        public double? aviahorizon_roll { get; set; }

        public double? aviahorizon_pitch { get; set; }

        public double? fuel1 { get; set; }

        public double? stick_ailerons1 { get; set; }

        public double? altitude1_min { get; set; }

        public double? altitude1_10k { get; set; }

        public double? radio_altitude { get; set; }

        public double? rpm1 { get; set; }

        public double? oil_pressure1 { get; set; }

        public double? water_temperature1 { get; set; }

        public double? fuel_consume { get; set; }

        public double? fuel_consume1 { get; set; }

        [JsonPropertyName("airbrake_lever")]
        public double? airbrake_lever { get; set; }

        [JsonPropertyName("airbrake_indicator")]
        public double? airbrake_indicator { get; set; }

        /// <summary>
        /// gears, gears1 and gear are three separate keys, each left null when the reading lacks
        /// it.
        /// </summary>
        public double? gears { get; set; }

        public double? gears1 { get; set; }

        public double? flaps { get; set; }

        public double? wing_sweep_lever { get; set; }

        /// <summary>
        /// throttle1 and throttle_1 are different keys, as are throttle_0 and throttle_2; each
        /// binds only to its own spelling.
        /// </summary>
        public double? throttle1 { get; set; }

        public double? weapon2 { get; set; }

        public double? wing_sweep_indicator { get; set; }

        public double? flaps_indicator { get; set; }

        public double? gear_l_indicator { get; set; }

        public double? gear_r_indicator { get; set; }

        public double? gear_c_indicator { get; set; }

        public double? mach { get; set; }

        public double? g_meter_min { get; set; }

        public double? aoa { get; set; }

        public double? aoa_indexer1 { get; set; }

        public double? aoa_indexer2 { get; set; }

        public double? aoa_indexer3 { get; set; }

        public double? blister1 { get; set; }

        public double? blister2 { get; set; }

        public double? blister3 { get; set; }

        public double? blister4 { get; set; }

        public double? blister5 { get; set; }

        public double? blister6 { get; set; }

        /// <summary>
        /// The blister numbers jump from 6 to 9, so a blister7 or blister8 key in the JSON has no
        /// property and is dropped.
        /// </summary>
        public double? blister9 { get; set; }

        public double? blister10 { get; set; }

        public double? blister11 { get; set; }

        public double? blister12 { get; set; }

        public double? blister13 { get; set; }

        public double? blister14 { get; set; }

        public double? supercharger { get; set; }

        public double? radiator_lever1_1 { get; set; }

        public double? mixture_2 { get; set; }

        public double? gear_lamp_down { get; set; }

        public double? gear_lamp_up { get; set; }

        public double? gear_lamp_off { get; set; }

        public double? throttle_2 { get; set; }

        /// <summary>
        /// The lamp values are keys separate from ammo_counter1 and ammo_counter2 and are filled
        /// independently of them.
        /// </summary>
        public double? ammo_counter1_lamp { get; set; }

        public double? ammo_counter2_lamp { get; set; }

        public double? radiator { get; set; }

        public double? oil_temperature1 { get; set; }

        public double? flaps2 { get; set; }

        public double? stick_ailerons2 { get; set; }

        public double? stick_ailerons3 { get; set; }

        public double? stick_ailerons4 { get; set; }

        public double? weapon4 { get; set; }

        public double? weapon5 { get; set; }

        public double? weapon6 { get; set; }

        public double? weapon7 { get; set; }

        public double? weapon8 { get; set; }

        public double? trimmer_indicator { get; set; }

        public double? prop_pitch_1 { get; set; }

        public double? pedals6 { get; set; }

        public double? carb_temperature { get; set; }

        public double? fuel2 { get; set; }

        public double? throttle_0 { get; set; }

        public double? stabilizer { get; set; }

        public double? gear { get; set; }

        public double? gear_neutral { get; set; }

        public double? has_speed_warning { get; set; }

        public double? driving_direction_mode { get; set; }

        public double? cruise_control { get; set; }

        public double? lws { get; set; }

        public double? ircm { get; set; }

        public double? roll_indicators_is_available { get; set; }

        [JsonPropertyName("first_stage_ammo")]
        public double? first_stage_ammo { get; set; }

        /// <summary>
        /// crew_total and crew_current are independent values; nothing here checks that the current
        /// count stays within the total.
        /// </summary>
        public double? crew_total { get; set; }

        public double? crew_current { get; set; }

        public double? crew_time_to_heal { get; set; }

        public double? crew_distance { get; set; }

        [JsonPropertyName("gunner_state")]
        public double? gunner_state { get; set; }

        [JsonPropertyName("driver_state")]
        public double? driver_state { get; set; }

        [JsonPropertyName("burns")]
        public double? burns { get; set; }

        public double? barrel_dead { get; set; }

        public double? transmission_broken { get; set; }

        [JsonPropertyName("gunner_time_to_take_place")]
        public double? gunner_time_to_take_place { get; set; }

        [JsonPropertyName("gunner_time_to_heal")]
        public double? gunner_time_to_heal { get; set; }

        [JsonPropertyName("driver_time_to_take_place")]
        public double? driver_time_to_take_place { get; set; }

        [JsonPropertyName("driver_time_to_heal")]
        public double? driver_time_to_heal { get; set; }

        /// <summary>
        /// Every field here, including these state values, is a double?; if the JSON carries true
        /// or false under one of these keys instead of a number, Deserialize throws and the reading
        /// is lost.
        /// </summary>
        [JsonPropertyName("engine_dead")]
        public double? engine_dead { get; set; }
    }
}
