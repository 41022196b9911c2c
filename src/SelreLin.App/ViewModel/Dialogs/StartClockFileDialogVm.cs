/*
 * Gathers choices for an output built per starting class: which classes to include, an optional
 * lap, and whether to split by lane. Class entries come from the compute helpers, grouped and then
 * sorted by start time, and all of them start selected. When the dialog closes, the lane choice is
 * kept in a static field, so the next instance in the same process starts with it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SelreLin.App.Computation;
using SelreLin.App.Data.Entities;
using SelreLin.App.Properties;
using SelreLin.App.ViewModel.Entities;
using SelreLin.Localization.Properties;
using SelreLin.MVVM;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class StartClockFileDialogVm : InputDialogVm
    {
        /// <summary>
        /// Shared by every instance. It is written only in Closing and read at the end of the
        /// constructor.
        /// </summary>
        private static bool _defaultSplitByLane;
        
        public StartClockFileDialogVm(ComputeContext compute)
        {
            var competition = compute.Competition;
            
            var classDescriptors = compute.Helpers
                .SortByStartTimes(compute.Helpers.GroupCcStarting(compute))
                .Select(x => new ClassDescriptorVm(x)).ToList();
            
            Inputs.Add(new BoolDialogInput(nameof(SplitByLane), Resources.SplitByLane_2));

            if (competition.EnableLaps)
            {
                var laps = new List<DialogLapVm>
                {
                    new(-1) { DisplayName = Resources.Total }
                };

                // The loop includes the maximum order. With GetMaxLapOrder returning 2, the list
                // holds Total (-1) followed by 0, 1 and 2, four entries in all.
                for (var i = 0; i <= competition.GetMaxLapOrder(); i++)
                {
                    laps.Add(new(i));
                }

                Inputs.Add(new ItemDialogInput(nameof(SelectedLap), Resources.Lap, laps.ToArray(),
                    labelProp: nameof(DialogLapVm.DisplayName)));

                // This selects the Total entry, so LapIndex starts at -1.
                SelectedLap = laps.FirstOrDefault();
            }
            
            Inputs.Add(new MultiListDialogInput(nameof(SelectedItems), Resources.Class_9, 
                classDescriptors, "Class.DisplayName"));

            // ToList makes a new list, so the selection and the input's item list are separate
            // objects holding the same descriptors.
            SelectedItems = classDescriptors.ToList();

            SplitByLane = _defaultSplitByLane;
        }
        
        private IList selectedItems;
        
        public IList SelectedItems
        {
            get => selectedItems;
            set
            {
                if (Equals(selectedItems, value))
                {
                    return;
                }

                selectedItems = value;
                // SelectedClasses is derived from this list, so its notification is raised as
                // well.
                OnPropertyChanged(nameof(SelectedClasses));
                OnPropertyChanged(nameof(SelectedItems));
            }
        }
        
        public IEnumerable<ComputeHelpers.CcClassDescriptor> SelectedClasses => SelectedItems
            .Cast<ClassDescriptorVm>()
            .Select(x => x.CcClass);

        private DialogLapVm selectedLap;
        
        public DialogLapVm SelectedLap
        {
            get => selectedLap;
            set
            {
                if (Equals(selectedLap, value))
                {
                    return;
                }
                
                selectedLap = value;
                OnPropertyChanged(nameof(LapIndex));
                OnPropertyChanged(nameof(SelectedLap));
            }
        }

        /// <summary>
        /// -1 covers two cases: the Total entry is selected, or laps are disabled and no lap is
        /// selected.
        /// </summary>
        public int LapIndex => SelectedLap?.OrderIndex ?? -1;

        private bool splitByLane;
        
        public bool SplitByLane
        {
            get => splitByLane;
            set
            {
                if (splitByLane == value)
                {
                    return;
                }

                splitByLane = value;
                OnPropertyChanged(nameof(SplitByLane));
            }
        }

        protected override void Closing()
        {
            _defaultSplitByLane = SplitByLane; 
        }

        private class ClassDescriptorVm : PropertyChangedBase
        {
            public ClassDescriptorVm(ComputeHelpers.CcStartingClassDescriptor ccClass)
            {
                CcClass = ccClass;

                // If AsClass is null or its view model is not found, the master class view model
                // is tried instead. Class is typed as object so it can hold either one, and the
                // list input's label path Class.DisplayName goes through it.
                Class = CcClass.AsClass?.FindVm<ClassVm>()
                        ??
                        (object)CcClass.AsMasterClass?.FindVm<MasterClassVm>();
            }
            
            public ComputeHelpers.CcStartingClassDescriptor CcClass { get; }
            
            public object Class { get; }
        }
    }
}
