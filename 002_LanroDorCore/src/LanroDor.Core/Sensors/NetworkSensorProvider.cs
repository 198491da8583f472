/*
 * Reports download and upload rates for each network adapter, in KB/s, as sensor samples. The
 * _previous map lives on the instance and is passed to NetworkReader.SampleTraffic on every Read,
 * so it carries the last counters and sample time for each adapter from one call to the next on
 * the same provider.
 */
using System;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using LanroDor.Core.Hardware;
using LanroDor.Core.Models;

namespace LanroDor.Core.Sensors;

/// <summary>
/// Velocidad de red por adaptador (descarga/subida en KB/s).
/// </summary>
internal sealed class NetworkSensorProvider : ISensorProvider
{
    /// <summary>
    /// Adapter ids are matched case-insensitively, so ids differing only in letter case share one
    /// entry.
    /// </summary>
    private readonly Dictionary<string, (long Received, long Sent, DateTime Time)> _previous =
        new(StringComparer.OrdinalIgnoreCase);

    public string Name => "NetworkInterface.GetIPStatistics";
    public string Group => "Red";
    public bool IsAvailable => NetworkInterface.GetIsNetworkAvailable();
    public string? UnavailableReason => IsAvailable ? null : "No hay conexion de red activa";

    public IEnumerable<SensorSample> Read()
    {
        var rates = NetworkReader.SampleTraffic(_previous);
        foreach (var (id, rate) in rates)
        {
            yield return new SensorSample
            {
                Key = $"red.{id}.descarga", Group = "Red", Name = $"Descarga ({ShortId(id)})",
                Value = Math.Round(rate.BytesInPerSec / 1024.0, 1), Unit = "KB/s", Available = true, Source = Name,
            };
            yield return new SensorSample
            {
                Key = $"red.{id}.subida", Group = "Red", Name = $"Subida ({ShortId(id)})",
                Value = Math.Round(rate.BytesOutPerSec / 1024.0, 1), Unit = "KB/s", Available = true, Source = Name,
            };
        }
    }

    /// <summary>
    /// Only the display name is shortened to 12 characters; sample keys keep the full id.
    /// </summary>
    private static string ShortId(string id) => id.Length <= 12 ? id : id[..12];
}
