/*
 * Polls the game's local HTTP endpoints for indicators and state from a Windows Forms timer,
 * deserializes each JSON reply and raises one event per successful reading. Each tick starts both
 * requests without awaiting them. One static HttpClient with a 100 ms timeout serves all requests.
 * connect starts the polling, and disconnect stops and disposes the timer.
 */
namespace IXLANO.Games.WarThunder
{
    using System;
    using System.Net.Http;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Carries the reading typed as object: handlers of the indicators event receive an Indicators
    /// and handlers of the state event a State, and they must cast accordingly.
    /// </summary>
    public sealed class DataEventArgs : EventArgs
    {
        public object gameData { get; private set; }

        public DataEventArgs(object _gameData)
        {
            this.gameData = _gameData;
        }
    }

    public class WarThunderConnection
    {
        private const string IpAddress = "127.0.0.1";

        private const string UrlIndicators = "http://127.0.0.1:8111/indicators";

        private const string UrlState = "http://127.0.0.1:8111/state";

        private CancellationTokenSource tokenSource = new CancellationTokenSource();

        /// <summary>
        /// Static, so every instance shares one client and each new constructor call disposes it
        /// and replaces it for all of them.
        /// </summary>
        private static HttpClient Client;

        public System.Windows.Forms.Timer telemetryTimer;

        public delegate void ReciveIndicatorsDataFromGame(object sender, DataEventArgs e);

        public event ReciveIndicatorsDataFromGame OnReciveIndicatorsDataFromGame;

        public delegate void ReciveStateDataFromGame(object sender, DataEventArgs e);

        public event ReciveStateDataFromGame OnReciveStateDataFromGame;

        public WarThunderConnection()
        {
            Client?.Dispose();
            Client = new HttpClient();
            // A request slower than 100 ms is cancelled; getData turns that into an empty string,
            // so that tick simply yields no event.
            Client.Timeout = TimeSpan.FromMilliseconds(100);

            this.telemetryTimer = new System.Windows.Forms.Timer();
            // Tick is raised through the message loop of the thread that owns the timer, so the
            // awaits in the handlers resume there and events are raised on that thread.
            this.telemetryTimer.Interval = 1;
            this.telemetryTimer.Tick += new EventHandler(this.telemetryTimerTick);
        }

        /// <summary>
        /// Both get methods are async void and return at their first await, so the two requests
        /// overlap. Later ticks can start new requests before earlier replies arrive, and the two
        /// events can fire in either order.
        /// </summary>
        private async void telemetryTimerTick(object sender, EventArgs e)
        {
            try
            {
                getIndicatorsData();
                getStateData();
                await Task.Delay(1, tokenSource.Token);
            }
            catch (TaskCanceledException)
            {
            }
        }

        /// <summary>
        /// Async void: an exception here cannot be caught by the caller. getData swallows HTTP
        /// failures; malformed JSON makes Deserialize throw, which is logged here and counts as no
        /// reading.
        /// </summary>
        public async void getIndicatorsData()
        {
            try
            {
                string result = await getData(UrlIndicators);
                if (!String.IsNullOrEmpty(result))
                {
                    Indicators warThunderIndicators = JsonSerializer.Deserialize<Indicators>(result);

                    if (warThunderIndicators != null && this.OnReciveIndicatorsDataFromGame != null)
                    {
                        this.OnReciveIndicatorsDataFromGame(this, new DataEventArgs(warThunderIndicators));
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog(nameof(getIndicatorsData), ex, Api.Log.LogLeval.ERROR, true);
            }

        }

        public async void getStateData()
        {
            try
            {
                string result = await getData(UrlState);
                if (!String.IsNullOrEmpty(result))
                {
                    State warThunderState = JsonSerializer.Deserialize<State>(result);

                    if (this.OnReciveStateDataFromGame != null)
                    {
                        this.OnReciveStateDataFromGame(this, new DataEventArgs(warThunderState));
                    }
                }
            }
            catch (Exception ex)
            {
                Api.Log.writeLog(nameof(getStateData), ex, Api.Log.LogLeval.ERROR, true);
            }
        }

        /// <summary>
        /// Only starts the timer; no request is made here, so events begin once a tick finds the
        /// endpoint answering.
        /// </summary>
        public void connect()
        {
            this.telemetryTimer.Start();
        }

        public void disconnect()
        {
            // Requests already started keep running and can still raise events after this returns.
            this.telemetryTimer.Stop();
            this.telemetryTimer.Dispose();
        }

        /// <summary>
        /// Any failure comes back as an empty string, which both callers treat as no reading: a
        /// timeout, a refused connection, or a non-success status caught by
        /// EnsureSuccessStatusCode.
        /// </summary>
        public static async Task<string> getData(string url)
        {
            try
            {
                HttpResponseMessage response = await Client.GetAsync(url);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync();
            }
            catch
            {
                return String.Empty;
            }
        }
    }
}
