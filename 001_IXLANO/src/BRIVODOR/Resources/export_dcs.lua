-- IXLANO export script for DCS World (Resources.export_dcs). InitializeGames.initializeDCS installs
-- it as Saved Games\DCS\Scripts\IXLANOExport.lua and has Export.lua run it. Once per frame it sends
-- the player's aircraft state to the IXLANO app (DCSConnection) as one UDP datagram to
-- 127.0.0.1:41230: KEY=value pairs separated by ';', the keys being the fields of DCSModel.
-- Export hooks already defined by other scripts keep running.

local IXLANO = { host = "127.0.0.1", port = 41230 }

local IXLANOPreviousStart = LuaExportStart
local IXLANOPreviousAfterNextFrame = LuaExportAfterNextFrame
local IXLANOPreviousStop = LuaExportStop

function IXLANO.message()
    local mech = LoGetMechInfo() or {}
    local acceleration = LoGetAccelerationUnits() or {}
    local payload = LoGetPayloadInfo()
    local shells = (payload and payload.Cannon and payload.Cannon.shells) or 0
    local failures = 0
    for _, failed in pairs(LoGetMCPState() or {}) do
        if failed then failures = failures + 1 end
    end
    -- The player's aircraft is no longer reported once the pilot has ejected.
    local ejection = LoGetSelfData() and "1" or "0"
    return string.format("IAS=%.3f;LG=%.3f;FLAPS=%.3f;SB=%.3f;STALL=%.3f;GFORCE=%.3f;WEAPONCOUNT=%d;DAMAGE=%d;EJECTION=%s",
        LoGetIndicatedAirSpeed() or 0,
        (mech.gear and mech.gear.value) or 0,
        (mech.flaps and mech.flaps.value) or 0,
        (mech.speedbrakes and mech.speedbrakes.value) or 0,
        math.deg(LoGetAngleOfAttack() or 0),
        acceleration.y or 0,
        shells,
        failures,
        ejection)
end

LuaExportStart = function()
    package.path = package.path .. ";.\\LuaSocket\\?.lua"
    package.cpath = package.cpath .. ";.\\LuaSocket\\?.dll"
    local socket = require("socket")
    IXLANO.udp = socket.udp()
    IXLANO.udp:settimeout(0)
    IXLANO.udp:setpeername(IXLANO.host, IXLANO.port)
    if IXLANOPreviousStart then IXLANOPreviousStart() end
end

LuaExportAfterNextFrame = function()
    if IXLANO.udp then
        local ok, message = pcall(IXLANO.message)
        if ok then IXLANO.udp:send(message) end
    end
    if IXLANOPreviousAfterNextFrame then IXLANOPreviousAfterNextFrame() end
end

LuaExportStop = function()
    if IXLANO.udp then
        IXLANO.udp:close()
        IXLANO.udp = nil
    end
    if IXLANOPreviousStop then IXLANOPreviousStop() end
end
