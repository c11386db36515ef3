/*
 * Runs a localhost-only WebSocket server that other products connect to at "/qb". Each connection
 * starts with a plaintext ECDH key exchange and then carries AES-encrypted JSON messages.
 * ProcessHandshakeAsync derives a per-client key, records the client in _clients and replies with
 * the server public key; each later frame goes through decryption, JSON parsing and a dispatch on
 * message type. Heartbeats refresh a client's LastHeartbeat, and a 30-second timer closes clients
 * that have gone quiet. Connection changes, checking-state changes, uninstall signals and
 * redirects are published on the event aggregator, and received device IDs and UTM data go to the
 * data handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DraleDex.AppSettings;
using DraleDex.Analytics;
using DraleDex.Common;
using DraleDex.Common.Models.InterProductCommunication;
using DraleDex.Common.Models.InterProductCommunication.UtmTracking;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using NLog;
using Galvavio.InterProductCommunication.Messages;
using Galvavio.InterProductCommunication.Messages.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Galvavio.InterProductCommunication;

/// <summary>
/// Hosts the server, answers clients and sends them commands. It must be started with StartAsync
/// before clients can connect or SendCommandAsync can reach anyone, and it is shut down through
/// StopAsync or Dispose.
/// </summary>
public class InterProductCommunicationHost : IInterproductCommunicationHost, ICommandSender, IDisposable
{
    private readonly IAppSettings _appSettings;
    private readonly IEventAggregator _eventAggregator;
    private readonly IAnalytics _analytics;
    private readonly IDataHandler _dataHandler;
    private IHost? _webHost;
    /// <summary>
    /// Live clients, keyed by the client_id from their handshake. A second handshake with the same
    /// id replaces the earlier entry. Entries are removed on disconnect, on heartbeat timeout and
    /// on stop.
    /// </summary>
    private readonly ConcurrentDictionary<string, ClientConnection> _clients = new();
    /// <summary>
    /// A single P-256 key pair created for the host's lifetime and shared by every client. Each
    /// client's symmetric key comes from this private key and that client's public key.
    /// </summary>
    private readonly ECDiffieHellman _serverEcdh = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
    /// <summary>
    /// The server public key, exported once in SubjectPublicKeyInfo form and sent base64-encoded in
    /// every handshake response.
    /// </summary>
    private readonly byte[] _serverPublicKey;
    /// <summary>
    /// Runs CheckHeartbeatTimeouts on a thread-pool thread. It is created disabled, enabled by
    /// StartAsync and disabled again by StopAsync.
    /// </summary>
    private readonly System.Threading.Timer _heartbeatTimer;
    private bool _disposed = false;

    private static readonly NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
    /// <summary>
    /// A client is closed once more than 65 seconds pass since its last heartbeat. With checks
    /// every 30 seconds, a client that went silent at t=0 passes checks at 30 and 60 and is closed
    /// at the check at 90. A silent client is therefore cut off somewhere between 65 and 95 seconds
    /// after its last heartbeat.
    /// </summary>
    private static readonly TimeSpan HeartbeatTimeout = TimeSpan.FromSeconds(65);

    public InterProductCommunicationHost(
        IAppSettings appSettings,
        IEventAggregator eventAggregator,
        IAnalytics analytics,
        IDataHandler dataHandler)
    {
        _appSettings = appSettings;
        _eventAggregator = eventAggregator;
        _analytics = analytics;
        _dataHandler = dataHandler;
        _serverPublicKey = _serverEcdh.ExportSubjectPublicKeyInfo();
        // Infinite for both due time and period means the timer never fires until StartAsync calls
        // Change.
        _heartbeatTimer = new System.Threading.Timer(CheckHeartbeatTimeouts, null, Timeout.Infinite, Timeout.Infinite);
    }

    /// <summary>
    /// Builds and starts a Kestrel host whose only middleware accepts WebSocket upgrades. An
    /// invalid port or a host that is already running is logged and ignored. If startup throws,
    /// _webHost is reset to null so a later call can try again.
    /// </summary>
    public async Task StartAsync(int port = 5786)
    {
        // Anything outside 1 to 65535 is rejected before any host is built. For example, 0 or
        // 70000 only produces an error log.
        if (port < 1 || port > 65535)
        {
            Logger.Error("Port must be between 1 and 65535");
            return;
        }

        // A non-null _webHost marks the server as running, so a second StartAsync leaves the first
        // host untouched.
        if (_webHost != null)
        {
            Logger.Warn("InterProductCommunicationHost is already running");
            return;
        }

        Logger.Debug($"Starting InterProductCommunicationHost on port {port}");

        try
        {
            _webHost = Host.CreateDefaultBuilder()
            .ConfigureWebHostDefaults(webBuilder =>
            {
                webBuilder.UseKestrel(options =>
                {
                    // Binds to the loopback interface only, so only processes on the same machine
                    // can reach the port.
                    options.ListenLocalhost(port);
                });

                webBuilder.Configure(app =>
                {
                    app.UseWebSockets();

                    // Every request passes through AcceptWebSocketConnections. Requests that are
                    // not WebSocket upgrades on "/qb" fall through to next, where no further
                    // middleware is configured.
                    app.Use(AcceptWebSocketConnections);
                });
            })
            .Build();

            // Heartbeat checks are enabled only after the host is listening. They run first after
            // 30 seconds and then every 30 seconds.
            await _webHost.StartAsync();

            // Start heartbeat monitoring
            _heartbeatTimer.Change(TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(30));

            Logger.Info($"InterProductCommunicationHost started successfully on port {port}");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to start InterProductCommunicationHost");
            // Clearing the field lets the running-check in a later StartAsync pass.
            _webHost = null;
        }
    }

    public async Task StopAsync()
    {
        if (_webHost == null)
        {
            return;
        }

        Logger.Debug("Stopping InterProductCommunicationHost...");

        // The timer is stopped first so a timeout sweep cannot close sockets while shutdown is
        // closing them too.
        _heartbeatTimer.Change(Timeout.Infinite, Timeout.Infinite);

        // Closes every open client socket in parallel with a NormalClosure status. Sockets that
        // are already closing or closed are skipped. CloseClientConnectionAsync swallows errors,
        // so WhenAll does not fault on a failed close.
        var closeTasks = _clients.Values
            .Where(client => client.Socket.State == WebSocketState.Open)
            .Select(client => CloseClientConnectionAsync(client.Socket))
            .ToList();
        if (closeTasks.Count > 0)
        {
            await Task.WhenAll(closeTasks);
        }

        // Entries are cleared here regardless of whether each client's receive loop has reached
        // its own removal in HandleClientAsync yet.
        _clients.Clear();

        // The host is stopped, disposed and nulled in that order, which returns the instance to
        // the state StartAsync expects.
        await _webHost.StopAsync();
        _webHost.Dispose();
        _webHost = null;

        Logger.Debug("InterProductCommunicationHost stopped successfully");
    }

    /// <summary>
    /// Middleware for the server. For a WebSocket request to "/qb" it checks the Origin header,
    /// upgrades the connection and then stays inside HandleClientAsync for the whole life of the
    /// socket. Other requests are passed to the next middleware.
    /// </summary>
    private async Task AcceptWebSocketConnections(HttpContext context, Func<Task> next)
    {
        if (context.Request.Path == "/qb" && context.WebSockets.IsWebSocketRequest)
        {
            // A rejected origin gets a plain HTTP 403 before any upgrade, so no socket or client
            // entry is ever created.
            if (!IsOriginAllowed(context))
            {
                context.Request.Headers.TryGetValue("Origin", out var blockedOrigin);
                Logger.Debug($"Origin not allowed for WebSocket connection ({blockedOrigin})");
                context.Response.StatusCode = 403;
                await context.Response.WriteAsync("Forbidden");
                return;
            }

            var webSocket = await context.WebSockets.AcceptWebSocketAsync();
            // Awaiting the whole client session keeps the request, and with it the socket, alive
            // until the receive loop ends.
            await HandleClientAsync(webSocket);
        }
        else
        {
            await next();
        }
    }

    /// <summary>
    /// Returns true only for an Origin header that parses as an absolute URI. Its scheme must be
    /// one of the allowed extension schemes, or its host must equal an allowed domain or be a
    /// subdomain of one. A missing or unparseable Origin is refused.
    /// </summary>
    private static bool IsOriginAllowed(HttpContext context)
    {
        if (!context.Request.Headers.TryGetValue("Origin", out var origin))
        {
            return false;
        }

        if (!Uri.TryCreate(origin.ToString(), UriKind.Absolute, out var originUri))
        {
            return false;
        }

        // Browser-extension style origins are matched on scheme alone, whatever host they carry.
        if (ProtocolConstants.AllowedExtensionSchemes.Any(scheme =>
            originUri.Scheme.Equals(scheme, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // The "." prefix limits matches to real subdomains. For example, with "example.com"
        // allowed, "api.example.com" and "example.com" pass but "badexample.com" does not.
        return ProtocolConstants.AllowedDomains.Any(domain =>
            originUri.Host.Equals(domain, StringComparison.OrdinalIgnoreCase) ||
            originUri.Host.EndsWith("." + domain, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// The receive loop for one socket. The first text message must be the plaintext handshake, and
    /// every later message is treated as encrypted. When the loop ends for any reason, the finally
    /// block removes the client, publishes Disconnected and closes the socket.
    /// </summary>
    private async Task HandleClientAsync(WebSocket webSocket)
    {
        // Each ReceiveAsync result is decoded on its own as one message of at most 4096 bytes.
        var buffer = new byte[4096];
        ClientConnection? clientConnection = null;

        try
        {
            while (webSocket.State == WebSocketState.Open)
            {
                // A read blocks until a frame arrives. A socket closed by the timeout sweep or by
                // StopAsync leaves the Open state, which ends this loop.
                var result = await webSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);

                if (result.MessageType == WebSocketMessageType.Close)
                {
                    break;
                }

                var message = Encoding.UTF8.GetString(buffer, 0, result.Count);

                // Check if this is a handshake message (plaintext)
                if (clientConnection == null)
                {
                    // clientConnection stays null until a handshake succeeds. That null is what
                    // sends the next frame through the handshake path.
                    clientConnection = await ProcessHandshakeAsync(webSocket, message);
                    if (clientConnection == null)
                    {
                        return; // Handshake failed, connection closed
                    }
                }
                else
                {
                    // The local clientConnection keeps the values from the handshake. Heartbeats
                    // replace the record in _clients, but this copy's Id, Socket and key never
                    // change, so it stays usable here.
                    await ProcessEncryptedMessageAsync(clientConnection, message);
                }
            }
        }
        catch (Exception ex)
        {
            // Check for common client disconnection exceptions
            if (ex is WebSocketException webSocketEx &&
                webSocketEx.Message.Contains("without completing the close handshake"))
            {
                // An abrupt client disconnect is logged at debug level only. Returning from inside
                // the catch still runs the finally block below.
                Logger.Debug("Connection was closed by the client without completing the close handshake");
                return;
            }

            Logger.Error(ex, "Error handling client connection");
        }
        finally
        {
            // The client is removed only if a handshake succeeded. A failed handshake never added
            // an entry, and no Disconnected event is published for it.
            if (clientConnection != null)
            {
                _clients.TryRemove(clientConnection.Id, out _);
                Logger.Debug("Client disconnected: " + clientConnection.Id);
                FireEvent(clientConnection.Id, ProductConnectionState.Disconnected);
            }

            // Runs even after a handshake failure has already closed the socket.
            // CloseClientConnectionAsync then sees a non-Open state and does nothing.
            await CloseClientConnectionAsync(webSocket);
        }
    }

    /// <summary>
    /// Parses the plaintext handshake and derives the shared AES key. It registers the client,
    /// publishes Connecting and then Connected, replies in plaintext with the server public key,
    /// and then sends the first encrypted message if a device ID exists. Any failure, including bad
    /// JSON, bad base64 or a bad key, closes the socket with ProtocolError and returns null.
    /// </summary>
    private async Task<ClientConnection?> ProcessHandshakeAsync(WebSocket webSocket, string message)
    {
        try
        {
            // The expected shape is {"client_id": "...", "data": {"client_public_key": "<base64
            // SubjectPublicKeyInfo>"}}. A data field that is not an object yields a null key and
            // fails the check below.
            var jsonObject = JObject.Parse(message);
            var clientId = jsonObject["client_id"]?.ToString();
            var clientPublicKeyBase64 = (jsonObject["data"] as JObject)?["client_public_key"]?.ToString();

            if (string.IsNullOrEmpty(clientId) || string.IsNullOrEmpty(clientPublicKeyBase64))
            {
                Logger.Warn("Invalid handshake message: missing clientId or public key in data object");
                await webSocket.CloseAsync(
                    WebSocketCloseStatus.ProtocolError,
                    "Invalid handshake",
                    CancellationToken.None
                );
                return null;
            }

            // Derive shared symmetric key using ECDH
            var sharedKey = DeriveSymmetricKey(clientPublicKeyBase64);
            // The client is stored before the response is sent, so a command sent right after this
            // point can already find it. LastHeartbeat starts at handshake time, so the 65-second
            // timeout clock starts here.
            var clientConnection = new ClientConnection(clientId, webSocket, sharedKey, DateTime.UtcNow, HandshakeCompleted: true);
            _clients[clientId] = clientConnection;

            Logger.Debug("Client connected: " + clientId + " (ECDH established)");
            FireEvent(clientId, ProductConnectionState.Connecting);

            // Send handshake response with server's public key (still plaintext at this stage)
            var handshakeResponse = new SimpleMessage
            {
                Type = MessageType.HandshakeResponse,
                ClientId = clientId,
                Data = new JObject { ["accepted"] = true, ["server_public_key"] = Convert.ToBase64String(_serverPublicKey) }
            };
            // The response goes out unencrypted because the client cannot derive the key until it
            // has the server public key carried in this message.
            await SendRawAsync(webSocket, JsonConvert.SerializeObject(handshakeResponse, Constants.StandardEnumSerializerSettings));

            FireEvent(clientId, ProductConnectionState.Connected);

            // The client id is also what determines the product type. That product selects which
            // stored installation trigger supplies UTM data.
            var product = CommonMethods.GetProductTypeFromString(clientId);
            var utmData = GetUtmDataFromInstallationTriggerIfPresent(product);
            var hasUtm = utmData != null;

            // Without a device ID the tracking exchange is skipped entirely. Any pending UTM data
            // then stays unsent and is offered again on the next handshake.
            if (_appSettings.HasDeviceId())
            {
                var trackingMessage = new SimpleMessage
                {
                    Type = MessageType.TrackingIdExchange,
                    ClientId = clientId
                };

                var trackingIdData = new TrackingIdData
                {
                    TrackingId = GetTrackingId()
                };

                if (utmData != null)
                {
                    trackingIdData.Utm = utmData;
                    Logger.Debug($"Including UTM data for {product} from trigger info");
                }

                trackingMessage.SetData(trackingIdData);
                await SendEncryptedAsync(webSocket, trackingMessage, sharedKey);
                Logger.Debug($"Sent tracking ID exchange (Device ID: {GetTrackingId()})");

                if (utmData != null)
                {
                    // Overwriting the trigger info with "sent" makes
                    // GetUtmDataFromInstallationTriggerIfPresent return null on later handshakes,
                    // so UTM data goes out at most once per product.
                    _appSettings.SetProductInstallationTriggered(product, "sent");
                    Logger.Debug($"Marked UTM data as sent for {product}");
                }
            }
            else
            {
                // Only whether UTM data was present is reported to analytics, not its contents.
                Logger.Debug($"Skipping tracking ID exchange - no Device ID available yet (UTM data present: {hasUtm})");
                _analytics.TrackAction("ipc", "ipc_skip_device_id_exchange", "", "system", "", new Dictionary<string, object>
                {
                    { "utm_present", hasUtm}
                });
            }

            return clientConnection;
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Failed to process handshake");
            // Unencrypted message failed to parse - close socket
            await webSocket.CloseAsync(
                WebSocketCloseStatus.ProtocolError,
                "Invalid handshake",
                CancellationToken.None
            );
            return null;
        }
    }

    /// <summary>
    /// Decodes the client's base64 SubjectPublicKeyInfo, imports it into a temporary ECDH object
    /// and derives key material against the server private key. DeriveKeyMaterial hashes the shared
    /// secret with SHA-256, giving a 32-byte key, so messages use AES-256.
    /// </summary>
    private byte[] DeriveSymmetricKey(string clientPublicKeyBase64)
    {
        var clientPublicKeyDer = Convert.FromBase64String(clientPublicKeyBase64);

        using var clientEcdh = ECDiffieHellman.Create();
        clientEcdh.ImportSubjectPublicKeyInfo(clientPublicKeyDer, out _);

        // The temporary object is used only to carry the client public key. It is disposed when
        // the method returns, after the key material has been copied out.
        return _serverEcdh.DeriveKeyMaterial(clientEcdh.PublicKey);
    }

    private string GetTrackingId()
    {
        return _appSettings.GetDeviceId();
    }

    /// <summary>
    /// Returns UTM data stored as JSON in the product's installation trigger info. It returns null
    /// when the info is empty or whitespace, already marked "sent", or not parseable. A parse
    /// failure is logged at debug level and never stops the handshake.
    /// </summary>
    private UtmData? GetUtmDataFromInstallationTriggerIfPresent(ProductType productType)
    {
        var triggerInfo = _appSettings.GetProductInstallationTriggerInfo(productType);

        if (string.IsNullOrWhiteSpace(triggerInfo) || triggerInfo == "sent")
        {
            return null;
        }

        try
        {
            return JsonConvert.DeserializeObject<UtmData>(triggerInfo, Constants.StandardEnumSerializerSettings);
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, $"Failed to parse UTM data from trigger info for {productType}, continuing without UTM");
            return null;
        }
    }

    /// <summary>
    /// Decrypts one frame with the client's key, deserializes it as a SimpleMessage and dispatches
    /// it. A frame that fails to decrypt is logged as a warning. JSON errors are logged at debug
    /// level.
    /// </summary>
    private async Task ProcessEncryptedMessageAsync(ClientConnection? clientConnection, string encryptedMessage)
    {
        // A null connection maps to an empty key, which DecryptMessage rejects by returning null.
        var decryptedMessage = DecryptMessage(encryptedMessage, clientConnection?.SymmetricKey ?? Array.Empty<byte>());
        if (decryptedMessage == null)
        {
            Logger.Warn($"Failed to decrypt message from client {clientConnection?.Id}");
            return;
        }

        try
        {
            // The short-circuit case from DecryptMessage returns string.Empty. Deserializing an
            // empty string yields null, so that message is dropped quietly by the check below.
            var message = JsonConvert.DeserializeObject<SimpleMessage>(decryptedMessage);
            if (message == null)
            {
                return;
            }

            await ProcessMessageAsync(clientConnection!, message);
        }
        catch (JsonException ex)
        {
            Logger.Debug(ex, $"Received non-JSON message from client {clientConnection?.Id}: {decryptedMessage}");
        }
    }

    /// <summary>
    /// Dispatches a decrypted message by type. Only Heartbeat and TrackingIdExchange send a reply.
    /// The other handled types publish events, pass data to the data handler, or only log. Every
    /// message type except Heartbeat is also recorded in analytics.
    /// </summary>
    private async Task ProcessMessageAsync(ClientConnection clientConnection, SimpleMessage message)
    {
        // Heartbeats are left out of analytics, since each connected client sends them
        // periodically.
        if (message.Type != MessageType.Heartbeat)
        {
            _analytics.TrackAction("ipc", "ipc_message_received", "", "system", "", new Dictionary<string, object>
            {
                { "message_type", message.Type.ToString()},
                {"client_type", CommonMethods.GetProductTypeFromString(clientConnection.Id)}
            });
        }

        switch (message.Type)
        {
            case MessageType.Heartbeat:
                // ClientConnection is an immutable record, so "with" builds a copy holding the new
                // timestamp. Storing that copy in _clients is what the timeout sweep reads.
                var updatedClient = clientConnection with { LastHeartbeat = DateTime.UtcNow };
                _clients[clientConnection.Id] = updatedClient;

                var heartbeatResponse = new SimpleMessage
                {
                    Type = MessageType.HeartbeatResponse,
                    ClientId = message.ClientId,
                    Data = new JObject { ["accepted"] = true }
                };
                await SendEncryptedAsync(updatedClient.Socket, heartbeatResponse, updatedClient.SymmetricKey);
                break;

            case MessageType.StatusUpdate:
                // A payload that does not parse as StatusUpdateData only produces a warning. No
                // event is published.
                if (message.TryGetData<StatusUpdateData>(out var statusData))
                {
                    Logger.Trace($"Client {clientConnection.Id} status update: {statusData?.Event}");

                    var productType = CommonMethods.GetProductTypeFromString(clientConnection.Id);

                    switch (statusData.Event)
                    {
                        case ClientStatusEvent.EnableChecking:
                            Logger.Debug($"{productType}: Checking enabled");
                            _eventAggregator.Publish(new ClientCheckingStateChangedEvent
                            {
                                ClientId = clientConnection.Id,
                                Product = productType,
                                CheckingState = ProductCheckingState.Enabled,
                                Timestamp = DateTime.UtcNow
                            });
                            break;

                        case ClientStatusEvent.DisableChecking:
                            Logger.Debug($"{productType}: Checking disabled");
                            _eventAggregator.Publish(new ClientCheckingStateChangedEvent
                            {
                                ClientId = clientConnection.Id,
                                Product = productType,
                                CheckingState = ProductCheckingState.Disabled,
                                Timestamp = DateTime.UtcNow
                            });
                            break;

                        case ClientStatusEvent.Uninstall:
                            Logger.Debug($"{productType}: Uninstall signal received");
                            _eventAggregator.Publish(new ClientUninstallingEvent
                            {
                                ClientId = clientConnection.Id,
                                Product = productType,
                                Timestamp = DateTime.UtcNow
                            });
                            break;

                        default:
                            Logger.Warn($"Unhandled client status event: {statusData.Event} from {clientConnection.Id}");
                            break;
                    }
                }
                else
                {
                    Logger.Warn($"Failed to parse StatusUpdateData from client {clientConnection.Id}");
                }
                break;

            case MessageType.LoginCredentialsMessage:
                if (message.TryGetData<LoginCredentialsData>(out var credentialsData))
                {
                    Logger.Debug($"Received login credentials from {clientConnection.Id}");
                    // Only the custom token is passed on. The device ID and UTM arguments are null
                    // for this message type.
                    _dataHandler.HandleReceivedData(null, credentialsData.CustomToken, null);
                }
                else
                {
                    Logger.Warn($"Failed to parse LoginCredentialsData from client {clientConnection.Id}");
                }
                break;

            case MessageType.TrackingIdExchange:
                if (message.TryGetData<TrackingIdData>(out var receivedIdData))
                {
                    Logger.Debug($"Received tracking ID exchange from {clientConnection.Id}");

                    // The peer's tracking ID and UTM data go to the data handler. Its result flags
                    // decide which analytics events are recorded.
                    var result = _dataHandler.HandleReceivedData(receivedIdData?.TrackingId, null, receivedIdData?.Utm);
                    if (result.DeviceIdStored)
                    {
                        _analytics.TrackAction("ipc", "device_id_received", "", "system", "", null);
                    }
                    if (result.UtmReceivedButInvalid)
                    {
                        _analytics.TrackAction("ipc", "ipc_invalid_utm_received", "", "system", "", new Dictionary<string, object>
                        {
                            { "utm_data", receivedIdData?.Utm?.ToString() ?? string.Empty }
                        });
                    }

                    // The reply carries this side's current device ID, read after the handler ran,
                    // so a device ID just stored from the peer is the one sent back.
                    var trackingExchangeResponse = new SimpleMessage
                    {
                        Type = MessageType.TrackingIdResponse,
                        ClientId = clientConnection.Id
                    };

                    var responseData = new TrackingIdData
                    {
                        TrackingId = _appSettings.GetDeviceId()
                    };
                    trackingExchangeResponse.SetData(responseData);
                    await SendEncryptedAsync(clientConnection.Socket, trackingExchangeResponse, clientConnection.SymmetricKey);
                }
                else
                {
                    Logger.Warn("Failed to parse TrackingIdData from tracking ID exchange");
                }
                break;

            case MessageType.TrackingIdResponse:
                // The response payload is only checked for shape. Its contents are not used.
                if (message.TryGetData<TrackingIdData>(out _))
                {
                    Logger.Debug("Received tracking ID exchange response");
                }
                else
                {
                    Logger.Warn("Failed to parse TrackingIdData from tracking ID response");
                }
                break;

            case MessageType.ExtensionRedirect:
                Logger.Debug($"Received extension_redirect from {clientConnection.Id}");
                var redirectProduct = CommonMethods.GetProductTypeFromString(clientConnection.Id);
                // The published event carries no client or product information. redirectProduct is
                // used only in the log line.
                _eventAggregator.Publish(new ExtensionRedirectEvent());
                Logger.Debug($"Extension redirect event published for {redirectProduct}");
                break;

            default:
                Logger.Debug($"Received unhandled message type {message.Type} from client {clientConnection.Id}");
                break;
        }
    }

    /// <summary>
    /// Serializes the message, encrypts it with the client's key and sends the base64 result as one
    /// text frame.
    /// </summary>
    private async Task SendEncryptedAsync(WebSocket webSocket, object messageObject, byte[] key)
    {
        var json = EncryptMessage(JsonConvert.SerializeObject(messageObject, Constants.StandardEnumSerializerSettings), key);
        await SendRawAsync(webSocket, json);
    }

    /// <summary>
    /// Sends one complete text frame. A socket that is not Open is skipped quietly, so replies to a
    /// closing client are simply dropped.
    /// </summary>
    private static async Task SendRawAsync(WebSocket webSocket, string message)
    {
        if (webSocket.State != WebSocketState.Open) return;

        var bytes = Encoding.UTF8.GetBytes(message);
        await webSocket.SendAsync(
            new ArraySegment<byte>(bytes),
            WebSocketMessageType.Text,
            endOfMessage: true,
            CancellationToken.None
        );
    }

    /// <summary>
    /// Encrypts with AES under the given key and a new random IV per message. It returns base64 of
    /// IV followed by ciphertext. For example, a 20-byte JSON payload is padded to 32 bytes, giving
    /// 16 + 32 = 48 bytes, or 64 base64 characters.
    /// </summary>
    private static string EncryptMessage(string plainText, byte[] key)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        // A fresh IV per message means identical messages produce different ciphertext. The
        // receiver reads the IV from the first 16 bytes.
        aes.GenerateIV();
        var iv = aes.IV;
        using var encryptor = aes.CreateEncryptor();

        // Set when encryption throws. The output is then a flag byte plus the IV with no
        // ciphertext, instead of an exception reaching the caller.
        var shortCircuit = false;
        var plainBytes = Encoding.UTF8.GetBytes(plainText);
        byte[] cipherBytes;
        try
        {
            cipherBytes = encryptor.TransformFinalBlock(plainBytes, 0, plainBytes.Length);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Encryption failed, short-circuiting response");
            shortCircuit = true;
            cipherBytes = Array.Empty<byte>();
        }

        var combinedBytes = new byte[iv.Length + cipherBytes.Length];
        Buffer.BlockCopy(iv, 0, combinedBytes, 0, iv.Length);
        Buffer.BlockCopy(cipherBytes, 0, combinedBytes, iv.Length, cipherBytes.Length);

        // add a magic byte to the front to indicate this is a special response (truthy), not just an empty response
        if (shortCircuit)
        {
            Logger.Debug("Short-circuiting encryption response");
            // The flagged form is 1 + 16 = 17 bytes, and 17 % 16 == 1. Normal output is 16 bytes
            // of IV plus whole 16-byte blocks, so its length is always a multiple of 16.
            // DecryptMessage uses this difference to recognise the flag.
            var isTruthyFlagBytes = new byte[] { 1 };
            var combinedBytesWithFlag = new byte[isTruthyFlagBytes.Length + combinedBytes.Length];
            Buffer.BlockCopy(isTruthyFlagBytes, 0, combinedBytesWithFlag, 0, isTruthyFlagBytes.Length);
            Buffer.BlockCopy(combinedBytes, 0, combinedBytesWithFlag, isTruthyFlagBytes.Length, combinedBytes.Length);
            combinedBytes = combinedBytesWithFlag;
        }

        // Base64 keeps the binary payload safe to send as a WebSocket text frame.
        return Convert.ToBase64String(combinedBytes);
    }

    /// <summary>
    /// Reverses EncryptMessage. It takes the first 16 bytes as the IV and decrypts the rest with
    /// the key. It returns null for empty input, an empty key, bad base64, a payload shorter than
    /// one IV, or a cryptographic failure. It returns string.Empty when the payload carries the
    /// short-circuit flag.
    /// </summary>
    private static string? DecryptMessage(string cipherText, byte[] key)
    {
        try
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                return null;
            }

            // ProcessEncryptedMessageAsync passes an empty array when it has no connection, and
            // that case ends here.
            if (key == null || key.Length == 0)
            {
                return null;
            }

            // Throws FormatException on invalid base64, which the first catch turns into null.
            var combinedBytes = Convert.FromBase64String(cipherText);

            // Does this have a magic byte at the front indicating it's special?
            bool shortCircuitResponse = combinedBytes.Length % 16 == 1 && combinedBytes[0] == 1;

            using var aes = Aes.Create();
            aes.Key = key;

            // Aes.Create defaults to a 128-bit block, so the IV length here is 16 bytes.
            var ivLength = aes.BlockSize / 8;

            // Fewer than 16 bytes cannot hold an IV. For example, a 10-byte payload returns null
            // before any decryption.
            if (combinedBytes.Length < ivLength)
            {
                return null;
            }

            var Iv = new byte[ivLength];
            Buffer.BlockCopy(combinedBytes, 0, Iv, 0, Iv.Length);
            aes.IV = Iv;

            using var decryptor = aes.CreateDecryptor();
            var cipherBytes = new byte[combinedBytes.Length - Iv.Length];
            Buffer.BlockCopy(combinedBytes, Iv.Length, cipherBytes, 0, cipherBytes.Length);

            // Padding or block-length errors throw CryptographicException, which is logged and
            // returned as null.
            var plainBytes = decryptor.TransformFinalBlock(cipherBytes, 0, cipherBytes.Length);

            // The flag is checked only after TransformFinalBlock. A decryption failure reaches the
            // catch blocks before this check and returns null.
            if (shortCircuitResponse)
            {
                Logger.Debug("Short-circuiting decryption response");
                // return an empty string so the callee knows it was intended to be short circuited, not just a failure
                return string.Empty;
            }

            return Encoding.UTF8.GetString(plainBytes);
        }
        catch (FormatException ex) 
        {
            Logger.Debug(ex, "Decryption failed: Invalid Base64 format in cipherText");
            return null;
        }
        catch (CryptographicException ex) 
        {
            Logger.Debug(ex, "Decryption failed: Cryptographic error during decryption");
            return null;
        }
        catch (ArgumentException ex) 
        {
            Logger.Debug(ex, "Decryption failed: Invalid argument (likely key or IV related)");
            return null;
        }
        catch (Exception ex)
        {
            Logger.Debug(ex, "Decryption failed: Unexpected error during decryption");
            return null;
        }
    }

    /// <summary>
    /// Closes a socket with NormalClosure if it is still Open. Any exception is swallowed, so
    /// callers such as StopAsync's WhenAll and HandleClientAsync's finally never fail on a close.
    /// </summary>
    private static async Task CloseClientConnectionAsync(WebSocket webSocket)
    {
        try
        {
            if (webSocket.State == WebSocketState.Open)
            {
                await webSocket.CloseAsync(
                    WebSocketCloseStatus.NormalClosure,
                    "Server shutdown",
                    CancellationToken.None
                );
            }
        }
        catch
        {
            // Ignore errors when closing during shutdown
        }
    }

    /// <summary>
    /// Timer callback that closes every client whose last heartbeat is older than HeartbeatTimeout.
    /// It is async void because the timer needs a void callback, and each per-client close catches
    /// its own exceptions.
    /// </summary>
    private async void CheckHeartbeatTimeouts(object? state)
    {
        // Dispose sets this flag after disposing the timer. The check guards against a callback
        // that was already queued before disposal.
        if (_disposed) return;

        var now = DateTime.UtcNow;
        var timedOutClients = new List<ClientConnection>();

        // Reading the ConcurrentDictionary's Values gives a snapshot, so heartbeats that replace
        // entries during the sweep do not disturb the loop.
        foreach (var client in _clients.Values)
        {
            if (now - client.LastHeartbeat > HeartbeatTimeout)
            {
                timedOutClients.Add(client);
            }
        }

        if (timedOutClients.Count > 0)
        {
            Logger.Debug($"Closing {timedOutClients.Count} client connections due to heartbeat timeout");

            // Timed-out clients are closed in parallel. Each close makes that client's receive
            // loop end, and its finally block then publishes the Disconnected event.
            await Task.WhenAll(timedOutClients.Select(async client =>
            {
                try
                {
                    // Removing the entry first stops SendCommandAsync from finding the client
                    // while its socket is closing.
                    _clients.TryRemove(client.Id, out _);

                    Logger.Debug($"Client {client.Id} timed out - no heartbeat for {HeartbeatTimeout.TotalSeconds} seconds");

                    // Sockets no longer Open are skipped, and only the map entry is dropped.
                    if (client.Socket.State == WebSocketState.Open)
                    {
                        await client.Socket.CloseAsync(
                            WebSocketCloseStatus.PolicyViolation,
                            "Heartbeat timeout",
                            CancellationToken.None
                        );
                    }
                }
                catch (Exception ex)
                {
                    Logger.Debug(ex, "Error closing timed out client connection " + client.Id);
                }
            }));
        }
    }

    /// <summary>
    /// Publishes a ConnectedProductChangedEvent for a client. The product type is derived from the
    /// client id, which is also used as the instance id.
    /// </summary>
    private void FireEvent(string clientId, ProductConnectionState state)
    {
        var product = CommonMethods.GetProductTypeFromString(clientId);
        var connectedProductEvent = new ConnectedProductChangedEvent
        {
            InstanceId = clientId,
            Product = product,
            State = state
        };
        // Called in the order Connecting, then Connected during a handshake, and Disconnected when
        // the receive loop ends.
        _eventAggregator.PublishAndRetain(connectedProductEvent);
    }

    /// <summary>
    /// Sends a command to a connected client
    /// </summary>
    public async Task SendCommandAsync(string clientId, CommandType commandType, object parameters)
    {
        // Only clients present in _clients can receive commands. A client that has timed out,
        // disconnected or not finished its handshake is logged and skipped.
        if (!_clients.TryGetValue(clientId, out var clientConnection))
        {
            Logger.Warn($"Cannot send {commandType} command - client {clientId} not connected");
            return;
        }

        try
        {
            var message = new SimpleMessage
            {
                Type = MessageType.Command,
                ClientId = clientId
            };

            // JObject.FromObject throws for parameters that do not serialize to a JSON object,
            // such as an array or a string. The catch below logs that as a send failure.
            var commandData = new CommandData
            {
                CommandType = commandType,
                Parameters = JObject.FromObject(parameters)
            };

            message.SetData(commandData);
            await SendEncryptedAsync(clientConnection.Socket, message, clientConnection.SymmetricKey);

            Logger.Debug($"Sent {commandType} command to {clientId} with parameters: {JsonConvert.SerializeObject(parameters)}");
        }
        catch (Exception ex)
        {
            Logger.Error(ex, $"Failed to send {commandType} command to {clientId}");
        }
    }

    /// <summary>
    /// Immutable per-client state: the handshake id, the socket, the derived AES key and the time
    /// of the last heartbeat. Heartbeat updates replace the whole record in _clients rather than
    /// changing it in place. HandshakeCompleted is set to true at its only construction, in
    /// ProcessHandshakeAsync.
    /// </summary>
    private sealed record ClientConnection(
        string Id,
        WebSocket Socket,
        byte[] SymmetricKey,
        DateTime LastHeartbeat,
        bool HandshakeCompleted
    );

    /// <summary>
    /// Stops the server synchronously, then releases the timer and the server key pair. A second
    /// call returns at once because of _disposed.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;

        try
        {
            // Blocks on StopAsync because Dispose is synchronous. Any failure is ignored so the
            // timer and key are still released.
            StopAsync().GetAwaiter().GetResult();
        }
        catch
        {
            // Ignore errors during disposal
        }

        // The key pair is disposed after StopAsync has closed all clients, so no client key is
        // derived once this runs.
        _heartbeatTimer?.Dispose();
        _serverEcdh?.Dispose();

        // Set last, so CheckHeartbeatTimeouts and later Dispose calls see the instance as disposed
        // only after cleanup has finished.
        _disposed = true;
    }
}
