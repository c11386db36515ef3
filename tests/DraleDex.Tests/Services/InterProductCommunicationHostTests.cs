using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using DraleDex.EventAggregator;
using DraleDex.EventAggregator.Events;
using DraleDex.Tests.Doubles;
using Galvavio.InterProductCommunication;
using Newtonsoft.Json.Linq;

namespace DraleDex.Tests.Services;

public class InterProductCommunicationHostTests
{
    [Fact]
    public async Task ExtensionOrigin_CompletesTheHandshake_EncryptedMessagesFlowBothWays_AndTheClientsDeviceIdIsTakenWhenNoneIsSet()
    {
        var settings = new TestAppSettings { DeviceId = "device-1" };
        var events = new EventAggregatorImpl();
        var received = new TaskCompletionSource<string>();
        events.Subscribe<LoginCredentialsReceivedEvent>(e => received.TrySetResult(e.CustomToken));
        DeviceIdPresentEvent? deviceIdPresent = null;
        events.Subscribe<DeviceIdPresentEvent>(e => deviceIdPresent = e);
        var host = new InterProductCommunicationHost(settings, events, new NoAnalytics(), new DataHandler(settings, events));
        var port = FreePort();
        await host.StartAsync(port);
        try
        {
            using var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("Origin", "chrome-extension://abcdef");
            await socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/qb"), CancellationToken.None);
            using var clientKey = ECDiffieHellman.Create(ECCurve.NamedCurves.nistP256);
            await Send(socket, new JObject
            {
                ["client_id"] = "chrome-ext-1",
                ["data"] = new JObject { ["client_public_key"] = Convert.ToBase64String(clientKey.ExportSubjectPublicKeyInfo()) }
            }.ToString());

            var handshake = JObject.Parse(await Receive(socket));
            Assert.Equal("handshake_response", handshake["type"]!.ToString());
            using var serverKey = ECDiffieHellman.Create();
            serverKey.ImportSubjectPublicKeyInfo(Convert.FromBase64String(handshake["data"]!["server_public_key"]!.ToString()), out _);
            var key = clientKey.DeriveKeyMaterial(serverKey.PublicKey);

            var tracking = JObject.Parse(Decrypt(await Receive(socket), key));
            Assert.Equal(("tracking_id_exchange", "device-1"), (tracking["type"]!.ToString(), tracking["data"]!["tracking_id"]!.ToString()));

            await Send(socket, Encrypt(new JObject
            {
                ["type"] = "login_credentials", ["id"] = "m1", ["client_id"] = "chrome-ext-1",
                ["data"] = new JObject { ["custom_token"] = "token-42" }
            }.ToString(), key));

            Assert.Equal("token-42", await received.Task.WaitAsync(TimeSpan.FromSeconds(10)));
            Assert.Equal(DraleDex.Common.Models.InterProductCommunication.ProductConnectionState.Connected,
                events.GetLastEvent<ConnectedProductChangedEvent>()!.State);

            settings.DeviceId = "";
            await Send(socket, Encrypt(new JObject
            {
                ["type"] = "tracking_id_exchange", ["id"] = "m2", ["client_id"] = "chrome-ext-1",
                ["data"] = new JObject { ["tracking_id"] = "device-2" }
            }.ToString(), key));

            var reply = JObject.Parse(Decrypt(await Receive(socket), key));
            Assert.Equal(("tracking_id_response", "device-2"), (reply["type"]!.ToString(), reply["data"]!["tracking_id"]!.ToString()));
            Assert.Equal("device-2", settings.DeviceId);
            Assert.True(deviceIdPresent?.Received);
        }
        finally
        {
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task OtherOrigin_IsRefusedWith403()
    {
        var settings = new TestAppSettings();
        var events = new EventAggregatorImpl();
        var host = new InterProductCommunicationHost(settings, events, new NoAnalytics(), new DataHandler(settings, events));
        var port = FreePort();
        await host.StartAsync(port);
        try
        {
            using var socket = new ClientWebSocket();
            socket.Options.SetRequestHeader("Origin", "https://evil.example");
            socket.Options.CollectHttpResponseDetails = true;

            await Assert.ThrowsAsync<WebSocketException>(() => socket.ConnectAsync(new Uri($"ws://127.0.0.1:{port}/qb"), CancellationToken.None));
            Assert.Equal(HttpStatusCode.Forbidden, socket.HttpStatusCode);
        }
        finally
        {
            await host.StopAsync();
        }
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static Task Send(WebSocket socket, string text) =>
        socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

    private static async Task<string> Receive(WebSocket socket)
    {
        var buffer = new byte[8192];
        var result = await socket.ReceiveAsync(buffer, new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token);
        return Encoding.UTF8.GetString(buffer, 0, result.Count);
    }

    private static string Encrypt(string plainText, byte[] key)
    {
        using var aes = Aes.Create();
        aes.Key = key;
        var cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(plainText), aes.IV);
        return Convert.ToBase64String([.. aes.IV, .. cipher]);
    }

    private static string Decrypt(string frame, byte[] key)
    {
        var bytes = Convert.FromBase64String(frame);
        using var aes = Aes.Create();
        aes.Key = key;
        return Encoding.UTF8.GetString(aes.DecryptCbc(bytes[16..], bytes[..16]));
    }
}
