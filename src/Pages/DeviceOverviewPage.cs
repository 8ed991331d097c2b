/*
 * Draws a live, scrollable console table in which each ADMA device gets a column and each
 * RowValues member a row of status values and package counters, or a blinking notice when there is
 * no device. The constructor builds one AdmaViewModel per ADMA device and subscribes to the
 * device-added, device-removed and configuration-loaded events, which keep that list current;
 * Dispose detaches the same handlers. Each Refresh cuts the per-row cell lists back to their label
 * cell, appends one cell per device per row, then writes the constant identity rows plus the
 * window of scrollable rows from _rowBegin to _rowEnd. The arrow-key handlers only move _rowBegin;
 * Refresh recomputes _rowEnd from the free screen height.
 */
using EthernetLoggerCLI.GUIElements;
using EthernetLoggerCLI.GUIElements.Menu;
using EthernetLoggerCLI.ViewModels;
using GeneSys;
using GeneSys.Logging;
using LoggerEngine;
using LoggerEngine.DAQCore;
using LoggerEngine.DAQCore.Devices;
using LoggerEngine.DAQCore.Devices.ADMA;
using Spectre.Console;
using Spectre.Console.Rendering;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EthernetLoggerCLI.Pages
{
    /// <summary>
    /// Page element that receives arrow-key input from the frame and redraws the whole device table
    /// on each Refresh call.
    /// </summary>
    public class DeviceOverviewPage : UserInputElement, IDisposable
    {
        /// <summary>
        /// Source of the device count, the ADMA device list and the device events, taken from the
        /// engine passed to the constructor.
        /// </summary>
        private readonly DAQOperations _daqOperations;
        /// <summary>
        /// Frame index into Spectre's SimpleDots spinner, shared by every device column that is
        /// still loading settings.
        /// </summary>
        private int _spinnerIndex;
        /// <summary>
        /// Time of the last spinner step; the frame advances only after at least 100 ms have passed
        /// since it.
        /// </summary>
        private DateTime _spinnerTime = DateTime.Now;
        /// <summary>
        /// One view model per ADMA device, in the order the devices were found or added, which is
        /// also the column order. Refresh and the add and remove handlers lock on this list.
        /// </summary>
        private readonly List<AdmaViewModel> _admaViewModels = [];

        /// <summary>
        /// Set by Dispose(bool) so the handlers are detached and the view models disposed only
        /// once.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// Width in characters of each device column; every cell text is padded to it.
        /// </summary>
        private readonly int COLUMN_DEVICE_WIDTH = 25;
        /// <summary>
        /// Width of the left column that holds the row labels.
        /// </summary>
        private readonly int COLUMN_DESCRIPTION_WIDTH = 20;
        /// <summary>
        /// Cells per row: index 0 is the label cell built by InitHeaderColumn and is kept for the
        /// page's life; each later index holds one device's cell, in the order of the copied
        /// view-model list. Every device must append exactly one cell to each row, or later cells
        /// shift under the wrong device column.
        /// </summary>
        private readonly Dictionary<RowValues, List<IRenderable>> _allRows = [];
        /// <summary>
        /// Label text per row; a RowValues member missing here gets a NOT DEFINED! label and
        /// receives no cell from fillRowsData.
        /// </summary>
        private readonly Dictionary<RowValues, string> _rowHeaders = new()
        {
            { RowValues.IP, "IP" },
            { RowValues.SerialNumber, "Serial Number" },
            { RowValues.Alias, "Alias" },
            { RowValues.ADMAStateHeader, "State Info" },
            { RowValues.TimeAdjusted, "Sync Lock" },
            { RowValues.TimeSinceInit, "Time since init" },
            { RowValues.ADMACounter, "Counter" },
            { RowValues.ADMAHWState, "ADMA HW State" },
            { RowValues.GNSSHWState, "GNSS HW State" },
            { RowValues.GNSSMode, "GNSS Mode" },
            { RowValues.Sats, "Sats used/vis" },
            { RowValues.DualSats, "DSats used/vis" },
            { RowValues.DAge, "DAge" },
            { RowValues.Standstill, "Standstill" },
            { RowValues.KalmanFilterValues, "KF Steady|Lat|Long" },

            { RowValues.PackageCounterHeader, "Package Counter" },
            { RowValues.ADMAnetDataCounter, "ADMAnet" },
            { RowValues.AddOnBrakingDataCounter, "AddOn Braking" },
            { RowValues.DeltaDataCounter, "AddOn Delta" },
            { RowValues.DeltaDataCounterTarget1, "Delta Target 1" },
            { RowValues.DeltaDataCounterTarget2, "Delta Target 2" },
            { RowValues.DeltaDataCounterTarget3, "Delta Target 3" },
            { RowValues.DeltaDataCounterTarget4, "Delta Target 4" },
            { RowValues.DeltaDataCounterTarget5, "Delta Target 5" },
            { RowValues.AddOnLatDevCounter, "AddOn LatDev" },
            { RowValues.TargetDataCounter, "Target Data" },
            { RowValues.GNSSRawDataCounter, "GNSS Raw" },
            { RowValues.SRDataCounter, "SR Data" },
        };

        /// <summary>
        /// Section header rows: their label is underlined and their device cells are blank, except
        /// the package counter header, which shows Received/Written.
        /// </summary>
        private readonly List<RowValues> _underlinedRowHeaders =
        [
            RowValues.ADMAStateHeader,
            RowValues.PackageCounterHeader
        ];
        /// <summary>
        /// Rows drawn on every frame above the scrolling window. The scroll code treats the
        /// RowValues value equal to this count, three, as the first scrollable row.
        /// </summary>
        private readonly List<RowValues> _firstConstantRows =
        [ 
            RowValues.IP,
            RowValues.SerialNumber,
            RowValues.Alias
        ];
        /// <summary>
        /// Rows left out of the table even when they fall inside the window. Refresh takes
        /// SRDataCounter out of this list while any device has received SR data and puts it back
        /// otherwise.
        /// </summary>
        private readonly List<RowValues> _hiddenRows = 
        [
            RowValues.SRDataCounter
        ]; 
                                   
        /// <summary>
        /// First scrollable row shown; neither the arrow handlers nor Refresh set it below the
        /// constant-row count.
        /// </summary>
        private RowValues _rowBegin = RowValues.ADMAStateHeader;
        /// <summary>
        /// Last row shown; overwritten on each Refresh from _rowBegin and the free height, so this
        /// initial value only matters to DownArrowPressed before the first draw.
        /// </summary>
        private RowValues _rowEnd = RowValues.GNSSRawDataCounter;

        /// <summary>
        /// Creates view models for the devices present at construction, builds the label cells,
        /// then subscribes to the engine events. The view models created here belong to the page
        /// and are disposed in Dispose or when a configuration is loaded.
        /// </summary>
        public DeviceOverviewPage(MainOperations loggerEngine, MainFrame mainFrame) : base(mainFrame)
        {
            _daqOperations = loggerEngine.DAQOperations;
            // GetADMADevices is only called when the engine reports at least one device.
            if (_daqOperations.DeviceOperations.DeviceCount > 0)
            {
                foreach (AdmaDevice device in _daqOperations.DeviceOperations.GetADMADevices())
                {
                    _admaViewModels.Add(new AdmaViewModel(device));
                }
            }
            // Labels must exist before the first Refresh, because clearTableData keeps only index
            // 0 of each row.
            InitHeaderColumn();

            // Device events keep _admaViewModels in step with the engine; the matching
            // unsubscriptions are in Dispose(bool).
            _daqOperations.DeviceOperations.DeviceAdded += DeviceOperations_DeviceAdded;
            _daqOperations.DeviceOperations.DeviceRemoved += DeviceOperations_DeviceRemoved;

            // A loaded configuration can replace the whole device set, so the list is rebuilt from
            // scratch then.
            loggerEngine.ApplicationConfiguration.SaveOperations.ConfigurationLoaded += ApplicationConfigurationSaveOperations_ConfigurationLoaded;
        }

        /// <summary>
        /// Scrolls up by one row unless the window already starts at the first scrollable row; it
        /// returns true for every press, including ignored ones.
        /// </summary>
        public override bool UpArrowPressed()
        {
            // Strict comparison: with three constant rows, _rowBegin can drop to value 3 but not
            // below it, so the identity rows are never drawn a second time inside the window.
            if ((int)_rowBegin > _firstConstantRows.Count)
            {
                _rowBegin--;
            }
            return true;
        }

        /// <summary>
        /// Scrolls down by moving only _rowBegin; _rowEnd is recomputed on the next Refresh.
        /// </summary>
        public override bool DownArrowPressed()
        {
            // Highest reachable row value: the last member value minus the number of hidden rows.
            // While SRDataCounter is hidden, scrolling stops one row earlier than when it is
            // shown.
            int count = Enum.GetValues<RowValues>().Length - 1 - _hiddenRows.Count;
            // Compares against the _rowEnd of the previous draw, so the press takes effect only
            // while the last drawn window stopped short of that limit.
            if ((int)_rowEnd < count)
            {
                _rowBegin++;
            }
            return true;
        }

        /// <summary>
        /// Redraws the page between StartPositionHeight and StopPositionHeight and blanks every
        /// line it does not fill, so nothing from the previous frame stays visible.
        /// </summary>
        public override void Refresh(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            // With no device at all, the table is replaced by the no-device panel.
            if (_daqOperations.DeviceOperations.DeviceCount == 0)
            {
                DrawNoDevice(AvailableWidth, StartPositionHeight, StopPositionHeight);
                return;
            }
            // Devices are added and removed on the input thread, so this frame draws a copy of the
            // list.
            List<AdmaViewModel> admaViewModels;
            lock (_admaViewModels)
            {
                admaViewModels = [.. _admaViewModels];
            }
            // SR row visibility follows the data: the row is shown while any device has counted SR
            // packages.
            if (admaViewModels.Any(a => a.PackageCountSRData > 0))
            {
                // Remove does nothing when the row is already visible.
                _hiddenRows.Remove(RowValues.SRDataCounter);
            }
            else
            {
                // Only on the change from shown to hidden is the scroll position reset to the top
                // of the scrollable rows.
                if (!_hiddenRows.Contains(RowValues.SRDataCounter))
                {
                    _rowBegin = RowValues.ADMAStateHeader;
                    _hiddenRows.Add(RowValues.SRDataCounter);
                }
            }

            // Drawing starts at column 0 of the first line assigned to the page.
            Console.SetCursorPosition(0, StartPositionHeight);

            // Title rule across the width; it is written before the height check, so it appears
            // even when the table then finds no room.
            Rule header = new Rule($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]ADMA overview table[/]") { Style = GeneSysColors.HexMidBlue + " on " + GeneSysColors.HexBlack }.Centered();
            AnsiConsole.Write(header);

            Table table = new ();
            Dictionary<AdmaViewModel, TableColumn> deviceColumnDictionary = new ();

            // Label column with a blank header of the label width and no padding, so the labels
            // end flush against the device columns.
            TableColumn firstColumn = new ($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{new string(' ', COLUMN_DESCRIPTION_WIDTH)}[/]")
            {
                Width = COLUMN_DESCRIPTION_WIDTH,
                Alignment = Justify.Right,
                Padding = new Padding(0)
            };
            table.AddColumn(firstColumn);
            // Drops every device cell from the previous frame, leaving only labels, before this
            // frame's cells are appended in list order.
            clearTableData();
            foreach (AdmaViewModel vm in admaViewModels)
            {
                Markup? markup = null;
                // A device gets one of three headers: a spinner while its settings load, its
                // device type once loaded, or a blinking notice otherwise; only the loaded case
                // fills real values.
                if (vm.SettingsLoading)
                {
                    string spinnerFrame = Spinner.Known.SimpleDots.Frames[_spinnerIndex];
                    // Elapsed time since the last spinner step, taken from the tick difference of
                    // the two DateTime.Now readings.
                    TimeSpan timePassed = new TimeSpan(DateTime.Now.Ticks - _spinnerTime.Ticks);
                    // Steps at most once per 100 ms however many devices are loading, because the
                    // timestamp is reset on the first step; with two loading devices, the second
                    // one in the same frame sees under 100 ms and does not advance the index
                    // again.
                    if (timePassed.TotalMilliseconds >= 100)
                    {
                        // Wrapping modulo the frame count keeps the index a valid frame position.
                        _spinnerIndex = (_spinnerIndex + 1) % Spinner.Known.SimpleDots.Frames.Count;
                        _spinnerTime = DateTime.Now;
                    }
                    markup = new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]" + GUIHelper.GenerateTextWithSpaces("Loading " + spinnerFrame, COLUMN_DEVICE_WIDTH, Justify.Center) + "[/]");
                    // Values are unknown while loading, so the column gets placeholder cells.
                    fillRowsEmptyData(vm);
                }
                else if (vm.SettingsLoaded)
                {
                    // A null device type is shown as an empty header.
                    markup = new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]" + GUIHelper.GenerateTextWithSpaces(vm.ADMAType ?? "", COLUMN_DEVICE_WIDTH, Justify.Center) + "[/]");
                    fillRowsData(vm);
                }
                else
                {
                    markup = generateSettingsNotLoadedHeader();
                    fillRowsEmptyData(vm);
                }
                // Cropping keeps an over-long header on one line instead of wrapping it.
                markup.Overflow = Overflow.Crop;
                TableColumn column = new TableColumn(markup)
                {
                    Padding = new Padding(0),
                    Width = COLUMN_DEVICE_WIDTH,
                    Alignment = Justify.Center
                };
                deviceColumnDictionary.Add(vm, column);
            }

            // Device columns follow the label column.
            table.AddColumns([.. deviceColumnDictionary.Values]);
            table.Alignment = Justify.Left;
            table.Border = TableBorder.MinimalDoubleHead;
            table.BorderStyle = GeneSysColors.HexMidBlue + " on " + GeneSysColors.HexBlack;

            // Lines left between the cursor, now below the title, and the bottom line; four more
            // lines and the constant rows are held back, and the rest is how many scrollable rows
            // the window may hold. With bottom 30 and cursor 2 that is 28 - 4 - 3 = 21 rows.
            int cursorCalculation = StopPositionHeight - Console.CursorTop;
            cursorCalculation -= 4;
            cursorCalculation -= _firstConstantRows.Count;

            // No room for even one scrollable row: the rest of the area, bottom line included, is
            // blanked and no table is drawn.
            if (cursorCalculation <= 0)
            {
                int cursorCalculationSingle = StopPositionHeight - Console.CursorTop + 1;
                cursorCalculationSingle = cursorCalculationSingle < 0 ? 0 : cursorCalculationSingle;
                GUIHelper.BlockFillUp(cursorCalculationSingle, AvailableWidth);
                return;
            }

            // Starts from the last RowValues member, taking the member values to run from zero
            // with no gaps.
            _rowEnd = (RowValues)(Enum.GetValues(typeof(RowValues)).Length - 1);
            // End the window would reach with cursorCalculation rows from _rowBegin; a begin of 3
            // with 21 rows gives 23.
            int rowEndCalculated = (int)_rowBegin + cursorCalculation - 1;
            int rowEndDefinedValue = (int)_rowEnd;

            // The window ends before the last row, so it is cut to the free height.
            if (rowEndCalculated < rowEndDefinedValue)
            {
                _rowEnd = (RowValues)rowEndCalculated;
            }
            else if (rowEndCalculated > rowEndDefinedValue)
            {
                // The window would run past the last row, so it slides back by the overflow and
                // ends on the last row: if the last value were 28 and the computed end 33,
                // _rowBegin moves back by 5. When every row fits, the clamp below pins it to the
                // first scrollable row instead.
                _rowBegin -= rowEndCalculated - rowEndDefinedValue;
                if ((int)_rowBegin < _firstConstantRows.Count)
                {
                    _rowBegin = (RowValues)_firstConstantRows.Count;
                }
            }

            // Identity rows come first on every frame, whatever the scroll position.
            foreach (RowValues row in _firstConstantRows)
            {
                if (_allRows.ContainsKey(row))
                {
                    table.AddRow(_allRows[row]);
                }
            }

            // Rows in the window are added in enum order; hidden rows inside it are skipped, so
            // the table can be one line shorter than the window.
            foreach (RowValues rowValue in Enum.GetValues<RowValues>())
            {
                if (rowValue >= _rowBegin && rowValue <= _rowEnd && !_hiddenRows.Contains(rowValue))
                {
                    table.AddRow(_allRows[rowValue]);
                }
            }

            // The table's top line is recorded so the lines it occupies can be counted after it is
            // written.
            int tableBeginHeight = Console.CursorTop;

            AnsiConsole.Write(table);

            int tableWidth = table.GetTableWidth();
            int tableNotUsedWidth = AvailableWidth - tableWidth;
            int tableHeight = Console.CursorTop - tableBeginHeight;
            // Every line the table took is blanked to the right of the table, up to
            // AvailableWidth.
            if (tableWidth >= 0 && tableWidth < AvailableWidth)
            {
                for (int i = 0; i < tableHeight; i++)
                {
                    // SetCursorPosition throws when the position lies outside the console buffer;
                    // the padding stops at the first such line.
                    try
                    {
                        Console.SetCursorPosition(tableWidth, tableBeginHeight + i);
                        GUIHelper.LineFillUp(tableNotUsedWidth, true);
                    }
                    catch
                    {
                        break;
                    }
                }
            }

            // The arrow hint appears when rows are cut off above or below the window;
            // rowEndDefinedValue still holds the last member value from before the window was
            // fitted.
            if ((int)_rowBegin > _firstConstantRows.Count || (int)_rowEnd < rowEndDefinedValue)
            {
                AnsiConsole.Write(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]↓↑[/]"));
                // The rest of the hint line is blanked.
                GUIHelper.LineFillUp(AvailableWidth - Console.CursorLeft, true);
            }
            else
            {
                GUIHelper.LineFillUp(AvailableWidth - Console.CursorLeft, true);
            }

            // Blanks from the cursor down to and including StopPositionHeight; a negative count,
            // when the table ran past the bottom, becomes zero.
            int cursorCalculationEnd = StopPositionHeight - Console.CursorTop + 1;
            cursorCalculationEnd = cursorCalculationEnd < 0 ? 0 : cursorCalculationEnd;
            GUIHelper.BlockFillUp(cursorCalculationEnd, AvailableWidth);
        }
      
        /// <summary>
        /// Resets every row list to a single label cell. Removing an existing entry first lets this
        /// run again without a duplicate-key exception.
        /// </summary>
        private void InitHeaderColumn()
        {
            foreach (RowValues rows in Enum.GetValues<RowValues>())
            {
                if (_allRows.ContainsKey(rows))
                {
                    _allRows.Remove(rows);
                }
                _allRows.Add(rows, []);
                // A member with no text in _rowHeaders is labelled NOT DEFINED! so the row still
                // has its label cell at index 0.
                if (!_rowHeaders.ContainsKey(rows))
                {
                    _allRows[rows].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]NOT DEFINED![/]"));
                    continue;
                }
                // For underlined labels the padding is written unstyled and only the text is
                // underlined, so the underline covers the word alone; State Info has 10
                // characters, so 10 spaces put it flush right in 20.
                if (_underlinedRowHeaders.Contains(rows))
                {
                    _allRows[rows].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        string.Empty, 
                        COLUMN_DESCRIPTION_WIDTH - _rowHeaders[rows].Length, 
                        Justify.Right)}[/]" +
                        $"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack} underline]{_rowHeaders[rows]}[/]"));
                    continue;
                }
                // Plain labels are right-justified to the label width.
                _allRows[rows].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    _rowHeaders[rows], 
                    COLUMN_DESCRIPTION_WIDTH, 
                    Justify.Right)}[/]"));
            }
        }

        /// <summary>
        /// Cuts each row back to its label cell at index 0, so cells appended in the last frame are
        /// not drawn again.
        /// </summary>
        private void clearTableData()
        {
            foreach (RowValues rows in Enum.GetValues<RowValues>())
            {
                if (_allRows.ContainsKey(rows))
                {
                    if (_allRows[rows].Count > 1)
                    {
                        _allRows[rows].RemoveRange(1, _allRows[rows].Count - 1);
                    }
                }
            }
        }

        /// <summary>
        /// Appends one placeholder cell to every row for a device whose settings are loading or not
        /// loaded. The IP is still shown from DefaultIP, the package counter header keeps its
        /// subheading, other section headers stay blank, and every other row gets a dash.
        /// </summary>
        private void fillRowsEmptyData(AdmaViewModel admaVM)
        {
            foreach (RowValues rows in Enum.GetValues<RowValues>())
            {
                if (_allRows.ContainsKey(rows))
                {
                    if (rows == RowValues.IP)
                    {
                        _allRows[rows].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                            admaVM.DefaultIP.ToString(), 
                            COLUMN_DEVICE_WIDTH, 
                            Justify.Center)}[/]"));
                        continue;
                    }
                    if (rows == RowValues.PackageCounterHeader)
                    {
                        _allRows[rows].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                            "Received/Written",
                            COLUMN_DEVICE_WIDTH,
                            Justify.Center)}[/]"));
                        continue;
                    }
                   
                    if (_underlinedRowHeaders.Contains(rows))
                    {
                        _allRows[rows].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        string.Empty,
                        COLUMN_DEVICE_WIDTH,
                        Justify.Center)}[/]"));
                        continue;
                    }
                    _allRows[rows].Add(generateDash());
                   
                }
            }
        }

        /// <summary>
        /// Appends exactly one cell for the device to each of the 28 rows named in _rowHeaders. A
        /// row this method skips would get fewer cells than there are device columns, so its later
        /// cells would sit under the wrong device.
        /// </summary>
        private void fillRowsData(AdmaViewModel admaVM)
        {
            _allRows[RowValues.IP].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                $"{admaVM.DefaultIP}", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            // Serial and alias are escaped so any square brackets in them show literally instead
            // of being read as Spectre markup.
            _allRows[RowValues.SerialNumber].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{Markup.Escape(GUIHelper.GenerateTextWithSpaces(
                admaVM.ADMASerialNumber, 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center))}[/]"));

            _allRows[RowValues.Alias].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{Markup.Escape(GUIHelper.GenerateTextWithSpaces(
                admaVM.Alias, 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center))}[/]"));

            _allRows[RowValues.ADMAStateHeader].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                string.Empty, 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            // Coloured cells come from the generate helpers, which pad to the same column width.
            _allRows[RowValues.TimeAdjusted].Add(generateTimeAdjusted(admaVM.TimeAdjusted));

            _allRows[RowValues.TimeSinceInit].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                $"{admaVM.TimeSinceInit}", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            _allRows[RowValues.ADMACounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                $"{admaVM.ADMASampleCounter}", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            _allRows[RowValues.ADMAHWState].Add(generateHWState(admaVM.ADMAHWState));
            _allRows[RowValues.GNSSHWState].Add(generateHWState(admaVM.GNSSHWState));
            _allRows[RowValues.GNSSMode].Add(generateGNSSMode(admaVM.GNSSSolution));

            // Shown as used/visible, for example 12/18.
            _allRows[RowValues.Sats].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                $"{admaVM.SatsUsed}/{admaVM.SatsVisible}", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            _allRows[RowValues.DualSats].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                $"{admaVM.DualSatsUsed}/{admaVM.DualSatsVisible}", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));


            _allRows[RowValues.DAge].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                admaVM.DAGE.ToString(), 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            _allRows[RowValues.Standstill].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                admaVM.Standstill.ToString(), 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            _allRows[RowValues.KalmanFilterValues].Add(generateKalmanfilter(admaVM));
            _allRows[RowValues.PackageCounterHeader].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                "Received/Written", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"));

            // For each UDP data stream, an occupied port replaces the count with a red notice;
            // otherwise the cell shows received/written, for example 1200/1198.
            if (admaVM.IsADMAnetUDPPortOccupied)
            {
                _allRows[RowValues.ADMAnetDataCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                   "UDP Port already in use!",
                   COLUMN_DEVICE_WIDTH,
                   Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.ADMAnetDataCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountADMAnet}/{admaVM.PackageCountADMAnetWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }


            if (admaVM.IsAddOnBrakingUDPPortOccupied)
            {
                _allRows[RowValues.AddOnBrakingDataCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.AddOnBrakingDataCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnBraking}/{admaVM.PackageCountAddOnBrakingWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }

            if (admaVM.IsAddOnDeltaUDPPortOccupied)
            {
                _allRows[RowValues.DeltaDataCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.DeltaDataCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnDelta}/{admaVM.PackageCountAddOnDeltaWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }

            // One occupied flag covers all five delta target rows, so all five show the notice
            // together.
            if (admaVM.IsAddOnDeltaMultiUDPPortOccupied)
            {
                _allRows[RowValues.DeltaDataCounterTarget1].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget2].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget3].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget4].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget5].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.DeltaDataCounterTarget1].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnDeltaTarget1}/{admaVM.PackageCountAddOnDeltaTarget1Written}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget2].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnDeltaTarget2}/{admaVM.PackageCountAddOnDeltaTarget2Written}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget3].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnDeltaTarget3}/{admaVM.PackageCountAddOnDeltaTarget3Written}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget4].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnDeltaTarget4}/{admaVM.PackageCountAddOnDeltaTarget4Written}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));

                _allRows[RowValues.DeltaDataCounterTarget5].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnDeltaTarget5}/{admaVM.PackageCountAddOnDeltaTarget5Written}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }


            if (admaVM.IsAddOnLatDevUDPPortOccupied)
            {
                _allRows[RowValues.AddOnLatDevCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.AddOnLatDevCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountAddOnLatDev}/{admaVM.PackageCountAddOnLatDevWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }

            if (admaVM.IsTargetDataUDPPortOccupied)
            {
                _allRows[RowValues.TargetDataCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.TargetDataCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountTargetData}/{admaVM.PackageCountTargetDataWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }

            // The SR cell is filled even while its row is hidden, keeping that row's cell count
            // equal to the device count.
            if (admaVM.IsSRDataUDPPortOccupied)
            {
                _allRows[RowValues.SRDataCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.SRDataCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountSRData}/{admaVM.PackageCountSRDataWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }

            if (admaVM.IsGNSSRawDataUDPPortOccupied)
            {
                _allRows[RowValues.GNSSRawDataCounter].Add(new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    "UDP Port already in use!",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
            else
            {
                _allRows[RowValues.GNSSRawDataCounter].Add(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                    $"{admaVM.PackageCountGNSSRawData}/{admaVM.PackageCountGNSSRawDataWritten}",
                    COLUMN_DEVICE_WIDTH,
                    Justify.Center)}[/]"));
            }
        }

        /// <summary>
        /// Draws a centred, red, double-bordered panel whose text colour alternates with
        /// GUIHelper.Impulse1000ms, then blanks the rest of the area.
        /// </summary>
        private static void DrawNoDevice(int AvailableWidth, int StartPositionHeight, int StopPositionHeight)
        {
            Console.SetCursorPosition(0, StartPositionHeight);
            Markup noDeviceText;
            if (GUIHelper.Impulse1000ms)
            {
                noDeviceText = new Markup("[red bold on " + GeneSysColors.HexBlack + "]No Devices configurated[/]");
            }
            else
            {
                noDeviceText = new Markup("[darkred bold on " + GeneSysColors.HexBlack + "]No Devices configurated[/]");
            }

            // Space left beside the text and the panel's two border columns, split so that the
            // right side takes any odd character. With width 80 and a 23-character text, 55
            // remain: 27 on the left and 28 on the right.
            int leftMarginInt = AvailableWidth - noDeviceText.Length - 2;
            int leftMargin = leftMarginInt / 2;
            int rightMargin = leftMargin;
            if (!leftMarginInt.IsEven())
            {
                rightMargin++;
            }
            // A console narrower than the panel gives negative margins, which are clamped to zero.
            leftMargin = leftMargin < 0 ? 0 : leftMargin;
            rightMargin = rightMargin < 0 ? 0 : rightMargin;

            // Cropping keeps the text on one line.
            noDeviceText = noDeviceText.Crop();
            Panel noDevicePanel = new(noDeviceText);
            noDevicePanel.DoubleBorder();
            noDevicePanel.BorderColor(Color.Red);
            noDevicePanel.PadLeft(leftMargin);
            noDevicePanel.PadRight(rightMargin);

            AnsiConsole.Write(noDevicePanel);

            // Plus one, as on the table path, because the blank fill covers StopPositionHeight
            // itself.
            int cursorCalcSingle = StopPositionHeight - Console.CursorTop + 1;
            cursorCalcSingle = cursorCalcSingle < 0 ? 0 : cursorCalcSingle;
            GUIHelper.BlockFillUp(cursorCalcSingle, AvailableWidth);
        }

        /// <summary>
        /// Green True or orange False cell for the sync-lock row.
        /// </summary>
        private Markup generateTimeAdjusted(bool value)
        {
            if (value)
            {
                return new Markup($"[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "True", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
            }
            return new Markup($"[{GeneSysColors.HexOrange} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "False", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
        }

        /// <summary>
        /// Maps a hardware state to a coloured cell: N/A, green OK, black-on-orange WARNING, or
        /// ERROR, whose foreground and background swap each time Impulse1000ms changes, so it
        /// blinks. Any other value gives an unstyled ' ?'.
        /// </summary>
        private Markup generateHWState(HWState state)
        {
            switch (state)
            {
                case HWState.NOT_AVAILABLE:
                    return new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "N/A", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
                case HWState.GO:
                    return new Markup($"[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "OK", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
                case HWState.WARNING:
                    return new Markup($"[{GeneSysColors.HexBlack} on {GeneSysColors.HexOrange}]{GUIHelper.GenerateTextWithSpaces(
                        "WARNING", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
                case HWState.ERROR:
                    if (GUIHelper.Impulse1000ms)
                    {
                        return new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                            "ERROR", 
                            COLUMN_DEVICE_WIDTH, 
                            Justify.Center)}[/]");
                    }
                    return new Markup($"[{GeneSysColors.HexBlack} on {GeneSysColors.HexRed}]{GUIHelper.GenerateTextWithSpaces(
                        "ERROR", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
            }

            return new Markup(" ?");
        }

        /// <summary>
        /// A single fix shows orange GNSS, and differential or real-time fixes show green DGNSS or
        /// RTK; NoSolution and any unlisted value blink as No GNSS.
        /// </summary>
        private Markup generateGNSSMode(GNSSSolution solution)
        {
            switch (solution)
            {
                case GNSSSolution.SingleFixed:
                    return new Markup($"[{GeneSysColors.HexOrange} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "GNSS", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
                case GNSSSolution.DifferentialFixed:
                    return new Markup($"[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "DGNSS", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
                case GNSSSolution.RealTimeFixed:
                    return new Markup($"[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "RTK", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
                case GNSSSolution.NoSolution:
                default:
                    if (GUIHelper.Impulse1000ms)
                    {
                        return new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                            "No GNSS", 
                            COLUMN_DEVICE_WIDTH, 
                            Justify.Center)}[/]");
                    }
                    return new Markup($"[{GeneSysColors.HexBlack} on {GeneSysColors.HexRed}]{GUIHelper.GenerateTextWithSpaces(
                        "No GNSS", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
            }
        }

        /// <summary>
        /// Header for a device whose settings are neither loading nor loaded; it blinks like the
        /// error cells.
        /// </summary>
        private Markup generateSettingsNotLoadedHeader()
        {
            if (GUIHelper.Impulse1000ms)
            {
                return new Markup($"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                        "Settings not Loaded", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
            }
            return new Markup($"[{GeneSysColors.HexBlack} on {GeneSysColors.HexRed}]{GUIHelper.GenerateTextWithSpaces(
                        "Settings not Loaded", 
                        COLUMN_DEVICE_WIDTH, 
                        Justify.Center)}[/]");
        }

        /// <summary>
        /// Builds one cell with the three percentages in steady, lateral and longitudinal order.
        /// The slack is the column width minus 15, which is 10 at width 25: 5 spaces before the
        /// first value and 5 after the last, plus one separator space after each value, so the last
        /// value gets 6. An odd slack such as 11 puts the extra space in front, giving 6 and 5.
        /// </summary>
        private Markup generateKalmanfilter(AdmaViewModel admaVM)
        {
            int kalmanValueSimpleLength = COLUMN_DEVICE_WIDTH - 15;
            int preSpaceSide = 0;
            int postSpaceSide = 0;
            if (kalmanValueSimpleLength % 2 == 0)
            {
                preSpaceSide = kalmanValueSimpleLength / 2;
                postSpaceSide = kalmanValueSimpleLength / 2;
            }
            else
            {
                preSpaceSide = (kalmanValueSimpleLength - 1) / 2 + 1;
                postSpaceSide = (kalmanValueSimpleLength - 1) / 2;
            }
            return new Markup(GenerateSingleKalmanValueMarkUp(admaVM.KalmanSteady, preSpaceSide, 1)
                          + GenerateSingleKalmanValueMarkUp(admaVM.KalmanLat, 0, 1)
                          + GenerateSingleKalmanValueMarkUp(admaVM.KalmanLong, 0, postSpaceSide + 1));
        }
        /// <summary>
        /// Colours one percentage: zero or below is red, up to 99.9 orange, above that green. The
        /// format '  0' prints two spaces and the value rounded to a whole number, so 99.9 prints
        /// as 100 yet stays orange. NaN fails every comparison and returns an unstyled ' ?'.
        /// </summary>
        private static string GenerateSingleKalmanValueMarkUp(double kalmanValue, int preSpaces, int postSpaces)
        {
            if (kalmanValue <= 0)
            {
                return $"[{GeneSysColors.HexRed} on {GeneSysColors.HexBlack}]{new string(' ', preSpaces)}{kalmanValue:  0}%{new string(' ', postSpaces)}[/]";
            }
            else if (kalmanValue > 0 && kalmanValue <= 99.9)
            {
                return $"[{GeneSysColors.HexOrange} on {GeneSysColors.HexBlack}]{new string(' ', preSpaces)}{kalmanValue:  0}%{new string(' ', postSpaces)}[/]";
            }
            else if (kalmanValue > 99.9)
            {
                return $"[{GeneSysColors.HexLime} on {GeneSysColors.HexBlack}]{new string(' ', preSpaces)}{kalmanValue:  0}%{new string(' ', postSpaces)}[/]";
            }
            return " ?";
        }
        /// <summary>
        /// Placeholder cell: a borderless, unpadded panel holding a centred dash, fixed to the
        /// device column width.
        /// </summary>
        private Panel generateDash()
        {
            return new Panel(new Markup($"[{GeneSysColors.HexLightBlue} on {GeneSysColors.HexBlack}]{GUIHelper.GenerateTextWithSpaces(
                "-", 
                COLUMN_DEVICE_WIDTH, 
                Justify.Center)}[/]"))
            {
                Border = BoxBorder.None,
                Padding = new Padding(0, 0, 0, 0),
                Width = COLUMN_DEVICE_WIDTH
            };
        }

        /// <summary>
        /// Removes and disposes the view model bound to the removed device; a device without one is
        /// ignored. The list is locked only around the removal, and the view model is disposed
        /// after the lock is released.
        /// </summary>
        private void DeviceOperations_DeviceRemoved(object? sender, DeviceRemovedEventArgs e)
        {
            if (_admaViewModels.Any(vm => vm.ADMA == e.Device))
            {
                AdmaViewModel vm = _admaViewModels.First(vm => vm.ADMA == e.Device);
                lock (_admaViewModels)
                {
                    _admaViewModels.Remove(vm);
                }
                vm.Dispose();
            }
        }

        /// <summary>
        /// Adds a view model for a new ADMA device unless one already wraps that device; other
        /// device types are ignored. The new column appears on the next Refresh.
        /// </summary>
        private void DeviceOperations_DeviceAdded(object? sender, DeviceAddedEventArgs e)
        {
            if (e.Device.DeviceType == DeviceType.ADMA)
            {
                if (!_admaViewModels.Any(vm => vm.ADMA == e.Device))
                {
                    lock (_admaViewModels)
                    {
                        _admaViewModels.Add(new AdmaViewModel((AdmaDevice)e.Device));
                    }
                }
            }
        }

        /// <summary>
        /// Disposes every view model and rebuilds the list from the devices present after loading,
        /// so the columns match the new configuration.
        /// </summary>
        private void ApplicationConfigurationSaveOperations_ConfigurationLoaded(object? sender, EventArgs e)
        {
            _admaViewModels.ForEach(vm => vm.Dispose());
            _admaViewModels.Clear();
            if (_daqOperations.DeviceOperations.DeviceCount > 0)
            {
                foreach (AdmaDevice device in _daqOperations.DeviceOperations.GetADMADevices())
                {
                    _admaViewModels.Add(new AdmaViewModel(device));
                }
            }
        }

        /// <summary>
        /// Detaches the three handlers subscribed in the constructor and then disposes the view
        /// models; the configuration handler is detached through _mainFrame.LoggerEngine. The
        /// disposedValue flag makes later calls do nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _daqOperations.DeviceOperations.DeviceAdded -= DeviceOperations_DeviceAdded;
                    _daqOperations.DeviceOperations.DeviceRemoved -= DeviceOperations_DeviceRemoved;
                    _mainFrame.LoggerEngine.ApplicationConfiguration.SaveOperations.ConfigurationLoaded -= ApplicationConfigurationSaveOperations_ConfigurationLoaded;
                    _admaViewModels.ForEach(vm => vm.Dispose());
                }

                disposedValue = true;
            }
        }

        /// <summary>
        /// Public disposal entry; it runs the full cleanup and then suppresses finalization for
        /// this object.
        /// </summary>
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
