/*
 * Turns raw Manticore Search settings (service address, index name and cluster name) into
 * Option-wrapped values. Create fails only when all three inputs are blank, or when a non-blank
 * address is not an absolute URI. Any other blank input becomes an empty Option, and non-blank
 * names are trimmed. ToString writes each field on its own line, using the Option placeholder text
 * for absent values.
 */
using System;
using System.Text;

namespace Archive.Config.Models;

internal class ManticoreSearchConfiguration
{
    public Option<Uri> ServiceAddress { get; }

    public Option<string> IndexName { get; }

    public Option<string> ClusterName { get; }

    public ManticoreSearchConfiguration(
        Option<Uri> serviceAddress,
        Option<string> indexName,
        Option<string> clusterName)
    {
        ServiceAddress = serviceAddress;
        IndexName = indexName;
        ClusterName = clusterName;
    }

    public static Result<ManticoreSearchConfiguration> Create(string? serviceAddress, string? indexName, string? clusterName)
    {
        // One supplied parameter is enough; for example only indexName " idx " gives an empty
        // address, index "idx" and an empty cluster.
        if (string.IsNullOrWhiteSpace(serviceAddress) &&
            string.IsNullOrWhiteSpace(clusterName) &&
            string.IsNullOrWhiteSpace(indexName))
        {
            return Result.Failure<ManticoreSearchConfiguration>("Параметры отсутствуют.");
        }

        Option<Uri> serviceUrl;
        if (string.IsNullOrWhiteSpace(serviceAddress))
        {
            serviceUrl = new Option<Uri>();
        }
        else
        {
            // A non-blank address that is not absolute ends Create with a format error instead of
            // being left empty.
            if (!Uri.TryCreate(serviceAddress, UriKind.Absolute, out Uri? url))
            {
                return Result.Failure<ManticoreSearchConfiguration>($"Неверный формат URL: {serviceAddress}.");
            }
            serviceUrl = new Option<Uri>(url);
        }

        Option<string> index;
        if (string.IsNullOrWhiteSpace(indexName))
        {
            index = new Option<string>();
        }
        else
        {
            index = new Option<string>(indexName.Trim());
        }

        Option<string> cluster;
        if (string.IsNullOrWhiteSpace(clusterName))
        {
            cluster = new Option<string>();
        }
        else
        {
            cluster = new Option<string>(clusterName.Trim());
        }

        return new ManticoreSearchConfiguration(serviceUrl, index, cluster);
    }

    public override string ToString()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine($"ServiceAddress: {ServiceAddress.ToString()}");
        sb.AppendLine($"IndexName: {IndexName}");
        sb.AppendLine($"ClusterName: {ClusterName}");

        return sb.ToString();
    }
}
