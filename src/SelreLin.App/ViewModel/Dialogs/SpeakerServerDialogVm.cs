/*
 * Collects a server port and up to two feature switches, start lights and TV. A switch appears
 * only when its show flag is set. Its value starts true only when both its show and toggled flags
 * are set, so a hidden switch is always false. The properties are seeded before the port input and
 * the switch group are registered.
 */
using System.Collections.Generic;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class SpeakerServerDialogVm : InputDialogVm
    {
        public SpeakerServerDialogVm(int port, bool showStartLights, bool startLightsToggled,
            bool showTv, bool tvToggled)
        {
            Port = port;

            // Example: showStartLights false with startLightsToggled true gives false, so an
            // option that is not shown never starts enabled.
            EnableStartLights = showStartLights && startLightsToggled;
            EnableTv = showTv && tvToggled;
            
            // The bounds 1 and 65535 span the valid TCP and UDP port numbers and leave out 0.
            AddInput(new NumberDialogInput(nameof(Port), R.Port.Get(), 1, 65535));
            
            var list = new List<DialogInput>();

            if (showStartLights)
            {
                list.Add(new BoolDialogInput(nameof(EnableStartLights), R.StartLights.Get()));
            }
            
            if (showTv)
            {
                list.Add(new BoolDialogInput(nameof(EnableTv), R.TvServer.Get()));
            }
            
            // When both show flags are false, the group is built from an empty array.
            AddInput(new DialogInputGroup(list.ToArray()));
        }
        
        private int port;
        public int Port
        {
            get => port;
            set
            {
                if (port == value)
                {
                    return;
                }

                port = value;
                OnPropertyChanged(nameof(Port));
            }
        }
        
        private bool enableStartLights;
        
        public bool EnableStartLights
        {
            get => enableStartLights;
            set
            {
                if (enableStartLights == value)
                {
                    return;
                }
                
                enableStartLights = value;
                OnPropertyChanged(nameof(EnableStartLights));
            }
        }
        
        private bool enableTv;
        
        public bool EnableTv
        {
            get => enableTv;
            set
            {
                if (enableTv == value)
                {
                    return;
                }
                
                enableTv = value;
                OnPropertyChanged(nameof(EnableTv));
            }
        }
    }
}
