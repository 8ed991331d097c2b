// Stand-in for an ADMA measuring device (not a real device): plays one device on this machine
// with the wire formats of stubs/LoggerEngine/AdmaDevice.cs. See README.
//
// dotnet run --project stubs/AdmaStandIn -- [own address] [logger address] [serial number] [alias] [--roadsense]
// Defaults: 127.0.0.1 127.0.0.1 12345 StandIn. It sends every stream from its own address to the
// logger's ports (AdmaNet 20 times a second, the others twice a second, Roadsense only with
// --roadsense) and answers the settings request on its own address, until it is ended.
using GeneSys;
using GeneSys.DeviceSettingsIO.ADMA;
using LoggerEngine.DAQCore.DataWriting.ADMA;
using LoggerEngine.DAQCore.Devices.ADMA;
using System.Net;
using System.Net.Sockets;
using System.Text;

var positional = args.Where(a => !a.StartsWith("--")).ToArray();
IPAddress ownIP = IPAddress.Parse(positional.ElementAtOrDefault(0) ?? "127.0.0.1");
IPAddress loggerIP = IPAddress.Parse(positional.ElementAtOrDefault(1) ?? "127.0.0.1");
uint serialNumber = uint.Parse(positional.ElementAtOrDefault(2) ?? "12345");
string alias = positional.ElementAtOrDefault(3) ?? "StandIn";
bool roadsense = args.Contains("--roadsense");

var settingsListener = new TcpListener(ownIP, AdmaPorts.SettingsPort);
settingsListener.Start();
_ = Task.Run(async () =>
{
    while (true)
    {
        using TcpClient client = await settingsListener.AcceptTcpClientAsync();
        using NetworkStream stream = client.GetStream();
        using var reader = new StreamReader(stream, Encoding.UTF8);
        string? request = await reader.ReadLineAsync();
        if (request != null && request.StartsWith("GET "))
        {
            // Reading a device's settings takes a moment.
            await Task.Delay(1000);
            await stream.WriteAsync(Encoding.UTF8.GetBytes($"{ADMAType.ADMA_G}\t{serialNumber}\t{alias}\n"));
        }
    }
});

using var udp = new UdpClient(new IPEndPoint(ownIP, 0));
void send(ADMADataLinkID id, byte[] data)
{
    udp.Send(data, data.Length, new IPEndPoint(loggerIP, AdmaPorts.DataPorts[id]));
}

Console.WriteLine($"ADMA stand-in {alias} ({serialNumber}) at {ownIP}, sending to {loggerIP}; Ctrl+C ends it.");
var started = DateTime.Now;
for (int sample = 0; ; sample++)
{
    double t = (DateTime.Now - started).TotalSeconds;
    send(ADMADataLinkID.AdmaNet, AdmaNetFormat.Encode(
    [
        (2000, (int)GNSSSolution.NoSolution + (int)(t / 10) % 4),
        (2001, (int)(t / 5) % 2),
        (AdmaNetFormat.ADMAHWStateChannel, (int)HWState.GO),
        (AdmaNetFormat.GNSSHWStateChannel, t < 2 ? (int)HWState.WARNING : (int)HWState.GO),
        (2012, t < 2 ? 0 : 1),
        (2019, sample),
        (3141, (int)t),
        (3162, sample / 20 % 10),
        (3163, 8 + (int)t % 5),
        (3164, 14 + (int)t % 3),
        (3165, 6 + (int)t % 4),
        (3360, 12 + (int)t % 2),
        (3290, Math.Min(100, t * 10)),
        (3291, Math.Min(100, t * 8)),
        (3292, Math.Min(100, t * 5)),
    ]));
    if (sample % 10 == 0)
    {
        byte[] payload = BitConverter.GetBytes(sample);
        send(ADMADataLinkID.PerSys, payload);
        send(ADMADataLinkID.Drifta, payload);
        send(ADMADataLinkID.SpkProv, payload);
        send(ADMADataLinkID.GetSensor2, payload);
        for (byte target = 1; target <= 5; target++)
        {
            send(ADMADataLinkID.DriftaMultiRecorder, [target, .. payload]);
        }
        foreach (GnssConstellation constellation in Enum.GetValues<GnssConstellation>())
        {
            send(ADMADataLinkID.GnssRaw, [(byte)constellation, .. payload]);
        }
        if (roadsense)
        {
            send(ADMADataLinkID.Roadsense, payload);
        }
    }
    Thread.Sleep(50);
}
