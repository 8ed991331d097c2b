// Replacement for the engine library's ADMA device (not the real library): data links, package
// counters, settings and the device's part of recording. See README.
//
// Wire formats and ports, our own (the stand-in in stubs/AdmaStandIn speaks them):
// - Each data link listens for UDP on every address at its port in AdmaPorts.DataPorts; a
//   datagram counts only when it comes from the device's DefaultIP.
// - AdmaNet: uint32 format id (268447744), then channels, each an int32 channel id and a float64
//   value, all little-endian. Channels 2001 and 2012 are booleans (0 or 1); 2002 and 2003 carry
//   the ADMA and the GNSS HWState number.
// - DriftaMultiRecorder: one byte naming the target 1-5, then the target's data.
// - GnssRaw: one byte naming the constellation (GnssConstellation), then the raw bytes.
// - The other links: any bytes.
// - Settings: a TCP connection to DefaultIP at AdmaPorts.SettingsPort; the logger sends the line
//   "GET All", the device answers one line "<ADMAType name>\t<serial number>\t<alias>".
//
// Files of a recording, in its folder, named ADMA_<DefaultIP>_<link>:
// - .txt, one line per datagram: "<HH:mm:ss.fff>;<id>=<value>;..." for AdmaNet,
//   "<HH:mm:ss.fff>;<bytes in hex>" for the other links of StandardAsciiWriterDataLinkIDs and
//   for DriftaMultiRecorder, which has a file per target (..._DriftaMultiRecorder_Target<n>.txt);
// - GnssRaw .bin: every datagram's bytes as received, one after another.
using GeneSys;
using GeneSys.DataInterpretation;
using GeneSys.DataInterpretation.ADMA;
using GeneSys.DeviceSettingsIO.ADMA;
using GeneSys.Logging;
using LoggerEngine.DAQCore.DataReceiving;
using LoggerEngine.DAQCore.DataWriting;
using LoggerEngine.DAQCore.DataWriting.ADMA;
using LoggerEngine.DAQCore.Devices.ADMA;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace LoggerEngine.DAQCore.Devices.ADMA
{
    public enum ADMADataLinkID { AdmaNet, PerSys, Drifta, DriftaMultiRecorder, SpkProv, GetSensor2, Roadsense, GnssRaw }

    public enum HWState { NOT_AVAILABLE, GO, WARNING, ERROR }

    public static class AdmaPorts
    {
        public static readonly IReadOnlyDictionary<ADMADataLinkID, int> DataPorts = new Dictionary<ADMADataLinkID, int>
        {
            { ADMADataLinkID.AdmaNet, 47100 },
            { ADMADataLinkID.PerSys, 47101 },
            { ADMADataLinkID.Drifta, 47102 },
            { ADMADataLinkID.DriftaMultiRecorder, 47103 },
            { ADMADataLinkID.SpkProv, 47104 },
            { ADMADataLinkID.GetSensor2, 47105 },
            { ADMADataLinkID.Roadsense, 47106 },
            { ADMADataLinkID.GnssRaw, 47107 },
        };
        public const int SettingsPort = 47110;
    }

    public static class AdmaNetFormat
    {
        public const uint FormatID = 268447744;
        public const int ADMAHWStateChannel = 2002;
        public const int GNSSHWStateChannel = 2003;
        private static readonly int[] _boolChannels = [2001, 2012];

        public static byte[] Encode(IEnumerable<(int ID, double Value)> channels)
        {
            var list = channels.ToList();
            byte[] data = new byte[4 + 12 * list.Count];
            BinaryPrimitives.WriteUInt32LittleEndian(data, FormatID);
            for (int i = 0; i < list.Count; i++)
            {
                BinaryPrimitives.WriteInt32LittleEndian(data.AsSpan(4 + 12 * i), list[i].ID);
                BinaryPrimitives.WriteDoubleLittleEndian(data.AsSpan(8 + 12 * i), list[i].Value);
            }
            return data;
        }

        /// <summary>
        /// Null when the datagram is too short for a format id; a cut-off last channel is left out.
        /// </summary>
        public static ADMADataSample? Decode(byte[] data)
        {
            if (data.Length < 4)
            {
                return null;
            }
            var channels = new List<Channel>();
            for (int i = 4; i + 12 <= data.Length; i += 12)
            {
                int id = BinaryPrimitives.ReadInt32LittleEndian(data.AsSpan(i));
                double value = BinaryPrimitives.ReadDoubleLittleEndian(data.AsSpan(i + 4));
                channels.Add(_boolChannels.Contains(id) ? new ChannelBool(id, value) : new Channel(id, value));
            }
            return new ADMADataSample(BinaryPrimitives.ReadUInt32LittleEndian(data), channels);
        }
    }

    public class ADMAHWStates
    {
        public HWState ADMAHWState { get; private set; } = HWState.NOT_AVAILABLE;
        public HWState GNSSHWState { get; private set; } = HWState.NOT_AVAILABLE;

        internal void Update(ADMADataSample sample)
        {
            ADMAHWState = sample.Contains(AdmaNetFormat.ADMAHWStateChannel) ? (HWState)(int)sample.GetChannel(AdmaNetFormat.ADMAHWStateChannel).Value : HWState.NOT_AVAILABLE;
            GNSSHWState = sample.Contains(AdmaNetFormat.GNSSHWStateChannel) ? (HWState)(int)sample.GetChannel(AdmaNetFormat.GNSSHWStateChannel).Value : HWState.NOT_AVAILABLE;
        }
    }

    /// <summary>
    /// One UDP port of the device; the port is bound from construction until Dispose.
    /// </summary>
    public class AdmaDataLink : IDisposable
    {
        private readonly AdmaDevice _device;
        private readonly UdpClient? _udpClient;
        private readonly CancellationTokenSource _cancellation = new();
        private readonly List<CallbackRegistration> _callbacks = new();

        public ADMADataLinkID ID { get; }
        public ReceivingModuleState LinkToDestinationState { get; private set; }

        internal AdmaDataLink(AdmaDevice device, ADMADataLinkID id)
        {
            _device = device;
            ID = id;
            int port = AdmaPorts.DataPorts[id];
            try
            {
                _udpClient = new UdpClient(new IPEndPoint(IPAddress.Any, port));
                LinkToDestinationState = ReceivingModuleState.Receiving;
                Task.Run(receive);
            }
            catch (SocketException)
            {
                LinkToDestinationState = ReceivingModuleState.Error;
                MessageLogger.Log("Devices", $"UDP port {port} of {id} already in use", MessageType.ERROR);
            }
        }

        /// <summary>
        /// Hands each AdmaNet sample to the callback, at most once per minIntervalMs milliseconds
        /// (0: every sample), until the returned registration is disposed.
        /// </summary>
        public IDisposable RegisterDataSampleCallback(Action<DataSample> callback, int minIntervalMs)
        {
            var registration = new CallbackRegistration(callback, minIntervalMs, r =>
            {
                lock (_callbacks)
                {
                    _callbacks.Remove(r);
                }
            });
            lock (_callbacks)
            {
                _callbacks.Add(registration);
            }
            return registration;
        }

        internal void Publish(DataSample sample)
        {
            CallbackRegistration[] callbacks;
            lock (_callbacks)
            {
                callbacks = [.. _callbacks];
            }
            foreach (var callback in callbacks)
            {
                callback.Invoke(sample);
            }
        }

        private async Task receive()
        {
            while (!_cancellation.IsCancellationRequested)
            {
                UdpReceiveResult result;
                try
                {
                    result = await _udpClient!.ReceiveAsync(_cancellation.Token);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (Exception e) when (e is OperationCanceledException or ObjectDisposedException)
                {
                    return;
                }
                if (result.RemoteEndPoint.Address.Equals(_device.DefaultIP))
                {
                    _device.Process(this, result.Buffer);
                }
            }
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _udpClient?.Dispose();
            if (LinkToDestinationState == ReceivingModuleState.Receiving)
            {
                LinkToDestinationState = ReceivingModuleState.Stopped;
            }
            GC.SuppressFinalize(this);
        }

        private class CallbackRegistration(Action<DataSample> callback, int minIntervalMs, Action<CallbackRegistration> remove) : IDisposable
        {
            private DateTime _lastCall = DateTime.MinValue;

            internal void Invoke(DataSample sample)
            {
                if ((sample.Timestamp - _lastCall).TotalMilliseconds >= minIntervalMs)
                {
                    _lastCall = sample.Timestamp;
                    callback(sample);
                }
            }

            public void Dispose()
            {
                remove(this);
            }
        }
    }

    public class AdmaDevice : Device
    {
        private static readonly TimeSpan SETTINGS_TIMEOUT = TimeSpan.FromSeconds(3);
        private readonly Dictionary<ADMADataLinkID, AdmaDataLink> _dataLinks = new();
        private readonly object _recordLock = new();
        private readonly Dictionary<(ADMADataLinkID, uint), StandardAsciiWriter> _asciiWriters = new();
        private string? _recordFolder;
        private GnssBinWriter? _gnssBinWriter;
        private ADMASettings? _loadedSettings;

        /// <summary>
        /// The links written by a StandardAsciiWriter under key 0; DriftaMultiRecorder has one per
        /// target and GnssRaw the GnssBinWriter.
        /// </summary>
        public static IReadOnlyList<ADMADataLinkID> StandardAsciiWriterDataLinkIDs { get; } =
        [
            ADMADataLinkID.AdmaNet,
            ADMADataLinkID.PerSys,
            ADMADataLinkID.Drifta,
            ADMADataLinkID.SpkProv,
            ADMADataLinkID.GetSensor2,
            ADMADataLinkID.Roadsense,
        ];

        public override DeviceType DeviceType => DeviceType.ADMA;
        public IPAddress DefaultIP { get; set; } = IPAddress.Loopback;
        public bool SettingsLoading { get; private set; }
        public bool SettingsApplied { get; private set; }
        public ADMASettings? SettingsInUse { get; private set; }
        public ADMAHWStates HWState { get; } = new();
        public ReceivingState GeneralReceivingState { get; } = new();
        public event EventHandler<EventArgs>? DeviceSettingsLoaded;

        public AdmaDevice()
        {
            foreach (ADMADataLinkID id in Enum.GetValues<ADMADataLinkID>())
            {
                _dataLinks[id] = new AdmaDataLink(this, id);
            }
        }

        public AdmaDataLink GetDataLink(ADMADataLinkID id)
        {
            return _dataLinks[id];
        }

        /// <summary>
        /// Asks the device for its system information; with no answer within the time-out it logs
        /// an error and leaves SettingsInUse as it was.
        /// </summary>
        public async Task LoadSettingsOnlineAsync(ADMASettingGroups settingGroups)
        {
            SettingsLoading = true;
            try
            {
                ADMASettings? settings = null;
                try
                {
                    settings = await requestSettingsAsync(settingGroups);
                }
                catch (Exception e)
                {
                    MessageLogger.Log(ToString(), $"Settings of {this} not loaded: {e.Message}", MessageType.ERROR);
                }
                if (settings != null)
                {
                    _loadedSettings = settings;
                    MessageLogger.Log(ToString(), $"Settings of {this} loaded", MessageType.VERBOSE);
                    DeviceSettingsLoaded?.Invoke(this, EventArgs.Empty);
                }
            }
            finally
            {
                SettingsLoading = false;
            }
        }

        public void ApplySettings()
        {
            if (_loadedSettings != null)
            {
                SettingsInUse = _loadedSettings;
                SettingsApplied = true;
            }
        }

        public StandardAsciiWriter? GetStandardASCIIWriter(ADMADataLinkID id, uint key)
        {
            lock (_recordLock)
            {
                return _asciiWriters.GetValueOrDefault((id, key));
            }
        }

        public GnssBinWriter? GetGnssBinWriter()
        {
            return _gnssBinWriter;
        }

        public override string ToString()
        {
            return "ADMA " + DefaultIP;
        }

        public override void Dispose()
        {
            foreach (var link in _dataLinks.Values)
            {
                link.Dispose();
            }
            StopRecording();
            GC.SuppressFinalize(this);
        }

        internal void StartRecording(string folder)
        {
            lock (_recordLock)
            {
                _recordFolder = folder;
            }
        }

        internal void StopRecording()
        {
            lock (_recordLock)
            {
                _recordFolder = null;
                foreach (var writer in _asciiWriters.Values)
                {
                    writer.Dispose();
                }
                _asciiWriters.Clear();
                _gnssBinWriter?.Dispose();
                _gnssBinWriter = null;
            }
        }

        /// <summary>
        /// Counts a datagram from this device, hands AdmaNet samples on and records it.
        /// </summary>
        internal void Process(AdmaDataLink link, byte[] data)
        {
            uint key = link.ID == ADMADataLinkID.DriftaMultiRecorder && data.Length > 0 ? data[0] : 0u;
            GeneralReceivingState.GetPackageCounter(link.ID, key).Increment();
            ADMADataSample? sample = null;
            if (link.ID == ADMADataLinkID.AdmaNet)
            {
                sample = AdmaNetFormat.Decode(data);
                if (sample != null)
                {
                    HWState.Update(sample);
                    link.Publish(sample);
                }
            }
            record(link.ID, key, data, sample);
        }

        private void record(ADMADataLinkID id, uint key, byte[] data, ADMADataSample? sample)
        {
            lock (_recordLock)
            {
                if (_recordFolder == null)
                {
                    return;
                }
                string file = Path.Combine(_recordFolder, $"ADMA_{DefaultIP}_{id}");
                if (id == ADMADataLinkID.GnssRaw)
                {
                    _gnssBinWriter ??= new GnssBinWriter(file + ".bin");
                    _gnssBinWriter.Write(data);
                    return;
                }
                if (id == ADMADataLinkID.DriftaMultiRecorder)
                {
                    file += "_Target" + key;
                }
                if (!_asciiWriters.TryGetValue((id, key), out var writer))
                {
                    writer = new StandardAsciiWriter(file + ".txt");
                    _asciiWriters[(id, key)] = writer;
                }
                string line = DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture);
                if (sample != null)
                {
                    line += string.Concat(sample.Channels.Select(c => $";{c.ID}={c.Value.ToString(CultureInfo.InvariantCulture)}"));
                }
                else
                {
                    line += ";" + Convert.ToHexString(data);
                }
                writer.WriteLine(line);
            }
        }

        private async Task<ADMASettings> requestSettingsAsync(ADMASettingGroups settingGroups)
        {
            using var timeout = new CancellationTokenSource(SETTINGS_TIMEOUT);
            using var client = new TcpClient();
            await client.ConnectAsync(DefaultIP, AdmaPorts.SettingsPort, timeout.Token);
            using var stream = client.GetStream();
            await stream.WriteAsync(Encoding.UTF8.GetBytes($"GET {settingGroups}\n"), timeout.Token);
            using var reader = new StreamReader(stream, Encoding.UTF8);
            string answer = await reader.ReadLineAsync(timeout.Token) ?? throw new IOException("the device closed the connection");
            string[] parts = answer.Split('\t');
            return new ADMASettings
            {
                SystemInformation = new ADMASystemInformation
                {
                    ADMAType = Enum.Parse<ADMAType>(parts[0]),
                    SerialNumber = uint.Parse(parts[1], CultureInfo.InvariantCulture),
                    Alias = parts[2],
                }
            };
        }
    }
}

namespace LoggerEngine.DAQCore.DataReceiving
{
    public class PackageCounter
    {
        private long _packageCount;

        public long PackageCount => Interlocked.Read(ref _packageCount);

        internal void Increment()
        {
            Interlocked.Increment(ref _packageCount);
        }
    }

    /// <summary>
    /// The package counters of one device, one per link and key.
    /// </summary>
    public class ReceivingState
    {
        private readonly ConcurrentDictionary<(ADMADataLinkID, uint), PackageCounter> _counters = new();

        public PackageCounter GetPackageCounter(ADMADataLinkID id, uint key)
        {
            return _counters.GetOrAdd((id, key), _ => new PackageCounter());
        }
    }
}
