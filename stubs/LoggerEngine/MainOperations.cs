// Replacement for the engine library's LoggerEngine namespace (not the real library): the engine's
// entry object, the environment it runs in and the configuration file. See README.
//
// The configuration file is <ApplicationData>/LoggerEngine/<ApplicationType>/Configuration.json
// (on Linux ~/.config/LoggerEngine/CLI/Configuration.json, moved by XDG_CONFIG_HOME), e.g.
//   { "BasePath": "/home/me/records", "ADMADevices": [ "127.0.0.1", "127.0.0.2" ] }
using GeneSys;
using GeneSys.Logging;
using LoggerEngine.DAQCore;
using LoggerEngine.DAQCore.Devices.ADMA;
using System.Net;
using System.Text.Json;

namespace LoggerEngine
{
    public class MainOperations : IDisposable
    {
        private bool _disposed;

        public Enviroment Enviroment { get; }
        public DAQOperations DAQOperations { get; }
        public ApplicationConfiguration ApplicationConfiguration { get; }

        /// <summary>
        /// Loads the configuration file at once, creating the devices it names.
        /// </summary>
        public MainOperations(ApplicationType application, Version applicationVersion)
        {
            Enviroment = new Enviroment(application, applicationVersion);
            DAQOperations = new DAQOperations();
            ApplicationConfiguration = new ApplicationConfiguration(application, DAQOperations);
            ApplicationConfiguration.SaveOperations.Load();
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                DAQOperations.Dispose();
            }
            GC.SuppressFinalize(this);
        }
    }

    public class Enviroment
    {
        public ApplicationType Application { get; }
        public Version ApplicationVersion { get; }
        public OSType OperatingSystem { get; }

        public Enviroment(ApplicationType application, Version applicationVersion)
        {
            Application = application;
            ApplicationVersion = applicationVersion;
            if (System.OperatingSystem.IsWindows())
            {
                OperatingSystem = OSType.Windows;
            }
            else if (System.OperatingSystem.IsLinux())
            {
                OperatingSystem = OSType.Linux;
            }
            else if (System.OperatingSystem.IsMacOS())
            {
                OperatingSystem = OSType.MacOS;
            }
            else
            {
                OperatingSystem = OSType.Other;
            }
        }
    }

    public class ApplicationConfiguration
    {
        public ConfigurationSaveOperations SaveOperations { get; }

        public ApplicationConfiguration(ApplicationType application, DAQOperations daqOperations)
        {
            SaveOperations = new ConfigurationSaveOperations(application, daqOperations);
        }
    }

    public class ConfigurationSaveOperations
    {
        private readonly DAQOperations _daqOperations;

        public FileInfo ConfigurationFile { get; }
        public event EventHandler<EventArgs>? ConfigurationLoaded;

        public ConfigurationSaveOperations(ApplicationType application, DAQOperations daqOperations)
        {
            _daqOperations = daqOperations;
            string folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData, Environment.SpecialFolderOption.Create);
            ConfigurationFile = new FileInfo(Path.Combine(folder, "LoggerEngine", application.ToString(), "Configuration.json"));
        }

        /// <summary>
        /// Reads the file and adds its devices; a missing file is written with the defaults, so
        /// there is one to edit.
        /// </summary>
        internal void Load()
        {
            if (!File.Exists(ConfigurationFile.FullName))
            {
                Save(false);
                return;
            }
            try
            {
                var data = JsonSerializer.Deserialize<ConfigurationData>(File.ReadAllText(ConfigurationFile.FullName)) ?? new ConfigurationData();
                _daqOperations.RecorderOperations.GlobalFilePathConfiguration.BasePath = data.BasePath ?? string.Empty;
                foreach (string ip in data.ADMADevices ?? [])
                {
                    var adma = (AdmaDevice)_daqOperations.DeviceOperations.AddDevice(DeviceType.ADMA)!;
                    adma.DefaultIP = IPAddress.Parse(ip);
                }
                MessageLogger.Log("Configuration", "Configuration loaded from " + ConfigurationFile.FullName, MessageType.VERBOSE);
                ConfigurationLoaded?.Invoke(this, EventArgs.Empty);
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException or FormatException)
            {
                MessageLogger.Log("Configuration", "Could not load " + ConfigurationFile.FullName + ": " + e.Message, MessageType.ERROR);
            }
        }

        /// <summary>
        /// Writes the base path and every device's IP. Without overwrite an existing file is kept.
        /// </summary>
        public void Save(bool overwrite, bool logSaved = true)
        {
            if (!overwrite && File.Exists(ConfigurationFile.FullName))
            {
                return;
            }
            var data = new ConfigurationData
            {
                BasePath = _daqOperations.RecorderOperations.GlobalFilePathConfiguration.BasePath,
                ADMADevices = _daqOperations.DeviceOperations.GetADMADevices().Select(d => d.DefaultIP.ToString()).ToList()
            };
            try
            {
                Directory.CreateDirectory(ConfigurationFile.DirectoryName!);
                File.WriteAllText(ConfigurationFile.FullName, JsonSerializer.Serialize(data, new JsonSerializerOptions { WriteIndented = true }));
                if (logSaved)
                {
                    MessageLogger.Log("Configuration", "Configuration saved to " + ConfigurationFile.FullName, MessageType.VERBOSE);
                }
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                MessageLogger.Log("Configuration", "Could not save " + ConfigurationFile.FullName + ": " + e.Message, MessageType.ERROR);
            }
        }

        private class ConfigurationData
        {
            public string? BasePath { get; set; } = string.Empty;
            public List<string>? ADMADevices { get; set; } = [];
        }
    }
}
