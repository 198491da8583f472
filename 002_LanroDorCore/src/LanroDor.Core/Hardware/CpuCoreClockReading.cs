namespace LanroDor.Core.Hardware;

/// <summary>Clock frequency reported for one logical processor.</summary>
public sealed record CpuCoreClockReading
{
    /// <summary>Obtiene o inicializa el valor público de "Number".</summary>
    public int Number { get; init; }

    /// <summary>Obtiene o inicializa el valor público de "CurrentMhz".</summary>
    public double? CurrentMhz { get; init; }

    /// <summary>Obtiene o inicializa el valor público de "MaxMhz".</summary>
    public double? MaxMhz { get; init; }

    /// <summary>Obtiene o inicializa el valor público de "LimitMhz".</summary>
    public double? LimitMhz { get; init; }
}
