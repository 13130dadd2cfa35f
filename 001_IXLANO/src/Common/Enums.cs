namespace IXLANO.Common
{
    /// <summary>
    /// The screens the main window can show.
    /// </summary>
    public enum ScreenName
    {
        LOGIN,
        REGISTER,
        FORGOTPASSWORD,
        DASHBOARD,
        SETTINGS,
        GAMEDETAIL
    }

    /// <summary>
    /// The server's status codes as the sign-in screens name them; the same numbers as APICodes.
    /// </summary>
    public enum ResponseCode
    {
        success = 200,
        errorCode = 202,
        notAuthorizedCode = 203,
        accountInactiveCode = 205,
        accountNotVerifiedCode = 206,
        defaultErrorCode = 500
    }

    /// <summary>
    /// The server's status codes: OK is 200; the others are the codes the dashboard alerts on.
    /// </summary>
    public enum APICodes
    {
        OK = 200,
        NO_CONTENT = 201,
        BAD_REQUEST = 202,
        CUSTOM = 203,
        NOT_FOUND = 204,
        UNPROCESSABLE_ENTITIES = 205,
        PRECONDITION_FAILED = 206,
        INTERNAL_SERVER_ERROR = 500
    }

    /// <summary>
    /// App settings; each value is the row id in the IXLANOSettings table.
    /// </summary>
    public enum IXLANOSetting
    {
        START_WITH_WINDOWS = 1,
        MINIMIZE_IN_TRAY = 2,
        CLOSE_IN_TRAY = 3,
        AGREE_DATA_COLLECT = 5,
        AERO_DYNAMIC_ALERT = 8
    }

    /// <summary>
    /// The pad's eight motor channels; the value is the motor's bit index.
    /// </summary>
    public enum SeatMotors
    {
        SeatFR = 0,
        SeatFL = 1,
        SeatRR = 2,
        SeatRL = 3,
        BackLL = 4,
        BackLR = 5,
        BackHR = 6,
        BackHL = 7
    }

    /// <summary>
    /// Effects; each value is the effect's id in the database (GameMasterSetting.GMS_ID).
    /// </summary>
    public enum Effects
    {
        SPEED = 1,
        BREAK = 2,
        GEAR_SHIFT = 3,
        RPM_ALERT = 4,
        ROAD_RUMBLE = 5,
        RPMS = 6,
        ACCELERATION_G_FOURCE = 7,
        Suspension = 8,
        TRACTION_LOSS = 9,
        WHEEL_SLIP = 10,
        TRACTION_CONTROL = 11,
        ABS_ACTIVE = 12,
        MISSED_GEAR = 13,
        G_FORCE = 14,
        GROUND_EFFECTS = 15,
        DAMAGE = 16,
        ENGINE = 17,
        FLAPS = 18,
        SPEED_AIR_BREAK = 19,
        LANDING_GEAR = 20,
        STALL = 21,
        STATIC_WIND = 22,
        INCIDENT = 23,
        WHEEL_LOCK = 24,
        SOUND = 25,
        GUN_FIRE = 26,
        EJECTION = 27,
        HEALING_GUNNER = 28,
        HEALING_DRIVER = 29,
        CREW_MEMBER_DEAD = 30,
        DRIVER_DEAD = 31,
        GUNNER_DEAD = 32,
        AFTER_BURNER = 33,
        COLLISIONS = 34,
        BOMBS = 35,
        ROCKETS = 36,
        WEAPON_CHANGE = 37,
        RELOAD = 38,
        WEAPON_FIRE = 39,
        RECEIVE_DAMAGE = 40,
        FLASHED = 41,
        SMOKED = 42,
        BURNING = 43,
        BLOW_HORN = 44,
        WANTED = 45,
        MOVEMENT = 46,
        DEAD = 47,
        JUMP = 48,
        CLIMB = 49,
        FALL = 50,
        SNEAK = 51,
        SWIM = 52,
        UNDERWATER = 53,
        CAR_ROOF_STATE = 54,
        SPRINT = 55,
        HEALING = 56,
        HAND_SWING = 57,
        BLOCKING = 58,
        WATER = 59,
        USING_ITEM = 60,
        ATTACK = 61,
        DROP_ITEM = 62,
        HORRIZONTAL_COLLISION = 63,
        VERTICAL_COLLISION = 64,
        ENTITY_COLLISION = 65,
        LAVA = 66
    }

    /// <summary>
    /// Games; each value is the game's id (Game.Map_id in the database, the server's game id).
    /// </summary>
    public enum GameList
    {
        ASSETO_CORSA = 1,
        ASETTO_CORSA_COMPETIZIONE = 2,
        IRACING = 3,
        DIRT_RALLY_2 = 4,
        F1_2021 = 6,
        FORZA_MOTORSPORT = 7,
        FORZA_HORIZON_5 = 8,
        AMS_2 = 9,
        X_PLANE_11 = 10,
        MICROSOFT_FLIGHT_SIMULATOR = 11,
        PROJECT_CARS_2 = 46,
        PROJECT_CARS_3 = 47,
        F1_2020 = 48,
        KARTKRAFT = 49,
        EURO_TRUCK_SIMULATOR_2 = 50,
        AMERICAN_TRUCK_SIMULATOR = 51,
        F1_22 = 54,
        RFACTOR_2 = 56,
        DCS_WORLD = 59,
        F1_23 = 60,
        X_PLANE_12 = 61,
        WRC = 62,
        F1_24 = 63,
        WAR_THUNDER = 64,
        IL_2_STURMOVIK_BATTLE_OF_STALINGRAD = 65,
        MICROSOFT_FLIGHT_SIMULATOR_2024 = 66,
        ASSETTO_CORSA_EVO = 67,
        RACE_ROOM = 68,
        COUNTER_STRIKE_2 = 69,
        GTA_5 = 70,
        F1_25 = 71,
        LE_MANS_ULTIMATE = 72,
        MINECRAFT = 73,
        BEAMNG_DRIVE = 74,
        ASSETTO_CORSA_RALLY = 75
    }
}
