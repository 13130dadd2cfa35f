namespace IXLANO.Games.IL_2_Sturmovik.Motion
{
    /// <summary>
    /// A motion device packet (id 0x494C0100): tick, then yaw, pitch, roll, spin X/Y/Z and
    /// acceleration X/Y/Z as floats. Only the vertical acceleration is kept.
    /// </summary>
    public class MotionData
    {
        public float accZ;
    }
}
