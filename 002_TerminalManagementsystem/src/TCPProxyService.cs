/*
 * Runs two relay loops per terminal, both backed by the TMSContext passed in. UDPForwarder
 * periodically sends a discovery datagram to a card terminal and waits briefly for its reply. It
 * forwards that reply to the Konnektor after rewriting the address and port inside it to the
 * proxy's TCP endpoint. TCPProxy accepts connections on that TCP port and pipes bytes to the
 * terminal. Both classes stop their loops on a shared cancellation token, write each event as a
 * ProxyKartenterminalLog row, and TCPProxy also toggles the terminal's connected flag in the
 * database while a tunnel is open.
 */
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;

using Microsoft.EntityFrameworkCore;

using System.Net.Sockets;
using System.Net;

using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;


/// <summary>
/// Accepts TCP clients on the terminal's tcpPort and relays each one, one at a time, to the
/// terminal.
/// </summary>
internal class TCPProxy
{
    private TMSContext _context;
    private CancellationToken _token;
    /// <summary>
    /// In this class the value is the port of the outgoing TCP connection to the terminal, not a
    /// UDP port.
    /// </summary>
    private int _standardUdpPort;

    public TCPProxy(TMSContext context, CancellationToken token, int standardUdpPort)
    {
        _context = context;
        _token = token;
        _standardUdpPort = standardUdpPort;
    }

    /// <summary>
    /// Adds one log row stamped with local time and saves it immediately, so every message is its
    /// own SaveChangesAsync round trip and a failed save throws into the caller.
    /// </summary>
    private async Task Log(int proxKtId, string severity, string log)
    {
        ProxyKartenterminalLog _log = new ProxyKartenterminalLog
        {
            ProxyKartenterminalId = proxKtId,
            Timestamp = DateTime.Now,
            Severity = severity,
            Log = log
        };

        _context.ProxyKartenterminalLog.Add(_log);
        await _context.SaveChangesAsync();
    }

    public async Task StartTcpListener(ProxyKartenterminal kartenterminal)
    {
        await Log(kartenterminal.ProxyKartenterminalId, "Info", $"TCP Proxy Service started for Cardterminal {kartenterminal.Boarding.IpAdresse} and TCP Port {kartenterminal.tcpPort}...");

        var listener = new TcpListener(IPAddress.Any, kartenterminal.tcpPort);
        listener.Start();

        while (!_token.IsCancellationRequested)
        {
            try
            {
                // HandleProxyAsync is awaited before the next accept, so a second client waits
                // until the current tunnel ends; cancellation is swallowed and the loop condition
                // then exits, while other errors, including a failed connection to the terminal,
                // are logged and the loop continues.
                var client = await listener.AcceptTcpClientAsync(_token);
                await HandleProxyAsync(client, kartenterminal);
            }
            catch (OperationCanceledException)
            {
                // Beenden nach Anforderung
            }
            catch (Exception ex)
            {
                await Log(kartenterminal.ProxyKartenterminalId, "Error", "TCP Proxy Service:" + ex.Message);
            }
        }

        // Reached only after the token is cancelled, since every exception inside the loop is
        // caught.
        listener.Stop();

        await Log(kartenterminal.ProxyKartenterminalId, "Info", $"TCP Proxy Service stopped for Cardterminal {kartenterminal.Boarding.IpAdresse} and TCP Port {kartenterminal.tcpPort}");
    }

    private async Task HandleProxyAsync(TcpClient client, ProxyKartenterminal kartenterminal)
    {
        using (client)
        using (var server = new TcpClient())
        {
            var remoteIpEndPoint = client.Client.RemoteEndPoint as IPEndPoint;
            // If this connect throws, the try/finally below is never entered, so connected stays
            // unchanged and the exception reaches StartTcpListener's catch.
            await server.ConnectAsync(kartenterminal.Boarding.IpAdresse, _standardUdpPort, _token);

            await Log(kartenterminal.ProxyKartenterminalId, "Info", $"TCP Tunnel between {remoteIpEndPoint.Address}:{remoteIpEndPoint.Port} and {kartenterminal.Boarding.IpAdresse}:{kartenterminal.tcpPort} established");

            // Mark Terminalproxy as connected in database
            kartenterminal.connected = true;
            // The flag is set only after the outbound connection succeeded; the finally block
            // below clears it again.
            _context.Update(kartenterminal);
            await _context.SaveChangesAsync();

            try
            {
                using (var clientStream = client.GetStream())
                using (var serverStream = server.GetStream())
                {
                    // The two copies run concurrently, one per direction, and both observe _token.
                    var clientToServer = clientStream.CopyToAsync(serverStream, _token);
                    var serverToClient = serverStream.CopyToAsync(clientStream, _token);

                    // Auf das Ende einer Flussrichtung warten
                    Task.WaitAny(clientToServer, serverToClient);
                    // Runs once either direction completes, for example because one peer closed;
                    // leaving the using blocks then disposes both streams and both clients.
                    await Log(kartenterminal.ProxyKartenterminalId, "Info", $"TCP Tunnel between {remoteIpEndPoint.Address}:{remoteIpEndPoint.Port} and {kartenterminal.Boarding.IpAdresse}:{kartenterminal.tcpPort} detached");
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is IOException)
            {
                await Log(kartenterminal.ProxyKartenterminalId, "Warning", $"TCP Tunnel between {remoteIpEndPoint.Address}:{remoteIpEndPoint.Port} and {kartenterminal.Boarding.IpAdresse}:{kartenterminal.tcpPort} cancelt");
            }
            finally
            {
                // Reloading first discards in-memory changes, so the saved row differs from the
                // stored one only in connected.
                await _context.Entry(kartenterminal).ReloadAsync();
                kartenterminal.connected = false;
                _context.Update(kartenterminal);
                await _context.SaveChangesAsync();
            }
        }
    }
}


/// <summary>
/// Repeatedly sends a discovery message to a card terminal and forwards its answer to the Konnektor
/// with the address and port rewritten.
/// </summary>
internal class UDPForwarder
{
    private int _standardUdpPort;
    /// <summary>
    /// Replaced every cycle by a new source that cancels itself after the announcement timeout.
    /// </summary>
    private CancellationTokenSource _cancelToken;
    private TMSContext _context;
    private CancellationToken _token;

    public UDPForwarder(TMSContext context, CancellationToken token, int standardUdpPort = 4742)
    {
        _context = context;
        _token = token;
        _standardUdpPort = standardUdpPort;
    }

    /// <summary>
    /// Rewrites the received buffer in place and returns that same array, or null if it is too
    /// short or has no room for a port after the 0x82 tag; bytes 8 to 11 receive the address and
    /// the two bytes after the tag's following byte receive the port.
    /// </summary>
    private byte[]? ChangeResponse(byte[] response, IPAddress ownIPAddress, ushort ownPort = 4742)
    {
        byte[] ownIPBytes = ownIPAddress.GetAddressBytes();

        if (response.Length < 12 || ownIPBytes.Length < 4)
        {
            return null;
        }

        // Byte-Nr. 8-11 = IPv4-Adresse
        response[8] = ownIPBytes[0];
        response[9] = ownIPBytes[1];
        response[10] = ownIPBytes[2];
        response[11] = ownIPBytes[3];

        // Ab Byte-Nr. 12 das Port-Tag 0x82 suchen
        int dnsByteNr = 12;
        // If no tag exists, dnsByteNr ends equal to response.Length and the check below returns
        // null.
        while(dnsByteNr < response.Length && response[dnsByteNr] != 0x82)
        {
            dnsByteNr += 1;
        }

        // The tag needs three bytes after it: in a 20-byte response a tag at index 16 passes (19 <
        // 20), but one at 17 returns null.
        if (dnsByteNr + 3 >= response.Length)
        {
            return null;
        }

        // TCP-Port in Nr. dnsByteNr + 2 und dnsByteNr + 3
        byte[] portBytes = BitConverter.GetBytes(ownPort);
        // Port goes out big-endian: 4742 is 0x1286, GetBytes gives 0x86 0x12 on little-endian
        // hosts, reversed to 0x12 0x86.
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(portBytes);
        }

        response[dnsByteNr + 2] = portBytes[0];
        response[dnsByteNr + 3] = portBytes[1];

        return response;
    }

    private async Task Log(int proxKtId, string severity, string log)
    {
        ProxyKartenterminalLog _log = new ProxyKartenterminalLog
        {
            ProxyKartenterminalId = proxKtId,
            Timestamp = DateTime.Now,
            Severity = severity,
            Log = log
        };

        _context.ProxyKartenterminalLog.Add(_log);
        await _context.SaveChangesAsync();
    }

    /// <summary>
    /// Builds eight fixed bytes, the address bytes, 0x82 0x02, then the big-endian port; with an
    /// IPv4 address that is 16 bytes.
    /// </summary>
    private static byte[] getCTBroadcastingMessage(IPAddress ownIPAddress, ushort ownPort = 4742)
    {
        byte[] ownIPBytes = ownIPAddress.GetAddressBytes();
        List<byte> message = new List<byte> { 0xA0, 0x0E, 0x80, 0x02, 0x01, 0x14, 0x81, 0x04 };
        foreach (byte b in ownIPBytes)
        {
            message.Add(b);
        }
        message.Add(0x82);
        message.Add(0x02);

        byte[] portBytes = BitConverter.GetBytes(ownPort);
        if (BitConverter.IsLittleEndian)
        {
            Array.Reverse(portBytes);
        }
        message.AddRange(portBytes);

        return message.ToArray();
    }
    
    private async Task SendAndForwardUdp(ProxyKartenterminal kartenterminal, byte[] sendBuffer, CancellationToken timeoutToken)
    {
        var endpoint = new IPEndPoint(IPAddress.Parse(kartenterminal.Boarding.IpAdresse), _standardUdpPort);

        // The receive socket is bound to udpPort before the send, the same port the caller puts
        // into the discovery message, so an immediate reply is not missed; disposing it each cycle
        // frees the port.
        using (var receiveClient = new UdpClient(kartenterminal.udpPort))
        {
            try
            {
                using (var sendClient = new UdpClient())
                {
                    // Radiate UDP-Service-Discovery
                    await sendClient.SendAsync(sendBuffer, sendBuffer.Length, endpoint);
                    await Log(kartenterminal.ProxyKartenterminalId, "Info", $"UDP Service Discovery sent to Cardterminal {kartenterminal.Boarding.IpAdresse}:{_standardUdpPort}");
                }

                // Wait for UDP-Service-Announcement
                var receivedResultkt = await receiveClient.ReceiveAsync(timeoutToken);

                // UDP-Service-Announcement
                if (receivedResultkt.Buffer.Length > 0 && receivedResultkt.Buffer[0] == 0xA1)
                {
                    await Log(kartenterminal.ProxyKartenterminalId, "Info", $"UDP Service Announcement received at Port {kartenterminal.udpPort} from Cardterminal {receivedResultkt.RemoteEndPoint.Address}");

                    // Forward UDP-Service-Announcement to konnektor
                    using (var sendClient = new UdpClient())
                    {
                        var endpointKonnektor = new IPEndPoint(IPAddress.Parse(kartenterminal.Konnektor.IPAddress), _standardUdpPort);
                        // The terminal's address and port are replaced with tcpIp and tcpPort, the
                        // endpoint StartTcpListener listens on.
                        var forwardBuffer = ChangeResponse(receivedResultkt.Buffer, IPAddress.Parse(kartenterminal.tcpIp), (ushort)kartenterminal.tcpPort);
                        if (forwardBuffer == null)
                        {
                            await Log(kartenterminal.ProxyKartenterminalId, "Warning", $"Malformed UDP Service Announcement received at Port {kartenterminal.udpPort} from {receivedResultkt.RemoteEndPoint.Address}");
                        }
                        else
                        {
                            await sendClient.SendAsync(forwardBuffer, forwardBuffer.Length, endpointKonnektor);
                            await Log(kartenterminal.ProxyKartenterminalId, "Info", $"{kartenterminal.Konnektor.IPAddress}:{_standardUdpPort} UDP Service Announcement forwarded to Konnektor");
                        }
                    }
                }
                else
                {
                    // Reached when a datagram arrived but was empty or did not start with 0xA1.
                    await Log(kartenterminal.ProxyKartenterminalId, "Warning", $"No UDP Service Announcement received at {kartenterminal.udpPort} from Cardterminal {kartenterminal.Boarding.IpAdresse}");
                }
            }
            catch (Exception ex) when (ex is OperationCanceledException || ex is IOException)
            {
                // A timeout from timeoutToken lands here as OperationCanceledException and is only
                // logged; other exception types propagate to StartUdpForwarder.
                await Log(kartenterminal.ProxyKartenterminalId, "Warning", $"{kartenterminal.Boarding.IpAdresse}:{kartenterminal.udpPort} {ex.Message}");
            }
        }
    }

    /// <summary>
    /// A cycle waits up to receiveKtAnnouncementTimeout seconds for a reply, then sleeps
    /// sendKtDiscoveryIntervall seconds; with the defaults 3 and 30 a discovery goes out at most
    /// about every 33 seconds.
    /// </summary>
    public async Task StartUdpForwarder(ProxyKartenterminal kartenterminal, int sendKtDiscoveryIntervall = 30, int receiveKtAnnouncementTimeout = 3)
    {
        await Log(kartenterminal.ProxyKartenterminalId, "Info", $"UDP Proxy Service started for Client {kartenterminal.Boarding.IpAdresse}:{_standardUdpPort}...");

        while (!_token.IsCancellationRequested)
        {
            byte[] buffer = getCTBroadcastingMessage(IPAddress.Parse(kartenterminal.udpIp), (ushort)kartenterminal.udpPort);
            _cancelToken = new CancellationTokenSource(TimeSpan.FromSeconds(receiveKtAnnouncementTimeout));
            await SendAndForwardUdp(kartenterminal, buffer, _cancelToken.Token);
            // The delay uses _token, so cancellation cuts the wait short instead of waiting out
            // the full interval.
            await Task.Delay(sendKtDiscoveryIntervall * 1000, _token);
        }

        await Log(kartenterminal.ProxyKartenterminalId, "Info", $"UDP Proxy Service stopped for Client {kartenterminal.Boarding.IpAdresse}:{_standardUdpPort}...");
    }
}
