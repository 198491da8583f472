/*
 * Builds a memory report from WMI. Each Win32_PhysicalMemory instance becomes a module record with
 * SPD-style fields and notes about data Windows cannot provide. Win32_PhysicalMemoryArray
 * instances then supply slot counts and maximum capacity. Read aggregates the modules into totals,
 * speeds and a dominant memory type, asks DetectChannels for a channel mode, and hands the channel
 * count to Analyze for a health verdict. It finishes by flattening the summary values and every
 * module's SPD fields into one advanced list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

public static class MemoryReader
{
    /// <summary>
    /// Read runs two WMI queries in sequence: modules first, then memory arrays. Slot and free-slot
    /// figures depend on the module count from the first pass, so the order matters.
    /// </summary>
    public static MemoryInfo Read()
    {
        var modules = new List<MemoryModuleInfo>();
        var notes = new List<string>();
        var advanced = new List<DataField>();

        foreach (var mem in Cim.Query("SELECT * FROM Win32_PhysicalMemory"))
        {
            var capacity = Cim.Long(mem, "Capacity");
            var configSpeed = Cim.Int(mem, "ConfiguredClockSpeed");
            var rated = Cim.Int(mem, "Speed");
            var voltage = Cim.Int(mem, "ConfiguredVoltage");
            var smType = Cim.Int(mem, "SMBIOSMemoryType");
            var formFactor = Cim.Int(mem, "FormFactor");

            var moduleNotes = new List<string>();
            var spdFields = new List<DataField>();

            var partNumber = Cim.String(mem, "PartNumber");
            var serial = Cim.String(mem, "SerialNumber");
            var manufacturer = Cim.String(mem, "Manufacturer");

            if (string.IsNullOrWhiteSpace(partNumber))
            {
                moduleNotes.Add("Part number no expuesto por el firmware");
            }

            // An all-zero serial is treated the same as a missing one, so it produces the same
            // note.
            if (string.IsNullOrWhiteSpace(serial) || serial == "00000000")
            {
                moduleNotes.Add("Numero de serie no expuesto por el firmware");
            }

            // These two notes are added to every module unconditionally, because the queried WMI
            // properties never carry profiles or timings.
            moduleNotes.Add("Perfiles JEDEC/XMP/EXPO detallados: requieren lectura directa del chip SPD por SMBus");
            moduleNotes.Add("Timings (tCL, tRCD, tRP, tRAS): no expuestos por APIs de Windows");

            spdFields.Add(DataField.Of("Fabricante (SPD)", manufacturer, "Win32_PhysicalMemory"));
            spdFields.Add(DataField.Of("Part number (SPD)", partNumber, "Win32_PhysicalMemory"));
            // The serial is flagged sensitive so consumers of DataField can handle it differently
            // from the other SPD fields.
            spdFields.Add(DataField.Of("Numero de serie (SPD)", serial, "Win32_PhysicalMemory", sensitive: true));
            spdFields.Add(DataField.Of("Tipo SMBIOS", smType?.ToString(), "Win32_PhysicalMemory"));

            // Voltage is read as millivolts: 1200 becomes 1.2 V, and zero or absent becomes null.
            // EccCapable compares the total and data widths; for example, 72 against 64 gives
            // true. If either width is missing the result is null. RankCount takes only the
            // leading digits of Attributes.
            modules.Add(new MemoryModuleInfo
            {
                Slot = Cim.String(mem, "DeviceLocator") ?? "No disponible",
                Bank = Cim.String(mem, "BankLabel"),
                Manufacturer = string.IsNullOrWhiteSpace(manufacturer) ? "No disponible" : manufacturer,
                PartNumber = partNumber,
                SerialNumber = serial,
                CapacityBytes = capacity,
                ConfiguredSpeedMtps = configSpeed,
                RatedSpeedMtps = rated,
                MemoryType = Fmt.SmbiosMemoryType(smType),
                FormFactor = Fmt.SmbiosFormFactor(formFactor),
                DataWidthBits = Cim.Int(mem, "DataWidth"),
                TotalWidthBits = Cim.Int(mem, "TotalWidth"),
                RankCount = ParseLeadingInt(Cim.String(mem, "Attributes")),
                ConfiguredVoltageVolts = voltage.HasValue && voltage.Value > 0 ? voltage.Value / 1000.0 : null,
                SmbiosMemoryType = smType,
                EccCapable = Cim.Int(mem, "TotalWidth") is { } tw && Cim.Int(mem, "DataWidth") is { } dw ? tw > dw : null,
                DeviceLocatorRaw = Cim.String(mem, "DeviceLocator"),
                SpdFields = spdFields,
                UnavailableNotes = moduleNotes
            });
        }

        // A module without a capacity counts as 0 here. A sum of 0, like an empty module list,
        // becomes null so that no zero total is reported.
        long? totalFromModules = modules.Count > 0 ? modules.Sum(m => m.CapacityBytes ?? 0) : null;
        if (totalFromModules == 0)
        {
            totalFromModules = null;
        }

        int? totalSlots = null;
        long? maxCapacity = null;
        // Several arrays may exist, so slot counts and maximum capacities are summed across them.
        // Nonpositive values are ignored.
        foreach (var array in Cim.Query("SELECT * FROM Win32_PhysicalMemoryArray"))
        {
            var devices = Cim.Int(array, "MemoryDevices");
            if (devices is > 0)
            {
                totalSlots = (totalSlots ?? 0) + devices;
            }

            // The extended property wins over the legacy one. Either value is multiplied by 1024
            // to give bytes; for example, 33554432 becomes 32 GiB.
            var maxEx = Cim.Long(array, "MaxCapacityEx") ?? Cim.Long(array, "MaxCapacity");
            if (maxEx is > 0)
            {
                maxCapacity = (maxCapacity ?? 0) + maxEx.Value * 1024;
            }
        }

        var occupied = modules.Count;
        // Free slots are computed only when the declared slots cover the installed modules. For
        // example, 4 slots with 2 modules gives 2 free.
        int? free = totalSlots is { } ts && ts >= occupied ? ts - occupied : null;

        // Firmware that declares fewer slots than installed modules is contradictory, so both slot
        // figures are dropped and a note is added instead.
        if (totalSlots is { } declaredSlots && declaredSlots < occupied)
        {
            notes.Add("El firmware informa menos zocalos que modulos instalados; el dato de zocalos no es fiable");
            totalSlots = null;
            free = null;
        }

        // The slowest configured speed and the fastest rated speed are reported. When no module
        // has a positive value, the nullable Min and Max return null.
        int? configuredSpeed = modules.Where(m => m.ConfiguredSpeedMtps is > 0).Select(m => m.ConfiguredSpeedMtps).Min();
        int? ratedSpeed = modules.Where(m => m.RatedSpeedMtps is > 0).Select(m => m.RatedSpeedMtps).Max();

        // Picks the most frequent known type. OrderByDescending is stable and GroupBy keeps
        // first-seen order, so on a tie the type of the earliest module wins. With no known type
        // the result is null.
        var memoryType = modules
            .Select(m => m.MemoryType)
            .Where(t => !string.IsNullOrWhiteSpace(t) && t != "No disponible")
            .GroupBy(t => t)
            .OrderByDescending(g => g.Count())
            .Select(g => g.Key)
            .FirstOrDefault();

        var (channelMode, channelCount, channelSource) = DetectChannels(modules);
        var health = Analyze(modules, totalFromModules, configuredSpeed, ratedSpeed, free, channelCount, channelMode);

        advanced.Add(DataField.Of("Capacidad total", Fmt.Bytes(totalFromModules, 2), "Win32_PhysicalMemory"));
        advanced.Add(DataField.Of("Modulos instalados", occupied.ToString(), "Win32_PhysicalMemory"));
        advanced.Add(DataField.Of("Zocalos totales", totalSlots?.ToString(), "Win32_PhysicalMemoryArray"));
        advanced.Add(DataField.Of("Zocalos libres", free?.ToString(), "Win32_PhysicalMemoryArray"));
        advanced.Add(DataField.Of("Capacidad maxima soportada", Fmt.Bytes(maxCapacity, 2), "Win32_PhysicalMemoryArray"));
        // When DetectChannels gives no source, a generic derivation label is used instead.
        advanced.Add(DataField.Of("Modo de canales", channelMode, channelSource ?? "Derivado de los modulos instalados"));

        foreach (var module in modules)
        {
            foreach (var field in module.SpdFields)
            {
                // The record copy prefixes each label with the module's slot, so fields from
                // different modules stay distinguishable.
                advanced.Add(field with { Label = $"{module.Slot} · {field.Label}" });
            }
        }

        return new MemoryInfo
        {
            TotalPhysicalBytes = totalFromModules,
            TotalCapacityGb = totalFromModules is { } t ? System.Math.Round(t / (double)(1L << 30), 2) : null,
            Modules = modules,
            TotalSlots = totalSlots,
            OccupiedSlots = occupied,
            FreeSlots = free,
            MemoryType = memoryType,
            ConfiguredSpeedMtps = configuredSpeed,
            RatedSpeedMtps = ratedSpeed,
            ChannelMode = channelMode,
            ChannelCount = channelCount,
            ChannelSource = channelSource,
            Health = health,
            Notes = notes,
            Advanced = advanced
        };
    }

    /// <summary>
    /// DetectChannels joins bank, slot and raw locator for all modules into one uppercase string
    /// and searches it for channel labels. For example, "ChannelA-DIMM0" and "ChannelB-DIMM0" set
    /// two flags, which gives Dual Channel.
    /// </summary>
    internal static (string? Mode, int? Count, string? Source) DetectChannels(IReadOnlyList<MemoryModuleInfo> modules)
    {
        if (modules.Count == 0)
        {
            return (null, null, null);
        }

        var locator = string.Join(" ", modules.Select(m => $"{m.Bank} {m.Slot} {m.DeviceLocatorRaw}")).ToUpperInvariant();
        bool chA = locator.Contains("CHANNEL A") || locator.Contains("CHANNELA") || locator.Contains("P0 CHANNEL A");
        bool chB = locator.Contains("CHANNEL B") || locator.Contains("CHANNELB") || locator.Contains("P0 CHANNEL B");
        bool chC = locator.Contains("CHANNEL C") || locator.Contains("P1 CHANNEL A");
        bool chD = locator.Contains("CHANNEL D") || locator.Contains("P1 CHANNEL B");

        // Channel labels are trusted only if channel A or B appears; otherwise the result falls
        // back to the module count.
        if (chA || chB)
        {
            // The mode counts the distinct channel flags found, not the modules. Four modules on
            // two channels still yield 2.
            int distinct = (chA ? 1 : 0) + (chB ? 1 : 0) + (chC ? 1 : 0) + (chD ? 1 : 0);
            distinct = System.Math.Max(distinct, 1);
            var mode = distinct switch
            {
                1 => "Single Channel",
                2 => "Dual Channel",
                3 => "Triple Channel",
                _ => "Quad Channel"
            };
            return (mode, distinct, "Etiquetas de canal del firmware (WMI)");
        }

        // With no usable labels, only 1, 2 or 4 modules lead to a guess. Three, or five or more,
        // return all nulls.
        if (modules.Count == 1)
        {
            return ("Single Channel", 1, "Un unico modulo instalado (deduccion por numero de modulos)");
        }

        if (modules.Count == 2)
        {
            return ("Dual Channel", 2, "Dos modulos instalados; el firmware no publica etiquetas de canal");
        }

        if (modules.Count == 4)
        {
            return ("Quad Channel o Dual Channel con dos modulos por canal", 4, "Cuatro modulos instalados; el firmware no publica etiquetas de canal");
        }

        return (null, null, null);
    }

    /// <summary>
    /// Analyze always collects its reasons first, then returns the first warning that applies, in
    /// this order: single channel, speed below rated, low capacity. If none applies, the result is
    /// Ok.
    /// </summary>
    private static HealthInfo Analyze(IReadOnlyList<MemoryModuleInfo> modules, long? totalBytes, int? configuredSpeed, int? ratedSpeed, int? freeSlots, int? channelCount, string? channelMode)
    {
        var reasons = new List<string>();
        var suggestions = new List<string>();

        if (modules.Count == 0)
        {
            return HealthInfo.Unknown("No se pudo leer informacion de los modulos de memoria.");
        }

        // A gap of at least 200 MT/s counts as running below rated. Rated 3200 with configured
        // 3000 triggers it; 3200 with 3100 does not.
        var runsBelowRated = ratedSpeed is not null && configuredSpeed is not null && (ratedSpeed - configuredSpeed) >= 200;
        var singleChannelOnly = channelCount == 1;
        // The threshold is 8 GiB. A null total fails the pattern, so an unknown total never counts
        // as low.
        var lowCapacity = totalBytes is < 8L * 1024 * 1024 * 1024;

        if (totalBytes is not null)
        {
            reasons.Add($"Capacidad total instalada: {Fmt.Bytes(totalBytes, 2)}");
        }

        if (configuredSpeed is not null)
        {
            reasons.Add($"Velocidad configurada: {configuredSpeed} MT/s");
        }

        // The rated speed is listed only when it is known and differs from the configured speed.
        if (ratedSpeed is not null && configuredSpeed is not null && ratedSpeed != configuredSpeed)
        {
            reasons.Add($"Velocidad nominal de los modulos: {ratedSpeed} MT/s");
        }

        if (channelMode is not null)
        {
            reasons.Add($"Modo de memoria: {channelMode}");
        }

        if (singleChannelOnly)
        {
            suggestions.Add("Instalar un segundo modulo de caracteristicas equivalentes para activar Dual Channel");
            return new HealthInfo { Level = StatusLevel.Warning, Title = "Revisar", Explanation = "La memoria esta funcionando en un solo canal, lo que reduce el ancho de banda disponible para la CPU y la grafica integrada.", Reasons = reasons, Suggestions = suggestions };
        }

        if (runsBelowRated)
        {
            suggestions.Add("Comprobar en la UEFI/BIOS si el perfil XMP o EXPO esta desactivado");
            suggestions.Add("Verificar que el perfil de memoria seleccionado en la UEFI coincide con la velocidad nominal del modulo");
            return new HealthInfo { Level = StatusLevel.Warning, Title = "Revisar", Explanation = "Los modulos estan funcionando por debajo de su velocidad nominal, lo que reduce el rendimiento.", Reasons = reasons, Suggestions = suggestions };
        }

        if (lowCapacity)
        {
            suggestions.Add("Considerar ampliar la memoria si el equipo usa Windows con varias aplicaciones a la vez");
            return new HealthInfo { Level = StatusLevel.Warning, Title = "Revisar", Explanation = "La cantidad de memoria instalada es baja para un uso actual de Windows.", Reasons = reasons, Suggestions = suggestions };
        }

        // A null channel mode falls back to an undetermined-mode phrase. The speed is omitted when
        // it is unknown.
        var explanation = configuredSpeed is null
            ? $"Memoria en {channelMode ?? "modo no determinado"}."
            : $"Memoria en {channelMode ?? "modo no determinado"} a {configuredSpeed} MT/s.";

        return new HealthInfo
        {
            Level = StatusLevel.Ok,
            Title = "Correcto",
            Explanation = explanation,
            Reasons = reasons,
            Suggestions = freeSlots is > 0 ? new[] { $"Quedan {freeSlots} zocalos libres si desea ampliar la memoria" } : System.Array.Empty<string>()
        };
    }

    /// <summary>
    /// ParseLeadingInt reads digits from the start and stops at the first non-digit, so "12x" gives
    /// 12. Text with no leading digit, or a digit run that overflows an int, fails TryParse and
    /// yields null.
    /// </summary>
    private static int? ParseLeadingInt(string? text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return null;
        }

        var digits = new string(text.TakeWhile(char.IsDigit).ToArray());
        return int.TryParse(digits, out var value) ? value : null;
    }
}
