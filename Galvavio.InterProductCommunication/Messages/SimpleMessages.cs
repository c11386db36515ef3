using DraleDex.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Galvavio.InterProductCommunication.Messages.Data;

namespace Galvavio.InterProductCommunication.Messages;

/// <summary>
/// A simple message class that can carry strongly typed data.
/// </summary>
public class SimpleMessage
{
    [JsonProperty("type")]
    public MessageType Type { get; set; }

    [JsonProperty("id")]
    public string Id { get; set; } = Guid.NewGuid().ToString();

    [JsonProperty("client_id")]
    public string ClientId { get; set; } = "";

    [JsonProperty("data")]
    public JToken? Data { get; set; } = new JObject();
}

/// <summary>
/// Extension methods for working with SimpleMessage data
/// </summary>
public static class SimpleMessageExtensions
{
    /// <summary>
    /// Sets the data for a message using a strongly typed payload
    /// </summary>
    public static void SetData<T>(this SimpleMessage message, T data)
        where T : IMessageData
    {
        // Ensure enums use string converter for better readability
        var settings = JsonSerializer.Create(Constants.StandardEnumSerializerSettings);

        message.Data = JToken.FromObject(data!, settings);
    }

    /// <summary>
    /// Gets the data from a message as a strongly typed payload
    /// </summary>
    public static T? GetData<T>(this SimpleMessage message)
        where T : class, IMessageData
    {
        var jsonData = message.Data;
        return jsonData == null ? null : jsonData.ToObject<T>();
    }

    /// <summary>
    /// Attempts to get data as a specific type, returning the default value if the cast fails
    /// </summary>
    public static bool TryGetData<T>(this SimpleMessage message, out T? data)
        where T : class, IMessageData
    {
        try
        {
            data = message.Data?.ToObject<T>();
            return data != null;
        }
        catch
        {
            data = null;
            return false;
        }
    }
}
