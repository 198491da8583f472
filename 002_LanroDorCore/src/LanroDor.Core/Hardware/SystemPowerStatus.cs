using LanroDor.Core.Hardware.Native;

namespace LanroDor.Core.Hardware;

/// <summary>Representa los datos de negocio de "SystemPowerStatus" en el módulo "Hardware".</summary>
public sealed record SystemPowerStatus
{
    /// <summary>Obtiene o inicializa el valor público de "OnAcPower".</summary>
    public bool OnAcPower { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "HasBattery".</summary>
    public bool HasBattery { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "IsCharging".</summary>
    public bool IsCharging { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "IsCritical".</summary>
    public bool IsCritical { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "BatteryPercent".</summary>
    public int? BatteryPercent { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "EstimatedSecondsRemaining".</summary>
    public int? EstimatedSecondsRemaining { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "EstimatedFullChargeSeconds".</summary>
    public int? EstimatedFullChargeSeconds { get; init; }

    /// <summary>Consulta la información actual solicitada por Lanrodor.</summary>
    public static SystemPowerStatus? Read()
    {
        if (!Win32.GetSystemPowerStatus(out var status)) return null;
        var batteryPresent = status.BatteryFlag != 128 && status.BatteryFlag != 255;
        return new SystemPowerStatus
        {
            OnAcPower = status.ACLineStatus == 1,
            HasBattery = batteryPresent,
            IsCharging = (status.BatteryFlag & 8) != 0,
            IsCritical = (status.BatteryFlag & 4) != 0,
            BatteryPercent = status.BatteryLifePercent == 255 ? null : status.BatteryLifePercent,
            EstimatedSecondsRemaining = status.BatteryLifeTime == 0xffffffffU ? null : (int)status.BatteryLifeTime,
            EstimatedFullChargeSeconds = status.BatteryFullLifeTime == 0xffffffffU ? null : (int)status.BatteryFullLifeTime
        };
    }
}
