using System;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text.Json;

namespace IXLANO.Games.BeamNgDrive
{
    public class BeamNgDriveConnection
    {
        // this delegate is used to pass on received telemetry packets
        public delegate void ReceiveBeamNgData(BeamNGTelemetryPacket e);

        public event ReceiveBeamNgData receiveBeamNgData;
        private UdpGameConnection udpConnection;

        public BeamNgDriveConnection(string ipAddress, int portNumber)
        {
            udpConnection = new UdpGameConnection(portNumber, ipAddress);
            udpConnection.OnReciveDataFromGame += connectionOnReciveDataFromGame;
        }

        /// <summary>
        /// Payloads of any other length are dropped without notice.
        /// </summary>
        private void connectionOnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            //if data is read from the game, it will be in chunks
            //of 1228 bytes and they will be sent to the client by creating
            //an event and calling the delegate using that event to
            // send to the client
            if (e.gameData.Length == 1228)
            {
                BeamNGTelemetryPacket receivedData = byteArrayToStructure<BeamNGTelemetryPacket>(e.gameData);
                receiveBeamNgData?.Invoke(receivedData);
            }
        }

        public void disConnect()
        {
            try
            {
                udpConnection.OnReciveDataFromGame -= connectionOnReciveDataFromGame;
                udpConnection.DisconnectUDP();
                // After nulling, a second disConnect throws inside the try and is only logged.
                udpConnection = null;
            }
            catch (Exception ex)
            {
                IXLANO.Api.Log.writeLog("disConnect", ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        //gets struct of type T from passed byte array
        private static T byteArrayToStructure<T>(byte[] bytes) where T : struct
        {
            // Pinning stops the array moving while its address is read; the finally frees it even
            // when marshalling throws.
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                return Marshal.PtrToStructure<T>(handle.AddrOfPinnedObject());
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
