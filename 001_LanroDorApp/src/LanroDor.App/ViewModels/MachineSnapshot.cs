/*
 * Immutable record holding one capture of the machine's hardware inventory alongside optional live
 * sensor readings. Required members must be set in the object initializer.
 */
using LanroDor.Core.Hardware;
using LanroDor.Core.Models;

namespace LanroDor.App.ViewModels;

public sealed record MachineSnapshot
{
    public required CpuInfo Cpu { get; init; }
    public required MemoryInfo Memory { get; init; }
    public required MotherboardInfo Motherboard { get; init; }
    public required OperatingSystemInfo OperatingSystem { get; init; }
    public required IReadOnlyList<GpuInfo> Gpus { get; init; }
    public required IReadOnlyList<DisplayInfo> Displays { get; init; }
    public required IReadOnlyList<StorageDeviceInfo> Disks { get; init; }
    public required BatteryInfo Battery { get; init; }
    public required IReadOnlyList<NetworkAdapterInfo> NetworkAdapters { get; init; }
    public required IReadOnlyList<UsbDeviceInfo> UsbDevices { get; init; }
    public required IReadOnlyList<AudioDeviceInfo> AudioDevices { get; init; }
    public required IReadOnlyList<StartupEntry> StartupEntries { get; init; }

    /// <summary>
    /// The nullable live readings stay null unless supplied at construction.
    /// </summary>
    public double? CpuUsagePercent { get; init; }
    public Measurement? CpuTemperature { get; init; }
    public Measurement? CpuPower { get; init; }
    /// <summary>
    /// Defaults to an empty array, so callers can enumerate it without a null check.
    /// </summary>
    public IReadOnlyList<ProcessorClockSnapshot> CoreClockHistory { get; init; } =
        Array.Empty<ProcessorClockSnapshot>();
    public ProcessorClockSnapshot? CoreClocks { get; init; }
    public double? MemoryUsedPercent { get; init; }
    public long? MemoryUsedBytes { get; init; }
    public long? MemoryAvailableBytes { get; init; }
    public GpuLiveMetrics? NvidiaMetrics { get; init; }
    /// <summary>
    /// Defaults to the local time when the record is constructed, unless the initializer sets it.
    /// </summary>
    public DateTime CapturedAt { get; init; } = DateTime.Now;

    public string SensorLimitations { get; init; } = string.Empty;

    /// <summary>
    /// Sorting by the boolean descending puts Dedicada GPUs first, and the stable sort keeps list
    /// order among ties. For example, [non-dedicated A, Dedicada B, Dedicada C] yields B, and an
    /// empty list yields null.
    /// </summary>
    public GpuInfo? PrimaryGpu =>
        Gpus.OrderByDescending(g => g.Kind == GpuKind.Dedicada).FirstOrDefault();
}
