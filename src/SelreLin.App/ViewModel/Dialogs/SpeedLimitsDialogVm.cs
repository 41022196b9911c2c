/*
 * Shows the stored minimum and maximum speed settings as two grouped number inputs bound to
 * nullable properties. The values are read from the settings once, at construction. Nothing in
 * this class writes them back or checks that the minimum stays below the maximum.
 */
using SelreLin.App.Properties;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class SpeedLimitsDialogVm : InputDialogVm
    {
        public SpeedLimitsDialogVm()
        {
            var settings = Properties.Settings.Default;

            SpeedMin = settings.SpeedMin;
            SpeedMax = settings.SpeedMax; 

            AddInput(new DialogInputGroup(
                new NumberDialogInput(nameof(SpeedMin), Resources.SpeedMinimum),
                new NumberDialogInput(nameof(SpeedMax), Resources.SpeedMaximum)));
        }

        private int? speedMin;
        
        /// <summary>
        /// Null is accepted, and Equals treats two nulls as equal, so setting null over null raises
        /// no notification.
        /// </summary>
        public int? SpeedMin
        {
            get => speedMin;
            set
            {
                if (Equals(speedMin, value))
                {
                    return;
                }
                
                speedMin = value;
                OnPropertyChanged(nameof(SpeedMin));
            }
        }

        private int? speedMax;

        public int? SpeedMax
        {
            get => speedMax;
            set
            {
                if (Equals(speedMax, value))
                {
                    return;
                }
                
                speedMax = value;
                OnPropertyChanged(nameof(SpeedMax));
            }
        }
    }
}
