// Stand-in for GTA.Math.Vector3 of ScriptHookVDotNet3 (the game's .NET script host).
namespace GTA.Math
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }
    }
}
