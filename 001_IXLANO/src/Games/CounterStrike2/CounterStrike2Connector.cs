namespace IXLANO.Games.CounterStrike2
{
    using IXLANO.Api;
    using System;
    using System.IO;
    using System.Net;
    using System.Text;
    using System.Threading;

    /// <summary>
    /// Receives the game-state updates Counter-Strike 2 POSTs as JSON to the uri named in
    /// gamestate_integration_IXLANO.cfg (Resources.gamestate_integration_IXLANO), and raises
    /// receiveCs2Data with each, one at a time in the order they arrive.
    /// </summary>
    public class CounterStrike2Connector
    {
        /// <summary>
        /// The port of the uri in gamestate_integration_IXLANO.cfg.
        /// </summary>
        internal static int port = 3000;

        private HttpListener listener;

        public event Action<GameState> receiveCs2Data;

        public void connect()
        {
            try
            {
                listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                new Thread(listen) { IsBackground = true, Name = "CounterStrike2Connector" }.Start(listener);
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(connect), ex, Log.LogLeval.ERROR, true);
            }
        }

        public void disConnect()
        {
            try
            {
                listener?.Close();
                listener = null;
            }
            catch (Exception ex)
            {
                Log.writeLog(nameof(disConnect), ex, Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Answers each POST with 200 before parsing it, so the game never waits on the effects.
        /// Ends when disConnect closes the listener.
        /// </summary>
        private void listen(object state)
        {
            HttpListener httpListener = (HttpListener)state;
            while (httpListener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = httpListener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                try
                {
                    string body;
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        body = reader.ReadToEnd();
                    }
                    context.Response.StatusCode = 200;
                    context.Response.Close();

                    receiveCs2Data?.Invoke(new GameState(body));
                }
                catch (Exception ex)
                {
                    Log.writeLog(nameof(listen), ex, Log.LogLeval.ERROR, true);
                }
            }
        }
    }
}
