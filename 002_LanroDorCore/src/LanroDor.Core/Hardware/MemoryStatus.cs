using LanroDor.Core.Hardware.Native;

namespace LanroDor.Core.Hardware;

/// <summary>Representa los datos de negocio de "MemoryStatus" en el módulo "Hardware".</summary>
public sealed record MemoryStatus
{
    /// <summary>Obtiene o inicializa el valor público de "TotalPhysicalBytes".</summary>
    public long TotalPhysicalBytes { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "AvailablePhysicalBytes".</summary>
    public long AvailablePhysicalBytes { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "UsedPhysicalBytes".</summary>
    public long UsedPhysicalBytes { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "UsedPercent".</summary>
    public double UsedPercent { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "TotalPageFileBytes".</summary>
    public long TotalPageFileBytes { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "AvailablePageFileBytes".</summary>
    public long AvailablePageFileBytes { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "TotalVirtualBytes".</summary>
    public long TotalVirtualBytes { get; init; }
    /// <summary>Obtiene o inicializa el valor público de "AvailableVirtualBytes".</summary>
    public long AvailableVirtualBytes { get; init; }

    /// <summary>Consulta la información actual solicitada por Lanrodor.</summary>
    public static MemoryStatus? Read()
    {
        var memory = Win32.MEMORYSTATUSEX.Create();
        if (!Win32.GlobalMemoryStatusEx(ref memory)) return null;
        return new MemoryStatus
        {
            TotalPhysicalBytes = (long)memory.ullTotalPhys,
            AvailablePhysicalBytes = (long)memory.ullAvailPhys,
            UsedPhysicalBytes = (long)(memory.ullTotalPhys - memory.ullAvailPhys),
            UsedPercent = memory.ullTotalPhys == 0 ? 0 : (memory.ullTotalPhys - memory.ullAvailPhys) * 100.0 / memory.ullTotalPhys,
            TotalPageFileBytes = (long)memory.ullTotalPageFile,
            AvailablePageFileBytes = (long)memory.ullAvailPageFile,
            TotalVirtualBytes = (long)memory.ullTotalVirtual,
            AvailableVirtualBytes = (long)memory.ullAvailVirtual
        };
    }
}
