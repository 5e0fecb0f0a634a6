using System.Text.Json;
using System.Text.Json.Nodes;

namespace Archive.Configuration.Options;

/// <summary>
/// JSON of RabbitMQ options for logs: the broker password and the certificate passphrase, at the
/// top level and in each endpoint, are written as "***".
/// </summary>
public static class RabbitMqSecrets
{
    public static string ToMaskedJson<TOptions>(TOptions options, JsonSerializerOptions? serializerOptions = null)
    {
        JsonObject node = JsonSerializer.SerializeToNode(options)!.AsObject();
        Mask(node);
        if (node["Endpoints"] is JsonArray endpoints)
        {
            foreach (JsonNode? endpoint in endpoints)
            {
                Mask(endpoint as JsonObject);
            }
        }

        return node.ToJsonString(serializerOptions);
    }

    private static void Mask(JsonObject? obj)
    {
        foreach (var name in new[] { "Password", "SslCertPassphrase" })
        {
            if (obj?[name] is not null)
            {
                obj[name] = "***";
            }
        }
    }
}
