/*
 * Holds warning and higher problem temperature thresholds in degrees Celsius for CPU, GPU and
 * disk, and can build them from warning values alone.
 */
namespace LanroDor.Core.Diagnostics;

public sealed record DiagnosticOptions
{
    public double CpuTemperatureWarningC { get; init; } = 95;

    public double CpuTemperatureProblemC { get; init; } = 100;

    public double GpuTemperatureWarningC { get; init; } = 90;

    public double GpuTemperatureProblemC { get; init; } = 95;

    public double DiskTemperatureWarningC { get; init; } = 75;

    public double DiskTemperatureProblemC { get; init; } = 80;

    public static DiagnosticOptions FromWarningThresholds(double cpu, double gpu, double disk)
    {
        // Warnings are first held to the range 1 through 190.
        cpu = Math.Clamp(cpu, 1, 190);
        gpu = Math.Clamp(gpu, 1, 190);
        disk = Math.Clamp(disk, 1, 190);
        // Each problem level is the larger of its default and the warning plus five, so CPU 97
        // gives 102 and CPU 80 gives 100.
        return new DiagnosticOptions
        {
            CpuTemperatureWarningC = cpu,
            CpuTemperatureProblemC = Math.Clamp(Math.Max(100, cpu + 5), cpu, 200),
            GpuTemperatureWarningC = gpu,
            GpuTemperatureProblemC = Math.Clamp(Math.Max(95, gpu + 5), gpu, 200),
            DiskTemperatureWarningC = disk,
            DiskTemperatureProblemC = Math.Clamp(Math.Max(80, disk + 5), disk, 200)
        };
    }
}
