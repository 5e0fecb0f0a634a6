/*
 * Bundles one RabbitMQ connection with the channel opened on it, so that both are closed and
 * disposed together, channel first, then connection.
 */
using System;

using RabbitMQ.Client;

namespace Archive.Services.RabbitMq;

public class ConnectionInfo : IDisposable
{
    public required IConnection Connection { get; set; }
    public required IModel Model { get; set; }

    public void Dispose()
    {
        GC.SuppressFinalize(this);

        if (Model.IsOpen)
            Model.Close();
        Model.Dispose();
        if (Connection.IsOpen)
            Connection.Close();
        Connection.Dispose();
    }
}
