// Replacement for the engine library's data writers (not the real library); AdmaDevice.cs says
// what goes into the files. See README.
namespace LoggerEngine.DAQCore.DataWriting
{
    /// <summary>
    /// One text file of a recording, one line per datagram.
    /// </summary>
    public class StandardAsciiWriter : IDisposable
    {
        private readonly StreamWriter _writer;

        public int SampleCount { get; private set; }

        public StandardAsciiWriter(string path)
        {
            _writer = new StreamWriter(path);
        }

        public void WriteLine(string line)
        {
            _writer.WriteLine(line);
            SampleCount++;
        }

        public void Dispose()
        {
            _writer.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}

namespace LoggerEngine.DAQCore.DataWriting.ADMA
{
    /// <summary>The first byte of a GnssRaw datagram.</summary>
    public enum GnssConstellation : byte { GPS, GLONASS, BeiDou, Galileo }

    /// <summary>
    /// The GnssRaw file of a recording: the datagrams' bytes one after another. A constellation's
    /// flag is set once a datagram of it was written.
    /// </summary>
    public class GnssBinWriter : IDisposable
    {
        private readonly FileStream _file;

        public int SampleCount { get; private set; }
        public bool GPSRawDataUsable { get; private set; }
        public bool GLORawDataUsable { get; private set; }
        public bool BDSRawDataUsable { get; private set; }
        public bool GALRawDataUsable { get; private set; }

        public GnssBinWriter(string path)
        {
            _file = new FileStream(path, FileMode.Create, FileAccess.Write, FileShare.Read);
        }

        public void Write(byte[] datagram)
        {
            if (datagram.Length == 0)
            {
                return;
            }
            _file.Write(datagram);
            SampleCount++;
            switch ((GnssConstellation)datagram[0])
            {
                case GnssConstellation.GPS:
                    GPSRawDataUsable = true;
                    break;
                case GnssConstellation.GLONASS:
                    GLORawDataUsable = true;
                    break;
                case GnssConstellation.BeiDou:
                    BDSRawDataUsable = true;
                    break;
                case GnssConstellation.Galileo:
                    GALRawDataUsable = true;
                    break;
            }
        }

        public void Dispose()
        {
            _file.Dispose();
            GC.SuppressFinalize(this);
        }
    }
}
