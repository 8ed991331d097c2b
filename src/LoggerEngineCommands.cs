/*
 * Wraps logger-engine actions as parameterless commands that report true: starting settings loads
 * on ADMA devices, toggling recording, and opening the configuration or data folder in Explorer on
 * Windows. Settings loads run in the background, and the completion handler detaches itself and
 * applies the loaded settings, so each started load leads to one apply.
 */
using EthernetLoggerCLI.Pages;
using GeneSys.DeviceSettingsIO.ADMA;
using GeneSys.Logging;
using LoggerEngine;
using LoggerEngine.DAQCore.Devices;
using LoggerEngine.DAQCore.Devices.ADMA;
using System.Diagnostics;

namespace EthernetLoggerCLI
{
    public class LoggerEngineCommands
    {
        private readonly MainFrame _mainFrame;
        /// <summary>
        /// Resolved through the frame on every access, so it follows whichever engine instance the
        /// frame holds at that moment.
        /// </summary>
        private MainOperations _loggerEngine { get { return _mainFrame.LoggerEngine; } }
        public LoggerEngineCommands(MainFrame mainFrame)
        {
            _mainFrame = mainFrame;
        }
        public bool LoadAllADMASettings()
        {
            var devices = _loggerEngine.DAQOperations.DeviceOperations.GetADMADevices();
            foreach (var device in devices)
            {
                // Devices that are already loading are skipped, so no second handler is attached
                // to a load in progress.
                if (!device.SettingsLoading)
                {
                    // Subscribed before the load starts, so a quick completion cannot fire before
                    // the handler is attached.
                    device.DeviceSettingsLoaded += Adma_DeviceSettingsLoaded;
                    // The load is not awaited here, so the method returns before any device
                    // finishes.
                    _ = Task.Run(async () =>
                    {
                        await device.LoadSettingsOnlineAsync(ADMASettingGroups.All);
                    });
                }
            }
            return true;
        }
        public bool ToggleRecordState()
        {
            if (_loggerEngine.DAQOperations.RecorderOperations.Recording)
            {
                _loggerEngine.DAQOperations.RecorderOperations.StopRecording();
            }
            else
            {
                _loggerEngine.DAQOperations.RecorderOperations.StartRecording();
            }
            return true;
        }
        public bool OpenApplicationConfigurationFolder()
        {
            // On any other operating system nothing is opened, and the result is still true.
            if (_mainFrame.LoggerEngine.Enviroment.OperatingSystem == GeneSys.OSType.Windows)
            {
                try
                {
                    // A null directory name is passed as an empty argument, and a failure to start
                    // Explorer is only logged.
                    Process.Start("explorer.exe", _mainFrame.LoggerEngine.ApplicationConfiguration.SaveOperations.ConfigurationFile.DirectoryName ?? "");
                }
                catch
                {
                    MessageLogger.Log("", "Could not open Explorer", MessageType.ERROR);
                }
            }
            return true;
        }
        public bool OpenDataFolder()
        {
            if (_mainFrame.LoggerEngine.Enviroment.OperatingSystem == GeneSys.OSType.Windows)
            {
                try
                {
                    Process.Start("explorer.exe", _mainFrame.LoggerEngine.DAQOperations.RecorderOperations.GlobalFilePathConfiguration.BasePath ?? "");
                }
                catch
                {
                    MessageLogger.Log("", "Could not open Explorer", MessageType.ERROR);
                }

            }
            return true;
        }
        private void Adma_DeviceSettingsLoaded(object? sender, EventArgs e)
        {
            // The sender is cast to AdmaDevice. Detaching the handler first means a later load
            // must subscribe again, which LoadAllADMASettings does.
            AdmaDevice adma = (AdmaDevice)sender!;
            adma.DeviceSettingsLoaded -= Adma_DeviceSettingsLoaded;
            adma.ApplySettings();
        }
    }
}
