// Replacement for the engine library's LoggerEngine.DAQCore namespaces (not the real library): the
// device list and the recorder. See README.
//
// A recording goes into a new folder <BasePath>/<yyyy-MM-dd_HH-mm-ss> (a suffix _2, _3 … when that
// folder exists already); AdmaDevice.cs says which files each device writes there.
using GeneSys;
using GeneSys.Logging;
using LoggerEngine.DAQCore.Devices;
using LoggerEngine.DAQCore.Devices.ADMA;

namespace LoggerEngine.DAQCore
{
    public class DAQOperations : IDisposable
    {
        public DeviceOperations DeviceOperations { get; } = new();
        public RecorderOperations RecorderOperations { get; }

        public DAQOperations()
        {
            RecorderOperations = new RecorderOperations(DeviceOperations);
        }

        public void Dispose()
        {
            RecorderOperations.StopRecording();
            DeviceOperations.Dispose();
            GC.SuppressFinalize(this);
        }
    }

    public class FilePathConfiguration
    {
        public string BasePath { get; set; } = string.Empty;
    }

    public class RecorderOperations
    {
        private readonly DeviceOperations _deviceOperations;
        private string _recordFolder = string.Empty;

        public bool Recording { get; private set; }
        public FilePathConfiguration GlobalFilePathConfiguration { get; } = new();

        public RecorderOperations(DeviceOperations deviceOperations)
        {
            _deviceOperations = deviceOperations;
            // A device added while recording is recorded from then on.
            _deviceOperations.DeviceAdded += (s, e) =>
            {
                if (Recording)
                {
                    ((AdmaDevice)e.Device).StartRecording(_recordFolder);
                }
            };
        }

        public void StartRecording()
        {
            if (Recording)
            {
                return;
            }
            string basePath = GlobalFilePathConfiguration.BasePath;
            if (basePath == string.Empty)
            {
                MessageLogger.Log("Recorder", "Recording not started: the base path is not set", MessageType.ERROR);
                return;
            }
            string folder = Path.Combine(basePath, DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss"));
            string candidate = folder;
            for (int i = 2; Directory.Exists(candidate); i++)
            {
                candidate = folder + "_" + i;
            }
            try
            {
                Directory.CreateDirectory(candidate);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or ArgumentException)
            {
                MessageLogger.Log("Recorder", "Recording not started: " + e.Message, MessageType.ERROR);
                return;
            }
            _recordFolder = candidate;
            Recording = true;
            foreach (AdmaDevice device in _deviceOperations.GetADMADevices())
            {
                device.StartRecording(_recordFolder);
            }
            MessageLogger.Log("Recorder", "Recording started in " + _recordFolder, MessageType.HIGHLIGHT);
        }

        /// <summary>
        /// Closes every device's files.
        /// </summary>
        public void StopRecording()
        {
            if (!Recording)
            {
                return;
            }
            foreach (AdmaDevice device in _deviceOperations.GetADMADevices())
            {
                device.StopRecording();
            }
            Recording = false;
            MessageLogger.Log("Recorder", "Recording stopped", MessageType.HIGHLIGHT);
        }
    }
}

namespace LoggerEngine.DAQCore.DataReceiving
{
    public enum ReceivingModuleState { Stopped, Receiving, Error }
}

namespace LoggerEngine.DAQCore.Devices
{
    public abstract class Device : IDisposable
    {
        public abstract DeviceType DeviceType { get; }

        public abstract void Dispose();
    }

    public class DeviceAddedEventArgs(Device device) : EventArgs
    {
        public Device Device { get; } = device;
    }

    public class DeviceRemovedEventArgs(Device device) : EventArgs
    {
        public Device Device { get; } = device;
    }

    public class DeviceOperations : IDisposable
    {
        private readonly List<Device> _devices = new();

        public event EventHandler<DeviceAddedEventArgs>? DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs>? DeviceRemoved;

        public int DeviceCount
        {
            get
            {
                lock (_devices)
                {
                    return _devices.Count;
                }
            }
        }

        /// <summary>
        /// A new list on every call, so the caller may change it.
        /// </summary>
        public List<AdmaDevice> GetADMADevices()
        {
            lock (_devices)
            {
                return _devices.OfType<AdmaDevice>().ToList();
            }
        }

        /// <summary>
        /// Creates the device and starts its data links.
        /// </summary>
        public Device? AddDevice(DeviceType deviceType)
        {
            Device device = new AdmaDevice();
            lock (_devices)
            {
                _devices.Add(device);
            }
            MessageLogger.Log("Devices", deviceType + " device added", MessageType.VERBOSE);
            DeviceAdded?.Invoke(this, new DeviceAddedEventArgs(device));
            return device;
        }

        /// <summary>
        /// Stops the device's data links, which frees its ports.
        /// </summary>
        public void RemoveDevice(Device device)
        {
            lock (_devices)
            {
                if (!_devices.Remove(device))
                {
                    return;
                }
            }
            device.Dispose();
            MessageLogger.Log("Devices", device + " removed", MessageType.VERBOSE);
            DeviceRemoved?.Invoke(this, new DeviceRemovedEventArgs(device));
        }

        public void Dispose()
        {
            lock (_devices)
            {
                _devices.ForEach(d => d.Dispose());
            }
            GC.SuppressFinalize(this);
        }
    }
}
