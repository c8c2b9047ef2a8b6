/*
 * Runs a hosted background loop that, every 10 seconds, decides from the "ProxyServiceStatus"
 * parameter whether the card-terminal proxy should run, and starts or stops it to match. On the
 * first tick every stored ProxyKartenterminal is marked disconnected. When the status calls for
 * running, one worker task is started. It opens a TCP listener and a UDP forwarder on port 4742
 * for each activated terminal, and all of them share one cancellation source. When the status
 * calls for stopping, that source is cancelled and the loop waits briefly for the worker, so a
 * later "running" tick can start a fresh one.
 */
using Microsoft.EntityFrameworkCore;
using TerminalManagementsystem.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Models;

namespace BRIRENEX.Controllers
{
    public class KartenterminalProxyServiceController : BackgroundService
    {
        private readonly IServiceScopeFactory _serviceScopeFactory;
        private CancellationTokenSource _cts;
        /// <summary>
        /// Port handed to every TCPProxy and UDPForwarder this service creates.
        /// </summary>
        private readonly int _standardPort = 4742;

        /// <summary>
        /// Default until overwritten from the "ProxyDiscoveryInterval" parameter; passed unchanged
        /// to each UDPForwarder.
        /// </summary>
        private int _sendKtDiscoveryIntervall = 30;
        private int _receiveKtAnnouncementTimeout = 3;

        public KartenterminalProxyServiceController(IServiceScopeFactory serviceScopeFactory)
        {
            _serviceScopeFactory = serviceScopeFactory;
            _cts = new CancellationTokenSource();
        }

        protected override async Task ExecuteAsync(CancellationToken stoppingToken)
        {
            // Alle 10s eine Überprüfung
            using PeriodicTimer timer = new PeriodicTimer(TimeSpan.FromSeconds(10));
            try
            {
                int period = 1;
                // This first context only serves the initial parameter reads; every tick below
                // replaces it with one from a new scope.
                var _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>();

                // Sendeintervall & Empfangstimeout
                _sendKtDiscoveryIntervall = int.Parse(await Parameters.GetParameter(_dbcontext, "ProxyDiscoveryInterval", _sendKtDiscoveryIntervall.ToString(), _sendKtDiscoveryIntervall.ToString()));
                _receiveKtAnnouncementTimeout = int.Parse(await Parameters.GetParameter(_dbcontext, "ProxyAnnouncementTimeout", _receiveKtAnnouncementTimeout.ToString(), _receiveKtAnnouncementTimeout.ToString()));

                bool initproxystatus = false;
                Task? task = null;

                // The loop ends when stoppingToken is cancelled, which surfaces as the
                // OperationCanceledException caught below.
                while (await timer.WaitForNextTickAsync(stoppingToken))
                {
                    _dbcontext = _serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>();
                    // Anfangsstatus setzen
                    if (!initproxystatus)
                    {
                        // Runs once per service lifetime, so stale connected flags from a previous
                        // run are cleared before any proxy starts.
                        List<ProxyKartenterminal> ktlist = await _dbcontext.ProxyKartenterminal.ToListAsync();
                        foreach (ProxyKartenterminal kt in ktlist)
                        {
                            kt.connected = false;
                            _dbcontext.ProxyKartenterminal.Update(kt);
                        }
                        await _dbcontext.SaveChangesAsync();
                        initproxystatus = true;
                    }

                    // Event prüfen
                    if (await EventProcessStopped(_dbcontext))
                    { 
                        // Listener abschießen
                        _cts.Cancel();
                        // The 30-second wait bounds how long one stop tick can block. On timeout
                        // only a warning is logged, and period is still reset so a later tick may
                        // start a new worker.
                        if (task != null && !task.IsCompleted) 
                        { 
                            try
                            {
                                await task.WaitAsync(new TimeSpan(0,0,30));
                            }
                            catch (TimeoutException e)
                            {
                                Serilog.Log.Warning("KartenterminalProxyServiceController => {Fehler}", e.Message);
                            }
                        }
                        period = 1;
                    }
                    else
                    {
                        // period 1 means no worker is running; it is set to 0 once one is started,
                        // so later "running" ticks do not start another.
                        if (period > 0) // Einsprungpunkt
                        {
                            Serilog.Log.Information("KartenterminalProxyServiceController => Started");
                            period = 0;
                            // A new token source is needed because the previous one may already be
                            // cancelled, and a cancelled source cannot be reused.
                            _cts = new CancellationTokenSource();
                            task = Task.Run(() => ScheduleWorker(_dbcontext));
                        }
                    }
                }
            }
            catch (OperationCanceledException e)
            {
                Serilog.Log.Information($"KartenterminalProxyServiceController => Stopped ({e.Message})");
            }
        }

        /// <summary>
        /// Returns true when the proxy should be down. "reset" stops it and writes "true", so with
        /// terminals present the next tick restarts it. "true" stops only when no
        /// ProxyKartenterminal rows exist, then writes "false". "false" always stops. Any other
        /// value counts as running.
        /// </summary>
        private async Task<bool> EventProcessStopped(TMSContext _dbcontext)
        {
            bool stopped = false;
            var flag = await Parameters.GetParameter(_dbcontext, "ProxyServiceStatus", "false", "false");
            switch (flag.ToLower())
            {
                case "reset":
                    stopped = true;
                    await Parameters.SetParameter(_dbcontext, "ProxyServiceStatus", "true");
                    break;
                case "true":
                    stopped = !await _dbcontext.ProxyKartenterminal.AnyAsync();
                    if (stopped)
                        await Parameters.SetParameter(_dbcontext, "ProxyServiceStatus", "false");
                    break;
                case "false":
                    stopped = true;
                    break;
                default:
                    break;
            }
            // Because the values are re-read on every stop, the next worker start sees current
            // parameter values.
            if (stopped)
            {
                // Bei jedem Neustart des Proxy müssen aktuelle Parameterwerte ausgelesen werden
                _sendKtDiscoveryIntervall = int.Parse(await Parameters.GetParameter(_dbcontext, "ProxyDiscoveryInterval"));
                _receiveKtAnnouncementTimeout = int.Parse(await Parameters.GetParameter(_dbcontext, "ProxyAnnouncementTimeout"));
            }
            return stopped;
        }

        /// <summary>
        /// Wird im Interval angegebenen Interval zyklisch durchgeführt
        /// </summary>
        private async Task ScheduleWorker(TMSContext dbcontext)
        {
            try
            {
                var listenerTasks = new List<Task>();

                // Only activated terminals get a proxy, with Boarding and Konnektor loaded
                // alongside.
                List<ProxyKartenterminal> proxyKartenterminals = await dbcontext.ProxyKartenterminal.Include(k => k!.Boarding).Include(k => k.Konnektor).Where(k => k.activated==true).ToListAsync();
                foreach(var proxyKartenterminal in proxyKartenterminals)
                {
                    // Each TCP and UDP proxy gets a context from its own scope rather than sharing
                    // the one passed in.
                    var tcpproxy = new TCPProxy(_serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>(), _cts!.Token, _standardPort);
                    listenerTasks.Add(tcpproxy.StartTcpListener(proxyKartenterminal));  

                    var udpproxy = new UDPForwarder(_serviceScopeFactory.CreateScope().ServiceProvider.GetService<TMSContext>(), _cts!.Token, _standardPort);
                    listenerTasks.Add(udpproxy.StartUdpForwarder(proxyKartenterminal, _sendKtDiscoveryIntervall, _receiveKtAnnouncementTimeout));
                }                
                // Completes only when every listener and forwarder task has finished, for example
                // after _cts is cancelled. A failure is logged by its base exception's message.
                await Task.WhenAll(listenerTasks);
            }
            catch (Exception e)
            {
                Serilog.Log.Error("KartenterminalProxyServiceController => {Fehler}", e.GetBaseException().Message);
            }
        }
    }
}
