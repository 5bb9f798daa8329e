/*
 * Runs work off the UI thread. StartTask runs RunImmediately once, then a Device timer runs
 * RunOnEveryTimeInterval each interval, and each run is followed by the assistant data fetch and
 * crawl when UseAssistant is on. A running flag keeps runs from overlapping, a pause flag makes
 * ticks skip, and cancelling the token source stops the timer. The interval and token source are
 * static, so each newly constructed instance replaces them for all instances.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.BaseData;
namespace TALRAREL.Mobile.Utils
{
    public abstract class talrarelBackgroundTask
    {

        static Task taskBackground;
        static CancellationTokenSource tokenSource;
        static TimeSpan timeSpanInterval;
        volatile bool isTaskRunning;
        bool isPauseRequested;
        public enum SystemModels
        {
            State = 0,
            Country = 1
        }

        public talrarelBackgroundTask(TimeSpan intervalTimeSpan)
        {
            timeSpanInterval = intervalTimeSpan;
            tokenSource = new CancellationTokenSource();
        }

        /// <summary>
        /// Starts a sync for each listed model in order: a model listed twice syncs twice, and an
        /// empty list does nothing. StartTask calls the parameterless overload, so this one runs
        /// only when called directly.
        /// </summary>
        protected virtual void RunImmediately(params SystemModels[] systemModels)
        {
            foreach(SystemModels eModel in systemModels)
            {
                switch(eModel)
                {
                    case SystemModels.State:
                        talrarelStateDAL dalState = new talrarelStateDAL();
                        dalState.SyncStatesAsync();
                        break;
                    case SystemModels.Country:
                        talrarelCountryDAL dalCountry = new talrarelCountryDAL();
                        dalCountry.SyncCountryAsync();
                        break;
                }
            }
            
        }

        protected virtual void RunImmediately()
        {
        }

        protected virtual void RunOnEveryTimeInterval()
        {
        }

        protected internal void StartTask()
        {
            CancellationToken cancellationToken = tokenSource.Token;

            // The flag is set before the task is queued so that a timer tick arriving first does
            // not start a second run. The finally block resets it even when the run throws.
            isTaskRunning = true;
            taskBackground = Task.Run(async () => {
                try
                {
                    RunImmediately();
                    if (talrarelConfigurations.UseAssistant)
                        await RunAIAsync();
                }
                finally
                {
                    isTaskRunning = false;
                }
            }, cancellationToken);

            Device.StartTimer(timeSpanInterval, () => {
                // Returning false stops the timer, so the ticks end after CancelTask. A run that
                // has already started is not interrupted, since the token only guards the start of
                // Task.Run.
                if (tokenSource.IsCancellationRequested)
                    return false;
                if (!isTaskRunning && !isPauseRequested)
                {
                    isTaskRunning = true;
                    taskBackground = Task.Run(async () =>
                    {
                        try
                        {
                            RunOnEveryTimeInterval();
                            if (talrarelConfigurations.UseAssistant)
                                await RunAIAsync();
                        }
                        finally
                        {
                            isTaskRunning = false;
                        }
                    }, cancellationToken);
                }
                return true;
            });
        }

        protected internal void CancelTask()
        {
            if (tokenSource != null && tokenSource.Token != null &&
                tokenSource.Token.CanBeCanceled)
                tokenSource.Cancel();
        }

        protected internal void PauseTask()
        {
            isPauseRequested = true;
        }

        protected internal void RestartTask()
        {
            isPauseRequested = false;
        }

        private async Task RunAIAsync()
        {
            try
            {
                talrarelAssistantDAL dalAIIndex = new talrarelAssistantDAL();
                await dalAIIndex.GetAIData();
                dalAIIndex.Crawl();
            }
            catch (Exception ex)
            {
                // Errors from the fetch or crawl are only written to debug output, so a failing
                // run still ends normally.
                System.Diagnostics.Debug.WriteLine(ex);
            }
        }
    }
}
