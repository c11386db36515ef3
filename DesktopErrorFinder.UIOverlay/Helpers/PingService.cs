/*
 * Reports an "active" event through the analyzer once when Execute is called and again every four
 * hours. Execute is async void, so its caller never awaits it. The loop runs for as long as the
 * PeriodicTimer keeps ticking.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DesktopErrorFinder.Analysis;

namespace DesktopErrorFinder.UIOverlay.Helpers
{
    class PingService
    {
        private readonly IAnalyzer _analyzer;
        private readonly PeriodicTimer _timer = new PeriodicTimer(TimeSpan.FromHours(4));

        public PingService(IAnalyzer analyzer)
        {
            _analyzer = analyzer;
        }

        internal async void Execute()
        {
            await DoPingCheckAsync();

            while (await _timer.WaitForNextTickAsync())
            {
                await DoPingCheckAsync();
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task.
        /// </summary>
        private Task DoPingCheckAsync()
        {
            _analyzer.TrackEvent("active", "", "", "", "");
            return Task.CompletedTask;
        }
    }
}
