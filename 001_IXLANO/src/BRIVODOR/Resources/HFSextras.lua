-- HFSextras: the IXLANO app's UDP protocol for BeamNG.drive, installed by the app into
-- <BeamNG.drive>/lua/vehicle/protocols. Every update it sends one 1228-byte datagram to
-- 127.0.0.1:4444; the app reads it as IXLANO.Games.BeamNgDrive.BeamNGTelemetryPacket.
-- The app's BeamNG.drive port must be set to 4444.

local M = {}

local corners = { FL = "fl", FR = "fr", RL = "rl", RR = "rr" }
local restHeight = {}

local function init() restHeight = {} end
local function reset() restHeight = {} end
local function getAddress()        return "127.0.0.1" end
local function getPort()           return 4444 end
local function getMaxUpdateRate()  return 60 end
local function isPhysicsStepUsed() return false end

local function getStructDefinition()
  return [[
    float  speed;                     // m/s
    float  rpm;
    float  max_rpm;
    int    gear;                      // -1 reverse, 0 neutral, 1.. forward
    float  throttle;                  // 0 to 1
    float  brake;                     // 0 to 1
    float  suspension_position_fl;    // hub height against its first reading, + 1 m: rises on compression
    float  suspension_position_fr;
    float  suspension_position_rl;
    float  suspension_position_rr;
    int    wheel_contactMaterial_fl;  // material under the wheel (10 = asphalt, -1 = in the air)
    int    wheel_contactMaterial_fr;
    int    wheel_contactMaterial_rl;
    int    wheel_contactMaterial_rr;
    char   reserved[1172];            // zeros; keeps the datagram at 1228 bytes
  ]]
end

local function fillStruct(o, dtSim)
  if not electrics.values.rpm then
    -- vehicle not completely initialized, skip sending package
    return
  end

  local engine = powertrain.getDevicesByCategory("engine")[1]

  o.speed = electrics.values.wheelspeed or electrics.values.airspeed or 0
  o.rpm = electrics.values.rpm or 0
  o.max_rpm = engine and engine.maxRPM or 0
  o.gear = electrics.values.gearIndex or 0
  o.throttle = electrics.values.throttle or 0
  o.brake = electrics.values.brake or 0

  local up = obj:getDirectionVectorUp()
  for _, wd in pairs(wheels.wheelRotators) do
    local corner = corners[wd.name]
    if corner then
      local height = obj:getNodePosition(wd.node1):dot(up)
      restHeight[corner] = restHeight[corner] or height
      o["suspension_position_" .. corner] = 1 + height - restHeight[corner]
      o["wheel_contactMaterial_" .. corner] = wd.contactMaterialID1 or -1
    end
  end
end

M.init = init
M.reset = reset
M.getAddress = getAddress
M.getPort = getPort
M.getMaxUpdateRate = getMaxUpdateRate
M.getStructDefinition = getStructDefinition
M.fillStruct = fillStruct
M.isPhysicsStepUsed = isPhysicsStepUsed

return M
