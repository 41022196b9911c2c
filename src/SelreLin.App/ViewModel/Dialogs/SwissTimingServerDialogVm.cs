/*
 * Collects connection settings for a timing server, either a TCP address and port or a serial port
 * and baud rate. The mode decides which inputs are shown: changing Mode clears the input list and
 * rebuilds it for the new mode. The chosen mode and baud rate are kept in static fields when the
 * dialog closes, so the next dialog in the same process opens with them. The address and port come
 * from the caller every time.
 */
using System;
using System.Linq;
using SelreLin.Localization;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class SwissTimingServerDialogVm : InputDialogVm
    {
        private string[] _serialPorts;
        private string _tcpAddress;
        private ushort _tcpPort;
        private string _serialPort;
        private int _serialBaudRate;

        /// <summary>
        /// Fixed set offered for the baud rate; the default of 9600 is one of these values.
        /// </summary>
        private static readonly int[] AvailableBaudRates = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
        /// <summary>
        /// These statics are shared by every instance of the dialog and are only written in
        /// Closing.
        /// </summary>
        private static ServerMode _defaultMode = ServerMode.TcpClient;

        private static int _defaultSerialBaudRate = 9600;
        private ServerMode _mode;

        public SwissTimingServerDialogVm(string[] serialPorts,
            string defaultAddress, ushort defaultPort)
        {
            _serialPorts = serialPorts;

            // The mode is written to the field, not through the setter, because the setter would
            // rebuild the inputs and the later AddInputs call would then add a second copy of
            // them.
            _mode = _defaultMode;
            TcpAddress = defaultAddress;
            TcpPort = defaultPort;
            // With no serial ports available, FirstOrDefault leaves SerialPort null.
            SerialPort = serialPorts.FirstOrDefault();
            SerialBaudRate = _defaultSerialBaudRate;

            AddInputs();
        }

        public string TcpAddress
        {
            get => _tcpAddress;
            set
            {
                if (string.Equals(_tcpAddress, value, StringComparison.Ordinal)) return;
                _tcpAddress = value;
                OnPropertyChanged(nameof(TcpAddress));
            }
        }

        public ushort TcpPort
        {
            get => _tcpPort;
            set
            {
                if (_tcpPort == value) return;
                _tcpPort = value;
                OnPropertyChanged(nameof(TcpPort));
            }
        }

        public string SerialPort
        {
            get => _serialPort;
            set
            {
                if (string.Equals(_serialPort, value, StringComparison.Ordinal)) return;
                _serialPort = value;
                OnPropertyChanged(nameof(SerialPort));
            }
        }

        public int SerialBaudRate
        {
            get => _serialBaudRate;
            set
            {
                if (_serialBaudRate == value) return;
                _serialBaudRate = value;
                OnPropertyChanged(nameof(SerialBaudRate));
            }
        }

        /// <summary>
        /// Any change of mode rebuilds the input list so that only the fields for that mode are
        /// shown.
        /// </summary>
        public ServerMode Mode
        {
            get => _mode;
            set
            {
                if (value == _mode) return;
                _mode = value;
                OnPropertyChanged(nameof(Mode));
                SetPropertyChanged(nameof(Mode));

                UpdateInputs();
            }
        }

        /// <summary>
        /// Clearing comes before adding so that the fields of the old mode do not remain next to
        /// those of the new one.
        /// </summary>
        private void UpdateInputs()
        {
            Inputs.Clear();
            AddInputs();
            InputsChanged();
        }

        private void AddInputs()
        {
            // The mode picker is always the first input and lists the values of the enum, so the
            // user can switch back after a rebuild.
            AddInput(
                new ItemDialogInput(
                    nameof(Mode), null, typeof(ServerMode)));
            switch (Mode)
            {
                case ServerMode.TcpClient:
                    AddInput(
                        new TextDialogInput(
                            nameof(TcpAddress), R.address.Get()));
                    AddInput(
                        new NumberDialogInput(
                            nameof(TcpPort), R.port.Get(), 1, 65535));
                    break;
                case ServerMode.Serial:
                    // The port choices are the array captured at construction; ports that appear
                    // later are not offered until a new dialog is opened.
                    AddInput(
                        new ItemDialogInput(
                            nameof(SerialPort), R.port.Get(), _serialPorts));
                    AddInput(
                        new ItemDialogInput(
                            nameof(SerialBaudRate), R.baudRate.Get(), AvailableBaudRates));
                    break;
            }
        }

        /// <summary>
        /// Only the mode and baud rate are remembered. A serial port or address entered now does
        /// not carry over to the next dialog.
        /// </summary>
        protected override void Closing()
        {
            _defaultMode = Mode;
            _defaultSerialBaudRate = SerialBaudRate;
        }

        /// <summary>
        /// Each value has a localized description that can serve as its display text in the mode
        /// picker.
        /// </summary>
        public enum ServerMode
        {
            [LocalizedDescription(R.TcpClient)] TcpClient, [LocalizedDescription(R.Serial)] Serial
        }
    }
}
