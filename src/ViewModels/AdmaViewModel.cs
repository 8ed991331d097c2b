/*
 * Wraps an ADMA device for a console view and turns its live state into plain values. The
 * constructor makes two registrations: a settings-loaded handler that applies settings as soon as
 * they load, and a callback on the AdmaNet data link that caches the newest sample of one format.
 * Most status properties read numbered channels from that cached sample and fall back to false, 0,
 * 0.0 or NONE until a matching sample has arrived. The per-link properties report three things:
 * whether a receiving link is in the Error state, how many packages it counted, and how many
 * samples its writer stored. Every counter getter turns exceptions into 0. Dispose removes both
 * registrations so the device stops reaching this object.
 */
using GeneSys;
using GeneSys.DataInterpretation;
using GeneSys.DataInterpretation.ADMA;
using GeneSys.Logging;

using LoggerEngine;
using LoggerEngine.DAQCore.DataReceiving;
using LoggerEngine.DAQCore.Devices;
using LoggerEngine.DAQCore.Devices.ADMA;
using LoggerEngine.DAQCore.DataWriting;
using LoggerEngine.DAQCore.DataWriting.ADMA;

using System;
using System.Net;

using D = GeneSys.Base.GSDebug;

namespace EthernetLoggerCLI.ViewModels
{
    public class AdmaViewModel : IDisposable
    {
        /// <summary>
        /// Device passed in by the caller; Dispose detaches from it but does not dispose it.
        /// </summary>
        private readonly AdmaDevice _adma;

        #region Constructors

        /// <summary>
        /// Requires a device whose AdmaNet data link exists, because the result of GetDataLink is
        /// dereferenced without a null check.
        /// </summary>
        public AdmaViewModel(AdmaDevice adma)
        {
            _adma = adma;

            // Every settings load then leads straight to ApplySettings through the handler, so
            // callers need no separate apply step.
            _adma.DeviceSettingsLoaded += Adma_DeviceSettingsLoaded;

            // The returned handle is the only way to stop the callback, so it is stored and
            // released in Dispose.
            _admaNETLinkDisposable = _adma.GetDataLink(ADMADataLinkID.AdmaNet).RegisterDataSampleCallback((s) => DataProcessing(s), 0);                       
        }

        #endregion

        #region Properties

        public AdmaDevice ADMA => _adma;
        public IPAddress DefaultIP => _adma.DefaultIP;
        /// <summary>
        /// Until settings are in use, for example before the first load, the generic label is shown
        /// instead of the decoded type.
        /// </summary>
        public string ADMAType
        {
            get
            {
                if (_adma.SettingsInUse != null)
                {
                    return AdmaToolBox.AdmaTypeToString(_adma.SettingsInUse.SystemInformation.ADMAType);
                }
                return "ADMA";
            }
        }
        /// <summary>
        /// Shows a placeholder serial until settings are in use.
        /// </summary>
        public string? ADMASerialNumber
        {
            get
            {
                if (_adma.SettingsInUse != null)
                {
                    return AdmaToolBox.AdmaSNToString(_adma.SettingsInUse.SystemInformation.SerialNumber);
                }
                return "XX-XXX";
            }
        }
        /// <summary>
        /// The channel properties share one pattern. With no cached sample, the null-conditional
        /// Contains yields null and `== true` fails, so the default is returned. A sample lacking
        /// the channel takes the same path.
        /// </summary>
        public bool TimeAdjusted => _currentADMANetASample?.Contains(2012) == true && ((_currentADMANetASample.GetChannel(2012)) as ChannelBool).ValueBool;
        /// <summary>
        /// The cast truncates the channel value toward zero, so 7.9 would become 7.
        /// </summary>
        public int SatsUsed => _currentADMANetASample?.Contains(3163) == true ? (int)_currentADMANetASample.GetChannel(3163).Value : 0;
        public int SatsVisible => _currentADMANetASample?.Contains(3164) == true ? (int)_currentADMANetASample.GetChannel(3164).Value : 0;
        public int DualSatsUsed => _currentADMANetASample?.Contains(3165) == true ? (int)_currentADMANetASample.GetChannel(3165).Value : 0;
        public int DualSatsVisible => _currentADMANetASample?.Contains(3360) == true ? (int)_currentADMANetASample.GetChannel(3360).Value : 0;        
        public int DAGE => _currentADMANetASample?.Contains(3162) == true ? (int)_currentADMANetASample.GetChannel(3162).Value : 0;
        /// <summary>
        /// The value is truncated to int and then cast to the enum; an int with no named
        /// GNSSSolution member still converts without error.
        /// </summary>
        public GNSSSolution GNSSSolution => _currentADMANetASample?.Contains(2000) == true ? (GNSSSolution)((int)_currentADMANetASample.GetChannel(2000).Value) : GNSSSolution.NONE;
        public bool Standstill => _currentADMANetASample?.Contains(2001) == true && ((ChannelBool)_currentADMANetASample.GetChannel(2001)).ValueBool;
        /// <summary>
        /// Empty until settings are in use.
        /// </summary>
        public string Alias => _adma.SettingsInUse == null ? string.Empty : _adma.SettingsInUse.SystemInformation.Alias;
        public int TimeSinceInit => _currentADMANetASample?.Contains(3141) == true ? (int)_currentADMANetASample.GetChannel(3141).Value : 0;
        public int ADMASampleCounter => _currentADMANetASample?.Contains(2019) == true ? (int)_currentADMANetASample.GetChannel(2019).Value : 0;
        /// <summary>
        /// A missing GNSS binary writer makes the null-conditional yield null, so these four flags
        /// read false instead of throwing.
        /// </summary>
        public bool GPSRecValid => ADMA.GetGnssBinWriter()?.GPSRawDataUsable == true;
        public bool GLORecValid => ADMA.GetGnssBinWriter()?.GLORawDataUsable == true;
        public bool BDSRecValid => ADMA.GetGnssBinWriter()?.BDSRawDataUsable == true;
        public bool GALRecValid => ADMA.GetGnssBinWriter()?.GALRawDataUsable == true;
        public bool SettingsLoading => ADMA.SettingsLoading;
        /// <summary>
        /// Reports the device's SettingsApplied flag rather than a load flag, so it tracks the
        /// apply step that the settings-loaded handler requests.
        /// </summary>
        public bool SettingsLoaded => ADMA.SettingsApplied;
        /// <summary>
        /// checks if the adma UDP port is occupied
        /// </summary>
        public bool IsADMAnetUDPPortOccupied
        {
            get
            {
                // Only the Error state counts as occupied; every other link state reads as false.
                if (_adma.GetDataLink(ADMADataLinkID.AdmaNet).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountADMAnet
        {
            get
            {
                // Counter index 0 selects the link's single counter. Any exception during the
                // lookup becomes 0, so a missing counter looks the same as zero packages received.
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.AdmaNet, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountADMAnetWritten
        {
            get
            {
                // Stored-sample count from the standard ASCII writer for this link, which is 0
                // when no such writer applies.
                try
                {
                    return GetASCIIRecorderCount(ADMADataLinkID.AdmaNet);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the add-on braking UDP port is occupied
        /// </summary>
        public bool IsAddOnBrakingUDPPortOccupied
        {
            get
            {
                // Same Error-only check, applied to the PerSys link.
                if (_adma.GetDataLink(ADMADataLinkID.PerSys).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountAddOnBraking
        {
            get
            {
                try
                {
                    // Same counter lookup and exception-to-0 fallback as the AdmaNet count, for
                    // PerSys.
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.PerSys, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnBrakingWritten
        {
            get
            {
                try
                {
                    return GetASCIIRecorderCount(ADMADataLinkID.PerSys);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the add-on delta UDP port is occupied
        /// </summary>
        public bool IsAddOnDeltaUDPPortOccupied
        {
            get
            {
                // Same Error-only check for the Drifta link.
                if (_adma.GetDataLink(ADMADataLinkID.Drifta).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountAddOnDelta
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.Drifta, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaWritten
        {
            get
            {
                try
                {
                    return GetASCIIRecorderCount(ADMADataLinkID.Drifta);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the add-on MultiDelta UDP port is occupied
        /// </summary>
        public bool IsAddOnDeltaMultiUDPPortOccupied
        {
            get
            {
                // The multi-recorder link has one occupancy state, while its package and written
                // counts below are kept separately for each target.
                if (_adma.GetDataLink(ADMADataLinkID.DriftaMultiRecorder).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountAddOnDeltaTarget1
        {
            get
            {
                try
                {
                    // Channel key 1 selects the first target's counter, and targets 2 to 5 use
                    // keys 2 to 5. This differs from the single-stream links, which always pass 0.
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.DriftaMultiRecorder, 1).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget1Written
        {
            get
            {
                try
                {
                    // Looks up the ASCII writer registered under the same channel key as the
                    // package counter, so both numbers refer to the same target.
                    return GetAddOnMultiDeltaASCIIRecorderCount(1);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int PackageCountAddOnDeltaTarget2
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.DriftaMultiRecorder, 2).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget2Written
        {
            get
            {
                try
                {
                    return GetAddOnMultiDeltaASCIIRecorderCount(2);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int PackageCountAddOnDeltaTarget3
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.DriftaMultiRecorder, 3).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget3Written
        {
            get
            {
                try
                {
                    return GetAddOnMultiDeltaASCIIRecorderCount(3);
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget4
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.DriftaMultiRecorder, 4).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget4Written
        {
            get
            {
                try
                {
                    return GetAddOnMultiDeltaASCIIRecorderCount(4);
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget5
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.DriftaMultiRecorder, 5).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnDeltaTarget5Written
        {
            get
            {
                try
                {
                    return GetAddOnMultiDeltaASCIIRecorderCount(5);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the add-on lat/dev UDP port is occupied
        /// </summary>
        public bool IsAddOnLatDevUDPPortOccupied
        {
            get
            {
                // Same Error-only check for the SpkProv link.
                if (_adma.GetDataLink(ADMADataLinkID.SpkProv).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountAddOnLatDev
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.SpkProv, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountAddOnLatDevWritten
        {
            get
            {
                try
                {
                    return GetASCIIRecorderCount(ADMADataLinkID.SpkProv);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the GetSensor2 UDP port is occupied
        /// </summary>
        public bool IsTargetDataUDPPortOccupied
        {
            get
            {
                // Same Error-only check for the GetSensor2 link.
                if (_adma.GetDataLink(ADMADataLinkID.GetSensor2).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountTargetData
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.GetSensor2, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountTargetDataWritten
        {
            get
            {
                try
                {
                    return GetASCIIRecorderCount(ADMADataLinkID.GetSensor2);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the Roadsense UDP port is occupied
        /// </summary>
        public bool IsSRDataUDPPortOccupied
        {
            get
            {
                // Same Error-only check for the Roadsense link.
                if (_adma.GetDataLink(ADMADataLinkID.Roadsense).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountSRData
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.Roadsense, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountSRDataWritten
        {
            get
            {
                try
                {
                    return GetASCIIRecorderCount(ADMADataLinkID.Roadsense);
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// checks if the GNSS-Raw UDP port is occupied
        /// </summary>
        public bool IsGNSSRawDataUDPPortOccupied
        {
            get
            {
                // Same Error-only check for the GnssRaw link.
                if (_adma.GetDataLink(ADMADataLinkID.GnssRaw).LinkToDestinationState == ReceivingModuleState.Error)
                {
                    return true;
                }

                return false;
            }
        }
        public int PackageCountGNSSRawData
        {
            get
            {
                try
                {
                    return (int)_adma.GeneralReceivingState.GetPackageCounter(ADMADataLinkID.GnssRaw, 0).PackageCount;
                }
                catch
                {
                    return 0;
                }
            }
        }
        public int PackageCountGNSSRawDataWritten
        {
            get
            {
                try
                {
                    // GNSS raw data is counted from the binary writer, not from a standard ASCII
                    // writer, so it takes a separate helper.
                    return GetGNSSRecorderCount();
                }
                catch
                {
                    return 0;
                }
            }
        }
        /// <summary>
        /// Hardware states are read straight from the device and do not depend on the cached
        /// sample.
        /// </summary>
        public HWState ADMAHWState => _adma.HWState.ADMAHWState;
        public HWState GNSSHWState => _adma.HWState.GNSSHWState;
        /// <summary>
        /// Kalman values are returned as doubles without truncation, and default to 0.0 while no
        /// sample holds the channel.
        /// </summary>
        public double KalmanSteady => _currentADMANetASample?.Contains(3292) == true ? _currentADMANetASample.GetChannel(3292).Value : 0.0;
        public double KalmanLat => _currentADMANetASample?.Contains(3290) == true ? _currentADMANetASample.GetChannel(3290).Value : 0.0;
        public double KalmanLong => _currentADMANetASample?.Contains(3291) == true ? _currentADMANetASample.GetChannel(3291).Value : 0.0;

        #endregion

        #region Private Datamembers

        /// <summary>
        /// Replaced as a whole by DataProcessing and never cleared, so after data stops the
        /// properties keep showing the last matching sample.
        /// </summary>
        private ADMADataSample? _currentADMANetASample;
        /// <summary>
        /// Handle for the AdmaNet callback, released once in Dispose.
        /// </summary>
        private readonly IDisposable? _admaNETLinkDisposable;
        /// <summary>
        /// Set after the first Dispose so that later calls do nothing.
        /// </summary>
        private bool disposedValue;

        #endregion

        #region Private Methods

        /// <summary>
        /// processes data samples (keeps the latest ADMAnet sample)
        /// </summary>
        /// <param name="sample"></param>
        private void DataProcessing(DataSample sample)
        {
            // process new datasamples continuously
            if (sample.GetType() == typeof(ADMADataSample))
            {
                // Reached only when the runtime type is exactly ADMADataSample; a type derived
                // from it fails the GetType comparison and is ignored.
                ADMADataSample newsample = ((ADMADataSample)sample);
                // Only samples with this exact FormatID are cached. Any other format arriving on
                // the link is dropped and leaves the previous cached sample in place.
                if ((int)newsample.FormatID == 268447744)
                {
                    // update sample
                    _currentADMANetASample = newsample;
                }
            }
        }

        private void Adma_DeviceSettingsLoaded(object? sender, EventArgs e)
        {
            // Runs on whichever thread raises the event, and every reload applies the settings
            // again.
            _adma.ApplySettings();
        }

        /// <summary>
        /// Returns 0 in two cases: the link is not among the standard ASCII writer links, or no
        /// writer exists for it at channel key 0. Otherwise the writer's SampleCount is returned.
        /// </summary>
        private int GetASCIIRecorderCount(ADMADataLinkID dataLinkID)
        {
            // check if dataLinkID belongs to Standard-ASCII-Writer
            if (!AdmaDevice.StandardAsciiWriterDataLinkIDs.Contains(dataLinkID)) return 0;

            // check if ASCII writer exists
            var asciiwriter = ADMA.GetStandardASCIIWriter(dataLinkID, 0);

            if (asciiwriter == null)
                return 0;

            return asciiwriter.SampleCount;
        }

        /// <summary>
        /// Takes the target's channel key directly. Unlike GetASCIIRecorderCount, it does not check
        /// StandardAsciiWriterDataLinkIDs first.
        /// </summary>
        private int GetAddOnMultiDeltaASCIIRecorderCount(uint channelKey)
        {
            // check if ASCII writer exists
            var asciiwriter = ADMA.GetStandardASCIIWriter(ADMADataLinkID.DriftaMultiRecorder, channelKey);

            if (asciiwriter == null)
                return 0;

            return asciiwriter.SampleCount;
        }

        /// <summary>
        /// Returns 0 while no GNSS binary writer exists, otherwise its stored sample count.
        /// </summary>
        private int GetGNSSRecorderCount()
        {
            // check if gnss bin writer exists
            var gnssrecorder = ADMA.GetGnssBinWriter();

            if (gnssrecorder == null)
                return 0;

            return gnssrecorder.SampleCount;
        }

        #endregion

        #region Destructor

        /// <summary>
        /// Releases the data callback handle and the settings event subscription, so the device
        /// no longer calls into a disposed view model.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The guard keeps the unsubscribe and the handle release from running twice.
            if (!this.disposedValue)
            {
                // Managed cleanup runs only when disposing is true, which the public Dispose
                // always passes.
                if (disposing)
                {
                    // free managed resources
                    _admaNETLinkDisposable?.Dispose();
                    // Without this removal the device would keep a reference to this object
                    // through the handler and keep calling ApplySettings for it.
                    _adma.DeviceSettingsLoaded -= Adma_DeviceSettingsLoaded;

                }

                // Set even when disposing is false, so a later call with true would skip the
                // managed cleanup.
                disposedValue = true;
            }
        }

        #endregion

        #region IDisposable Implementation
        public void Dispose()
        {
            // Goes through the virtual overload, so a derived class can extend cleanup by
            // overriding Dispose(bool).
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
