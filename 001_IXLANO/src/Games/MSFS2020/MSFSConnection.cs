/*
 * Reads the user's aircraft from Microsoft Flight Simulator through SimConnect. The constructor
 * starts two System.Timers timers and then makes a first connection attempt. While simConnect is
 * null, reconnectTimer retries openConnection every 2 s. Once it is set, receiveDataTimer calls
 * ReceiveMessage every 16 ms, which runs simConnectOnRecvSimobjectData, and that handler raises
 * receiveMSFSData with a StructData. A COMException while pumping closes the connection and sets
 * simConnect back to null, so reconnectTimer starts retrying again.
 */
namespace IXLANO.Games.MSFS2020
{
    using IXLANO.Api;
    using Microsoft.FlightSimulator.SimConnect;
    using System;
    using System.Runtime.InteropServices;
    using System.Timers;

    /// <summary>
    /// Reads the user's aircraft from Microsoft Flight Simulator through SimConnect and raises
    /// receiveMSFSData with every data frame. reconnectTimer retries opening SimConnect until the
    /// simulator accepts it; receiveDataTimer then pumps SimConnect's messages.
    /// </summary>
    public class MSFSConnection
    {
        /// <summary>
        /// The ids SimConnect uses to tie AddToDataDefinition, RegisterDataDefineStruct and
        /// RequestDataOnSimObject to one another.
        /// </summary>
        enum DEFINITIONS
        {
            StructData,
        }

        /// <summary>
        /// The request id that simConnectOnRecvSimobjectData checks to recognise replies to this
        /// request.
        /// </summary>
        enum DATA_REQUESTS
        {
            REQUEST_1,
        }

        /// <summary>
        /// One SimConnect data frame; the fields follow the AddToDataDefinition order in
        /// openConnection. SimOnGround holds SIM ON GROUND.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        public struct StructData
        {
            /// <summary>
            /// The layout follows the 15 AddToDataDefinition calls: 14 FLOAT64 values become
            /// doubles, then one INT32. With Pack = 1 the struct is 14 × 8 + 4 = 116 bytes.
            /// </summary>
            public double NumberOfEngines;
            public double AirspeedTrueInKnot;
            public double GeneralEngPctMaxRpm1;
            public double GeneralEngPctMaxRpm2;
            public double GeneralEngPctMaxRpm3;
            public double GeneralEngPctMaxRpm4;
            public double GeneralEngRpm2;
            public double GearPosition;
            public double GForce;
            public double SpoilersHandleLeftPosition;
            public double SpoilersHandleRightPosition;
            public double TrailingEdgeFlapsLeftPercent;
            public double TrailingEdgeFlapsRightPercent;
            public double AngleOfAttackIndicator;
            /// <summary>
            /// UnmanagedType.Bool is a 4-byte value, which matches the INT32 type requested for SIM
            /// ON GROUND.
            /// </summary>
            [MarshalAs(UnmanagedType.Bool)]
            public bool SimOnGround;
        }

        /// <summary>
        /// Passed as the user event id when opening SimConnect. No window handle is given, so
        /// messages are fetched through ReceiveMessage.
        /// </summary>
        private const int WM_USER_SIMCONNECT = 0x0402;

        /// <summary>
        /// A null value means not connected. Both timer callbacks test this field, and they run on
        /// thread-pool threads.
        /// </summary>
        private SimConnect simConnect = null;

        public System.Timers.Timer receiveDataTimer;

        public System.Timers.Timer reconnectTimer;

        public delegate void ReceiveMSFSData(object sender, StructData e);

        public event ReceiveMSFSData receiveMSFSData;

        public MSFSConnection()
        {
            this.receiveDataTimer = new System.Timers.Timer();
            // Polls every 16 ms, which is about 60 times a second.
            this.receiveDataTimer.Interval = 16;
            this.receiveDataTimer.Elapsed += new ElapsedEventHandler(this.receiveDataTimerElapsed);

            this.reconnectTimer = new System.Timers.Timer();
            // The wait between reconnection attempts while the simulator is unavailable.
            this.reconnectTimer.Interval = 2000;
            this.reconnectTimer.Elapsed += new ElapsedEventHandler(this.reconnectTimerElapsed);

            // The timers start before the first attempt. If that attempt fails, reconnectTimer
            // tries again 2 s later, and until then receiveDataTimer does nothing because of the
            // null check.
            this.reconnectTimer.Start();
            this.receiveDataTimer.Start();
            openConnection();
        }

        private void reconnectTimerElapsed(object sender, ElapsedEventArgs e)
        {
            if (simConnect == null)
            {
                openConnection();
            }
        }

        /// <summary>
        /// Opens SimConnect and asks for the user's aircraft on every sim frame. SimConnect throws a
        /// COMException while the simulator is not running; reconnectTimer then tries again.
        /// </summary>
        private void openConnection()
        {
            try
            {
                // "IXLANO" is the client name given to SimConnect, and IntPtr.Zero means no window
                // is given.
                SimConnect connection = new SimConnect("IXLANO", IntPtr.Zero, WM_USER_SIMCONNECT, null, 0);
                connection.OnRecvSimobjectData += new SimConnect.RecvSimobjectDataEventHandler(this.simConnectOnRecvSimobjectData);

                // The epsilon is 0.0f and the datum id is uint.MaxValue, SimConnect's unused
                // value. Example: "AIRSPEED TRUE" in knots is added second and so fills
                // AirspeedTrueInKnot.
                connection.AddToDataDefinition(DEFINITIONS.StructData, "NUMBER OF ENGINES", "Number", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "AIRSPEED TRUE", "Knots", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "GENERAL ENG PCT MAX RPM:1", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "GENERAL ENG PCT MAX RPM:2", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "GENERAL ENG PCT MAX RPM:3", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "GENERAL ENG PCT MAX RPM:4", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "GENERAL ENG RPM:2", "Rpm", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "GEAR TOTAL PCT EXTENDED", "Percent", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "G FORCE", "GForce", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "SPOILERS LEFT POSITION", "Percent Over 100", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "SPOILERS RIGHT POSITION", "Percent Over 100", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "TRAILING EDGE FLAPS LEFT PERCENT", "Percent Over 100", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "TRAILING EDGE FLAPS RIGHT PERCENT", "Percent Over 100", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "ANGLE OF ATTACK INDICATOR", "Degrees", SIMCONNECT_DATATYPE.FLOAT64, 0.0f, uint.MaxValue);
                connection.AddToDataDefinition(DEFINITIONS.StructData, "SIM ON GROUND", "Bool", SIMCONNECT_DATATYPE.INT32, 0.0f, uint.MaxValue);
                // Lets the managed wrapper marshal each reply into StructData, which is what makes
                // the cast of dwData[0] in the handler work.
                connection.RegisterDataDefineStruct<StructData>(DEFINITIONS.StructData);

                // Requests the user aircraft every simulation frame, with zero origin, interval
                // and limit.
                connection.RequestDataOnSimObject(DATA_REQUESTS.REQUEST_1, DEFINITIONS.StructData, SimConnect.SIMCONNECT_OBJECT_ID_USER, SIMCONNECT_PERIOD.SIM_FRAME, SIMCONNECT_DATA_REQUEST_FLAG.DEFAULT, 0, 0, 0);
                // The field is set only after every call above has succeeded, so a failure part
                // way through leaves it null and reconnectTimer tries again.
                simConnect = connection;
            }
            catch (COMException)
            {
                // The simulator is not running yet.
                simConnect = null;
            }
            catch (Exception ex)
            {
                // Any other failure is logged, and simConnect keeps its previous value.
                Log.writeLog("openConnection", ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// SimConnect only delivers messages when asked, so this timer asks every 16 ms. A
        /// COMException means the simulator closed; the connection is closed and reconnectTimer
        /// opens it again when the simulator returns.
        /// </summary>
        private void receiveDataTimerElapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // Runs the queued SimConnect handlers, including simConnectOnRecvSimobjectData, on
                // this timer's thread.
                simConnect?.ReceiveMessage();
            }
            catch (COMException)
            {
                // Setting simConnect to null is what lets reconnectTimer reopen the connection
                // once the simulator is back.
                closeConnection();
            }
            catch (Exception ex)
            {
                Log.writeLog("receiveDataTimerElapsed", ex, Log.LogLeval.ERROR, true);
            }
        }

        private void simConnectOnRecvSimobjectData(SimConnect sender, SIMCONNECT_RECV_SIMOBJECT_DATA data)
        {
            if (data.dwRequestID == (uint)DATA_REQUESTS.REQUEST_1)
            {
                // Thanks to RegisterDataDefineStruct, dwData[0] already holds a StructData.
                receiveMSFSData?.Invoke(this, (StructData)data.dwData[0]);
            }
        }

        /// <summary>
        /// Neither timer is stopped here, so reconnectTimer reopens SimConnect on its next tick if
        /// the simulator is running.
        /// </summary>
        public void closeConnection()
        {
            try
            {
                if (simConnect != null)
                {
                    // Removing a new delegate instance works because delegates with the same
                    // target and method compare equal.
                    simConnect.OnRecvSimobjectData -= new SimConnect.RecvSimobjectDataEventHandler(this.simConnectOnRecvSimobjectData);
                    simConnect.Dispose();
                    simConnect = null;
                }
            }
            catch (Exception ex)
            {
                Log.writeLog("closeConnection", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
