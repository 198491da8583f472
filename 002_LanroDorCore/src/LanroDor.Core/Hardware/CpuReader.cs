/*
 * Builds a CpuInfo record describing the processor by merging a CPUID snapshot, the first
 * Win32_Processor WMI object and values from RegistryFacts. Read chooses a preferred source for
 * each field and falls back to the others when a value is null. It turns raw architecture, family
 * and vendor values into display text through the private helpers and guesses a codename from the
 * brand string. It also collects Spanish messages about what could not be read. CoreLabel stands
 * apart and only formats per-core labels.
 */
using System.Management;
using System.Runtime.InteropServices;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

public static class CpuReader
{
    /// <summary>
    /// Maps the numeric WMI Architecture value to display text; unlisted values and null give null,
    /// so Architecture stays empty.
    /// </summary>
    private static string? ArchitectureText(int? architecture) => architecture switch
    {
        0 => "x86 (32 bits)",
        5 => "ARM",
        9 => "x64 (64 bits)",
        12 => "ARM64",
        1 => "MIPS",
        2 => "Alpha",
        3 => "PowerPC",
        6 => "Itanium",
        _ => null
    };

    /// <summary>
    /// Several WMI Family codes share one label; unlisted codes return null, which makes Read fall
    /// back to the CPUID family number.
    /// </summary>
    private static string? FamilyText(int? family) => family switch
    {
        2 => "Desconocida",
        1 => "Otro",
        110 => "Familia Intel Core",
        198 => "Familia Intel Core",
        205 => "Familia Intel Core",
        13 => "Pentium II",
        17 => "Pentium III",
        178 => "Pentium 4",
        15 => "Celeron",
        24 => "Duron",
        107 => "Familia AMD Zen",
        11 => "Pentium",
        185 => "Pentium M",
        29 => "Athlon",
        131 => "Athlon 64",
        132 => "Opteron",
        133 => "Sempron",
        _ => null
    };

    private static string? VendorName(string? rawVendor, string? brandString)
    {
        // The raw vendor always wins when present, so the brand-string check below runs only when
        // it is null or blank.
        if (!string.IsNullOrWhiteSpace(rawVendor))
        {
            if (rawVendor.Contains("AuthenticAMD", StringComparison.OrdinalIgnoreCase))
            {
                return "AMD";
            }
            if (rawVendor.Contains("GenuineIntel", StringComparison.OrdinalIgnoreCase))
            {
                return "Intel";
            }
            if (rawVendor.Contains("ARM", StringComparison.OrdinalIgnoreCase))
            {
                return "ARM";
            }
            // An unrecognized vendor string is returned unchanged rather than dropped.
            return rawVendor;
        }

        // Only AMD brands are recognized here; an Intel brand with no vendor string yields null
        // and Manufacturer becomes "No disponible".
        if (brandString?.Contains("Ryzen", StringComparison.OrdinalIgnoreCase) == true ||
            brandString?.Contains("Athlon", StringComparison.OrdinalIgnoreCase) == true)
        {
            return "AMD";
        }

        return null;
    }

    public static CpuInfo Read()
    {
        ManagementBaseObject? processor = Cim.First("SELECT * FROM Win32_Processor");
        List<string> limitations = [];
        CpuIdReader.Snapshot? cpuid = CpuIdReader.Read();

        // The brand comes from CPUID first, then the registry, then WMI Name; the vendor uses
        // CPUID, then WMI, then the registry.
        string? brandString = cpuid?.Brand ?? RegistryFacts.CpuBrandString ?? Cim.String(processor, "Name");
        string? rawVendor = cpuid?.Vendor ?? Cim.String(processor, "Manufacturer") ?? RegistryFacts.CpuVendorIdentifier;
        string? vendor = VendorName(rawVendor, brandString);

        int? cores = Cim.Int(processor, "NumberOfCores");
        int? logicalProcessors = Cim.Int(processor, "NumberOfLogicalProcessors");
        int? performanceCores = null;
        int? efficientCores = null;
        string? topologyNote = null;

        // Example: Intel with 8 cores and 12 logical processors gives 12 != 16, so the hybrid note
        // is used; 6 cores with 12 threads falls through to the SMT note; 8 cores with 8 threads
        // gets no note.
        if (vendor == "Intel" && cores is not null && logicalProcessors is not null && logicalProcessors != cores * 2)
        {
            topologyNote = "Windows no expone la topologia hibrida P-Core/E-Core por WMI en este equipo";
        }
        else if (logicalProcessors is not null && cores is not null && logicalProcessors > cores)
        {
            topologyNote = $"Todos los nucleos son equivalentes: {cores} nucleos fisicos con SMT ({logicalProcessors} hilos logicos)";
        }

        // The WMI size is used only when CPUID gave no value, and a WMI value of 0 or less becomes
        // null instead of a zero-size cache.
        double? l2 = cpuid?.Cache.L2Kb ?? (Cim.Long(processor, "L2CacheSize") is { } l2Value and > 0 ? (double?)l2Value : null);
        double? l3 = cpuid?.Cache.L3Kb ?? (Cim.Long(processor, "L3CacheSize") is { } l3Value and > 0 ? (double?)l3Value : null);
        // With no CPUID snapshot this is an empty list, which later adds a limitation message.
        IReadOnlyList<string> instructionSets = cpuid?.InstructionSets ?? [];

        CpuInfo info = new()
        {
            Manufacturer = vendor ?? "No disponible",
            Model = brandString ?? "No disponible",
            Family = FamilyText(Cim.Int(processor, "Family")) ?? (cpuid?.Family is { } cpuidFamily ? $"Familia CPUID {cpuidFamily}" : null),
            FamilyNumber = cpuid?.Family ?? Cim.Int(processor, "Family"),
            ModelNumber = cpuid?.Model,
            SteppingNumber = cpuid?.Stepping,
            Codename = GuessCodename(brandString),
            Package = Cim.String(processor, "SocketDesignation"),
            Architecture = ArchitectureText(Cim.Int(processor, "Architecture")),
            Socket = Cim.String(processor, "SocketDesignation"),
            PhysicalCores = cores,
            LogicalProcessors = logicalProcessors,
            PerformanceCores = performanceCores,
            EfficientCores = efficientCores,
            CoreTopologyNote = topologyNote,
            BaseClockMhz = Cim.Long(processor, "MaxClockSpeed") is { } clock and > 0 ? (double?)clock : null,
            BoostClockMhz = null,
            BoostSource = null,
            L1CacheKb = cpuid?.Cache.L1DataKb is { } l1d && cpuid?.Cache.L1InstructionKb is { } l1i ? l1d + l1i : null,
            L1DataCacheKb = cpuid?.Cache.L1DataKb,
            L1InstructionCacheKb = cpuid?.Cache.L1InstructionKb,
            L2CacheKb = l2,
            L3CacheKb = l3,
            L1Detail = cpuid?.Cache.L1DataKb is { } l1Data && cpuid?.Cache.L1InstructionKb is { } l1Instruction
                ? $"{l1Data:0} KB datos + {l1Instruction:0} KB instrucciones (CPUID)"
                : "Windows no expone el tamano de la cache L1 por WMI",
            ProcessNode = null,
            ProcessNodeSource = null,
            TdpWatts = null,
            TdpSource = null,
            ProcessorId = Cim.String(processor, "ProcessorId"),
            Stepping = Cim.String(processor, "Stepping") ?? cpuid?.Stepping?.ToString(),
            Revision = Cim.String(processor, "Revision"),
            Microcode = RegistryFacts.CpuMicrocodeRevision,
            CpuidBrandRaw = brandString,
            CpuidSignature = cpuid?.Signature,
            CacheTopology = cpuid?.Cache.Detail,
            VirtualizationFirmwareEnabled = Cim.Bool(processor, "VirtualizationFirmwareEnabled"),
            HypervisorPresent = Cim.Bool(processor, "HypervisorPresent") ?? false,
            InstructionSets = instructionSets,
            KnownLimitations = limitations
        };

        // Messages are added after info is built because one of them depends on
        // info.VirtualizationFirmwareEnabled.
        limitations.Add("El TDP del procesador no se expone por APIs de Windows; se muestra como no disponible");
        limitations.Add("La frecuencia boost nominal requiere una base de datos del modelo; LanroDor muestra la frecuencia maxima observada por sensores");
        limitations.Add("El proceso de fabricacion (nm) no se expone por APIs de Windows");
        if (instructionSets.Count == 0)
        {
            limitations.Add("El conjunto de instrucciones no pudo leerse mediante CPUID en este entorno");
        }
        if (info.VirtualizationFirmwareEnabled is null)
        {
            limitations.Add("La virtualizacion por firmware no pudo comprobarse");
        }

        // The with expression returns a copy of info that has the filled limitations list set
        // explicitly.
        return info with { KnownLimitations = limitations };
    }

    private static string? GuessCodename(string? brand)
    {
        if (string.IsNullOrWhiteSpace(brand))
        {
            return null;
        }

        // Generation checks run in the order 12, 13, 14 on the "iN-" prefix. For example,
        // "Core(TM) i7-12700K" contains "i7-12" and returns Alder Lake.
        if (brand.Contains("Core(TM) i", StringComparison.OrdinalIgnoreCase))
        {
            if (HasIntelGeneration(brand, "12"))
            {
                return "Alder Lake (estimado por modelo)";
            }
            if (HasIntelGeneration(brand, "13"))
            {
                return "Raptor Lake (estimado por modelo)";
            }
            if (HasIntelGeneration(brand, "14"))
            {
                return "Raptor Lake Refresh (estimado por modelo)";
            }
        }
        if (brand.Contains("Core(TM) Ultra", StringComparison.OrdinalIgnoreCase))
        {
            // " 1" matches any space-led number starting with 1. For example, "Ultra 7 155H"
            // returns Meteor Lake, and other Ultra brands with digits return null.
            if (brand.Any(char.IsDigit))
            {
                return brand.Contains(" 1", StringComparison.OrdinalIgnoreCase)
                    ? "Meteor Lake (estimado por modelo)"
                    : null;
            }
        }
        // For example, "Ryzen AI 9 HX 370" contains " 3" and returns Strix Point.
        if (brand.Contains("Ryzen AI", StringComparison.OrdinalIgnoreCase) &&
            brand.Contains(" 3", StringComparison.OrdinalIgnoreCase))
        {
            return "Strix Point (estimado por modelo)";
        }
        // The 'G' test is case-sensitive, so "Ryzen 7 8700G" returns Phoenix, but a brand with
        // only a lowercase g would not.
        if (brand.Contains("Ryzen", StringComparison.OrdinalIgnoreCase) &&
            brand.Contains(" 8", StringComparison.OrdinalIgnoreCase) &&
            brand.Contains('G'))
        {
            return "Phoenix (estimado por modelo)";
        }
        return null;
    }

    private static bool HasIntelGeneration(string brand, string generation)
    {
        // Only i3/i5/i7/i9 followed directly by a dash and the generation digits count, matched
        // anywhere in the brand ignoring case.
        string[] prefixes = ["i3-", "i5-", "i7-", "i9-"];
        foreach (string prefix in prefixes)
        {
            if (brand.IndexOf(prefix + generation, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }
        }
        return false;
    }

    public static string CoreLabel(int index, int? performanceCores = null)
    {
        // The index is zero-based. With performanceCores 8, index 3 gives "P-Core 4" and index 9
        // gives "Nucleo 10"; without a count, every core is labeled "Nucleo".
        if (performanceCores.HasValue && index < performanceCores.Value)
        {
            return $"P-Core {index + 1}";
        }
        return $"Nucleo {index + 1}";
    }
}
