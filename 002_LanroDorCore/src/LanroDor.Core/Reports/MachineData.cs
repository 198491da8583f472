/*
 * Holds one machine snapshot as an init-only record. Hardware, peripheral and startup sections are
 * required in the object initializer. Each nullable telemetry value stays null when that reading
 * was not obtained. CapturedAt defaults to the local time at construction. PrimaryGpu sorts by
 * whether a GPU's kind is Dedicada, so a dedicated GPU wins if one exists; otherwise the first
 * listed GPU is returned, and an empty list gives null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanroDor.Core.Models;
using LanroDor.Core.Hardware;

namespace LanroDor.Core.Reports;

/// <summary>
/// Immutable snapshot of gathered machine data.
/// All collections are IReadOnlyList to prevent mutation.
/// Nullable fields represent data that could not be read.
/// </summary>
public sealed record MachineData
{
    // ── Hardware ──
    public required CpuInfo Cpu            { get; init; }
    public required MemoryInfo Memory       { get; init; }
    public required MotherboardInfo Motherboard { get; init; }
    public required OperatingSystemInfo OperatingSystem { get; init; }
    /// <summary>
    /// List order matters for PrimaryGpu: OrderByDescending is a stable sort, so among GPUs of the
    /// same kind the earlier entry is chosen.
    /// </summary>
    public required IReadOnlyList<GpuInfo> Gpus         { get; init; }
    public required IReadOnlyList<DisplayInfo> Displays { get; init; }
    public required IReadOnlyList<StorageDeviceInfo> Disks { get; init; }
    public required BatteryInfo Battery                 { get; init; }
    public required IReadOnlyList<NetworkAdapterInfo> NetworkAdapters { get; init; }

    // ── Peripherals & autorun ──
    public required IReadOnlyList<UsbDeviceInfo>   UsbDevices    { get; init; }
    public required IReadOnlyList<AudioDeviceInfo> AudioDevices  { get; init; }
    public required IReadOnlyList<StartupEntry>    StartupEntries { get; init; }

    // ── Telemetry ──
    public double? CpuUsagePercent { get; init; }
    public double? CpuTemperatureC { get; init; }
    public double? CpuPowerWatts { get; init; }
    public long? MemoryUsedBytes { get; init; }
    public long? MemoryAvailableBytes { get; init; }
    public double? MemoryUsedPercent { get; init; }
    public double? GpuTemperatureC { get; init; }
    public double? GpuUtilizationPercent { get; init; }
    public double? GpuPowerWatts { get; init; }
    public double? GpuClockMhz { get; init; }
    public double? GpuMemoryClockMhz { get; init; }
    public double? GpuVramUsedMb { get; init; }
    public double? GpuVramTotalMb { get; init; }
    public string? GpuThrottleText { get; init; }

    // ── Timestamp ──
    public DateTime CapturedAt { get; init; } = DateTime.Now;

    /// <summary>The "primary" GPU (dedicated if available, else the first one).</summary>
    public GpuInfo? PrimaryGpu => Gpus.Count == 0
        ? null
        : Gpus.OrderByDescending(g => g.Kind == GpuKind.Dedicada).First();
}
