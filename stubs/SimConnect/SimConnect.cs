// Plain stand-in for the SimConnect managed API (Microsoft.FlightSimulator.SimConnect), whose
// other end is the simulator, a host that is not here. Only the members MSFSConnection calls.
// The simulator's side is a test's own call: SimConnect.supplySimObjectData(frame) queues one
// data frame, and the next ReceiveMessage of every open connection that requested data defined
// with that struct type delivers it through OnRecvSimobjectData.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Microsoft.FlightSimulator.SimConnect
{
    public enum SIMCONNECT_DATATYPE { INVALID, INT32, INT64, FLOAT32, FLOAT64 }

    public enum SIMCONNECT_PERIOD { NEVER, ONCE, VISUAL_FRAME, SIM_FRAME, SECOND }

    [Flags]
    public enum SIMCONNECT_DATA_REQUEST_FLAG { DEFAULT = 0, CHANGED = 1, TAGGED = 2 }

    public class SIMCONNECT_RECV
    {
        public uint dwSize;
        public uint dwVersion;
        public uint dwID;
    }

    public class SIMCONNECT_RECV_SIMOBJECT_DATA : SIMCONNECT_RECV
    {
        public uint dwRequestID;
        public uint dwObjectID;
        public uint dwDefineID;
        public uint dwFlags;
        public uint dwentrynumber;
        public uint dwoutof;
        public uint dwDefineCount;
        public object[] dwData;
    }

    public class SimConnect : IDisposable
    {
        public const uint SIMCONNECT_OBJECT_ID_USER = 0;

        public delegate void RecvSimobjectDataEventHandler(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data);

        public event RecvSimobjectDataEventHandler OnRecvSimobjectData;

        private static readonly List<SimConnect> openConnections = new List<SimConnect>();

        private readonly ConcurrentQueue<object> pendingFrames = new ConcurrentQueue<object>();

        private readonly Dictionary<uint, Type> definedStructs = new Dictionary<uint, Type>();

        private readonly Dictionary<uint, (uint defineId, uint objectId, SIMCONNECT_PERIOD period)> requests = new Dictionary<uint, (uint, uint, SIMCONNECT_PERIOD)>();

        /// <summary>
        /// Always succeeds in this stub; SimConnect's constructor throws a COMException when no
        /// simulator is running.
        /// </summary>
        public SimConnect(string szName, IntPtr hWnd, uint UserEventWin32, WaitHandle hEventHandle, uint ConfigIndex)
        {
            lock (openConnections)
            {
                openConnections.Add(this);
            }
        }

        /// <summary>The simulator's side: queues one sim-object data frame for every open connection.</summary>
        public static void supplySimObjectData(object frame)
        {
            lock (openConnections)
            {
                foreach (SimConnect connection in openConnections)
                {
                    connection.pendingFrames.Enqueue(frame);
                }
            }
        }

        /// <summary>
        /// Empty in this stub, so definitions are not recorded. SimConnect fills the struct from
        /// the variables defined here, while this stub delivers the supplied frame as it is.
        /// </summary>
        public void AddToDataDefinition(Enum DefineID, string DatumName, string UnitsName, SIMCONNECT_DATATYPE DatumType, float fEpsilon, uint DatumID)
        {
        }

        public void RegisterDataDefineStruct<T>(Enum dwID)
        {
            lock (definedStructs)
            {
                definedStructs[Convert.ToUInt32(dwID)] = typeof(T);
            }
        }

        /// <summary>
        /// Flags, origin, interval and limit are ignored, and every period except NEVER delivers
        /// each supplied frame. In SimConnect, ONCE sends one frame and SECOND sends one per
        /// second.
        /// </summary>
        public void RequestDataOnSimObject(Enum RequestID, Enum DefineID, uint ObjectID, SIMCONNECT_PERIOD Period, SIMCONNECT_DATA_REQUEST_FLAG Flags, uint origin, uint interval, uint limit)
        {
            lock (definedStructs)
            {
                requests[Convert.ToUInt32(RequestID)] = (Convert.ToUInt32(DefineID), ObjectID, Period);
            }
        }

        /// <summary>Delivers the queued frames to the requests whose definition has the frame's type.</summary>
        public void ReceiveMessage()
        {
            while (pendingFrames.TryDequeue(out object frame))
            {
                List<SIMCONNECT_RECV_SIMOBJECT_DATA> messages = new List<SIMCONNECT_RECV_SIMOBJECT_DATA>();
                lock (definedStructs)
                {
                    foreach (var request in requests)
                    {
                        if (request.Value.period != SIMCONNECT_PERIOD.NEVER && definedStructs.TryGetValue(request.Value.defineId, out Type type) && type == frame.GetType())
                        {
                            messages.Add(new SIMCONNECT_RECV_SIMOBJECT_DATA { dwRequestID = request.Key, dwObjectID = request.Value.objectId, dwDefineID = request.Value.defineId, dwentrynumber = 1, dwoutof = 1, dwDefineCount = 1, dwData = new[] { frame } });
                        }
                    }
                }
                foreach (SIMCONNECT_RECV_SIMOBJECT_DATA message in messages)
                {
                    OnRecvSimobjectData?.Invoke(this, message);
                }
            }
        }

        public void Dispose()
        {
            lock (openConnections)
            {
                openConnections.Remove(this);
            }
        }
    }
}
