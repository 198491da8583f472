/*
 * Supplies one hand-filled MachineData snapshot shared by the report, summary, table and
 * diagnostic tests. It also switches the whole test assembly to the invariant culture when the
 * module loads. Tests adjust the snapshot with with-expressions and compare against the texts its
 * values produce.
 */
using System.Globalization;
using System.Runtime.CompilerServices;
using LanroDor.Core.Hardware;
using LanroDor.Core.Models;
using LanroDor.Core.Reports;

namespace LanroDor.Core.Tests;

/// <summary>A machine snapshot filled in by hand, as the readers would return it on Windows.</summary>
internal static class TestMachine
{
    /// <summary>The expected texts are written with a dot as decimal separator, whatever the machine's culture.</summary>
    [ModuleInitializer]
    internal static void UseInvariantCulture() => CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

    /// <summary>
    /// Each call builds a new snapshot, so one test's changes never reach another test. For
    /// example, 32L &lt;&lt; 30 bytes is 32 GiB of memory, and 1 000 204 886 016 bytes is about
    /// 931.5 GiB of disk.
    /// </summary>
    public static MachineData Build() => new()
    {
        Cpu = new CpuInfo { Model = "Ryzen 7 5800X", PhysicalCores = 8, LogicalProcessors = 16, Socket = "AM4", BaseClockMhz = 3800 },
        Memory = new MemoryInfo { TotalPhysicalBytes = 32L << 30, MemoryType = "DDR4", OccupiedSlots = 2, TotalSlots = 4 },
        Motherboard = new MotherboardInfo
        {
            Manufacturer = "ASUSTeK", Product = "TUF B550",
            Advanced = [DataField.Of("Serie de la placa", "SN-BOARD-123", "Win32_BaseBoard", sensitive: true)],
        },
        OperatingSystem = new OperatingSystemInfo { ProductName = "Windows 11 Pro", Uptime = TimeSpan.FromHours(5) },
        Gpus = [new GpuInfo { Name = "GeForce RTX 3070", Kind = GpuKind.Dedicada }],
        Displays = [],
        Disks = [new StorageDeviceInfo { Model = "Samsung 980", CapacityBytes = 1_000_204_886_016, Health = HealthInfo.Ok("Sin errores") }],
        Battery = new BatteryInfo(),
        NetworkAdapters = [],
        UsbDevices = [],
        AudioDevices = [],
        StartupEntries = [],
        MemoryUsedPercent = 40,
    };
}
