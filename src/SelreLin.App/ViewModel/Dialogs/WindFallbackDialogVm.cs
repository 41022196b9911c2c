/*
 * Lets the user enter an offset in seconds and shows the start time moved by that offset. The
 * offset in use when a dialog closes becomes the next dialog's starting value.
 */
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;
using System;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class WindFallbackDialogVm : InputDialogVm
    {
        public WindFallbackDialogVm(DateTime startTime)
        {
            _startTime = startTime;
            var group = new DialogInputGroup(
                new DecimalDialogInput(nameof(Delta), R.Delta.Get(), StringFormat: "{0:N1} s"),
                new TextDialogInput("NewTimeString", R.NewTime.Get()) { IsReadonly = true });
            AddInput(group);
            Delta = _defaultDelta;
        }

        public decimal Delta
        {
            get => _delta;
            set
            {
                if (decimal.Equals(_delta, value))
                {
                    return;
                }

                _delta = value;
                // NewTime and NewTimeString are derived from Delta, so their notifications are
                // raised with it.
                OnPropertyChanged(nameof(NewTime));
                OnPropertyChanged(nameof(NewTimeString));
                OnPropertyChanged(nameof(Delta));
            }
        }

        /// <summary>
        /// For example, a start of 10:00:00.000 with Delta 1.5 gives 10:00:01.500. A negative Delta
        /// moves the time earlier.
        /// </summary>
        public DateTime NewTime => _startTime + TimeSpan.FromSeconds((double)Delta);
        public string NewTimeString => NewTime.ToString("HH:mm:ss.fff");
        private readonly DateTime _startTime;

        private decimal _delta;

        /// <summary>
        /// Static, so shared by all instances; it starts at 8 seconds.
        /// </summary>
        private static decimal _defaultDelta = 8;

        protected override void Closing() => _defaultDelta = Delta;
    }
}
