/*
 * Builds an input dialog for picking a timing device type, its timing kind and one connection
 * method, then creates the device view model from the entered values. The constructor reads each
 * type's TimingDeviceAttribute and ConnectionMethodAttribute entries into maps keyed by device
 * name. Each change of DeviceName or ConnectionMethod goes through UpdateInputs, which keeps the
 * device selector and rebuilds the other inputs. LoadDeviceConfig fills the fields from an
 * existing device for editing. Device, port and baud rate choices are kept in static fields for
 * the next dialog, and CanSubmit checks GPRS or Limetime fields before CreateDeviceVm builds the
 * client.
 */
using SelreLin.Core.Timing;
using SelreLin.Localization.Properties;
using SelreLin.MVVM.ViewModel.Dialogs;
using SelreLin.Net.Communication;
using SelreLin.Net.Communication.Emit;
using SelreLin.Timing;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace SelreLin.App.ViewModel.Dialogs
{
    public class TimingDeviceDialogVm : InputDialogVm
    {
        /// <summary>
        /// Each type must carry TimingDeviceAttribute, looked up including inherited attributes, or
        /// an ArgumentException is thrown. Its Name becomes the key in all three maps, so two types
        /// with the same Name leave only the later one.
        /// </summary>
        public TimingDeviceDialogVm(params Type[] deviceTypes)
        {
            _deviceTypeMap = new Dictionary<string, Type>();
            _deviceAttributeMap = new Dictionary<string, TimingDeviceAttribute>();
            _connectionMethodMap = new Dictionary<string, List<ConnectionMethodAttribute>>();
            foreach (var deviceType in deviceTypes)
            {
                if (deviceType.GetCustomAttributes(typeof(TimingDeviceAttribute), true).FirstOrDefault() is not TimingDeviceAttribute attribute)
                {
                    throw new ArgumentException("Type is not timing device");
                }

                var connectionAttributes = deviceType.GetCustomAttributes(typeof(ConnectionMethodAttribute), true).Cast<ConnectionMethodAttribute>();
                if (connectionAttributes is null)
                {
                    throw new ArgumentException("No connection methods found");
                }

                _deviceTypeMap[attribute.Name] = deviceType;
                _deviceAttributeMap[attribute.Name] = attribute;
                _connectionMethodMap[attribute.Name] = new List<ConnectionMethodAttribute>(connectionAttributes);
            }

            // The map is empty only when no types were passed, since each passed type either adds
            // an entry or throws.
            if (_deviceAttributeMap.Count == 0)
            {
                throw new ArgumentException();
            }

            var names = _deviceAttributeMap.Select(x => x.Value.Name).ToList();
            // The device selector is added first and stays at index 0. UpdateInputs removes
            // everything after it, so it must exist before DeviceName is assigned below.
            AddInput(new ItemDialogInput(nameof(DeviceName), R.DeviceType.Get(), names));
            // Reuses the device picked in an earlier dialog when it is still offered, otherwise
            // the first name. The new name differs from the initial null field, so the setter runs
            // and builds the remaining inputs.
            DeviceName = _defaultDeviceName is not null && names.Contains(_defaultDeviceName) ?
                _defaultDeviceName :
                names.First();
        }

        /// <summary>
        /// Setting _loadedConfig first makes AddDeviceInputs keep the current Type when the device
        /// still supports it, instead of resetting it to the default kind. Clients of any other
        /// type leave the connection fields as they were.
        /// </summary>
        public void LoadDeviceConfig(TimingDeviceVmBase configDevice)
        {
            _loadedConfig = true;
            DeviceName = configDevice.Name;
            Type = configDevice.Type;

            // In each branch ConnectionMethod is set before the fields. That setter rebuilds the
            // inputs and AddSerialInputs writes default serial values, so the loaded values
            // written afterwards replace those defaults.
            if (configDevice.TimingDevice.Client is SerialClient serial)
            {
                ConnectionMethod = GetConnectionMethodName(typeof(SerialConnectionMethod));
                var port = serial.Port;
                SerialPortName = port.PortName;
                // A rate not in AvailableBaudRates maps to the 9600 entry. For example, 250000
                // matches no entry and shows "9600 (RS232)".
                SerialBaudRateString = GetBaudRateString(port.BaudRate);
                SerialParity = port.Parity;
                SerialStopBits = port.StopBits;
                SerialHandshake = port.Handshake;
                return;
            }

            if (configDevice.TimingDevice.Client is GprsClient gprs)
            {
                ConnectionMethod = GetConnectionMethodName(typeof(GprsConnectionMethod));
                GprsHost = gprs.Host;
                GprsSerialNumber = gprs.SerialNumber;
                return;
            }

            if (configDevice.TimingDevice.Client is LimetimeClient limetime)
            {
                ConnectionMethod = GetConnectionMethodName(typeof(LimetimeConnectionMethod));
                LimetimeHost = limetime.Host;
                LimetimeKey = limetime.ApiKey;
                LimetimeUpdateInterval = limetime.UpdateInterval;
                return;
            }
        }

        public string DeviceName
        {
            get => _deviceName;
            set
            {
                // An unchanged name returns before rebuilding, so picking the same device again
                // keeps the parity, stop bits and handshake already set.
                if (string.Equals(_deviceName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deviceName = value;
                // DeviceType is looked up from DeviceName, so its change notification is raised
                // together with the name.
                OnPropertyChanged(nameof(DeviceType));
                OnPropertyChanged(nameof(DeviceName));
                UpdateInputs();
            }
        }

        public string ConnectionMethod
        {
            get => _connectionMethod;
            set
            {
                // Only a real change triggers UpdateInputs, which rebuilds the inputs for the new
                // method.
                if (string.Equals(_connectionMethod, value, StringComparison.Ordinal))
                {
                    return;
                }

                _connectionMethod = value;
                OnPropertyChanged(nameof(ConnectionMethod));
                UpdateInputs();
            }
        }

        public LocalizedTimingType Type
        {
            get => _type;
            set
            {
                if (_type == value)
                {
                    return;
                }

                _type = value;
                OnPropertyChanged(nameof(Type));
            }
        }

        public string? SerialPortName
        {
            get => _serialPortName;
            set
            {
                if (string.Equals(_serialPortName, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialPortName = value;
                OnPropertyChanged(nameof(SerialPortName));
            }
        }

        public string? SerialBaudRateString
        {
            get => _serialBaudRateString;
            set
            {
                if (string.Equals(_serialBaudRateString, value, StringComparison.Ordinal))
                {
                    return;
                }

                _serialBaudRateString = value;
                OnPropertyChanged(nameof(SerialBaudRateString));
            }
        }

        public Parity SerialParity
        {
            get => _serialParity;
            set
            {
                if (_serialParity == value)
                {
                    return;
                }

                _serialParity = value;
                OnPropertyChanged(nameof(SerialParity));
            }
        }

        public StopBits SerialStopBits
        {
            get => _serialStopBits;
            set
            {
                if (_serialStopBits == value)
                {
                    return;
                }

                _serialStopBits = value;
                OnPropertyChanged(nameof(SerialStopBits));
            }
        }

        public Handshake SerialHandshake
        {
            get => _serialHandshake;
            set
            {
                if (_serialHandshake == value)
                {
                    return;
                }

                _serialHandshake = value;
                OnPropertyChanged(nameof(SerialHandshake));
            }
        }

        public string? GprsHost
        {
            get => _gprsHost;
            set
            {
                if (string.Equals(_gprsHost, value, StringComparison.Ordinal))
                {
                    return;
                }

                _gprsHost = value;
                OnPropertyChanged(nameof(GprsHost));
            }
        }

        public string? GprsSerialNumber
        {
            get => _gprsSerialNumber;
            set
            {
                if (string.Equals(_gprsSerialNumber, value, StringComparison.Ordinal))
                {
                    return;
                }

                _gprsSerialNumber = value;
                // GprsSerialNumberFormated is derived from this value, so both notifications are
                // raised.
                OnPropertyChanged(nameof(GprsSerialNumberFormated));
                OnPropertyChanged(nameof(GprsSerialNumber));
            }
        }

        /// <summary>
        /// Removes hyphens, then surrounding whitespace, and gives an empty string for null. For
        /// example, " 123-456-789 " becomes "123456789".
        /// </summary>
        public string GprsSerialNumberFormated => GprsSerialNumber?.Replace("-", "").Trim() ?? "";

        public string? LimetimeHost
        {
            get => _limetimeHost;
            set
            {
                if (string.Equals(_limetimeHost, value, StringComparison.Ordinal))
                {
                    return;
                }

                _limetimeHost = value;
                OnPropertyChanged(nameof(LimetimeHost));
            }
        }

        public string? LimetimeKey
        {
            get => _limetimeKey;
            set
            {
                if (string.Equals(_limetimeKey, value, StringComparison.Ordinal))
                {
                    return;
                }

                _limetimeKey = value;
                OnPropertyChanged(nameof(LimetimeKey));
            }
        }

        public int LimetimeUpdateInterval
        {
            get => _limetimeUpdateInterval;
            set
            {
                if (_limetimeUpdateInterval == value)
                {
                    return;
                }

                _limetimeUpdateInterval = value;
                OnPropertyChanged(nameof(LimetimeUpdateInterval));
            }
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException when DeviceName is not a registered
        /// name.
        /// </summary>
        public Type DeviceType => _deviceTypeMap[DeviceName];

        /// <summary>
        /// Before the first build the fields are still unset, so SaveOptions is skipped; otherwise
        /// it would replace the remembered port and baud rate with null. Later calls save the
        /// current values first, so AddSerialInputs can carry the chosen port and rate over to the
        /// new device or method.
        /// </summary>
        private void UpdateInputs()
        {
            if (!_firstAdd)
            {
                SaveOptions();
            }

            // Keeps only index 0, the device selector added in the constructor. With no other
            // inputs this removes nothing.
            Inputs.RemoveRange(1, Inputs.Count - 1);
            AddDeviceInputs();
            InputsChanged();
        }

        /// <summary>
        /// Adds the kind selector, the connection-method selector and the method's own inputs, in
        /// that order, then marks the first build as done.
        /// </summary>
        private void AddDeviceInputs()
        {
            var attribute = _deviceAttributeMap[DeviceName];
            // The kind selector is shown only when the attribute's first available type is not
            // TimingType.None.
            if (attribute.AvailableTypes[0] != TimingType.None)
            {
                AddInput(new ItemDialogInput(nameof(Type), R.Kind.Get(), attribute.AvailableTypes.ToLocalized()));
            }

            // Type is reset to the device's default kind unless a loaded configuration supplied
            // one this device supports. In a fresh dialog, switching devices therefore lands on
            // the new device's default.
            if (!_loadedConfig || !attribute.AvailableTypes.Contains(Type.FromLocalized()))
            {
                Type = attribute.DefaultType.ToLocalized();
            }

            var connectionMethodNames = GetConnectionMethodNames();
            // With a single method no selector is shown and ConnectionMethod may stay null.
            // GetCurrentConnectionMethod then falls back to the first declared attribute.
            if (connectionMethodNames.Count > 1)
            {
                AddInput(new ItemDialogInput(nameof(ConnectionMethod), R.Connection_Type.Get(), connectionMethodNames));
                if (ConnectionMethod is null || !connectionMethodNames.Contains(ConnectionMethod))
                {
                    // Writes the field, not the property, so the setter does not start a nested
                    // UpdateInputs during this rebuild. The first listed name is used when none is
                    // set or the previous one is not offered by this device.
                    _connectionMethod = connectionMethodNames.First();
                    SetPropertyChanged(nameof(ConnectionMethod));
                }
            }

            // An attribute of any type other than the three checked here adds no connection
            // inputs.
            var connectionMethod = GetCurrentConnectionMethod();
            if (connectionMethod is SerialConnectionMethod serial)
            {
                AddSerialInputs(serial);
            }
            else if (connectionMethod is GprsConnectionMethod gprs)
            {
                AddGprsInputs(gprs);
            }
            else if (connectionMethod is LimetimeConnectionMethod limetime)
            {
                AddLimetimeInputs(limetime);
            }

            _firstAdd = false;
        }

        /// <summary>
        /// Only settings the attribute leaves null get an input. Fixed settings are taken from the
        /// attribute in the assignments at the end.
        /// </summary>
        private void AddSerialInputs(SerialConnectionMethod serial)
        {
            string[] ports = SerialPort.GetPortNames();
            Array.Sort(ports);
            if (serial.PortName is null)
            {
                AddInput(new EditableItemDialogInput(nameof(SerialPortName), R.Port.Get(), ports));
            }

            if (serial.BaudRate is null)
            {
                AddInput(new ItemDialogInput(nameof(SerialBaudRateString), R.BaudRate.Get(), AvailableBaudRates));
            }

            if (serial.Parity is null)
            {
                AddInput(new ItemDialogInput(nameof(SerialParity), "Parity", typeof(Parity)));
            }

            if (serial.StopBits is null)
            {
                AddInput(new ItemDialogInput(nameof(SerialStopBits), "Stop Bits", typeof(StopBits)));
            }

            if (serial.Handshake is null)
            {
                AddInput(new ItemDialogInput(nameof(SerialHandshake), "Handshake", typeof(Handshake)));
            }

            // Port order of preference: the attribute's fixed port, then the remembered port if it
            // is still present, then the first sorted port. The result is null when the system
            // reports no ports.
            SerialPortName = serial.PortName ??
                (ports.Contains(_defaultPortName) ? _defaultPortName : ports.FirstOrDefault());
            // Baud order of preference: the attribute's fixed rate, then its DefaultBaudRate, then
            // the remembered string if it is a listed entry, then "9600 (RS232)". For example, an
            // attribute with BaudRate 19200 yields "19200 (RS485)".
            SerialBaudRateString = GetBaudRateString(serial.BaudRate ?? serial.DefaultBaudRate) ??
                (AvailableBaudRates.Contains(_defaultBaudRateString) ? _defaultBaudRateString : GetBaudRateString(9600));
            // Parity, stop bits and handshake that the attribute leaves unfixed reset to None, One
            // and None on every rebuild.
            SerialParity = serial.Parity ?? Parity.None;
            SerialStopBits = serial.StopBits ?? StopBits.One;
            SerialHandshake = serial.Handshake ?? Handshake.None;
        }

        private void AddGprsInputs(GprsConnectionMethod gprs)
        {
            AddInput(new TextDialogInput(nameof(GprsHost), R.DomainName.Get()));
            AddInput(new TextDialogInput(nameof(GprsSerialNumber), R.SerialNumber.Get()));
            // ??= keeps a host or serial number already entered or loaded, and fills in the
            // attribute's value only when the field is null.
            GprsHost ??= gprs.Host;
            GprsSerialNumber ??= gprs.SerialNumber;
        }

        private void AddLimetimeInputs(LimetimeConnectionMethod limetime)
        {
            AddInput(new TextDialogInput(nameof(LimetimeHost), R.DomainName.Get()));
            AddInput(new TextDialogInput(nameof(LimetimeKey), R.ApiKey.Get()));
            AddInput(new TextDialogInput(nameof(LimetimeUpdateInterval), R.UpdateInterval.Get()));
            // Only the host gets a default from the attribute; the key and update interval keep
            // their current values.
            LimetimeHost ??= limetime.Host;
        }

        private string? GetBaudRateString(int? baudRate)
        {
            if (baudRate is null)
            {
                return null;
            }

            // Picks the first listed entry whose text contains the rate's digits, so 115200 gives
            // "115200 (USB)". A rate with no match gives the 9600 entry, and null gives null so
            // callers can fall back.
            string? result = AvailableBaudRates.FirstOrDefault(x => x.Contains(baudRate.Value.ToString()));
            result ??= AvailableBaudRates.First(x => x.Contains("9600"));
            return result;
        }

        /// <summary>
        /// Display names come out in the fixed order serial, GPRS, Limetime, whatever order the
        /// attributes were declared in.
        /// </summary>
        private List<string> GetConnectionMethodNames()
        {
            var attributes = _connectionMethodMap[DeviceName];
            var names = new List<string>();
            if (attributes.Any(x => x is SerialConnectionMethod))
            {
                names.Add(GetConnectionMethodName(typeof(SerialConnectionMethod)));
            }

            if (attributes.Any(x => x is GprsConnectionMethod))
            {
                names.Add(GetConnectionMethodName(typeof(GprsConnectionMethod)));
            }

            if (attributes.Any(x => x is LimetimeConnectionMethod))
            {
                names.Add(GetConnectionMethodName(typeof(LimetimeConnectionMethod)));
            }

            return names;
        }

        /// <summary>
        /// Compares the first attribute of each kind against the localized display name held in
        /// ConnectionMethod. When nothing matches, as with a null ConnectionMethod, the first
        /// declared attribute is returned; First throws InvalidOperationException if the device
        /// declares no connection methods.
        /// </summary>
        private ConnectionMethodAttribute GetCurrentConnectionMethod()
        {
            var connectionAttributes = _connectionMethodMap[DeviceName];
            var connectionSerial = connectionAttributes.FirstOrDefault(x => x is SerialConnectionMethod);
            var connectionGprs = connectionAttributes.FirstOrDefault(x => x is GprsConnectionMethod);
            var connectionLimetime = connectionAttributes.FirstOrDefault(x => x is LimetimeConnectionMethod);
            if (connectionSerial is not null && ConnectionMethod == GetConnectionMethodName(typeof(SerialConnectionMethod)))
            {
                return connectionSerial;
            }

            if (connectionGprs is not null && ConnectionMethod == GetConnectionMethodName(typeof(GprsConnectionMethod)))
            {
                return connectionGprs;
            }

            if (connectionLimetime is not null && ConnectionMethod == GetConnectionMethodName(typeof(LimetimeConnectionMethod)))
            {
                return connectionLimetime;
            }

            return connectionAttributes.First();
        }

        /// <summary>
        /// Any type other than the three method attributes throws.
        /// </summary>
        private static string GetConnectionMethodName(Type type)
        {
            if (type == typeof(SerialConnectionMethod))
            {
                return R.Serial.Get();
            }

            if (type == typeof(GprsConnectionMethod))
            {
                return R.Gprs.Get();
            }

            if (type == typeof(LimetimeConnectionMethod))
            {
                return "Limetime";
            }

            throw new InvalidOperationException();
        }

        /// <summary>
        /// The fields are static and shared by all instances, so the next dialog starts from these
        /// choices.
        /// </summary>
        private void SaveOptions()
        {
            _defaultDeviceName = DeviceName;
            _defaultPortName = SerialPortName;
            _defaultBaudRateString = SerialBaudRateString;
        }

        /// <summary>
        /// Some entries carry a label after a space; CreateClient parses only the part before it.
        /// </summary>
        private static readonly string[] AvailableBaudRates = ["1200", "2400", "4800", "9600 (RS232)", "19200 (RS485)", "38400", "57600", "115200 (USB)"];
        private static string? _defaultDeviceName;
        private static string? _defaultPortName;
        private static string? _defaultBaudRateString;
        private bool _loadedConfig = false;
        private readonly Dictionary<string, Type> _deviceTypeMap;
        private readonly Dictionary<string, TimingDeviceAttribute> _deviceAttributeMap;
        private readonly Dictionary<string, List<ConnectionMethodAttribute>> _connectionMethodMap;

        private string _deviceName;
        private string _connectionMethod;
        /// <summary>
        /// True until the first AddDeviceInputs finishes; UpdateInputs skips SaveOptions while it
        /// is set.
        /// </summary>
        private bool _firstAdd = true;
        private LocalizedTimingType _type;
        private string? _serialPortName;
        private string? _serialBaudRateString;
        private Parity _serialParity;
        private StopBits _serialStopBits;
        private Handshake _serialHandshake;
        private string? _gprsHost;
        private string? _gprsSerialNumber;
        private string? _limetimeHost;
        private string? _limetimeKey;
        private int _limetimeUpdateInterval;

        protected override void Closing() => SaveOptions();
        protected override bool CanSubmit() => ValidateOptions();

        /// <summary>
        /// Serial settings always pass. A GPRS number must be exactly nine characters after
        /// formatting and parse as an int: "123-456-789" passes, while "12345678" shows a message
        /// box and fails. Limetime needs a non-empty host and key and fails without a message.
        /// </summary>
        private bool ValidateOptions()
        {
            var connection = GetCurrentConnectionMethod();
            if (connection is GprsConnectionMethod)
            {
                var number = GprsSerialNumberFormated;
                if (number.Length != 9 || !int.TryParse(number, out _))
                {
                    System.Windows.MessageBox.Show(R.Invalid_Gsm_Serial_Number.Get());
                    return false;
                }
            }
            else if (connection is LimetimeConnectionMethod)
            {
                if (string.IsNullOrEmpty(LimetimeHost))
                {
                    return false;
                }

                if (string.IsNullOrEmpty(LimetimeKey))
                {
                    return false;
                }
            }

            return true;
        }

        public TimingDeviceVmBase CreateDeviceVm()
        {
            // CreateClient runs while the arguments are evaluated, so description is already set
            // when it is assigned below.
            var timingDevice = TimingDeviceHelpers.GetViewModel(DeviceType, Type.FromLocalized(), CreateClient(out var description));
            timingDevice.Description = description;
            return timingDevice;
        }

        /// <summary>
        /// Builds the client for the current method and returns a description through the out
        /// parameter: the port name for serial, the localized GPRS label for GPRS, or an empty
        /// string for Limetime.
        /// </summary>
        private IClient CreateClient(out string description)
        {
            var connectionMethod = GetCurrentConnectionMethod();
            if (connectionMethod is SerialConnectionMethod)
            {
                description = SerialPortName ?? throw new InvalidOperationException();
                // Takes the number before the first space, so "19200 (RS485)" gives 19200. A
                // missing port or rate throws InvalidOperationException.
                var baudRate = int.Parse((SerialBaudRateString ?? throw new InvalidOperationException()).Split(' ')[0]);
                // Data bits are fixed at eight, and read and write timeouts are 1000 ms.
                return new SerialClient(new SerialPort(SerialPortName, baudRate, SerialParity, 8, SerialStopBits)
                {
                    Handshake = SerialHandshake,
                    ReadTimeout = 1000,
                    WriteTimeout = 1000
                });
            }

            if (connectionMethod is GprsConnectionMethod)
            {
                description = R.Gprs.Get();
                // The formatted number is used, so hyphens typed by the user never reach the
                // client.
                var number = GprsSerialNumberFormated;
                if (GprsHost is null)
                {
                    throw new InvalidOperationException();
                }

                return new GprsClient(GprsHost, number);
            }

            if (connectionMethod is LimetimeConnectionMethod)
            {
                description = string.Empty;
                if (LimetimeHost is null || LimetimeKey is null)
                {
                    throw new InvalidOperationException();
                }

                return new LimetimeClient(LimetimeHost, LimetimeKey, LimetimeUpdateInterval);
            }

            // Reached when the current attribute is none of the three handled method types.
            throw new NotImplementedException();
        }
    }
}
