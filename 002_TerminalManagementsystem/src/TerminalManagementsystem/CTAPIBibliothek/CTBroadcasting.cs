/*
 * Builds and decodes the UDP discovery messages exchanged with card terminals, and manages the
 * static sockets used to send them and receive replies. getCTBroadcastingMessage encodes the own
 * IPv4 address and TCP port as tagged fields, and AnalyzeResponse uses FindTag and GetFieldLength
 * to decode a reply starting with 0xA1 into a CardterminalBCResponse. Open must run before any
 * send or receive because it creates both clients, and Close shuts them. StartUdpListener starts a
 * background receive loop that StopUdpListener ends after a wait, while SendAndReceiveUniCast does
 * one blocking exchange.
 */
using System.Net.Sockets;
using System.Net;
using System.Text;
using TerminalManagementsystem.Models;

namespace TerminalManagementsystem.CTAPIBibliothek;

public static class CTBroadcasting
{
    private static UdpClient _udpSendClient;
    private static UdpClient _udpListenClient;
    private static CancellationTokenSource _cancellationTokenSource;
    private static Task _udpTask;

    public static List<CardterminalBCResponse> _bcResponses = [];
    /// <summary>
    /// Filled by the listener loop and handed out by StopUdpListener as the same list instance, so
    /// the next StartUdpListener clears a list the caller may still hold.
    /// </summary>
    private static List<CardterminalBCResponse> _CardterminalBCResponses = [];

    /// <summary>
    /// With a four-byte address the message is 16 bytes, and the second byte, 0x0E, equals the 14
    /// bytes that follow it.
    /// </summary>
    public static byte[] getCTBroadcastingMessage(IPAddress ownIPAddress, ushort ownPort = 4742)
    {
        byte[] ipAddressBytes = ownIPAddress.GetAddressBytes();
        List<byte> message = [0xA0, 0x0E, 0x80, 0x02, 0x01, 0x14, 0x81, 0x04];
        foreach (byte b in ipAddressBytes)
            message.Add(b);
        message.Add(0x82);
        message.Add(0x02);
        // BitConverter yields host byte order, so on little-endian machines the bytes are reversed
        // to put the port in network order, e.g. 4742 becomes 0x12 0x86.
        byte[] portBytes = BitConverter.GetBytes(ownPort);
        if (BitConverter.IsLittleEndian)
            Array.Reverse(portBytes);
        message.AddRange(portBytes);
        return [.. message];
    }

    /// <summary>
    /// Version and IPv4 address are read from fixed positions, then the MAC (0x83), name (0x84) and
    /// port (0x82) fields are located in that order, each search starting after the previous field;
    /// any shortfall throws FormatException.
    /// </summary>
    public static CardterminalBCResponse AnalyzeResponse(byte[] response)
    {
        if (response == null || response.Length < 12)
            throw new FormatException("Antwort ist zu kurz.");

        var cardterminalBCResponse = new CardterminalBCResponse();

        cardterminalBCResponse.protocollVersion = $"{response[4]}.{response[5]}";
        cardterminalBCResponse.ipAddress = $"{response[8]}.{response[9]}.{response[10]}.{response[11]}";

        int offset = FindTag(response, 12, 0x83);
        int length = GetFieldLength(response, offset);
        cardterminalBCResponse.macAddress = 
            BitConverter.ToString(response, offset + 2, length).Replace('-', ':').ToUpper();
        // Skips the tag byte, the length byte and the value.
        offset += (length + 2);

        offset = FindTag(response, offset, 0x84);
        length = GetFieldLength(response, offset);
        cardterminalBCResponse.sicctTerminalname = Encoding.UTF8.GetString(response, offset + 2, length);
        offset += (length + 2);

        offset = FindTag(response, offset, 0x82);
        length = GetFieldLength(response, offset);
        // At most four bytes are accepted so the hex text fits an int; bytes 12 86 give "1286",
        // parsed as 4742.
        if (length == 0 || length > sizeof(int))
            throw new FormatException("Ungültige Länge des TCP-Ports.");
        var hexTcpPort = BitConverter.ToString(response, offset + 2, length).Replace("-", "");
        cardterminalBCResponse.tcpPort = int.Parse(hexTcpPort, System.Globalization.NumberStyles.HexNumber);

        return cardterminalBCResponse;
    }

    private static int FindTag(byte[] response, int offset, byte tag)
    {
        while (offset < response.Length && response[offset] != tag) { offset++; }
        // Fails both when the tag is absent and when it is the last byte, leaving no room for a
        // length byte.
        if (offset + 1 >= response.Length)
            throw new FormatException($"Tag 0x{tag:X2} fehlt in der Antwort.");
        return offset;
    }

    private static int GetFieldLength(byte[] response, int offset)
    {
        // Each field is tag, one length byte, then the value starting at offset + 2.
        int length = response[offset + 1];
        if (offset + 2 + length > response.Length)
            throw new FormatException("Feldlänge überschreitet die Antwort.");
        return length;
    }

    // TR-03120 5.2.3 Versionierung
    public static void SendUniCast(IPAddress ownIPAddress, int ownTcpPort, string bcAddress, int ktTcpPort, int timeout)
    {
        try
        {
            // Requires Open to have created the send client; failures are logged, not thrown.
            _udpSendClient.Client.SendTimeout = timeout;
            var endPoint = new IPEndPoint(IPAddress.Parse(bcAddress), ktTcpPort);
            byte[] message = getCTBroadcastingMessage(ownIPAddress, (ushort) ownTcpPort);
            _udpSendClient.Send(message, message.Length, endPoint);
        }
        catch (Exception ex)
        {
            Serilog.Log.Error($"CTBroadcasting.SendUniCast => ownIPAddress={ownIPAddress}, ownTcpPort={ownTcpPort}, bcAddress={bcAddress}, ktTcpPort={ktTcpPort}, timeout={timeout}, Fehler: {ex.Message}");
        }
    }

    // TR-03120 5.2.1 Vernetzung
    public static async Task StartUdpListener(List<string> ipAddressRange)
    {
        _cancellationTokenSource = new CancellationTokenSource();
        _CardterminalBCResponses.Clear();

        // The loop runs on the thread pool and this method returns without waiting for it.
        _udpTask = Task.Run(async () =>
        {
            while (!_cancellationTokenSource.IsCancellationRequested)
            {
                try
                {
                    var receivedResult = await _udpListenClient.ReceiveAsync(_cancellationTokenSource.Token);
                    byte[] response = receivedResult.Buffer;
                    // Parse errors and the cancellation exception are swallowed by the empty
                    // catch, so the loop continues until cancellation is seen.
                    if (response.Length > 0 && response[0] == 0xA1)
                    {
                        var cardterminalBCResponse = AnalyzeResponse(response);
                        // Removing the address from the caller's list means each terminal is
                        // recorded once and later duplicate replies are ignored.
                        if (ipAddressRange.Contains(cardterminalBCResponse.ipAddress))
                        {
                            _CardterminalBCResponses.Add(cardterminalBCResponse);
                            ipAddressRange.Remove(cardterminalBCResponse.ipAddress);
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
        });
    }

    public static async Task<List<CardterminalBCResponse>> StopUdpListener(int timeout)
    {
        // Auf eintreffende Antworten warten (UDP hat kein Ende-Signal)
        await Task.Delay(timeout);
        _cancellationTokenSource.Cancel();
        // Blocking until the loop exits ensures the list is no longer modified when it is
        // returned.
        _udpTask.Wait();
        return _CardterminalBCResponses;
    }

    /// <summary>
    /// Returns null when a receive times out or fails; replies from other addresses and malformed
    /// replies are skipped, and because the timeout applies to each receive, a steady stream of
    /// such packets keeps the call waiting.
    /// </summary>
    public static CardterminalBCResponse? SendAndReceiveUniCast(IPAddress ownIPAddress, int ownTcpPort, string ipAddress, int ktTcpPort, int timeout)
    {
        var remoteEP = new IPEndPoint(IPAddress.Parse(ipAddress), ktTcpPort);
        // Overwritten by Receive with the sender's endpoint.
        var localEP = new IPEndPoint(IPAddress.Any, 0);
        byte[] message = getCTBroadcastingMessage(ownIPAddress, (ushort) ownTcpPort);
        try
        {
            _udpSendClient.Send(message, message.Length, remoteEP);
            while (true)
            {
                _udpListenClient.Client.ReceiveTimeout = timeout;
                var response = _udpListenClient.Receive(ref localEP);
                if (response.Length > 0 && response[0] == 0xA1)
                {
                    CardterminalBCResponse cardterminalBCResponse;
                    try
                    {
                        cardterminalBCResponse = AnalyzeResponse(response);
                    }
                    catch (FormatException)
                    {
                        continue;
                    }
                    if (cardterminalBCResponse.ipAddress == ipAddress)
                    {
                        return cardterminalBCResponse;
                    }
                }
            }
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Existing clients are reused; only the listen client is bound, to the given IPv4 port, while
    /// the send client uses an ephemeral one.
    /// </summary>
    public static void Open(int port = 4742)
    {
        if (_udpSendClient == null || _udpSendClient.Client == null)
        {
            _udpSendClient = new UdpClient();
        }
        if (_udpListenClient == null || _udpListenClient.Client == null)
        {
            _udpListenClient = new UdpClient(port, AddressFamily.InterNetwork);
        }
    }

    public static void Close()
    {
        if (_udpSendClient != null)
        {
            _udpSendClient.Close();
            _bcResponses.Clear();
        }
        if (_udpListenClient != null)
        {
            _udpListenClient.Close();
            _bcResponses.Clear();
        }
    }
}
