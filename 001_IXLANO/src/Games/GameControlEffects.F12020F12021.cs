/*
 * Turns F1 2020 and F1 2021 telemetry packets into motor commands: each handler reads the player
 * car's entry, checks which effects are enabled in Database.Database.gameSettingDetails, scales a
 * packet value to a power number and passes it to sendDataToMotors with a duration. The handlers
 * share instance state. The car-telemetry handler stores speedF1, throttle, gear and maxRpm, and
 * the motion handlers read speedF1 and throttle, so motion effects depend on an earlier telemetry
 * packet. In this file only updateCarTelemetryF12020 writes speedF1 and throttle. Both motion
 * handlers keep the last suspension reading per wheel in suspensionFl, suspensionFr, suspensionRl
 * and suspensionRr.
 */
using IXLANO.Api;
using IXLANO.Models.GameControl;
using System;
using System.Linq;

namespace IXLANO.Games {
	public partial class GameControlEffects {
		#region F1 2020 PACKAGES

		public void motionTelemetryDataF12020(Codemasters.F1_2020.MotionPacket packet) {
			try {
				if (packet.PacketType != Codemasters.F1_2020.PacketType.Motion)
					return;
				uint power = 0xFF, timer = 16;
				// Only enabled suspension settings are kept, so a wheel fires only if an enabled
				// row's ControlName matches it when uppercased.
				var suspensions = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode() && x.value).ToList();
				// speedF1 holds the last telemetry speed in kph, so suspension effects are skipped
				// while the car is at or below 1 kph, and the stored previous readings are not
				// updated then either.
				if (suspensions.Count > 0 && speedF1 > 1) {
					var suspensionData = new (float Current, float Previous, string ControlName)[]
					{
					(packet.SuspensionVelocity.FrontLeft, suspensionFl, "FRONT LEFT"),
					(packet.SuspensionVelocity.FrontRight, suspensionFr, "FRONT RIGHT"),
					(packet.SuspensionVelocity.RearLeft, suspensionRl, "REAR LEFT"),
					(packet.SuspensionVelocity.RearRight, suspensionRr, "REAR RIGHT")
					};
					for (int i = 0; i < suspensionData.Length; i++) {
						// The first reading after start has Previous 0 and sends nothing; only
						// positive values that rise since the last packet produce output.
						if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 &&
								suspensionData[i].Current > suspensionData[i].Previous && suspensions.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName)) {
							// The rise is scaled by 10: previous 2.0 and current 5.5 give
							// (uint)(10 × 3.5) = 35.
							power = (uint)(10f * (suspensionData[i].Current - suspensionData[i].Previous));
							sendDataToMotors(suspensions.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), timer, power);
						}
						// The previous value is stored whether or not a command was sent, so the
						// next packet is compared against this one.
						switch (suspensionData[i].ControlName) {
							case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
							case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
							case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
							case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
						}
					}

				}

				// throttle comes from the last car-telemetry packet, so only forward acceleration
				// while the throttle is pressed yields this effect.
				if (throttle > 0 && packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal > 0) {
					// For example, 0.8 g at half throttle gives (uint)(0.8 × 255 × 0.5) = 102.
					power = (uint)(packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal * 255f * throttle);
					timer = 16;
					var acceleration_force = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
					if (acceleration_force != null && acceleration_force.value)
						sendDataToMotors(acceleration_force, timer, power);
				}
			} catch (Exception ex) {
				// The exception is logged and swallowed, so a failure ends handling of that one
				// packet only.
				Log.writeLog("motionTelemetryDataF12020", ex, Log.LogLeval.ERROR);
			}
		}

		public void updateCarTelemetryF12020(Codemasters.F1_2020.TelemetryPacket packet) {
			try {
				if (packet.PacketType != Codemasters.F1_2020.PacketType.CarTelemetry)
					return;
				uint timer = 16;
				uint power = 0xFF;

				// On the first packet gear is seeded with the current gear, so startup is not
				// treated as a gear change.
				if (string.IsNullOrEmpty(gear))
					gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();

				speedF1 = packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph;
				throttle = packet.FieldTelemetryData[packet.PlayerCarIndex].Throttle;

				if (maxRpm == 0) maxRpm = 10000;
				if (gear != packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString()) {
					var gear_shift = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.GEAR_SHIFT.GetHashCode()).FirstOrDefault();
					if (gear_shift != null && gear_shift.value) {
						timer = 0x3c;
						power = 0xff;
						// A gear change sends full power for 0x3c (60) instead of the usual 16,
						// with an extra false argument that the other effects do not pass.
						sendDataToMotors(gear_shift, timer, power, false);
						// timer is reset to 16 because the RPM block further down sends with the
						// current timer without setting it.
						timer = 16;
					}
					// The new gear is stored even if the gear-shift effect is disabled, so one
					// change fires at most once.
					gear = packet.FieldTelemetryData[packet.PlayerCarIndex].Gear.ToString();
				}

				if (packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 1) {
					// Power uses speed in mph, even though the gate checks kph: 100 mph gives
					// (uint)135.0 = 135.
					power = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
					timer = 16;
					var speedSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.SPEED.GetHashCode()).FirstOrDefault();
					if (speedSetting != null && speedSetting.value) {
						sendDataToMotors(speedSetting, timer, power);
					}
				}
				if (packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 1 && packet.FieldTelemetryData[packet.PlayerCarIndex].Brake > 0) {
					// Brake is scaled by 255, so 0.4 gives (uint)102.0 = 102.
					power = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].Brake * 255f);
					timer = 16;
					var brakeSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.BREAK.GetHashCode()).FirstOrDefault();
					if (brakeSetting != null && brakeSetting.value) {
						sendDataToMotors(brakeSetting, timer, power);
					}
				}

				if (packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage > 97) {
					var rpm_alert = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPM_ALERT.GetHashCode()).FirstOrDefault();
					if (rpm_alert != null && rpm_alert.value) {
						timer = 16;
						// This only runs above 97 percent, so power falls between about 171 (98 ×
						// 1.75 = 171.5, truncated) and 175.
						power = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].RevLightsPercentage * 1.75);
						sendDataToMotors(rpm_alert, timer, power);
					}
				}

				if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > 1 && maxRpm > 0) {
					if (packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm > maxRpm)
						maxRpm = packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm;
					var rpmSetting = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.RPMS.GetHashCode()).FirstOrDefault();
					if (rpmSetting != null && rpmSetting.value) {
						// Power is rpm relative to the highest rpm seen: 9000 rpm with maxRpm
						// 10000 gives 255 × 9000 / 10000 = 229 after truncation.
						power = (uint)((255 * packet.FieldTelemetryData[packet.PlayerCarIndex].EngineRpm) / maxRpm);
						sendDataToMotors(rpmSetting, timer, power);
					}
				}

				// Every enabled road-rumble setting is collected; each wheel is then matched to
				// its own row by uppercased ControlName.
				var feedback = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ROAD_RUMBLE.GetHashCode()).ToList()
					.Where(x => x.value).ToList();
				// All four wheels share one power value based on speed: 50 mph gives (uint)67.5 =
				// 67.
				if (feedback != null && feedback.Count > 0 && packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedKph > 0) {
					power = (uint)(packet.FieldTelemetryData[packet.PlayerCarIndex].SpeedMph * 1.35f);
					timer = 16;

					// A wheel on grass, rumble strip or gravel sends to its own control. If no
					// enabled row has that wheel's name, FirstOrDefault passes null to
					// sendDataToMotors.
					if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == Codemasters.F1_2020.SurfaceType.Grass
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == Codemasters.F1_2020.SurfaceType.RumbleStrip
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontLeft == Codemasters.F1_2020.SurfaceType.Gravel) {
						sendDataToMotors(feedback.FirstOrDefault(x => x.ControlName.ToUpper() == "FRONT LEFT"), timer, power);
					}
					if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == Codemasters.F1_2020.SurfaceType.Grass
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == Codemasters.F1_2020.SurfaceType.RumbleStrip
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_FrontRight == Codemasters.F1_2020.SurfaceType.Gravel) {
						sendDataToMotors(feedback.FirstOrDefault(x => x.ControlName.ToUpper() == "FRONT RIGHT"), timer, power);
					}
					if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == Codemasters.F1_2020.SurfaceType.Grass
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == Codemasters.F1_2020.SurfaceType.RumbleStrip
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearLeft == Codemasters.F1_2020.SurfaceType.Gravel) {
						sendDataToMotors(feedback.FirstOrDefault(x => x.ControlName.ToUpper() == "REAR LEFT"), timer, power);
					}
					if (packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == Codemasters.F1_2020.SurfaceType.Grass
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == Codemasters.F1_2020.SurfaceType.RumbleStrip
						|| packet.FieldTelemetryData[packet.PlayerCarIndex].SurfaceType_RearRight == Codemasters.F1_2020.SurfaceType.Gravel) {
						sendDataToMotors(feedback.FirstOrDefault(x => x.ControlName.ToUpper() == "REAR RIGHT"), timer, power);
					}
				}

			} catch (Exception ex) {
				Log.writeLog("updateCarTelemetryF12020", ex, Log.LogLeval.ERROR);
			}
		}

		#endregion F1 2020 PACKAGES

		#region F1 2021 PACKAGES

		/// <summary>
		/// Follows the same steps as motionTelemetryDataF12020, but compares SuspensionPosition
		/// instead of SuspensionVelocity and scales the rise by 100. It reads speedF1 and throttle
		/// from shared state and uses the same suspension fields.
		/// </summary>
		public void carMotionTelemetryDataF12021(Codemasters.F1_2021.MotionPacket packet) {
			try {
				if (packet.PacketType != Codemasters.F1_2021.PacketType.Motion)
					return;
				uint timer = 16, power = 0xFF;
				var suspensions = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.Suspension.GetHashCode() && x.value).ToList();
				if (suspensions.Count > 0 && speedF1 > 1) {
					var suspensionData = new (float Current, float Previous, string ControlName)[]
					{
					(packet.SuspensionPosition.FrontLeft, suspensionFl, "FRONT LEFT"),
					(packet.SuspensionPosition.FrontRight, suspensionFr, "FRONT RIGHT"),
					(packet.SuspensionPosition.RearLeft, suspensionRl, "REAR LEFT"),
					(packet.SuspensionPosition.RearRight, suspensionRr, "REAR RIGHT")
					};
					for (int i = 0; i < suspensionData.Length; i++) {
						if (suspensionData[i].Previous > 0 && suspensionData[i].Current > 0 &&
								suspensionData[i].Current > suspensionData[i].Previous && suspensions.Any(x => x.ControlName.ToUpper() == suspensionData[i].ControlName)) {
							// The rise is scaled by 100: previous 10.20 and current 10.55 give
							// (uint)(100 × 0.35) = 35.
							power = (uint)(100f * (suspensionData[i].Current - suspensionData[i].Previous));
							sendDataToMotors(suspensions.FirstOrDefault(x => x.ControlName.ToUpper() == suspensionData[i].ControlName), timer, power);
						}
						switch (suspensionData[i].ControlName) {
							case "FRONT LEFT": suspensionFl = suspensionData[i].Current; break;
							case "FRONT RIGHT": suspensionFr = suspensionData[i].Current; break;
							case "REAR LEFT": suspensionRl = suspensionData[i].Current; break;
							case "REAR RIGHT": suspensionRr = suspensionData[i].Current; break;
						}
					}
				}

				if (throttle > 0 && packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal > 0) {
					power = (uint)(packet.FieldMotionData[packet.PlayerCarIndex].gForceLongitudinal * 255f * throttle);
					timer = 16;
					var acceleration_force = Database.Database.gameSettingDetails.Where(x => x.Game_Setting_Id == Common.Effects.ACCELERATION_G_FOURCE.GetHashCode()).FirstOrDefault();
					if (acceleration_force != null && acceleration_force.value)
						sendDataToMotors(acceleration_force, timer, power);
				}
			} catch (Exception ex) {
				Log.writeLog("carMotionTelemetryDataF12021", ex, Log.LogLeval.ERROR);
			}
		}

		#endregion F1 2021 PACKAGES
	}
}
