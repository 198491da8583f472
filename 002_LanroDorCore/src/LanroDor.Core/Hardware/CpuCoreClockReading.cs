namespace LanroDor.Core.Hardware;

/// <summary>Clock frequency reported for one logical processor.</summary>
public sealed record CpuCoreClockReading
{
    /// <summary>Obtiene o inicializa el valor p├║blico de "Number".</summary>
    public int Number { get; init; }

    /// <summary>Obtiene o inicializa el valor p├║blico de "CurrentMhz".</summary>
    public double? CurrentMhz { get; init; }

    /// <summary>Obtiene o inicializa el valor p├║blico de "MaxMhz".</summary>
    public double? MaxMhz { get; init; }

    /// <summary>Obtiene o inicializa el valor p├║blico de "LimitMhz".</summary>
    public double? LimitMhz { get; init; }
}
