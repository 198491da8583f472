using LanroDor.Core.Hardware.Native;

namespace LanroDor.Core.Hardware;

/// <summary>Reading of clock frequencies per logical processor.</summary>
public sealed record ProcessorClockSnapshot
{
    /// <summary>Logical processor readings, empty when unavailable.</summary>
    public IReadOnlyList<CpuCoreClockReading> Cores { get; init; } = Array.Empty<CpuCoreClockReading>();

    /// <summary>Native data origin.</summary>
    public string Source { get; init; } = "CallNtPowerInformation(ProcessorInformation)";

    /// <summary>True when the operating system returned at least one useful frequency.</summary>
    public bool Available { get; init; }

    /// <summary>Note explaining why frequencies are unavailable.</summary>
    public string? Note { get; init; }

    /// <summary>Consulta la información actual solicitada por Lanrodor.</summary>
    public static ProcessorClockSnapshot Read()
    {
        var values = PowerNative.TryGetProcessorInformation();
        if (values is null || values.Length == 0)
        {
            return new ProcessorClockSnapshot
            {
                Available = false,
                Note = "Windows no expone la frecuencia por nucleo en este equipo"
            };
        }

        var cores = new List<CpuCoreClockReading>(values.Length);
        foreach (var value in values)
        {
            cores.Add(new CpuCoreClockReading
            {
                Number = (int)value.Number,
                CurrentMhz = value.CurrentMhz == 0 ? null : value.CurrentMhz,
                MaxMhz = value.MaxMhz == 0 ? null : value.MaxMhz,
                LimitMhz = value.MhzLimit == 0 ? null : value.MhzLimit
            });
        }

        var available = cores.Any(static c => c.CurrentMhz is > 0);
        return new ProcessorClockSnapshot
        {
            Cores = cores,
            Available = available,
            Note = available ? null : "El plan de energia no informa frecuencia por nucleo"
        };
    }
}
