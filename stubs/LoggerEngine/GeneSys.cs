// Replacement for the engine library's GeneSys.* namespaces (not the real library): the enums,
// logging, data samples, the ADMA tool box and settings types that the program calls. See README.
using GeneSys.DataInterpretation;

namespace GeneSys
{
    public enum ApplicationType { CLI }

    public enum OSType { Windows, Linux, MacOS, Other }

    public enum DeviceType { ADMA }

    /// <summary>The numbers an AdmaNet datagram carries in channel 2000.</summary>
    public enum GNSSSolution { NONE, NoSolution, SingleFixed, DifferentialFixed, RealTimeFixed }

    public static class IntExtensions
    {
        public static bool IsEven(this int value)
        {
            return value % 2 == 0;
        }
    }
}

namespace GeneSys.Base
{
    public static class GSDebug { }
}

namespace GeneSys.Logging
{
    public enum MessageType { DEBUG, VERBOSE, HIGHLIGHT, WARNING, ERROR }

    public interface ILogger<T>
    {
        void Add(T data);
    }

    public class LogMessage
    {
        public string Sender { get; init; } = string.Empty;
        public string Text { get; init; } = string.Empty;
        public MessageType Type { get; init; }
        public DateTime Timestamp { get; init; } = DateTime.Now;
    }

    /// <summary>Hands every message to all registered loggers.</summary>
    public class MessageLogger
    {
        private readonly List<ILogger<LogMessage>> _loggers = new();

        public static MessageLogger Instance { get; } = new();

        public void Register(ILogger<LogMessage> logger)
        {
            lock (_loggers)
            {
                _loggers.Add(logger);
            }
        }

        public static void Log(string sender, string text, MessageType type)
        {
            var message = new LogMessage { Sender = sender, Text = text, Type = type };
            List<ILogger<LogMessage>> loggers;
            lock (Instance._loggers)
            {
                loggers = Instance._loggers.ToList();
            }
            foreach (var logger in loggers)
            {
                logger.Add(message);
            }
        }
    }
}

namespace GeneSys.DataInterpretation
{
    public abstract class DataSample
    {
        public DateTime Timestamp { get; } = DateTime.Now;
    }

    public class Channel
    {
        public int ID { get; }
        public double Value { get; }

        public Channel(int id, double value)
        {
            ID = id;
            Value = value;
        }
    }

    public class ChannelBool : Channel
    {
        public bool ValueBool => Value != 0;

        public ChannelBool(int id, double value) : base(id, value) { }
    }
}

namespace GeneSys.DataInterpretation.ADMA
{
    public class ADMADataSample : DataSample
    {
        private readonly Dictionary<int, Channel> _channels = new();

        public uint FormatID { get; }
        public IEnumerable<Channel> Channels => _channels.Values;

        public ADMADataSample(uint formatID, IEnumerable<Channel> channels)
        {
            FormatID = formatID;
            foreach (var channel in channels)
            {
                _channels[channel.ID] = channel;
            }
        }

        public bool Contains(int id)
        {
            return _channels.ContainsKey(id);
        }

        public Channel GetChannel(int id)
        {
            return _channels[id];
        }
    }

    public static class AdmaToolBox
    {
        public static string AdmaTypeToString(GeneSys.DeviceSettingsIO.ADMA.ADMAType type)
        {
            return type.ToString().Replace('_', '-');
        }

        /// <summary>Serial 12345 reads "12-345": thousands, a dash, then three digits.</summary>
        public static string AdmaSNToString(uint serialNumber)
        {
            return $"{serialNumber / 1000:00}-{serialNumber % 1000:000}";
        }
    }
}

namespace GeneSys.DeviceSettingsIO.ADMA
{
    public enum ADMASettingGroups { All }

    public enum ADMAType { Unknown, ADMA_G, ADMA_3, ADMA_Slim }

    public class ADMASystemInformation
    {
        public ADMAType ADMAType { get; init; }
        public uint SerialNumber { get; init; }
        public string Alias { get; init; } = string.Empty;
    }

    public class ADMASettings
    {
        public ADMASystemInformation SystemInformation { get; init; } = new();
    }
}
