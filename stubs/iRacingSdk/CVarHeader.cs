// Stands in for iRSDKSharp.CVarHeader (library not served): one telemetry variable header
// (irsdk_varHeader, 144 bytes) of the public iRacing SDK shared-memory layout.
namespace iRSDKSharp
{
    public class CVarHeader
    {
        /// <summary>irsdk_VarType: char 0, bool 1, int 2, bitField 3, float 4, double 5.</summary>
        public enum VarType { irChar = 0, irBool = 1, irInt = 2, irBitField = 3, irFloat = 4, irDouble = 5 }

        public VarType Type;

        /// <summary>Byte offset of the value inside a variable buffer.</summary>
        public int Offset;

        /// <summary>Number of elements; above 1 the value is an array.</summary>
        public int Count;

        public string Name;
    }
}
