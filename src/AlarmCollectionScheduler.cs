using System;
using System.Threading;
using System.Threading.Tasks;

namespace MELSALIO.Alarms.EnmAlarms
{
    /// <summary>
    /// The AlarmCollectionScheduler supports a robust reader for collecting alarms - retries when necessary
    /// and ensures that the reader is not left in a non-operational state after a normal cycle completes.
    /// </summary>
    public class AlarmCollectionScheduler
    {
        #region Constants
        /// <summary>
        /// Wait between the end of one collection and the start of the next, unless
        /// CollectionInterval is changed.
        /// </summary>
        private const int DEFAULT_COLLECTION_INTERVAL_SECONDS = 10;
        #endregion

        #region Fields
        private Action _alarmCollectionCallback;
        #endregion

        #region Properties
        /// <summary>
        /// Gets or sets the interval between calls to the collection callback.
        /// </summary>
        public TimeSpan CollectionInterval { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="AlarmCollectionScheduler"/> class.
        /// </summary>
        public AlarmCollectionScheduler()
        {
            CollectionInterval = TimeSpan.FromSeconds(DEFAULT_COLLECTION_INTERVAL_SECONDS);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Starts the periodic collection of alarms based on a callback.
        /// </summary>
        /// <param name="callback">Callback method that tries to read all alarms since the last collection.</param>
        public void Start(Action callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }

            // Stored before the task starts, so the loop never invokes a null callback.
            _alarmCollectionCallback = callback;
            // LongRunning asks for a dedicated thread, because the loop never returns and would
            // otherwise hold a thread-pool thread for the life of the process.
            Task.Factory.StartNew(CallbackLoop, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The callback loop runs in a background thread until the process exits.
        /// </summary>
        protected virtual void CallbackLoop()
        {
            while (true)
            {
                try
                {
                    ExecuteCallback();
                }
                catch (Exception)
                {
                    // A failed cycle, such as an unreachable service, is retried after the interval.
                }

                // The wait starts after the callback returns, so a 3-second read with a 10-second
                // interval gives about 13 seconds between starts. CollectionInterval is read on
                // every pass, so a change applies after the current sleep.
                Thread.Sleep(CollectionInterval);
            }
            // ReSharper disable once FunctionNeverReturns
        }

        /// <summary>
        /// Invokes the configured callback.
        /// </summary>
        protected void ExecuteCallback()
        {
            _alarmCollectionCallback.Invoke();
        }
        #endregion
    }
}
