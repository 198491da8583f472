/*
 * Holds one immutable snapshot of live GPU readings: each numeric reading is nullable so it can be
 * left unset, and record value equality compares two snapshots field by field.
 */
namespace LanroDor.App.ViewModels;

public sealed record GpuLiveMetrics
{
    public double? TemperatureC { get; init; }
    public double? HotspotC { get; init; }
    public double? MemoryJunctionC { get; init; }
    public double? UtilizationPercent { get; init; }
    public double? MemoryUtilizationPercent { get; init; }
    public double? PowerWatts { get; init; }
    public double? PowerLimitWatts { get; init; }
    public double? ClockGraphicsMhz { get; init; }
    public double? ClockMemoryMhz { get; init; }
    public double? FanPercent { get; init; }
    public int? FanCount { get; init; }
    public long? MemoryUsedMb { get; init; }
    public long? MemoryTotalMb { get; init; }
    public double? PerformanceState { get; init; }
    /// <summary>
    /// Unlike the readings above, this field is not nullable, so a snapshot that never sets it
    /// carries the enum's default.
    /// </summary>
    public LanroDor.Core.Hardware.Native.NvmlThrottleReasons ThrottleReasons { get; init; }
    public string GpuName { get; init; }
}
