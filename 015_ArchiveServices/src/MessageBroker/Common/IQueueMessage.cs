using System;
using System.Text;
using System.Text.Json;

namespace Archive.Services.MessageBroker.Common;

/// <summary>
/// A message that knows its own destination and how to serialize itself; implementations override
/// only what differs from the defaults.
/// </summary>
public interface IQueueMessage
{
    /// <summary>В какую очередь отправлять сообщение.</summary>
    string GetQueue();

    /// <summary>В какой обменник отправлять сообщение.</summary>
    string GetExchange();

    /// <summary>Особый ключ маршрутизации для обменников.</summary>
    /// <returns>Ключ маршрутизации, если он нужен, иначе пустую строку</returns>
    string GetRoutingKey() => string.Empty;

    /// <summary>Инкапсулирует сообщение в строку в формате JSON.</summary>
    string GetContentString() => JsonSerializer.Serialize(this, GetType());

    /// <summary>Инкапсулирует сообщение в строку в формате JSON в массив байтов.</summary>
    ReadOnlyMemory<byte> GetContentBytes() => Encoding.UTF8.GetBytes(GetContentString()).AsMemory();

    /// <summary>Инкапсулирует каждый входящий символ строки в байт.</summary>
    /// <param name="contentString">Входящая строка</param>
    ReadOnlyMemory<byte> GetContentBytes(string contentString) => Encoding.UTF8.GetBytes(contentString);
}
