/*
 * Starts the Konnektor web application: it builds configuration and Serilog logging, picks SQL
 * Server or PostgreSQL from the shape of the connection string, and registers MVC, branding,
 * background workers, routing readers, cookie login, rate limiting, e-mail and a license HTTP
 * client. After the app is built, the middleware pipeline is set up in a fixed order, because
 * forwarded headers, routing and rate limiting must each see the request before the steps that
 * rely on them. Before the server runs, a scoped database context is used to migrate the schema
 * and then run the bootup routine. Hosted services start only when Run is called, so they start
 * after migration and bootup have finished.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.HttpOverrides;
using Microsoft.AspNetCore.Mvc;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Serilog;
using System.Threading.RateLimiting;
using TerminalManagementsystem.Controllers;
using TerminalManagementsystem.Data;
using BRIRENEX.Controllers;
using BRIRENEX.Konnektor.Branding;
using BRIRENEX.Konnektor.Data;
using TerminalManagementsystem.Models;
using BRIRENEX.Konnektor.Services.KonnektorRouting;

namespace BRIRENEX.Konnektor.Application
{
    public class Program
    {

        public async static Task Main(String[] args)
        {

            //Erstellen des WebApplicationBuilder
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);

            //Erweitern der Konfiguration um Deployment.json
            builder.Configuration.AddJsonFile("appsettings.Deployment.json", optional: true, reloadOnChange: false);

            //Konfigurieren von Serilog
            var loggerConfig = new LoggerConfiguration()
                .ReadFrom.Configuration(builder.Configuration)
                .Enrich.FromLogContext()
                .Enrich.WithProperty("Application", "TMS.Konnektor")
                .MinimumLevel.Information()
                .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning)
                .MinimumLevel.Override("Npgsql", Serilog.Events.LogEventLevel.Warning)
                .WriteTo.Debug(outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}")
                .WriteTo.Console(
                    outputTemplate: "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                    theme: Serilog.Sinks.SystemConsole.Themes.AnsiConsoleTheme.Code
                );

            //fileLog
            //Hier wird geprueft, ob im IIS ein Pfad angegeben ist, benoetigt „SERILOG_LOG_FILE_PATH
            //Wird keiner angegeben, wird kein File-Log geschrieben.
            var filePath = Environment.GetEnvironmentVariable("SERILOG_LOG_FILE_PATH");
            if (!string.IsNullOrWhiteSpace(filePath))
            {
                // The file sink is added only when the environment variable holds a non-blank
                // path, so the console and debug sinks always exist and file logging is opt-in.
                // Each file is capped at 1024*1024*1024 = 1,073,741,824 bytes, and at most 31
                // files are kept.
                loggerConfig.WriteTo.File(
                    filePath,
                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] {Message:lj}{NewLine}{Exception}",
                    fileSizeLimitBytes: 1024 * 1024 * 1024,
                    retainedFileCountLimit: 31
                    );
            }


            // The global logger is created before any service is registered, so the Log calls
            // further down in this method already reach every configured sink.
            Log.Logger = loggerConfig.CreateLogger();

            // dispose: true hands the logger to the host, which disposes it on shutdown so that
            // buffered sink output is flushed.
            var host = builder.Host.UseSerilog(Log.Logger, dispose: true);

            builder.Services.Configure<FormOptions>(o =>
            {
                // Each limit of 1024*1024*1024 = 1,073,741,824 bytes still fits in int (maximum
                // 2,147,483,647), so no long arithmetic is needed here.
                o.ValueLengthLimit = 1024 * 1024 * 1024;
                o.MultipartBodyLengthLimit = 1024 * 1024 * 1024;
                o.MultipartBoundaryLengthLimit = 10 * 1024;
                o.MultipartHeadersCountLimit = 5000;
                o.MultipartHeadersLengthLimit = 100 * 1024;
            });

            // Nutzung der DB
            var dbConnString = Environment.GetEnvironmentVariable("TMS_DB_CONNECTION");
            var csPostGress = builder.Configuration.GetConnectionString("TMSContext");
            // The environment variable takes precedence. If TMS_DB_CONNECTION is empty or unset,
            // the TMSContext entry from configuration is used instead.
            var connectionString = !String.IsNullOrEmpty(dbConnString) ? dbConnString : csPostGress;

            if (String.IsNullOrEmpty(connectionString))
            {
                var msg = $"Program => Fehler: Kein gueltiger Connection-String gefunden! Weder TMS_DB_CONNECTION noch TMSContext ist gesetzt: {connectionString} ";
                Log.Error(msg);
                throw new InvalidOperationException(msg);
            }


            // The provider is guessed from keywords that only SQL Server connection strings use.
            // For example, "Server=x;TrustServerCertificate=true" selects SQL Server, while
            // "Host=x;Username=y" has neither keyword and falls through to PostgreSQL.
            bool isSqlServer =
                connectionString.Contains("TrustServerCertificate=", StringComparison.OrdinalIgnoreCase)
                || connectionString.Contains("MultipleActiveResultSets=", StringComparison.OrdinalIgnoreCase);

            if (isSqlServer)
            {
                Log.Information($"Program => SQL Server wird verwendet.");
                builder.Services.AddDbContext<SqlServerTMSContext>(options =>
                {
                    // With MARS enabled, EF Core logs a warning that transaction savepoints are
                    // disabled. That warning is ignored here so it does not appear on every
                    // transaction.
                    options.UseSqlServer(connectionString)
                        .ConfigureWarnings(w => w.Ignore(
                            SqlServerEventId.SavepointsDisabledBecauseOfMARS));
                },
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);

                // Consumers ask for the base TMSContext. Within one scope, this factory returns
                // the same scoped SqlServerTMSContext instance that direct requests for the
                // concrete type get.
                builder.Services.AddScoped<TMSContext>(provider =>
                    provider.GetRequiredService<SqlServerTMSContext>()
                );
            }
            else
            {
                Log.Information($"Program => PostgreSQL wird verwendet.");
                // The Npgsql switch must be set before Npgsql is first used, which is why it is
                // set during registration. It restores the older mapping of DateTime values to
                // timestamp columns.
                AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
                builder.Services.AddDbContext<PostgresTMSContext>(options =>
                {
                    // Setting the server version to 13.0 makes EF Core generate SQL for PostgreSQL
                    // 13 instead of the newest version it supports.
                    options.UseNpgsql(connectionString, o => o.SetPostgresVersion(13, 0));
                },
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);

                builder.Services.AddScoped<TMSContext>(provider =>
                    provider.GetRequiredService<PostgresTMSContext>()
                );
            }

            builder.Services.AddControllersWithViews().AddJsonOptions(options =>
            {
                options.JsonSerializerOptions.IgnoreNullValues = true;
                options.JsonSerializerOptions.PropertyNamingPolicy = null;
                options.JsonSerializerOptions.Encoder = System.Text.Encodings.Web.JavaScriptEncoder.Create(System.Text.Unicode.UnicodeRanges.BasicLatin, System.Text.Unicode.UnicodeRanges.All);
            }); ;

            //Init both OEM Branding and adding it to the builder binding/singleton
            var oemBranding = OemEnvironment.UseBranding(builder.Environment, builder.Configuration);
            // Branding is resolved once at startup and shared as a singleton. RequestBranding is
            // scoped, so a new instance is created for each request, and the HttpContextAccessor
            // is registered next to it.
            builder.Services.AddSingleton(oemBranding);
            builder.Services.AddHttpContextAccessor();
            builder.Services.AddScoped<RequestBranding>();
            builder.Services.AddSingleton(OemLogoStyle.FromConfiguration(builder.Configuration));

            Log.Information("OemBranding => Partner {Partner}", oemBranding.Partner);

            //Adding BackgroundServices
            builder.Services.AddHostedService<BoardingBackgroundController>();
            // Each hosted service is started by the host in registration order when app.Run
            // begins.
            builder.Services.AddHostedService<KonnektorBackgroundController>();
            builder.Services.AddHostedService<KonnektorRessourcenBackgroundController>();
            builder.Services.AddHostedService<MonitoringServiceController>();
            builder.Services.AddHostedService<KonfigurationBackgroundController>();
            builder.Services.AddHostedService<KartenterminalhistorieServiceController>();
            builder.Services.AddHostedService<KartenterminalProxyServiceController>();
            builder.Services.AddHostedService<ProxyKartenterminalLogServiceController>();
            builder.Services.AddHostedService<BackupBackgroundController>();

            builder.Services.AddScoped<PdfEreignisbericht>();

            // Konnektor Routing-Tabellen + Vendor-spezifische Snapshot-Reader.
            builder.Services.AddScoped<IKonnektorRoutingTableService, KonnektorRoutingTableService>();
            // Registering four implementations of IKonnektorRoutingApi means that resolving
            // IEnumerable<IKonnektorRoutingApi> yields all four in this order, while resolving a
            // single IKonnektorRoutingApi yields the last one registered.
            builder.Services.AddScoped<IKonnektorRoutingApiResolver, KonnektorRoutingApiResolver>();
            builder.Services.AddScoped<IKonnektorRoutingApi, SecunetKonnektorRoutingApi>();
            builder.Services.AddScoped<IKonnektorRoutingApi, RiseKonnektorRoutingApi>();
            builder.Services.AddScoped<IKonnektorRoutingApi, KoCoKonnektorRoutingApi>();
            builder.Services.AddScoped<IKonnektorRoutingApi, EHexKonnektorRoutingApi>();

            // Registrierung des benötigten Cookie- und Login-Schemas
            builder.Services.AddAuthentication("CookieAuthentication").AddCookie("CookieAuthentication", config =>
            {
                config.Cookie.Name = "TMS.Konnektor";
                // Unauthenticated requests and requests denied access are both redirected to the
                // login page.
                config.LoginPath = "/Benutzer/Login";
                config.AccessDeniedPath = "/Benutzer/Login";
            });

            // Forwarded-Header-Uebernahme hinter einem Reverse-Proxy (Apache/nginx):
            // X-Forwarded-For/Proto werden nur ausgelesen, wenn der Connection-Peer
            // zu den konfigurierten KnownNetworks/KnownProxies gehoert.
            // Default OFF: ohne Proxy-Konfiguration wuerde sonst ein Client jede IP spoofen.
            var forwardedHeadersEnabled = builder.Configuration.GetValue<bool>("ForwardedHeaders:Enabled");
            if (forwardedHeadersEnabled)
            {
                var knownNetworks = ForwardedHeadersConfig.ParseNetworks(builder.Configuration.GetSection("ForwardedHeaders:KnownNetworks").Get<string[]>());
                var knownProxies = ForwardedHeadersConfig.ParseProxies(builder.Configuration.GetSection("ForwardedHeaders:KnownProxies").Get<string[]>());

                if (knownNetworks.Count == 0 && knownProxies.Count == 0)
                {
                    // Ohne konfigurierte KnownNetworks/KnownProxies wird keinem Peer vertraut.
                    // Warnung statt Fehler, um Fehlkonfigurationen (z. B. Typo im Schluessel) zu erkennen.
                    Log.Warning("Program => Forwarded headers enabled but no trusted proxy configured; X-Forwarded-For will be ignored");
                }

                // If ForwardLimit is not configured, only one forwarding hop is processed, which
                // matches a single reverse proxy in front of the app.
                var forwardLimit = builder.Configuration.GetValue<int?>("ForwardedHeaders:ForwardLimit") ?? 1;
                builder.Services.Configure<ForwardedHeadersOptions>(options =>
                {
                    options.ForwardedHeaders = ForwardedHeaders.XForwardedFor | ForwardedHeaders.XForwardedProto;
                    options.ForwardLimit = forwardLimit;
                    // Clearing the lists removes the framework's default loopback entries, so only
                    // the addresses from configuration are trusted.
                    options.KnownNetworks.Clear();
                    options.KnownProxies.Clear();
                    foreach (var network in knownNetworks)
                    {
                        options.KnownNetworks.Add(network);
                    }
                    foreach (var proxy in knownProxies)
                    {
                        options.KnownProxies.Add(proxy);
                    }
                });
                Log.Information("Program => Forwarded headers enabled, trusting {NetworkCount} network(s) and {ProxyCount} proxy address(es), forward limit {ForwardLimit}",
                    knownNetworks.Count, knownProxies.Count, forwardLimit);
            }
            else
            {
                Log.Information("Program => Forwarded headers disabled: behind a proxy the client IP will be the proxy's address");
            }

            builder.Services.AddMemoryCache();
            // Per-IP-Throttle fuer fehlgeschlagene Login-Versuche.
            builder.Services.AddSingleton<AuthFailureThrottle>();

            // Per-IP-Rate-Limiting. API-Endpunkte (Controller mit ApiController-Attribut)
            // sind bewusst ausgenommen.
            builder.Services.AddRateLimiter(options =>
            {
                options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;
                options.GlobalLimiter = PartitionedRateLimiter.Create<HttpContext, string>(httpContext =>
                {
                    var endpoint = httpContext.GetEndpoint();
                    // The endpoint metadata is only available here because UseRateLimiter runs
                    // after UseRouting in the pipeline below.
                    if (endpoint?.Metadata.GetMetadata<ApiControllerAttribute>() is not null)
                    {
                        return RateLimitPartition.GetNoLimiter("api");
                    }
                    // Clients whose remote address is unavailable all share the single partition
                    // "unknown" and therefore a single budget.
                    var ip = httpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown";
                    // Each IP gets 100 requests per 10-second fixed window. QueueLimit 0 means
                    // excess requests are not queued: the 101st request within a window is
                    // rejected at once with 429.
                    return RateLimitPartition.GetFixedWindowLimiter(ip, _ => new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = 100,
                        Window = TimeSpan.FromSeconds(10),
                        QueueProcessingOrder = QueueProcessingOrder.OldestFirst,
                        QueueLimit = 0
                    });
                });
                options.OnRejected = (context, _) =>
                {
                    // A Retry-After of 10 seconds matches the window length, so a rejected client
                    // can retry once the current window has ended.
                    context.HttpContext.Response.Headers.RetryAfter = "10";
                    Log.Warning("Program => Rate limit exceeded for {ClientIp} on {Path}",
                        context.HttpContext.Connection.RemoteIpAddress, context.HttpContext.Request.Path);
                    return ValueTask.CompletedTask;
                };
            });

            //E-Mailversand
            var config = builder.Configuration;
            // Each value is read from the environment variable first and from configuration
            // second. Port and EnableSSL are parsed as integers, so a non-numeric value throws a
            // FormatException at startup, and both fall back to 0 when neither source sets them.
            // AccountType defaults to "Basic".
            EmailAttributes emailAttributes = new EmailAttributes()
            {

                fromName = Environment.GetEnvironmentVariable("EmailSender.FromName") ?? config["EmailSender:FromName"]!,
                fromEmail = Environment.GetEnvironmentVariable("EmailSender.FromEmail") ?? config["EmailSender:FromEmail"]!,
                host = Environment.GetEnvironmentVariable("EmailSender.Host") ?? config["EmailSender:Host"]!,
                port = Environment.GetEnvironmentVariable("EmailSender.Port") != null ? int.Parse(Environment.GetEnvironmentVariable("EmailSender.Port")!) : config["EmailSender:Port"] != null ? int.Parse(config["EmailSender:Port"]!) : 0,
                enableSSL = Environment.GetEnvironmentVariable("EmailSender.EnableSSL") != null ? int.Parse(Environment.GetEnvironmentVariable("EmailSender.EnableSSL")!) : config["EmailSender:EnableSSL"] != null ? int.Parse(config["EmailSender:EnableSSL"]!) : 0,
                userName = Environment.GetEnvironmentVariable("EmailSender.UserName") ?? config["EmailSender:UserName"]!,
                password = Environment.GetEnvironmentVariable("EmailSender.Password") ?? config["EmailSender:Password"]!,
                accountType = Environment.GetEnvironmentVariable("EmailSender.AccountType") != null ? Environment.GetEnvironmentVariable("EmailSender.AccountType")! : config["EmailSender:AccountType"] != null ? config["EmailSender:AccountType"]! : "Basic",
                secretIsEncrypted = Environment.GetEnvironmentVariable("EmailSender.SecretIsEncrypted") ?? config["EmailSender:SecretIsEncrypted"],
                tenantId = Environment.GetEnvironmentVariable("EmailSender.Oauth2.TenantId") ?? config["EmailSender:Oauth2:TenantId"]!,
                clientId = Environment.GetEnvironmentVariable("EmailSender.Oauth2.ClientId") ?? config["EmailSender:Oauth2:ClientId"]!,
                clientSecret = Environment.GetEnvironmentVariable("EmailSender.Oauth2.ClientSecret") ?? config["EmailSender:Oauth2:ClientSecret"]!,
                privateKey = Environment.GetEnvironmentVariable("EmailSender.Oauth2.PrivateKey") ?? config["EmailSender:Oauth2:PrivateKey"]!,
                serviceAccountEmail = Environment.GetEnvironmentVariable("EmailSender.Oauth2.ServiceAccountEmail") ?? config["EmailSender:Oauth2:ServiceAccountEmail"]!,
                token = Environment.GetEnvironmentVariable("EmailSender.RefreshToken") ?? config["EmailSender:Oauth2:RefreshToken"]!,

            };

            // The factory runs on first resolution, but emailAttributes is already fixed at this
            // point, so configuration changes made after startup do not reach the sender.
            builder.Services.AddSingleton(_ => new EmailSender(emailAttributes));
            var lizenzUrl = builder.Configuration.GetValue<string>("LizenzUrl");


            //HTTPCLient
            builder.Services.AddHttpClient("LizenzToken", c =>
            {
                // This lambda runs when the named client is created, not at startup. A missing
                // LizenzUrl therefore only fails when the "LizenzToken" client is first requested.
                c.BaseAddress = new Uri(lizenzUrl!);
                c.DefaultRequestHeaders.Add("Accept", "*/*");
            }).ConfigurePrimaryHttpMessageHandler(() =>
            {
                // The callback accepts the server certificate only when validation reports no
                // policy errors, so a name mismatch or an untrusted chain fails the request. With
                // Manual, the handler does not pick client certificates on its own, and none are
                // added here.
                var handler = new HttpClientHandler()
                {
                    ClientCertificateOptions = ClientCertificateOption.Manual,
                    ServerCertificateCustomValidationCallback = (httpRequestMessage, cert, cetChain, policyErrors) =>
                    {
                        return policyErrors == System.Net.Security.SslPolicyErrors.None;
                    }
                };
                return handler;
            });

            //Swagger-Setup
            builder.Services.AddEndpointsApiExplorer();
            builder.Services.AddSwaggerGen(c =>
            {
                c.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo
                {
                    Title = "TMS.Konnektor API",
                    Description = "REST API zur externen Nutzung von vorher definierten Monitoring-Ereignisfunktionen sowie weiteren vereinbarten Funktionen.",
                    TermsOfService = null,
                    Contact = new Microsoft.OpenApi.Models.OpenApiContact
                    {
                        Name = "Muster Software AG",
                        Email = "support@vendor.example",
                    },
                });
                // Include API-documentation
                var xmlFile = $"{System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}.xml";
                // The XML documentation file is expected next to the binaries, named after the
                // executing assembly, so controller doc comments appear in the Swagger UI.
                var xmlPath = Path.Combine(AppContext.BaseDirectory, xmlFile);
                c.IncludeXmlComments(xmlPath);
            });

            // Every service registration above must happen before Build, because the service
            // collection cannot be changed afterwards.
            var app = builder.Build();

            // Muss vor UseAuthentication() sitzen,
            // damit RemoteIpAddress und HTTPS-Schema bereits angepasst sind.
            if (forwardedHeadersEnabled)
            {
                app.UseForwardedHeaders();
            }

            if (!app.Environment.IsDevelopment())
            {
                // In Development the developer exception page is used instead, and HSTS is left
                // out so local HTTPS settings are not cached by browsers.
                app.UseExceptionHandler("/Home/Error");
                app.UseHsts();
            }

            app.UseHttpsRedirection();
            app.UseStaticFiles();

            app.UseRouting();

            // The rate limiter sits after routing so that the endpoint check for ApiController
            // works, and before authentication so that rejected requests do no login work.
            app.UseRateLimiter();

            app.UseAuthentication();

            app.UseAuthorization();

            // The Swagger document and UI are added outside the environment check, so they are
            // served in every environment.
            app.UseSwagger();

            app.UseSwaggerUI();

            app.MapControllerRoute(
                name: "default",
                pattern: "{controller=Home}/{action=Index}/{id?}");

            // The context is scoped, so it is resolved from an explicit scope. Disposing the scope
            // at the end of the block also disposes the context used for migration and bootup.
            using (var scope = app.Services.CreateScope())
            {
                var services = scope.ServiceProvider;
                var _db = services.GetRequiredService<TMSContext>();
                var pdfEnv = services.GetRequiredService<IWebHostEnvironment>();

                // The font resolver is a global setting and is installed before any PDF can be
                // rendered by a request or a background service.
                PdfSharp.Fonts.GlobalFontSettings.FontResolver = new PdfSharpFontResolver(pdfEnv);

                // Schema-Migration vor dem Bootup.
                var migrator = new DatabaseMigrator(
                    _db,
                    builder.Configuration.GetValue<bool>("Database:Migrate", true));
                // The migration runs before Bootup so that Bootup works against the current
                // schema. Database:Migrate defaults to true when the key is missing.
                await migrator.MigrateAsync();

                var boot = new Bootup(_db);
                await boot.Exec();
            }

            // Pro-Request Body-Limit fuer grosse Uploads (1 GB).
            app.Use(async (context, next) =>
            {
                // The middleware runs for every request before the endpoint executes, which lets
                // the endpoint read bodies of up to 1 GB, matching the form limits set during
                // registration.
                var sizeFeature = context.Features.Get<IHttpMaxRequestBodySizeFeature>();
                if (sizeFeature is not null && !sizeFeature.IsReadOnly)
                {
                    // 1024L forces long arithmetic. The feature is null when the server does not
                    // expose it and read-only once the body has been read (e.g. when the exception
                    // handler re-executes the request); the limit is then left unchanged.
                    sizeFeature.MaxRequestBodySize = 1024L * 1024 * 1024;
                }
                await next();
            });

            // Run starts the server and the hosted services, and blocks until the application
            // shuts down.
            app.Run();
        }
    }

}
