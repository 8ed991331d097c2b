/*
 * Lets the user pick one ADMA device with the arrow keys and remove it with Enter, which also
 * saves the application configuration. The list starts from the engine's ADMA devices and then
 * follows DeviceAdded and DeviceRemoved events, and the selection wraps at both ends. Escape, or a
 * removal, sets TaskDone so that MainMenu closes the menu.
 */
using LoggerEngine.DAQCore.Devices;
using LoggerEngine.DAQCore.Devices.ADMA;
using Spectre.Console;

namespace EthernetLoggerCLI.GUIElements.Menu
{
    public class RemoveADMAMenu : CommandMenu
    {
        /// <summary>
        /// Holds no duplicates, because the add handler checks Contains before adding.
        /// </summary>
        private List<AdmaDevice> _admas = new List<AdmaDevice>();
        /// <summary>
        /// Null until Refresh or an arrow key picks a device, and null again after a removal.
        /// </summary>
        private AdmaDevice _currentADMA;

        public RemoveADMAMenu(MainFrame mainFrame, MenuPosition menuPosition, string userTextMarkup) : base(mainFrame, menuPosition, userTextMarkup)
        {
            _admas = mainFrame.LoggerEngine.DAQOperations.DeviceOperations.GetADMADevices();

            mainFrame.LoggerEngine.DAQOperations.DeviceOperations.DeviceAdded += DeviceOperations_DeviceAdded;
            mainFrame.LoggerEngine.DAQOperations.DeviceOperations.DeviceRemoved += DeviceOperations_DeviceRemoved;
        }

        public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            // With an empty list only the caption is shown and nothing is selected.
            if (_admas.Count > 0)
            {
                if (_currentADMA == null)
                {
                    _currentADMA = _admas.First();
                }
                AnsiConsole.Write(new Markup($"{_userText}[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}] {_currentADMA.DefaultIP}[/]"));
                GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Item1, false);
            }
            else
            {
                AnsiConsole.Write(new Markup(_userText));
                GUIHelper.LineFillUp(AvailableWidth - Console.GetCursorPosition().Item1, false);
            }
        }

        /// <summary>
        /// Enter is always reported as handled; with nothing selected it does nothing, and the menu
        /// stays open until Escape.
        /// </summary>
        public override bool EnterPressed()
        {
            if (_currentADMA != null)
            {
                _mainFrame.LoggerEngine.DAQOperations.DeviceOperations.RemoveDevice(_currentADMA);
                _mainFrame.LoggerEngine.ApplicationConfiguration.SaveOperations.Save(true, false);
                _currentADMA = null;
                TaskDone = true;
            }

            return true;
        }

        public override bool EscapePressed()
        {
            TaskDone = true;
            return true;
        }

        /// <summary>
        /// Moves to the next device and wraps from the last one to the first. Example: with three
        /// devices and the third selected, IndexOf gives 2, which equals Count - 1, so the first
        /// device is chosen.
        /// </summary>
        public override bool DownArrowPressed()
        {
            if (_admas.Count > 0)
            {
                if (_currentADMA == null)
                {
                    _currentADMA = _admas.First();
                }
                else
                {
                    int index = _admas.IndexOf(_currentADMA);
                    // -1 means the selected device is no longer in the list, so the selection
                    // restarts at the first device.
                    if (index == -1)
                    {
                        if (_admas.Count > 0)
                            _currentADMA = _admas.First();
                        else
                            _currentADMA = null;
                    }
                    else if (index == _admas.Count - 1)
                    {
                        _currentADMA = _admas.First();
                    }
                    else
                    {
                        _currentADMA = _admas[index + 1];
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Mirror of DownArrowPressed: index 0 wraps to the last device, and any other index steps
        /// back one.
        /// </summary>
        public override bool UpArrowPressed()
        {
            if (_admas.Count > 0)
            {
                if (_currentADMA == null)
                {
                    _currentADMA = _admas.First();
                }
                else
                {
                    int index = _admas.IndexOf(_currentADMA);
                    if (index == -1)
                    {
                        if (_admas.Count > 0)
                            _currentADMA = _admas.First();
                        else
                            _currentADMA = null;
                    }
                    else if (index == 0)
                    {
                        _currentADMA = _admas.Last();
                    }
                    else
                    {
                        _currentADMA = _admas[index - 1];
                    }
                }
            }
            return true;
        }

        private void DeviceOperations_DeviceRemoved(object? sender, DeviceRemovedEventArgs e)
        {
            // Only ADMA devices are tracked, and the cast below assumes that every ADMA device is
            // an AdmaDevice.
            if (e.Device.DeviceType == GeneSys.DeviceType.ADMA && _admas.Contains(e.Device))
            {
                // Clearing a removed selection lets Refresh fall back to the first remaining
                // device.
                if (_currentADMA == e.Device)
                {
                    _currentADMA = null;
                }
                _admas.Remove((AdmaDevice)e.Device);
            }
        }

        private void DeviceOperations_DeviceAdded(object? sender, DeviceAddedEventArgs e)
        {
            if (e.Device.DeviceType == GeneSys.DeviceType.ADMA && !_admas.Contains(e.Device))
            {
                _admas.Add((AdmaDevice)e.Device);
            }
        }
    }
}
