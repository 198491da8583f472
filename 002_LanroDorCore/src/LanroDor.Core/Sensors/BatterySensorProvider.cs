/*
 * Exposes battery charge and charge or discharge power as sensor samples. Battery presence is
 * checked once in the constructor, so IsAvailable and UnavailableReason stay fixed for the
 * provider's lifetime. Each Read queries BatteryReader again and yields nothing if the battery is
 * reported absent at that moment.
 */
using System.Collections.Generic;
using LanroDor.Core.Hardware;
using LanroDor.Core.Models;

namespace LanroDor.Core.Sensors;

/// <summary>
/// Estado de la bateria como sensores.
/// Solo disponible en equipos con bateria.
/// </summary>
internal sealed class BatterySensorProvider : ISensorProvider
{
    private readonly bool _present;

    public BatterySensorProvider()
    {
        // Any exception from the reader counts as no battery, so constructing this provider never
        // fails on this check.
        try { _present = BatteryReader.Read().Present; } catch { _present = false; }
    }

    public string Name => "WMI root\\wmi BatteryStatus";
    public string Group => "Bateria";
    public bool IsAvailable => _present;
    public string? UnavailableReason => _present ? null : "Este equipo no tiene bateria";

    public IEnumerable<SensorSample> Read()
    {
        var info = BatteryReader.Read();
        if (!info.Present) yield break;

        yield return new SensorSample
        {
            Key = "battery.charge", Group = "Bateria", Name = "Carga de la bateria",
            Value = info.ChargePercent, Unit = "%", Available = true, Source = Name,
        };
        yield return new SensorSample
        {
            Key = "battery.rate", Group = "Bateria", Name = info.IsCharging ? "Carga" : "Descarga",
            Value = info.PowerNowWatts, Unit = "W", Available = true, Source = Name,
        };
    }
}
