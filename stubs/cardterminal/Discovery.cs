// Stand-in for the SICCT service discovery of a card terminal: UDP on <terminal ip>:4742. A request
// A0 0E 80 02 01 14 81 04 <ip> 82 02 <port> is answered to the ip:port it names with
// A1 len 80 02 <version> 81 04 <terminal ip> 83 06 <mac> 84 nn <SICCT name> 82 02 <tcp port>.
// The SICCT TCP port 4742 takes a connection and returns each command it receives (loopback of
// the card terminal's SICCT channel, enough for a proxy between connector and terminal).
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;

namespace CardTerminalStub;

public static class Discovery
{
    public static async Task Run(Terminal t)
    {
        using var udp = new UdpClient(new IPEndPoint(IPAddress.Parse(t.Ip), 4742));
        while (true)
        {
            UdpReceiveResult r;
            try { r = await udp.ReceiveAsync(); } catch (Exception) { continue; }
            var b = r.Buffer;
            if (b.Length < 16 || b[0] != 0xA0 || b[6] != 0x81 || b[7] != 0x04 || b[12] != 0x82 || b[13] != 0x02) continue;
            var target = new IPEndPoint(new IPAddress(b[8..12]), (b[14] << 8) | b[15]);
            await udp.SendAsync(Answer(t), target);
        }
    }

    public static async Task RunTcp(Terminal t)
    {
        var listener = new TcpListener(IPAddress.Parse(t.Ip), 4742);
        listener.Start();
        while (true)
        {
            var client = await listener.AcceptTcpClientAsync();
            _ = Task.Run(async () =>
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var buffer = new byte[4096];
                    int n;
                    try { while ((n = await stream.ReadAsync(buffer)) > 0) await stream.WriteAsync(buffer.AsMemory(0, n)); }
                    catch (Exception) { }
                }
            });
        }
    }

    public static byte[] Answer(Terminal t)
    {
        string name;
        int port;
        lock (t.Lock)
        {
            name = t.Dialect == "cherry" ? (string)t.Info["deviceName"] : (string)t.Properties["sys_terminalName"];
            port = t.Dialect == "cherry" ? 4742 : (int)t.Properties["sicct_tcpPort"];
        }
        var nameBytes = Encoding.UTF8.GetBytes(name ?? "");
        var body = new List<byte> { 0x80, 0x02, 0x01, 0x14, 0x81, 0x04 };
        body.AddRange(IPAddress.Parse(t.Ip).GetAddressBytes());
        body.AddRange(new byte[] { 0x83, 0x06 });
        body.AddRange(t.Mac.Split(':').Select(h => Convert.ToByte(h, 16)));
        body.Add(0x84); body.Add((byte)nameBytes.Length); body.AddRange(nameBytes);
        body.AddRange(new byte[] { 0x82, 0x02, (byte)(port >> 8), (byte)port });
        return new byte[] { 0xA1, (byte)body.Count }.Concat(body).ToArray();
    }
}
