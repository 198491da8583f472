/*
 * Builds one StorageDeviceInfo per physical disk that the Windows Storage Management WMI namespace
 * reports, and returns an empty list when that namespace reports none. Each disk record is joined
 * to its MSFT_Disk, reliability counter and Win32_DiskDrive rows. On NVMe disks it then overlays
 * controller Identify and SMART/Health data read through NvmeNative. Helpers classify the bus,
 * list mounted volumes through WMI associator queries, turn status codes into text and guess the
 * maker from the model string. Analyze reduces the merged readings to a single health verdict, and
 * each value that could not be read is explained in UnavailableNotes.
 */
using LanroDor.Core.Hardware.Native;
using LanroDor.Core.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Runtime.Versioning;

namespace LanroDor.Core.Hardware;

/// <summary>
/// Stateless: every call to ReadAll queries WMI and the drives again, so results are never cached
/// between calls.
/// </summary>
public static class StorageReader
{
    /// <summary>
    /// Walks MSFT_PhysicalDisk rows in query order and, for each one, merges readings by
    /// precedence. Capacity comes from the physical disk before Win32_DiskDrive, and temperature,
    /// hours and wear come from the reliability counter unless valid NVMe SMART values replace
    /// them. Serial and firmware come from Win32_DiskDrive before NVMe Identify.
    /// </summary>
    public static IReadOnlyList<StorageDeviceInfo> ReadAll()
    {
        // Origen principal: Storage Management API (discos, fisicos, fiabilidad)
        // Origen alternativo: Win32_DiskDrive
        var physicals = Cim.Query(@"root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_PhysicalDisk", out _);
        var storageDisks = Cim.Query(@"root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_Disk", out _);
        var reliability = Cim.Query(@"root\Microsoft\Windows\Storage", "SELECT * FROM MSFT_StorageReliabilityCounter", out _);
        var diskDrives = Cim.Query("SELECT * FROM Win32_DiskDrive");
        var partitions = Cim.Query("SELECT * FROM Win32_DiskPartition");
        var logicalDisks = Cim.Query("SELECT * FROM Win32_LogicalDisk");

        var result = new List<StorageDeviceInfo>();

        foreach (var physical in physicals)
        {
            // DeviceId is tried before Number. The resulting number is the key used to join
            // MSFT_Disk (Number) and Win32_DiskDrive (Index).
            var number = Cim.Int(physical, "DeviceId") ?? Cim.Int(physical, "Number");
            // With no numeric id, the disk takes its position in the output list instead, e.g. the
            // third such disk gets index 2. This index is also used for the NVMe IOCTLs and the
            // PHYSICALDRIVE volume query.
            int index = number ?? result.Count;
            string model = Cim.String(physical, "FriendlyName") ?? "No disponible";
            var (kind, busTypeText) = ClassifyBus(Cim.Int(physical, "BusType"), Cim.Int(physical, "MediaType"), model);
            string? partitionStyle = null;

            // Only the first matching row of each source is used.
            var storageDisk = storageDisks.FirstOrDefault(d => Cim.Int(d, "Number") == number);
            // Matched by text against the disk's ObjectId or its model name, because the
            // reliability counter has no numeric disk key here.
            var counter = reliability.FirstOrDefault(r => MatchesReliability(r, storageDisk, model));
            var diskDrive = diskDrives.FirstOrDefault(d => Cim.Int(d, "Index") == number);

            // Size from the storage API wins; the Win32_DiskDrive size is only a fallback when the
            // first is missing.
            long? capacity = Cim.Long(physical, "Size") ?? (diskDrive is null ? null : Cim.Long(diskDrive, "Size"));
            string? firmware = diskDrive is not null ? Cim.String(diskDrive, "FirmwareRevision")?.Trim() : null;
            string? serialFromDrive = diskDrive is not null ? Cim.String(diskDrive, "SerialNumber")?.Trim() : null;
            var unavailable = new List<string>();

            var advanced = new List<DataField>();

            int? temperature = null, temperatureMax = null, powerOnHours = null, wear = null, startStop = null;
            long? readErrors = null, writeErrors = null;
            string smartSource = string.Empty;

            // Start from the reliability counter. Any of these values can stay null when the
            // counter has no match or the property is absent.
            if (counter is not null)
            {
                temperature = Cim.Int(counter, "Temperature");
                temperatureMax = Cim.Int(counter, "TemperatureMax");
                // Hours outside 1 to 1,999,999 are discarded, so a zero or absurd counter reads as
                // unknown rather than as a real figure.
                powerOnHours = Cim.Long(counter, "PowerOnHours") is > 0 and < 2_000_000 ? (int?)Cim.Long(counter, "PowerOnHours") : null;
                readErrors = Cim.Long(counter, "ReadErrorsTotal");
                writeErrors = Cim.Long(counter, "WriteErrorsTotal");
                // Wear is kept only as a percentage in 0 to 100, the range that
                // LifeRemainingPercent and Analyze assume.
                wear = Cim.Int(counter, "Wear") is >= 0 and <= 100 ? Cim.Int(counter, "Wear") : null;
                // Zero start/stop cycles are treated as not reported.
                startStop = Cim.Long(counter, "StartStopCycleCount") is > 0 ? (int?)Cim.Long(counter, "StartStopCycleCount") : null;
                smartSource = "MSFT_StorageReliabilityCounter";
            }

            // Datos NVMe avanzados (aviso critico, energia, desgaste detallado)
            NvmeNative.NvmeSmartLog? nvmeSmart = null;
            NvmeNative.NvmeIdentifyController? identify = null;
            bool requiresElevation = false;
            string? smartAccessError = null;

            // The NVMe path runs only when ClassifyBus decided the disk is NVMe, whether from the
            // bus code 17 or from "NVMe" in the model name.
            if (kind == StorageKind.Nvme)
            {
                identify = NvmeNative.TryIdentifyController(index);
                // Asks for the SMART/Health log page with a 512-byte buffer. This call decides
                // whether parsing is attempted and supplies the trace details.
                byte[]? raw = NvmeNative.QueryNvme(index,
                    NvmeNative.NVMeDataTypeLogPage, NvmeNative.NVMeLogPageSmartHealthInfo, 0, 512,
                    out var returned, out string? ioError, out int win32Error);
                string status = raw is not null
                    ? raw.Length + " bytes"
                    : "sin datos";
                TraceLog.Trace(
                    $"Disco {index}: SMART por IOCTL -> {status}, " +
                    $"controlador devolvio {returned} bytes, " +
                    $"error={ioError ?? "ninguno"}, win32={win32Error}");
                // A non-null buffer means the controller answered. TrySmartLog then obtains the
                // parsed log, and the source label is switched to NVMe even if parsing fails.
                if (raw is not null)
                {
                    nvmeSmart = NvmeNative.TrySmartLog(index);
                    smartSource = "NVMe SMART/Health Information (IOCTL)";
                    if (nvmeSmart is null)
                    {
                        TraceLog.Trace(
                            $"Disco {index}: el controlador devolvio {raw.Length} bytes " +
                            "pero no se pudieron interpretar");
                    }
                    else
                    {
                        TraceLog.Trace(
                            $"Disco {index}: SMART leido -> " +
                            $"temperatura={nvmeSmart.TemperatureCelsius:0.0} °C, " +
                            $"horas={nvmeSmart.PowerOnHours}, " +
                            $"usado={nvmeSmart.PercentageUsed} %, " +
                            $"spare={nvmeSmart.AvailableSparePercent} %");
                    }
                }
                else if (ioError is not null)
                {
                    smartAccessError = ioError;
                    // Win32 error 5 is ERROR_ACCESS_DENIED. It changes the wording of every later
                    // unavailability note to ask for administrator rights.
                    requiresElevation = win32Error == 5;
                    unavailable.Add("Datos SMART NVMe no accesibles: " + ioError);
                }
            }

            // Parsed SMART values replace the counter values one by one, and only when each passes
            // its own range check.
            if (nvmeSmart is not null)
            {
                // SensorSanity.Reject returning null means the reading was accepted. A rejected
                // NVMe temperature leaves the reliability-counter value in place.
                if (nvmeSmart.TemperatureCelsius is { } nt && SensorSanity.Reject(nt, SensorSanity.StorageTemperature) is null)
                    temperature = (int?)Math.Round(nt);
                // The Identify warning threshold is in Kelvin. For example, 343 K gives 343 −
                // 273.15 = 69.85, which rounds to 70 °C. A zero threshold means none is reported,
                // so it is skipped.
                if (identify?.WarningCompositeTemperature is { } limit && limit > 0)
                    temperatureMax = (int?)Math.Round(limit - 273.15);
                if (nvmeSmart.PowerOnHours is > 0 and < 2_000_000)
                    powerOnHours = (int?)nvmeSmart.PowerOnHours;
                if (nvmeSmart.PercentageUsed is >= 0 and <= 100)
                    wear = nvmeSmart.PercentageUsed;
            }

            // Volumes are gathered before Analyze because a nearly full volume can change the
            // health verdict.
            var volumes = BuildVolumes(index);
            string noData = requiresElevation
                ? "no accesible sin permisos de administrador"
                : "no expuesto por este equipo";

            // Notes are added only for values still missing after both sources have been merged.
            if (temperature is null) unavailable.Add("Temperatura del disco " + noData);
            if (powerOnHours is null) unavailable.Add("Horas de uso " + noData);
            // Wear is expected only on solid-state kinds, so HDD, USB, SD and unknown disks get no
            // wear note.
            if (wear is null && kind is StorageKind.Nvme or StorageKind.SataSsd)
                unavailable.Add("Desgaste y vida restante " + noData);
            // Lifetime read and write totals come only from NVMe SMART, so other disk kinds always
            // get this note.
            long? readBytes = nvmeSmart?.DataReadBytes, writtenBytes = nvmeSmart?.DataWrittenBytes;
            if (readBytes is null || writtenBytes is null) unavailable.Add("Lecturas y escrituras totales " + noData);

            // particionado
            int? partitionStyleCode = Cim.Int(storageDisk, "PartitionStyle");
            // MSFT_Disk PartitionStyle 1 is MBR and 2 is GPT. Any other code, including a missing
            // disk row, leaves the style unknown.
            switch (partitionStyleCode)
            {
                case 1: partitionStyle = "MBR"; break;
                case 2: partitionStyle = "GPT"; break;
                default: partitionStyle = null; break;
            }

            // The Advanced list keeps the raw codes and source names for a detail view. Each entry
            // names the WMI class or NVMe structure it came from.
            advanced.Add(DataField.Of("Identificador", number?.ToString(), "MSFT_PhysicalDisk"));
            advanced.Add(DataField.Of("Tipo de bus (codigo)", Cim.Int(physical, "BusType")?.ToString(), "MSFT_PhysicalDisk"));
            advanced.Add(DataField.Of("Tipo de medio (codigo)", Cim.Int(physical, "MediaType")?.ToString(), "MSFT_PhysicalDisk"));
            advanced.Add(DataField.Of("Estado de salud (WMI)", HealthStatusText(Cim.Int(physical, "HealthStatus")), "MSFT_PhysicalDisk"));
            advanced.Add(DataField.Of("Estado operativo", OperationalStatusText(Cim.Int(physical, "OperationalStatus")), "MSFT_PhysicalDisk"));
            advanced.Add(DataField.Of("Estilo de particionado", partitionStyle, "MSFT_Disk"));
            advanced.Add(DataField.Of("Numero de particiones", diskDrive is null ? null : Cim.Int(diskDrive, "Partitions")?.ToString(), "Win32_DiskDrive"));
            advanced.Add(DataField.Of("Serie del disco", serialFromDrive, "Win32_DiskDrive", true, true));
            advanced.Add(DataField.Of("Firmware", firmware, "Win32_DiskDrive / NVMe Identify"));
            advanced.Add(DataField.Of("Version NVMe", identify?.NvmeVersionText, "NVMe Identify Controller"));
            advanced.Add(DataField.Of("Interfaz (WMI)", diskDrive is null ? null : Cim.String(diskDrive, "InterfaceType"), "Win32_DiskDrive"));
            advanced.Add(DataField.Of("Modelo (NVMe)", identify?.ModelNumber, "NVMe Identify Controller"));
            advanced.Add(DataField.Of("Fuente de SMART", string.IsNullOrEmpty(smartSource) ? null : smartSource, null));
            advanced.Add(DataField.Of("Aviso critico NVMe", nvmeSmart?.CriticalWarning?.ToString(), "NVMe SMART"));
            advanced.Add(DataField.Of("Espacio reservado disponible", nvmeSmart?.AvailableSparePercent is { } spare ? $"{spare} %" : null, "NVMe SMART"));
            advanced.Add(DataField.Of("Errores de medio", nvmeSmart?.MediaErrors?.ToString(), "NVMe SMART"));
            advanced.Add(DataField.Of("Apagados no seguros", nvmeSmart?.UnsafeShutdowns?.ToString(), "NVMe SMART"));
            // The NVMe power-cycle count is preferred, and the reliability counter's start/stop
            // count fills in when SMART was not read.
            advanced.Add(DataField.Of("Ciclos de encendido", nvmeSmart?.PowerCycles?.ToString() ?? startStop?.ToString(), "NVMe SMART / Reliability Counter"));
            advanced.Add(DataField.Of("Errores de lectura", readErrors?.ToString(), "MSFT_StorageReliabilityCounter"));
            advanced.Add(DataField.Of("Errores de escritura", writeErrors?.ToString(), "MSFT_StorageReliabilityCounter"));
            advanced.Add(DataField.Of("Tiempo ocupado del controlador", nvmeSmart?.ControllerBusyTimeMinutes is { } busy ? $"{busy} minutos" : null, "NVMe SMART"));

            var trim = DetectTrim(kind, physical);
            var health = Analyze(kind, temperature, wear, nvmeSmart, counter, volumes, unavailable);

            // Counters wider than int that reach int.MaxValue or more are left null rather than
            // truncated.
            result.Add(new StorageDeviceInfo
            {
                Index = index,
                Model = identify?.ModelNumber ?? model,
                Manufacturer = DetectDiskManufacturer(model),
                Firmware = firmware ?? identify?.FirmwareRevision,
                SerialNumber = serialFromDrive ?? identify?.SerialNumber,
                Kind = kind,
                BusType = busTypeText,
                MediaType = MediaTypeText(Cim.Int(physical, "MediaType")),
                CapacityBytes = capacity,
                PartitionStyle = partitionStyle,
                IsBoot = Cim.Bool(storageDisk, "IsBoot") ?? false,
                IsSystem = Cim.Bool(storageDisk, "IsSystem") ?? false,
                PartitionCount = diskDrive is null ? null : Cim.Int(diskDrive, "Partitions"),
                TemperatureC = temperature,
                TemperatureMaxC = temperatureMax,
                PowerOnHours = powerOnHours,
                StartStopCount = startStop,
                PowerCycleCount = nvmeSmart?.PowerCycles is { } c && c < int.MaxValue ? (int)c : null,
                DataReadBytes = readBytes,
                DataWrittenBytes = writtenBytes,
                ReadErrorsTotal = readErrors,
                WriteErrorsTotal = writeErrors,
                WearPercent = wear,
                LifeRemainingPercent = wear is int w ? 100 - w : null,
                PercentageUsed = nvmeSmart?.PercentageUsed,
                AvailableSparePercent = nvmeSmart?.AvailableSparePercent,
                MediaErrors = nvmeSmart?.MediaErrors is { } me && me < int.MaxValue ? (int)me : null,
                UnsafeShutdowns = nvmeSmart?.UnsafeShutdowns is { } us && us < int.MaxValue ? (int)us : null,
                CriticalWarning = nvmeSmart?.CriticalWarning,
                SmartStatus = Cim.Int(physical, "HealthStatus") switch
                {
                    0 => "Saludable",
                    1 => "Atencion",
                    2 => "No saludable",
                    _ => nvmeSmart is not null ? "Leido por NVMe" : null
                },
                SmartSource = string.IsNullOrEmpty(smartSource) ? null : smartSource,
                Trim = trim,
                NvmeVersion = identify?.NvmeVersionText,
                RequiresElevation = requiresElevation,
                SmartAccessError = smartAccessError,
                Volumes = volumes,
                SmartAttributes = Array.Empty<SmartAttribute>(),
                Advanced = advanced,
                UnavailableNotes = unavailable,
                Health = health
            });
        }

        return result;
    }

    /// <summary>
    /// True when the counter's DeviceId contains the disk's ObjectId, ignoring case. Otherwise true
    /// when it contains the model name. A counter without DeviceId never matches.
    /// </summary>
    private static bool MatchesReliability(ManagementBaseObject counter, ManagementBaseObject? storageDisk, string model)
    {
        string? deviceId = Cim.String(counter, "DeviceId");
        string? objectId = storageDisk is not null ? Cim.String(storageDisk, "ObjectId") : null;
        if (deviceId is not null && objectId is not null && deviceId.Contains(objectId, StringComparison.OrdinalIgnoreCase))
            return true;
        return deviceId is not null && deviceId.Contains(model, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Follows WMI associations from the PHYSICALDRIVE with this index to its partitions, then from
    /// each partition to its logical disks. Only partitions that carry a drive letter produce a
    /// VolumeInfo.
    /// </summary>
    private static IReadOnlyList<VolumeInfo> BuildVolumes(int diskIndex)
    {
        var volumes = new List<VolumeInfo>();
        var partitions = Cim.Query(
            $"ASSOCIATORS OF {{Win32_DiskDrive.DeviceID='\\\\.\\PHYSICALDRIVE{diskIndex}'}} " +
            "WHERE AssocClass=Win32_DiskDriveToDiskPartition", out _);

        foreach (var partition in partitions)
        {
            string deviceId = Cim.String(partition, "DeviceID") ?? string.Empty;
            // Partitions with no DeviceID cannot be used as an association key, so they are
            // skipped.
            if (string.IsNullOrWhiteSpace(deviceId)) continue;

            var logicalDisks = Cim.Query(
                $"ASSOCIATORS OF {{Win32_DiskPartition.DeviceID='{deviceId.Replace("\\", "\\\\").Replace("'", "\\'")}'}} " +
                "WHERE AssocClass=Win32_LogicalDiskToPartition", out _);

            foreach (var logical in logicalDisks)
            {
                // A logical disk DeviceID such as "C:" becomes DriveLetter "C" and MountPoint
                // "C:\".
                string drive = Cim.String(logical, "DeviceID") ?? string.Empty;
                if (string.IsNullOrWhiteSpace(drive)) continue;
                long? size = Cim.Long(logical, "Size");
                long? free = Cim.Long(logical, "FreeSpace");
                volumes.Add(new VolumeInfo
                {
                    DriveLetter = drive.TrimEnd(':'),
                    MountPoint = drive + @"\",
                    Label = Cim.String(logical, "VolumeName"),
                    FileSystem = Cim.String(logical, "FileSystem"),
                    SizeBytes = size,
                    FreeBytes = free,
                    UsedBytes = (size is not null && free is not null) ? size - free : null,
                    UsedPercent = (size is > 0 && free is not null) ? ((size.Value - free.Value) * 100.0 / size.Value) : null,
                    HealthStatus = null
                });
            }
        }

        return volumes;
    }

    /// <summary>
    /// HDDs are reported as not supporting TRIM. Every other kind, including USB, SD and unknown,
    /// is reported as unknown because WMI does not expose the TRIM state.
    /// </summary>
    private static FeatureState DetectTrim(StorageKind kind, ManagementBaseObject physical)
    {
        if (kind == StorageKind.Hdd)
            return FeatureState.NotSupported("TRIM", "Los discos mecanicos no usan TRIM");
        return FeatureState.Unknown("TRIM",
            kind == StorageKind.Nvme
                ? "Los SSD NVMe usan TRIM; el estado de la operacion no se expone por WMI"
                : "Los SSD SATA usan TRIM; el estado de la operacion no se expone por WMI");
    }

    /// <summary>
    /// Maps the MSFT_PhysicalDisk BusType code to display text and a StorageKind. On SATA, media
    /// code 3 (HDD) gives Hdd, and any other media code, including a missing one, is treated as
    /// SSD.
    /// </summary>
    private static (StorageKind kind, string busText) ClassifyBus(int? busType, int? mediaType, string model)
    {
        string? busText = busType switch
        {
            0 => "Desconocido", 1 => "SCSI", 2 => "ATAPI", 3 => "ATA",
            4 => "IEEE 1394", 5 => "SSA", 6 => "Fibre Channel", 7 => "USB",
            8 => "RAID", 9 => "iSCSI", 10 => "SAS", 11 => "SATA", 12 => "SD",
            13 => "MMC", 14 => "Virtual", 15 => "Archivos", 16 => "Espacios de almacenamiento",
            17 => "NVMe", 18 => "SCM", 19 => "UFS", _ => null
        };

        var kind = busType switch
        {
            17 => StorageKind.Nvme,
            7 => StorageKind.Usb,
            12 or 13 => StorageKind.Sd,
            11 => mediaType == 4 ? StorageKind.SataSsd : mediaType == 3 ? StorageKind.Hdd : StorageKind.SataSsd,
            _ => StorageKind.Desconocido
        };

        // Only an unclassified bus falls back to the model name, and "NVMe" is checked before
        // "SSD". For example, "Samsung SSD 970 EVO" behind a RAID bus (8) becomes SataSsd.
        if (kind == StorageKind.Desconocido)
        {
            if (model.Contains("NVMe", StringComparison.OrdinalIgnoreCase))
                kind = StorageKind.Nvme;
            else if (model.Contains("SSD", StringComparison.OrdinalIgnoreCase))
                kind = StorageKind.SataSsd;
        }

        return (kind, busText!);
    }

    /// <summary>
    /// Text for the MSFT_PhysicalDisk MediaType codes. Unlisted codes give null.
    /// </summary>
    private static string? MediaTypeText(int? mediaType) => mediaType switch
    {
        0 => "No especificado",
        3 => "Disco duro (HDD)",
        4 => "Unidad de estado solido (SSD)",
        5 => "SCM",
        _ => null
    };

    /// <summary>
    /// Upper-cases the model and returns the brand of the first table entry that matches, so the
    /// table order decides ties. Prefixes longer than three characters may match anywhere in the
    /// model. Shorter ones must start it: "WDC WD10EZEX" matches WD, and "ST1000DM010" matches ST.
    /// </summary>
    internal static string? DetectDiskManufacturer(string model)
    {
        string m = model.ToUpperInvariant();
        var families = new[]
        {
            ("SAMSUNG", "Samsung"),
            ("WD", "Western Digital"),
            ("WDC", "Western Digital"),
            ("SEAGATE", "Seagate"),
            ("TOSHIBA", "Toshiba"),
            ("KINGSTON", "Kingston"),
            ("CRUCIAL", "Crucial"),
            ("MICRON", "Micron"),
            ("SK HYNIX", "SK hynix"),
            ("HFS", "SK hynix"),
            ("INTEL", "Intel"),
            ("SANDISK", "SanDisk"),
            ("LEXAR", "Lexar"),
            ("KIOXIA", "Kioxia"),
            ("ADATA", "ADATA"),
            ("PNY", "PNY"),
            ("LITEON", "Lite-On"),
            ("ST", "Seagate"),
        };
        // Las siglas cortas (WD, WDC, HFS, PNY, ST) solo cuentan al principio del modelo.
        foreach (var (prefix, brand) in families)
            if (prefix.Length > 3 ? m.Contains(prefix, StringComparison.Ordinal) : m.StartsWith(prefix, StringComparison.Ordinal)) return brand;
        // Null means no listed family matched.
        return null;
    }

    /// <summary>
    /// Same HealthStatus codes as used for SmartStatus in ReadAll.
    /// </summary>
    private static string? HealthStatusText(int? status) => status switch
    {
        0 => "Saludable",
        1 => "Atencion",
        2 => "No saludable",
        _ => null
    };

    /// <summary>
    /// Only the listed OperationalStatus codes get text. Others give null.
    /// </summary>
    private static string? OperationalStatusText(int? status) => status switch
    {
        2 => "OK",
        3 => "Degradado",
        6 => "Error",
        8 => "Inicio",
        9 => "Detenido",
        14 => "Sin contacto",
        _ => null
    };

    /// <summary>
    /// Collects every available reading into Reasons, then returns on the first rule that fires, in
    /// severity order. The rules are: NVMe critical warning, wear at least 90, fullest volume at
    /// least 90 %, temperature at least 70 °C, wear at least 80, then no temperature and no wear. A
    /// comparison with a null value is false, so a missing reading never triggers a rule.
    /// </summary>
    private static HealthInfo Analyze(StorageKind kind, int? temperature, int? wear, NvmeNative.NvmeSmartLog? smart,
        ManagementBaseObject? reliability, IReadOnlyList<VolumeInfo> volumes, List<string> unavailable)
    {
        var reasons = new List<string>();
        var suggestions = new List<string>();

        if (temperature is not null) reasons.Add($"Temperatura: {temperature} °C");
        if (wear is not null) reasons.Add($"Desgaste registrado: {wear} % (vida restante estimada {100 - wear} %)");

        if (smart?.AvailableSparePercent is int spare) reasons.Add($"Espacio reservado disponible: {spare} %");
        long? readErrors = reliability is not null ? Cim.Long(reliability, "ReadErrorsTotal") : null;
        long? writeErrors = reliability is not null ? Cim.Long(reliability, "WriteErrorsTotal") : null;
        // Zero or missing error totals add no reason. When only one total is present, the other is
        // shown as 0.
        if (readErrors is > 0 || writeErrors is > 0) reasons.Add($"Errores de E/S registrados: lectura {readErrors.GetValueOrDefault()}, escritura {writeErrors.GetValueOrDefault()}");
        if (smart?.MediaErrors is > 0) reasons.Add($"Errores de medio NVMe: {smart.MediaErrors}");

        // Any nonzero critical-warning byte is treated as a problem, regardless of which bits are
        // set.
        if (smart?.CriticalWarning is > 0)
        {
            suggestions.Add("Guardar copia de seguridad de los datos importantes y comprobar la unidad cuanto antes");
            return new HealthInfo
            {
                Level = StatusLevel.Problem,
                Title = "Riesgo",
                Explanation = "La unidad NVMe informa un aviso critico en sus datos SMART.",
                Reasons = reasons,
                Suggestions = suggestions
            };
        }

        if (wear >= 90)
        {
            suggestions.Add("Planificar la sustitucion de la unidad: el desgaste esta cerca del limite declarado");
            suggestions.Add("Mantener copias de seguridad actualizadas");
            return new HealthInfo
            {
                Level = StatusLevel.Problem,
                Title = "Riesgo",
                Explanation = "El desgaste del SSD esta muy avanzado.",
                Reasons = reasons,
                Suggestions = suggestions
            };
        }

        // Takes the highest used percentage among the volumes, or 0 when none has one. For
        // example, volumes at 45 % and 93 % give 93, which triggers the warning.
        var volumePercent = volumes.Where(v => v.UsedPercent is not null).Select(v => (double)v.UsedPercent!).DefaultIfEmpty(0).Max();
        if (volumePercent >= 90)
        {
            // Volumes without a percentage sort last, so the one picked here is the one that
            // produced the maximum.
            var worst = volumes.OrderByDescending(v => v.UsedPercent).First();
            reasons.Add($"Volumen {worst.DriveLetter ?? "?"}: {worst.UsedPercent?.ToString("0") ?? "0"} % ocupado");
            suggestions.Add("Liberar espacio: por encima del 90 % los SSD pierden rendimiento de escritura");
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "Un volumen del disco esta casi lleno, lo que reduce el rendimiento y el margen de trabajo.",
                Reasons = reasons,
                Suggestions = suggestions
            };
        }

        if (temperature >= 70)
        {
            suggestions.Add("Mejorar la ventilacion del equipo o revisar el disipador del SSD");
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "La temperatura del disco es alta y puede provocar reduccion de velocidad.",
                Reasons = reasons,
                Suggestions = suggestions
            };
        }

        if (wear >= 80)
        {
            suggestions.Add("Vigilar el desgaste en los proximos meses");
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "El desgaste del SSD es notable, aunque la unidad sigue siendo utilizable.",
                Reasons = reasons,
                Suggestions = suggestions
            };
        }

        // Reached only when no risk rule fired. Without both temperature and wear, the disk cannot
        // be rated, so the result is Unknown rather than Ok, even if error counts were read.
        if (temperature is null && wear is null)
        {
            return new HealthInfo
            {
                Level = StatusLevel.Unknown,
                Title = "Sin informacion",
                Explanation = "No se pudieron leer los datos de salud de esta unidad, por lo que no se puede valorar su estado.",
                Reasons = reasons,
                Suggestions = new[] { "Ejecutar LanroDor como administrador para intentar leer el estado SMART" }
            };
        }

        // Ok still carries the collected Reasons, so the readings stay visible alongside a normal
        // verdict.
        return new HealthInfo
        {
            Level = StatusLevel.Ok,
            Title = "Correcto",
            Explanation = "La unidad responde con valores normales de salud y temperatura.",
            Reasons = reasons,
            Suggestions = Array.Empty<string>()
        };
    }
}
