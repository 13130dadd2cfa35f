// Stands in for iRSDKSharp.iRacingSDK (library not served): opens the sim's telemetry map
// Local\IRSDKMemMapFileName and reads it in the public iRacing SDK layout (irsdk_header,
// irsdk_varHeader array, rotating variable buffers). Where the data-valid event
// Local\IRSDKDataValidEvent cannot be opened (it is a Win32 event), new data is found by polling
// the buffers' tick counts.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Text;
using System.Threading;

namespace iRSDKSharp
{
    public class iRacingSDK
    {
        public const string MemMapFileName = "Local\\IRSDKMemMapFileName";
        public const string DataValidEventName = "Local\\IRSDKDataValidEvent";

        // irsdk_header offsets
        private const int StatusOffset = 4;
        private const int NumVarsOffset = 24;
        private const int VarHeaderOffsetOffset = 28;
        private const int NumBufOffset = 32;
        private const int VarBufOffset = 48;   // irsdk_varBuf[4]: tickCount, bufOffset, pad[2]
        private const int VarBufSize = 16;
        private const int MaxBufs = 4;
        private const int VarHeaderSize = 144; // type, offset, count, countAsTime+pad, name[32], desc[64], unit[32]
        private const int NameOffset = 16;
        private const int MaxString = 32;
        private const int StatusConnected = 1;
        private const int PollIntervalMs = 1;

        private MemoryMappedFile memMap;
        private MemoryMappedViewAccessor view;
        private EventWaitHandle dataValidEvent;
        private int lastTick = -1;

        public bool IsInitialized { get; private set; }

        public Dictionary<string, CVarHeader> VarHeaders { get; private set; } = new Dictionary<string, CVarHeader>();

        /// <summary>
        /// Opens the map and reads the variable headers. False while the map is missing or the sim
        /// has not marked it connected.
        /// </summary>
        public bool Startup()
        {
            try
            {
                memMap = MemoryMappedFile.OpenExisting(MemMapFileName);
                view = memMap.CreateViewAccessor();
            }
            catch (FileNotFoundException)
            {
                Shutdown();
                return false;
            }
            if (!IsConnected())
            {
                Shutdown();
                return false;
            }
            try
            {
                dataValidEvent = EventWaitHandle.OpenExisting(DataValidEventName);
            }
            catch (Exception ex) when (ex is WaitHandleCannotBeOpenedException || ex is PlatformNotSupportedException || ex is NotSupportedException)
            {
                dataValidEvent = null;
            }
            var headers = new Dictionary<string, CVarHeader>();
            int numVars = view.ReadInt32(NumVarsOffset);
            int varHeaderOffset = view.ReadInt32(VarHeaderOffsetOffset);
            for (int i = 0; i < numVars; i++)
            {
                long position = varHeaderOffset + (long)i * VarHeaderSize;
                var header = new CVarHeader
                {
                    Type = (CVarHeader.VarType)view.ReadInt32(position),
                    Offset = view.ReadInt32(position + 4),
                    Count = view.ReadInt32(position + 8),
                    Name = readString(position + NameOffset, MaxString)
                };
                headers[header.Name] = header;
            }
            VarHeaders = headers;
            lastTick = -1;
            IsInitialized = true;
            return true;
        }

        public void Shutdown()
        {
            IsInitialized = false;
            view?.Dispose();
            view = null;
            memMap?.Dispose();
            memMap = null;
            dataValidEvent?.Dispose();
            dataValidEvent = null;
        }

        public bool IsConnected()
        {
            return view != null && (view.ReadInt32(StatusOffset) & StatusConnected) != 0;
        }

        /// <summary>
        /// Waits up to timeOut ms for a buffer newer than the last one seen; true when one came.
        /// </summary>
        public bool WaitForData(int timeOut)
        {
            if (!IsInitialized)
            {
                return false;
            }
            if (dataValidEvent != null)
            {
                dataValidEvent.WaitOne(timeOut);
            }
            else
            {
                for (int waited = 0; latestBuffer(out _) == lastTick && waited < timeOut; waited += PollIntervalMs)
                {
                    Thread.Sleep(PollIntervalMs);
                }
            }
            int tick = latestBuffer(out _);
            if (tick == lastTick)
            {
                return false;
            }
            lastTick = tick;
            return true;
        }

        /// <summary>
        /// The named variable from the newest buffer (an array when its count is above 1), or null
        /// when not initialized or the name is unknown.
        /// </summary>
        public object GetData(string name)
        {
            if (!IsInitialized || name == null || !VarHeaders.TryGetValue(name, out CVarHeader header))
            {
                return null;
            }
            latestBuffer(out int bufOffset);
            long position = bufOffset + header.Offset;
            if (header.Count <= 1)
            {
                return readValue(header.Type, position);
            }
            int size = header.Type == CVarHeader.VarType.irDouble ? 8 : header.Type <= CVarHeader.VarType.irBool ? 1 : 4;
            Array values = Array.CreateInstance(readValue(header.Type, position).GetType(), header.Count);
            for (int i = 0; i < header.Count; i++)
            {
                values.SetValue(readValue(header.Type, position + i * size), i);
            }
            return values;
        }

        /// <summary>Tick count and offset of the buffer with the highest tick count.</summary>
        private int latestBuffer(out int bufOffset)
        {
            int numBuf = Math.Min(view.ReadInt32(NumBufOffset), MaxBufs);
            int latestTick = -1;
            bufOffset = view.ReadInt32(VarBufOffset + 4);
            for (int i = 0; i < numBuf; i++)
            {
                int tick = view.ReadInt32(VarBufOffset + i * VarBufSize);
                if (tick > latestTick)
                {
                    latestTick = tick;
                    bufOffset = view.ReadInt32(VarBufOffset + i * VarBufSize + 4);
                }
            }
            return latestTick;
        }

        private object readValue(CVarHeader.VarType type, long position)
        {
            switch (type)
            {
                case CVarHeader.VarType.irChar: return (char)view.ReadByte(position);
                case CVarHeader.VarType.irBool: return view.ReadByte(position) != 0;
                case CVarHeader.VarType.irInt:
                case CVarHeader.VarType.irBitField: return view.ReadInt32(position);
                case CVarHeader.VarType.irFloat: return view.ReadSingle(position);
                case CVarHeader.VarType.irDouble: return view.ReadDouble(position);
                default: return null;
            }
        }

        private string readString(long position, int length)
        {
            var bytes = new byte[length];
            view.ReadArray(position, bytes, 0, length);
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, end < 0 ? length : end);
        }
    }
}
