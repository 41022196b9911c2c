/*
 * Builds the settings dialog for the start lights: a password and a timeout, one flag for the
 * control view, three flags for the coach gate, and five flags for each of three views. The
 * constructor first adds the inputs in display order, then copies the stored flags from the given
 * views into the properties. Each input is given the name of the property it edits. Every property
 * setter returns early on an unchanged value and otherwise raises a change notification, so
 * callers read the edited choices back from the properties once the dialog has closed.
 */
using System;
using SelreLin.App.Data.Entities;
using SelreLin.Localization.Properties;
using SelreLin.Live.Types.StartLights;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class StartLightsConfigDialogVm : InputDialogVm
    {
        /// <summary>
        /// Backing fields start at their defaults (null and false) until the constructor assigns
        /// them from the arguments.
        /// </summary>
        private string _password;
        private int? _infoTimeout;
        private bool _controlInfo;
        private bool _gateInfo;
        private bool _gateCountdown;
        private bool _gateClock;
        /// <summary>
        /// The View1, View2 and View3 groups back the center, right and left view inputs, in that
        /// order; the numbering does not follow the screen from left to right.
        /// </summary>
        private bool _view1Current;
        private bool _view1Next;
        private bool _view1Info;
        private bool _view1Countdown;
        private bool _view1Clock;
        private bool _view2Current;
        private bool _view2Next;
        private bool _view2Info;
        private bool _view2Countdown;
        private bool _view2Clock;
        private bool _view3Current;
        private bool _view3Next;
        private bool _view3Info;
        private bool _view3Countdown;
        private bool _view3Clock;

        /// <summary>
        /// The competition is read only for its coach flag. The views argument and each of its five
        /// members are dereferenced without a null check, so all must be present.
        /// </summary>
        public StartLightsConfigDialogVm(Competition competition, string password, int? infoTimeout,
            Views views)
        {
            // These two are assigned before the inputs are built because the password input is
            // also given the current Password value directly.
            Password = password;
            InfoTimeout = infoTimeout;

            // The password and the timeout share one group, so they are shown together ahead of
            // every flag row.
            AddInput(new DialogInputGroup(
                new PasswordDialogInput(
                    nameof(Password), R.password.Get(), Password),
                new NumberDialogInput(
                    nameof(InfoTimeout), R.timeout.Get() + " (s)", 1)
            ));

            // Each label is added on its own just before the group it heads, so the order of these
            // calls sets the order on screen.
            AddInput(new LabelDialogInput(R.control.Get()));
            AddInput(new DialogInputGroup(
                new BoolDialogInput(
                    nameof(ControlInfo), R.info.Get(), 5)
            ));

            // The coach section is added only when the competition has a coach request; otherwise
            // no gate inputs appear at all.
            if (competition.ActualCoachRequest)
            {
                AddInput(new LabelDialogInput(R.Coach.Get()));
                // The two empty labels bring the coach group to five entries, the same count as
                // each view group below, although it holds only three flags.
                AddInput(new DialogInputGroup(
                    new BoolDialogInput(nameof(GateInfo), R.info.Get(), 5),
                    new BoolDialogInput(nameof(GateCountdown), R.countdown.Get(), 5),
                    new BoolDialogInput(nameof(GateClock), R.clock.Get(), 5),
                    new LabelDialogInput(""),
                    new LabelDialogInput("")));
            }

            // The caption joins the localized word for view with the lowercased position name, so
            // each position needs its own resource string.
            AddInput(new LabelDialogInput(R.view.Get() + " " + R.center.Get().ToLower()));
            AddInput(new DialogInputGroup(
                new BoolDialogInput(nameof(View1Current), R.current.Get(), 5),
                new BoolDialogInput(nameof(View1Next), R.next.Get(), 5),
                new BoolDialogInput(nameof(View1Info), R.info.Get(), 5),
                new BoolDialogInput(nameof(View1Countdown), R.countdown.Get(), 5),
                new BoolDialogInput(nameof(View1Clock), R.clock.Get(), 5)
            ));
            AddInput(new LabelDialogInput(R.view.Get() + " " + R.right.Get().ToLower()));
            AddInput(new DialogInputGroup(
                new BoolDialogInput(nameof(View2Current), R.current.Get(), 5),
                new BoolDialogInput(nameof(View2Next), R.next.Get(), 5),
                new BoolDialogInput(nameof(View2Info), R.info.Get(), 5),
                new BoolDialogInput(nameof(View2Countdown), R.countdown.Get(), 5),
                new BoolDialogInput(nameof(View2Clock), R.clock.Get(), 5)
            ));
            AddInput(new LabelDialogInput(R.view.Get() + " " + R.left.Get().ToLower()));
            AddInput(new DialogInputGroup(
                new BoolDialogInput(nameof(View3Current), R.current.Get(), 5),
                new BoolDialogInput(nameof(View3Next), R.next.Get(), 5),
                new BoolDialogInput(nameof(View3Info), R.info.Get(), 5),
                new BoolDialogInput(nameof(View3Countdown), R.countdown.Get(), 5),
                new BoolDialogInput(nameof(View3Clock), R.clock.Get(), 5)
            ));


            // The stored flags are copied only after every input exists. Because the fields start
            // false and the setters return on equal values, only flags stored as true raise a
            // change notification here.
            ControlInfo = views.ViewControl.ShowInfo;

            // The gate flags are loaded even when the coach section was left out, so their stored
            // values pass through unchanged although no input shows them.
            GateInfo = views.ViewGate.ShowInfo;
            GateCountdown = views.ViewGate.ShowCountdown;
            GateClock = views.ViewGate.ShowClock;

            View1Current = views.View1.ShowCurrent;
            View1Next = views.View1.ShowNext;
            View1Info = views.View1.ShowInfo;
            View1Countdown = views.View1.ShowCountdown;
            View1Clock = views.View1.ShowClock;

            View2Current = views.View2.ShowCurrent;
            View2Next = views.View2.ShowNext;
            View2Info = views.View2.ShowInfo;
            View2Countdown = views.View2.ShowCountdown;
            View2Clock = views.View2.ShowClock;

            View3Current = views.View3.ShowCurrent;
            View3Next = views.View3.ShowNext;
            View3Info = views.View3.ShowInfo;
            View3Countdown = views.View3.ShowCountdown;
            View3Clock = views.View3.ShowClock;
        }

        /// <summary>
        /// Password comparison is ordinal, so a change in letter case alone counts as a change and
        /// raises a notification.
        /// </summary>
        public string Password
        {
            get => _password;
            set
            {
                // The static string.Equals accepts null on either side, so two nulls count as
                // equal and no notification is raised.
                if (string.Equals(_password, value, StringComparison.Ordinal)) return;
                _password = value;
                OnPropertyChanged(nameof(Password));
            }
        }

        /// <summary>
        /// A null timeout is allowed. Lifted equality treats null and null as equal, while null and
        /// 5 differ, so moving between empty and a number does notify.
        /// </summary>
        public int? InfoTimeout
        {
            get => _infoTimeout;
            set
            {
                if (_infoTimeout == value) return;
                _infoTimeout = value;
                OnPropertyChanged(nameof(InfoTimeout));
            }
        }

        /// <summary>
        /// Sole flag for the control view; it has info only and no current, next, countdown or
        /// clock flags.
        /// </summary>
        public bool ControlInfo
        {
            get => _controlInfo;
            set
            {
                if (_controlInfo == value) return;
                _controlInfo = value;
                OnPropertyChanged(nameof(ControlInfo));
            }
        }

        /// <summary>
        /// The three gate flags are bound only when the coach section was added in the constructor.
        /// </summary>
        public bool GateInfo
        {
            get => _gateInfo;
            set
            {
                if (_gateInfo == value) return;
                _gateInfo = value;
                OnPropertyChanged(nameof(GateInfo));
            }
        }

        public bool GateCountdown
        {
            get => _gateCountdown;
            set
            {
                if (_gateCountdown == value) return;
                _gateCountdown = value;
                OnPropertyChanged(nameof(GateCountdown));
            }
        }

        public bool GateClock
        {
            get => _gateClock;
            set
            {
                if (_gateClock == value) return;
                _gateClock = value;
                OnPropertyChanged(nameof(GateClock));
            }
        }
        /// <summary>
        /// View1 is captioned as the center view in the constructor.
        /// </summary>
        public bool View1Current
        {
            get => _view1Current;
            set
            {
                if (_view1Current == value) return;
                _view1Current = value;
                OnPropertyChanged(nameof(View1Current));
            }
        }
        public bool View1Next
        {
            get => _view1Next;
            set
            {
                if (_view1Next == value) return;
                _view1Next = value;
                OnPropertyChanged(nameof(View1Next));
            }
        }
        public bool View1Info
        {
            get => _view1Info;
            set
            {
                if (_view1Info == value) return;
                _view1Info = value;
                OnPropertyChanged(nameof(View1Info));
            }
        }
        public bool View1Countdown
        {
            get => _view1Countdown;
            set
            {
                if (_view1Countdown == value) return;
                _view1Countdown = value;
                OnPropertyChanged(nameof(View1Countdown));
            }
        }
        public bool View1Clock
        {
            get => _view1Clock;
            set
            {
                if (_view1Clock == value) return;
                _view1Clock = value;
                OnPropertyChanged(nameof(View1Clock));
            }
        }


        /// <summary>
        /// View2 is captioned as the right view in the constructor.
        /// </summary>
        public bool View2Current
        {
            get => _view2Current;
            set
            {
                if (_view2Current == value) return;
                _view2Current = value;
                OnPropertyChanged(nameof(View2Current));
            }
        }
        public bool View2Next
        {
            get => _view2Next;
            set
            {
                if (_view2Next == value) return;
                _view2Next = value;
                OnPropertyChanged(nameof(View2Next));
            }
        }
        public bool View2Info
        {
            get => _view2Info;
            set
            {
                if (_view2Info == value) return;
                _view2Info = value;
                OnPropertyChanged(nameof(View2Info));
            }
        }
        public bool View2Countdown
        {
            get => _view2Countdown;
            set
            {
                if (_view2Countdown == value) return;
                _view2Countdown = value;
                OnPropertyChanged(nameof(View2Countdown));
            }
        }
        public bool View2Clock
        {
            get => _view2Clock;
            set
            {
                if (_view2Clock == value) return;
                _view2Clock = value;
                OnPropertyChanged(nameof(View2Clock));
            }
        }


        /// <summary>
        /// View3 is captioned as the left view in the constructor.
        /// </summary>
        public bool View3Current
        {
            get => _view3Current;
            set
            {
                if (_view3Current == value) return;
                _view3Current = value;
                OnPropertyChanged(nameof(View3Current));
            }
        }
        public bool View3Next
        {
            get => _view3Next;
            set
            {
                if (_view3Next == value) return;
                _view3Next = value;
                OnPropertyChanged(nameof(View3Next));
            }
        }
        public bool View3Info
        {
            get => _view3Info;
            set
            {
                if (_view3Info == value) return;
                _view3Info = value;
                OnPropertyChanged(nameof(View3Info));
            }
        }
        public bool View3Countdown
        {
            get => _view3Countdown;
            set
            {
                if (_view3Countdown == value) return;
                _view3Countdown = value;
                OnPropertyChanged(nameof(View3Countdown));
            }
        }

        public bool View3Clock
        {
            get => _view3Clock;
            set
            {
                if (_view3Clock == value) return;
                _view3Clock = value;
                OnPropertyChanged(nameof(View3Clock));
            }
        }
    }
}
