using SelreLin.Net.Communication;

namespace SelreLin.Timing.Devices
{
    /// <summary>
    /// Limetime station
    /// </summary>
    [LimetimeConnectionMethod("https://api.chrono.zelbike.ru"), TimingDevice("Limetime", TimingType.SplitOrFinish)]
    public class LimetimeDevice : TimingDevice
    {
        private Task? _runTask;
        private AutoResetEvent? _stopEvent;
        public LimetimeClient LimetimeClient => Client as LimetimeClient ?? throw new InvalidOperationException();

        public bool RaceSelected => LimetimeClient.SelectedRace != null;

        public override void Start()
        {
            if (!RaceSelected)
                return;

            if (Running)
                return;

            Client.Start();
            Running = true;

            _stopEvent = new AutoResetEvent(false);

            _runTask = new Task(Run, TaskCreationOptions.LongRunning);
            _runTask.Start();

            base.Start();
        }

        public override void Stop()
        {
            if (!Running)
                return;

            Client.Stop();
            Running = false;

            if (_runTask != null)
            {
                _stopEvent?.Set();
                _runTask.Wait(1000);
                _runTask = null;
                _stopEvent = null;
            }

            base.Stop();
        }

        private void Run()
        {
            while (Running)
            {
                try
                {
                    GetResults(true);

                    if (_stopEvent?.WaitOne(Math.Max(LimetimeClient.UpdateInterval, 1000)) ?? true)
                        break;
                }
                catch //stopped
                {
                    if (Running)
                        Thread.Sleep(1000);
                }
            }
        }

        public void SetRace(LimetimeClient.ListEntry listEntry)
        {
            LimetimeClient.SelectedRace = listEntry;
        }

        public void GetResults() => GetResults(false);

        private void GetResults(bool suppressWarnings)
        {
            if (!RaceSelected)
                return;

#if !DEBUG
            try
#endif
            {
                var laps = LimetimeClient.GetLaps();

                HandleLaps(laps, suppressWarnings);
            }
#if !DEBUG
            catch (LimetimeClient.LimetimeException ex)
            {
                var evtArgs = new TimingEventArgs(null, Name, Type, true);
                evtArgs.SetError(ex.LimetimeMessage);

                ReceivedTiming(evtArgs);
            }
#endif
        }

        private void HandleLaps(LimetimeClient.Lap[] laps, bool suppressWarnings)
        {
            foreach (var lap in laps)
            {
                var timeZone = TimeSpan.FromHours(LimetimeClient.SelectedRace?.TimeZone ?? 0);
                var time = lap.LapDateTime?.TimeOfDay + timeZone;

                ReceivedTiming(new TimingEventArgs(null, Name, lap.RegistrationNumber?.ToString(), null, time, TimingType.SplitOrFinish, lap.LapIndex - 1)
                {
                    SuppressWarnings = suppressWarnings
                });
            }
        }
    }
}
