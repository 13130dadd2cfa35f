/*
 * Polls a Fortnite cosmetics API on a timer and hands each result to subscribers through the
 * GetDataFromGame event. Each tick queues an unstarted task and starts a thread that drains the
 * queue under a lock, so requests run one after another. A request searches all battle-royale
 * cosmetics that have meta tags and passes the response data, wrapped in FortnitetEventArgs, to
 * the event. Dispose stops the timer and drops the queue and client.
 */
using Fortnite_API;
using Fortnite_API.Endpoints.V2;
using Fortnite_API.Objects;
using Fortnite_API.Objects.V2;
using BRIVODOR.Properties;
using IXLANO.Api;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace IXLANO.Games.Fortnite
{
    public class clsFortniteModel : IDisposable
    {
        private bool _disposedValue;
        /// <summary>
        /// The lock object is static, so requests from every instance of this class are serialized
        /// against each other, not just within one instance.
        /// </summary>
        private readonly static object _object = new object();
        System.Timers.Timer _timer;
        public delegate void OnFortniteGameData(object sender, FortnitetEventArgs packet);
        public event OnFortniteGameData GetDataFromGame;
        private string apiKey = string.Empty;
        private FortniteApiClient api;

        private Queue<Task> DataProcess;
        /// <summary>
        /// The interval is in milliseconds, as System.Timers.Timer expects. The timer starts here,
        /// so the first request fires one interval after construction, not immediately.
        /// </summary>
        public clsFortniteModel(int interval)
        {
            _disposedValue = false;
            apiKey = Settings.Default.fortniteApiKey;
            api = new FortniteApiClient(apiKey);
            DataProcess = new Queue<Task>();
            this._timer = new System.Timers.Timer()
            {
                Interval = interval
            };
            this._timer.Elapsed += this._timer_Elapsed;
            this._timer.Start();
        }

        private void _timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            try
            {
                // For every timer tick queue loop until empty queue. The task is queued unstarted;
                // ProcessQueue runs it. The queue is touched only inside the lock, so a tick waits
                // while a request runs.
                lock (_object)
                {
                    DataProcess.Enqueue(new Task(() => Get_api_data().Wait()));
                }
                // Each tick starts its own thread. If another thread is already draining, this one
                // blocks on the lock and may then find the queue already empty.
                new Thread(() => { ProcessQueue(); }).Start();
            }
            catch (Exception error)
            {
                Log.writeLog("_timer_Elapsed", error, Log.LogLeval.ERROR, true);
            }
        }
        private async void ProcessQueue()
        {
            try
            {
                lock (_object)
                {
                    // Ticks cannot enqueue while this lock is held, so the loop drains whatever
                    // piled up before it took the lock.
                    while (DataProcess.Count != 0)
                    {
                        Task task = DataProcess.Dequeue();
                        // RunSynchronously is only valid on a task in the Created state. It runs the
                        // request on this thread inside the lock, so requests run one at a time.
                        if (task.Status == TaskStatus.Created)
                        {
                            task.RunSynchronously();
                        }
                    }

                }

            }
            catch (Exception error)
            {
                Log.writeLog("ProcessQueue", error, Log.LogLeval.ERROR, true);
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        private async Task Get_api_data()
        {
            try
            {
                CosmeticsV2Endpoints x = api.V2.Cosmetics;
                // This setting limits the search to cosmetics that have meta tags.
                Action<BrCosmeticV2SearchProperties> action = action2 => {
                    action2.HasMetaTags = true;
                };
                ApiResponse<List<BrCosmeticV2>> apiResponse = await x.SearchAllBrAsync(action, default(CancellationToken));
                api.V2.Cosmetics.GetBrNewAsync(null, default(CancellationToken));
                api.V2.Shop.GetBrCombinedAsync(null, default(CancellationToken));
                Object obj = apiResponse.Data;
                // With no subscriber the event is null, so this call throws and the catch below
                // logs the exception.
                GetDataFromGame(this, new FortnitetEventArgs(obj));
            }
            catch (Exception error)
            {
                Log.writeLog("Get_api_data", error, Log.LogLeval.ERROR, true);
            }

        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag makes repeated Dispose calls do nothing after the first.
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    if(DataProcess != null)
                    {
                        DataProcess.Clear();
                        DataProcess = null;
                    }
                    if(api != null)
                    {
                        api = null;
                    }
                    _timer.Stop();
                    _timer.Dispose();
                }
                this._disposedValue = true;
                GC.Collect();
            }
        }
    }

}
