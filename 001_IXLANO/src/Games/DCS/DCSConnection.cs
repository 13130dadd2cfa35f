using IXLANO.Api;
using System;
using System.Globalization;
using System.Reflection;
using System.Text;

namespace IXLANO.Games.DCS
{
    /// <summary>
    /// Listens for the datagrams the export script (Resources.export_dcs, installed by
    /// InitializeGames.initializeDCS) sends from DCS World and raises each one as a DCSModel.
    /// </summary>
    public class DCSConnection
    {
        /// <summary>
        /// The port the export script sends to on 127.0.0.1.
        /// </summary>
        public const int port = 41230;

        UdpGameConnection _connection;

        public event EventHandler<DCSModel> receiveDCSData;

        public void connect()
        {
            _connection = new UdpGameConnection(port, "127.0.0.1");
            _connection.OnReciveDataFromGame += _connection_OnReciveDataFromGame;
        }

        /// <summary>
        /// A datagram is KEY=value pairs separated by ';', for example
        /// "IAS=120.5;LG=1;...;EJECTION=1". Keys name DCSModel fields; unknown keys are skipped.
        /// </summary>
        private void _connection_OnReciveDataFromGame(object sender, GameDataEventArgs e)
        {
            try
            {
                DCSModel model = new DCSModel();
                foreach (string pair in Encoding.ASCII.GetString(e.gameData).Split(';'))
                {
                    string[] keyValue = pair.Split('=');
                    FieldInfo field = typeof(DCSModel).GetField(keyValue[0].Trim());
                    if (keyValue.Length == 2 && field != null)
                    {
                        field.SetValue(model, field.FieldType == typeof(string) ? (object)keyValue[1].Trim() : float.Parse(keyValue[1], CultureInfo.InvariantCulture));
                    }
                }
                receiveDCSData?.Invoke(this, model);
            }
            catch (Exception ex)
            {
                Log.writeLog("_connection_OnReciveDataFromGame", ex, Log.LogLeval.ERROR, true);
            }
        }

        public void DisconnectUDP()
        {
            try
            {
                _connection.OnReciveDataFromGame -= _connection_OnReciveDataFromGame;
                _connection.DisconnectUDP();
                _connection = null;
            }
            catch (Exception ex)
            {
                Log.writeLog("DisconnectUDP", ex, Log.LogLeval.ERROR, true);
            }
        }
    }
}
