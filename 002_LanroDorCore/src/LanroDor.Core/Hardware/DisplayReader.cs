/*
 * Builds one DisplayInfo for each monitor attached to the desktop by walking display adapters and
 * their monitors through EnumDisplayDevices. For each monitor it merges the current mode, the list
 * of enumerated modes, the EDID read from the registry, WMI monitor data and the
 * Win32_VideoController list. ReadAll queries the video controllers once and hands that list to
 * BuildMonitor for every monitor, while the WMI monitor classes are queried again in each lookup
 * helper. Identity fields take the first value found in the EDID, then WMI, then the device path.
 * BuildMonitor ends by running Analyze on the resolved resolution and refresh figures and
 * attaching the result as Health.
 */
using LanroDor.Core.Hardware.Native;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

/// <summary>
/// Obtiene identificacion del monitor, resolucion, frecuencia y capacidades.
///
/// La identificacion y las capacidades se intentan en este orden: EDID completo del monitor
/// leido del registro de Windows, informacion WMI del monitor (WmiMonitorID) y, por ultimo,
/// el identificador del dispositivo. Un dato que no este disponible se deja como pendiente
/// de verificar, nunca se inventa.
/// </summary>
public static class DisplayReader
{
    /// <summary>
    /// Returns monitors in enumeration order, adapter by adapter. The result's Count at each Add
    /// becomes that monitor's Index, so indices run 0, 1, 2 with no gaps even when skipped monitors
    /// sit between them.
    /// </summary>
    public static IReadOnlyList<DisplayInfo> ReadAll()
    {
        List<DisplayInfo> result = new();
        IReadOnlyList<System.Management.ManagementBaseObject> gpus = Cim.Query(
            "SELECT * FROM Win32_VideoController");

        // The adapter loop has no upper bound and ends at the first index for which
        // EnumDisplayDevices returns false.
        for (uint adapterIndex = 0; ; adapterIndex++)
        {
            Win32.DISPLAY_DEVICE adapter = Win32.DISPLAY_DEVICE.Create();
            if (!Win32.EnumDisplayDevices(null, adapterIndex, ref adapter, 0))
            {
                break;
            }

            for (uint monitorIndex = 0; ; monitorIndex++)
            {
                // Passing the adapter's DeviceName instead of null enumerates the monitors
                // attached to that adapter. The inner loop likewise stops at the first false.
                Win32.DISPLAY_DEVICE monitor = Win32.DISPLAY_DEVICE.Create();
                // EDD_GET_DEVICE_INTERFACE_NAME (1): DeviceID es la ruta \\?\DISPLAY#GSM5B09#5&3697e6f&0&UID512#{guid}.
                if (!Win32.EnumDisplayDevices(adapter.DeviceName, monitorIndex, ref monitor, 1))
                {
                    break;
                }

                // Solo monitores conectados al escritorio.
                if ((monitor.StateFlags & 1u) == 0)
                {
                    continue;
                }

                // Monitors that fail the flag test above are skipped without consuming an index.
                result.Add(BuildMonitor(adapter, monitor, result.Count, gpus));
            }
        }

        return result;
    }

    /// <summary>
    /// The adapter supplies the GDI device name used for mode queries and the primary flag. The
    /// monitor supplies the interface path used to find the EDID, the WMI record and the connection
    /// type. index and the shared gpus list come from ReadAll.
    /// </summary>
    private static DisplayInfo BuildMonitor(
        Win32.DISPLAY_DEVICE adapter,
        Win32.DISPLAY_DEVICE monitor,
        int index,
        IReadOnlyList<System.Management.ManagementBaseObject> gpus)
    {
        // The primary flag is read from the adapter's StateFlags, not the monitor's, so it is the
        // same for every monitor enumerated under one adapter.
        bool isPrimary = (adapter.StateFlags & 4u) != 0;

        Win32.DEVMODE current = Win32.DEVMODE.Create();
        // Mode index -1 asks for the mode currently in use (ENUM_CURRENT_SETTINGS). When the call
        // fails, hasCurrent gates every later read of current so its unset fields are not reported
        // as real values.
        bool hasCurrent = Win32.EnumDisplaySettingsEx(adapter.DeviceName, -1, ref current, 0);

        (IReadOnlyList<DisplayModeInfo> modes, int? maxRefresh, int? nativeW, int? nativeH) = EnumerateModes(adapter.DeviceName);

        // El registro (Enum) y WMI usan el identificador de instancia DISPLAY\GSM5B09\5&3697e6f&0&UID512.
        string instanceId = monitor.DeviceID.Split('#') is { Length: > 2 } segments
            ? $@"{segments[0].Replace(@"\\?\", string.Empty)}\{segments[1]}\{segments[2]}"
            : monitor.DeviceID;

        // instanceId comes from the '#'-separated interface path. For a path of the form
        // \\?\A#B#C#{guid}, the prefix is stripped and the first three segments are joined with
        // backslashes, giving A\B\C. A path with fewer than three segments is used unchanged. The
        // EDID lookup, the vendor-code fallback and the connection type all use this form, while
        // FindWmiMonitor gets the raw path.
        byte[]? edid = ReadEdidFromRegistry(instanceId, monitor.DeviceKey);
        // parsed being null is what later adds the missing-EDID note and lets Analyze return
        // Unknown.
        EdidParser.EdidResult? parsed = EdidParser.Parse(edid);

        // Informacion WMI del mismo monitor como respaldo cuando el EDID no se pudo leer.
        System.Management.ManagementBaseObject? wmi = FindWmiMonitor(monitor.DeviceID);

        // The manufacturer code takes the first non-null source: the parsed EDID, then the WMI
        // byte-array property, then the first three characters of the instance id's second
        // segment.
        string? manufacturerCode = parsed?.ManufacturerCode
            ?? (wmi != null ? Cim.ByteArrayToString(wmi, "ManufacturerName") : null)
            ?? ExtractVendorCode(instanceId);

        // Falls back to the literal text when neither the EDID name nor the code lookup gives a
        // value, so manufacturerName is not null past this line even though it is declared
        // nullable.
        string? manufacturerName = parsed?.ManufacturerName ?? ManufacturerNames.Resolve(manufacturerCode) ?? "No disponible";

        string? modelName = parsed?.MonitorName
            ?? (wmi != null ? Cim.ByteArrayToString(wmi, "UserFriendlyName") : null);

        int? year = parsed?.YearOfManufacture ?? (wmi != null ? Cim.Int(wmi, "YearOfManufacture") : null);
        int? week = parsed?.WeekOfManufacture ?? (wmi != null ? Cim.Int(wmi, "WeekOfManufacture") : null);

        string? productCode = parsed?.ProductCode
            ?? (wmi != null ? Cim.ByteArrayToString(wmi, "ProductCodeID") : null);

        string? serial = parsed?.SerialText
            ?? (wmi != null ? Cim.ByteArrayToString(wmi, "SerialNumberID") : null);

        // A frequency of 0 or 1 is treated as unknown, matching the filter in EnumerateModes.
        // Width and height fall back to 0 rather than null. Analyze leaves a width of 0 out of its
        // reasons, but 0 still differs from any known native width.
        int? currentHz = hasCurrent && current.dmDisplayFrequency > 1 ? (int)current.dmDisplayFrequency : null;
        int currentWidth = hasCurrent ? (int)current.dmPelsWidth : 0;
        int currentHeight = hasCurrent ? (int)current.dmPelsHeight : 0;
        int? bits = hasCurrent && current.dmBitsPerPel > 0 ? (int)current.dmBitsPerPel : null;

        // The EDID's active pixel counts take precedence over the largest-area mode from
        // EnumerateModes. For example, with modes 1920x1080 and 2560x1440 and no EDID, native
        // becomes 2560x1440.
        int? nativeWidth = parsed?.HorizontalActivePixels ?? nativeW;
        int? nativeHeight = parsed?.VerticalActivePixels ?? nativeH;

        // Frecuencia maxima real: la mayor soportada para la resolucion nativa,
        // y si no existe, la mayor soportada en cualquier resolucion.
        int maxForNative = modes
            .Where(m => !nativeWidth.HasValue || (m.Width == nativeWidth && m.Height == nativeHeight))
            .Select(m => m.RefreshHz)
            .DefaultIfEmpty(0)
            .Max();
        // The filter above keeps every mode when nativeWidth is null. When no mode matches the
        // native size, Max over DefaultIfEmpty gives 0 and the overall highest rate is used
        // instead. Example: native 2560x1440 with modes at 60 and 144 Hz, plus 1920x1080 at 240
        // Hz, gives 144, while the overall highest is 240.
        if (maxForNative == 0)
        {
            maxForNative = maxRefresh ?? 0;
        }

        // True when the manufacturer code starts with a listed code, or when either device id
        // contains UID512.
        bool isInternal = IsInternalPanel(manufacturerCode, adapter.DeviceID, monitor.DeviceID);

        // HDR and VRR are only ever Yes or Unknown here. A missing EDID flag is not taken as proof
        // of absence, so No is not produced.
        FeatureState hdr = parsed?.HasHdrStaticMetadata == true
            ? FeatureState.Yes("HDR", "El EDID declara metadatos HDR estaticos (HDR10)")
            : FeatureState.Unknown("HDR", "El EDID no declara metadatos HDR o no se pudo leer");

        FeatureState vrr = parsed?.HasFreeSyncRange == true
            ? FeatureState.Yes("VRR", "El EDID declara un rango variable (FreeSync/Adaptive-Sync)")
            : FeatureState.Unknown("VRR", "No se pudo comprobar desde el EDID");

        // Matches the adapter's DeviceString against the Name of each Win32_VideoController entry.
        string? gpu = FindGpuForMonitor(gpus, adapter.DeviceString);

        List<string> notes = new();
        if (parsed == null)
        {
            notes.Add("No se pudo leer el EDID del monitor: los datos de identificacion pueden ser limitados");
        }

        // Entries pass null when their source lacks the value. When parsed is null, the ?. chain
        // makes ExtensionCount.ToString() null as well. The device path, the registry key and the
        // serial are flagged sensitive.
        List<DataField> advanced = new()
        {
            DataField.Of("Nombre del adaptador", adapter.DeviceName, "EnumDisplayDevices"),
            DataField.Of("Tarjeta de video", adapter.DeviceString, "EnumDisplayDevices"),
            DataField.Of("Identificador del monitor", monitor.DeviceID, "EnumDisplayDevices", sensitive: true),
            DataField.Of("Clave del monitor en el registro", monitor.DeviceKey, "EnumDisplayDevices", sensitive: true),
            DataField.Of("Version de EDID", parsed?.EdidVersion, "EDID"),
            DataField.Of("Bloques de extension EDID", parsed?.ExtensionCount.ToString(), "EDID"),
            DataField.Of("CTA-861", parsed == null ? null : Fmt.Bool(parsed.HasCta861), "EDID"),
            DataField.Of("Tamano fisico", parsed is { WidthMm: not null, HeightMm: not null }
                ? $"{parsed.WidthMm} x {parsed.HeightMm} mm" : null, "EDID"),
            DataField.Of("Diagonal", parsed?.DiagonalInches is { } d ? $"{d:0.#} pulgadas" : null, "Calculado del EDID"),
            DataField.Of("Reloj de pixel maximo", parsed?.MaxPixelClockMhz is { } mp ? $"{mp} MHz" : null, "EDID"),
            DataField.Of("Rango vertical declarado", parsed is { MinVerticalHz: not null, MaxVerticalHz: not null }
                ? $"{parsed.MinVerticalHz}-{parsed.MaxVerticalHz} Hz" : null, "EDID"),
            DataField.Of("Rango horizontal declarado", parsed is { MinHorizontalKhz: not null, MaxHorizontalKhz: not null }
                ? $"{parsed.MinHorizontalKhz}-{parsed.MaxHorizontalKhz} kHz" : null, "EDID"),
            DataField.Of("Modos soportados (recuento)", modes.Count.ToString(), "EnumDisplaySettingsEx"),
            DataField.Of("Codigo de producto", productCode, "EDID"),
            DataField.Of("Numero de serie del monitor", serial, "EDID", sensitive: true),
            DataField.Of("Ano de fabricacion", year?.ToString(), "EDID"),
            DataField.Of("Semana de fabricacion", week?.ToString(), "EDID"),
            DataField.Of("Orientacion", OrientationText(hasCurrent ? current.dmDisplayOrientation : 0), "DEVMODE"),
            DataField.Of("Posicion en el escritorio", hasCurrent ? $"{current.dmPositionX}, {current.dmPositionY}" : null, "DEVMODE"),
        };

        // MaxRefreshHz receives the overall highest enumerated rate, while maxForNative only feeds
        // Analyze. BitsPerPixel and ColorDepthBits both carry the current mode's bit depth.
        DisplayInfo display = new()
        {
            Index = index,
            DeviceName = adapter.DeviceName,
            AdapterName = adapter.DeviceString,
            MonitorDevicePath = monitor.DeviceID,
            ManufacturerCode = manufacturerCode,
            ManufacturerName = manufacturerName,
            ModelName = modelName,
            ProductCode = productCode,
            SerialNumber = serial,
            YearOfManufacture = year,
            WeekOfManufacture = week,
            DiagonalInches = parsed?.DiagonalInches,
            PhysicalSizeMm = parsed is { WidthMm: not null, HeightMm: not null } ? $"{parsed.WidthMm} x {parsed.HeightMm} mm" : null,
            ConnectionType = ReadConnectionType(instanceId),
            IsPrimary = isPrimary,
            IsInternal = isInternal,
            CurrentWidth = currentWidth,
            CurrentHeight = currentHeight,
            CurrentRefreshHz = currentHz,
            NativeWidth = nativeWidth,
            NativeHeight = nativeHeight,
            MaxRefreshHz = maxRefresh,
            BitsPerPixel = bits,
            ColorDepthBits = bits,
            Orientation = OrientationText(hasCurrent ? current.dmDisplayOrientation : 0),
            Hdr = hdr,
            Vrr = vrr,
            AssociatedGpu = gpu,
            AssociatedGpuSource = gpu == null ? null : "Correspondencia por adaptador de pantalla",
            EdidRaw = edid,
            EdidVersion = parsed?.EdidVersion,
            EdidSource = edid == null ? null : @"Registro: HKLM\SYSTEM\CurrentControlSet\Enum\DISPLAY\...\Device Parameters\EDID",
            SupportedModes = modes,
            Advanced = advanced,
            Notes = notes,
        };

        // Health is attached with a with-expression after construction. Analyze gets maxRefresh
        // for its listed reasons and maxForNative for the refresh comparison.
        return display with { Health = Analyze(currentWidth, currentHeight, nativeWidth, nativeHeight, currentHz, maxRefresh, maxForNative, parsed != null) };
    }

    // Registry

    /// <summary>
    /// Lee el EDID completo desde el registro de Windows:
    ///   HKLM\SYSTEM\CurrentControlSet\Enum\&lt;dispositivo&gt;\Device Parameters\EDID
    /// Ejemplo:
    ///   HKLM\SYSTEM\CurrentControlSet\Enum\DISPLAY\GSM6306\5&3697e6f&0&UID512\Device Parameters\EDID
    ///
    /// Se prueban las claves candidatas en orden y se devuelve el primer EDID de al menos un bloque.
    /// </summary>
    private static byte[]? ReadEdidFromRegistry(string? monitorDeviceId, string? monitorDeviceKey)
    {
        foreach (string candidate in BuildEdidKeyCandidates(monitorDeviceId, monitorDeviceKey))
        {
            byte[]? bytes = RegistryReader.Bytes("HKLM", candidate + @"\Device Parameters", "EDID");
            // 128 bytes is the size of one base EDID block. Longer values include extension blocks
            // and are returned whole.
            if (bytes != null && bytes.Length >= 128)
            {
                return bytes;
            }
        }

        return null;
    }

    /// <summary>
    /// Produces up to three registry paths relative to HKLM, in priority order. A blank device id
    /// leaves only the DeviceKey candidate, and the list is empty when both inputs are blank.
    /// </summary>
    private static IEnumerable<string> BuildEdidKeyCandidates(string? monitorDeviceId, string? monitorDeviceKey)
    {
        List<string> keys = new();

        // Primera opcion: identificador del monitor con el sufijo de instancia de WmiMonitorID.
        string? instanceSuffix = GetMonitorInstanceSuffix(monitorDeviceId);
        if (!string.IsNullOrWhiteSpace(monitorDeviceId) && instanceSuffix != null)
        {
            // Example: id DISPLAY\X\Y with suffix _0 yields
            // SYSTEM\CurrentControlSet\Enum\DISPLAY\X\Y_0.
            keys.Add($@"SYSTEM\CurrentControlSet\Enum\{monitorDeviceId}{instanceSuffix}");
        }

        if (!string.IsNullOrWhiteSpace(monitorDeviceId))
        {
            keys.Add($@"SYSTEM\CurrentControlSet\Enum\{monitorDeviceId}");
        }

        // Ultima opcion: el DeviceKey devuelto por EnumDisplayDevices, sin el prefijo \Registry\Machine.
        if (!string.IsNullOrWhiteSpace(monitorDeviceKey))
        {
            // Both spellings are removed case-insensitively, so a key given with or without the
            // leading backslash becomes a path relative to HKLM.
            string withoutPrefix = monitorDeviceKey
                .Replace(@"\Registry\Machine\", string.Empty, StringComparison.OrdinalIgnoreCase)
                .Replace(@"Registry\Machine\", string.Empty, StringComparison.OrdinalIgnoreCase);
            keys.Add(withoutPrefix);
        }

        return keys;
    }

    /// <summary>
    /// Obtiene el sufijo de instancia de este monitor en WmiMonitorID, cuyo InstanceName
    /// empieza por su identificador (por ejemplo "..._0" -> "_0").
    /// </summary>
    private static string? GetMonitorInstanceSuffix(string? monitorDeviceId)
    {
        // Takes the first WmiMonitorID instance whose InstanceName starts with the device id,
        // compared case-insensitively. With a null id, no instance matches.
        string? instanceName = Cim.Query("root\\wmi", "SELECT * FROM WmiMonitorID", out _)
            .Select(monitorId => Cim.String(monitorId, "InstanceName"))
            .FirstOrDefault(name => monitorDeviceId != null && name?.StartsWith(monitorDeviceId, StringComparison.OrdinalIgnoreCase) == true);
        if (string.IsNullOrWhiteSpace(instanceName))
        {
            return null;
        }

        int lastUnderscore = instanceName.LastIndexOf('_');
        // Only a single trailing digit is accepted. For NAME_0 the underscore sits at Length - 2
        // and the suffix is _0, while NAME_12 or a name without an underscore returns null.
        if (lastUnderscore > 0 && lastUnderscore == instanceName.Length - 2 && char.IsDigit(instanceName[^1]))
        {
            // El InstanceName termina en _0, _1 ...
            return instanceName[lastUnderscore..];
        }

        return null;
    }

    /// <summary>
    /// Example: DISPLAY\ABC1234\Y splits on backslash into a second segment ABC1234, giving the
    /// code ABC. A second segment shorter than three characters yields null.
    /// </summary>
    private static string? ExtractVendorCode(string? monitorDeviceId)
    {
        if (string.IsNullOrWhiteSpace(monitorDeviceId))
        {
            return null;
        }

        string[] parts = monitorDeviceId.Split('\\');
        if (parts.Length >= 2 && parts[1].Length >= 3)
        {
            return parts[1][..3].ToUpperInvariant();
        }

        return null;
    }

    /// <summary>
    /// Tries mode indices from 0 until EnumDisplaySettingsEx fails or 512 indices have been tried.
    /// It skips modes with a zero dimension or a frequency of 0 or 1 and drops repeats. Alongside
    /// the list, it tracks the highest rate and the size with the largest pixel area.
    /// </summary>
    private static (IReadOnlyList<DisplayModeInfo> Modes, int? HighestRefresh, int? NativeWidth, int? NativeHeight) EnumerateModes(string deviceName)
    {
        List<DisplayModeInfo> list = new();
        HashSet<string> seen = new(StringComparer.Ordinal);
        int? highest = null;
        int? nativeWidth = null;
        int? nativeHeight = null;
        long largestArea = 0;

        for (int i = 0; i < 512; i++)
        {
            Win32.DEVMODE mode = Win32.DEVMODE.Create();
            if (!Win32.EnumDisplaySettingsEx(deviceName, i, ref mode, 0))
            {
                break;
            }

            if (mode.dmPelsWidth == 0 || mode.dmPelsHeight == 0 || mode.dmDisplayFrequency <= 1)
            {
                continue;
            }

            int width = (int)mode.dmPelsWidth;
            int height = (int)mode.dmPelsHeight;
            int hz = (int)mode.dmDisplayFrequency;
            int bits = (int)mode.dmBitsPerPel;

            // Bit depth is part of the key, so 1920x1080 at 60 Hz appears once for 32 bits and
            // again for 16 bits.
            string key = $"{width}x{height}@{hz}x{bits}";
            if (!seen.Add(key))
            {
                continue;
            }

            list.Add(new DisplayModeInfo { Width = width, Height = height, RefreshHz = hz, BitsPerPixel = bits });

            if (highest == null || hz > highest)
            {
                highest = hz;
            }

            // Area is computed in long so the product cannot overflow int. The strict comparison
            // keeps the first size seen when two sizes have equal area, such as 1920x1080 and
            // 1080x1920.
            long area = (long)width * height;
            if (area > largestArea)
            {
                largestArea = area;
                nativeWidth = width;
                nativeHeight = height;
            }
        }

        return (list, highest, nativeWidth, nativeHeight);
    }

    /// <summary>
    /// Returns the first WmiMonitorID instance whose InstanceName contains either the model segment
    /// or the instance segment of the '#'-separated path. Each instance is tested for both before
    /// the next one is checked. A path without '#' gives no segments and returns null.
    /// </summary>
    private static System.Management.ManagementBaseObject? FindWmiMonitor(string? deviceId)
    {
        if (string.IsNullOrWhiteSpace(deviceId))
        {
            return null;
        }

        // Se compara por los segmentos separados por '#' (fabricante/producto e instancia).
        string[] parts = deviceId.Split('#');
        string? modelSegment = parts.Length > 1 ? parts[1] : null;
        string? instanceSegment = parts.Length > 2 ? parts[2] : null;

        foreach (System.Management.ManagementBaseObject monitor in Cim.Query("root\\wmi", "SELECT * FROM WmiMonitorID", out _))
        {
            string? instanceName = Cim.String(monitor, "InstanceName");
            if (instanceName == null)
            {
                continue;
            }

            if (modelSegment != null && instanceName.Contains(modelSegment, StringComparison.OrdinalIgnoreCase))
            {
                return monitor;
            }

            if (instanceSegment != null && instanceName.Contains(instanceSegment, StringComparison.OrdinalIgnoreCase))
            {
                return monitor;
            }
        }

        return null;
    }

    /// <summary>
    /// Strips a \\?\ prefix from the id before the substring test. BuildMonitor passes the instance
    /// id, which has already lost that prefix, so the id is used as is. Returns null when no
    /// instance contains the id.
    /// </summary>
    private static string? ReadConnectionType(string? deviceId)
    {
        foreach (System.Management.ManagementBaseObject connection in Cim.Query("root\\wmi", "SELECT * FROM WmiMonitorConnectionParams", out _))
        {
            string? instance = Cim.String(connection, "InstanceName");
            if (instance != null && deviceId != null
                && instance.Contains(deviceId.Replace("\\\\?\\", string.Empty), StringComparison.OrdinalIgnoreCase))
            {
                int? value = Cim.Int(connection, "VideoOutputTechnology");
                return VideoOutputTechnologyText(value);
            }
        }

        return null;
    }

    /// <summary>
    /// Unlisted values, including 7, and null map to null. int.MinValue is the signed reading of
    /// the high bit 0x80000000.
    /// </summary>
    internal static string? VideoOutputTechnologyText(int? value) => value switch
    {
        -1 => "Otro",
        0 => "VGA (HD15)",
        1 => "S-Video",
        2 => "Video compuesto",
        3 => "Componente",
        4 => "DVI",
        5 => "HDMI",
        6 => "LVDS",
        8 => "D-Jpn",
        9 => "SDI",
        10 => "DisplayPort externo",
        11 => "DisplayPort integrado (eDP)",
        12 => "UDI externo",
        13 => "UDI integrado",
        14 => "SDTV dongle",
        15 => "Miracast",
        16 => "Indirect wired",
        -2147483648 => "DisplayPort integrado (eDP)",
        _ => null,
    };

    /// <summary>
    /// The code match uses StartsWith and the id test uses Contains, both case-insensitive. A null
    /// code skips straight to the id test.
    /// </summary>
    private static bool IsInternalPanel(string? manufacturerCode, string? adapterDeviceId, string? monitorDeviceId)
    {
        // Paneles habituales de portatil.
        string[] panelVendors = { "BOE", "AUO", "LGD", "SDC", "CMN", "INL", "CSO", "SHP", "NVT" };
        if (manufacturerCode != null && panelVendors.Any(v => manufacturerCode.StartsWith(v, StringComparison.OrdinalIgnoreCase)))
        {
            return true;
        }

        // "UID512" suele indicar la salida integrada del portatil.
        return monitorDeviceId?.Contains("UID512", StringComparison.OrdinalIgnoreCase) == true
            || adapterDeviceId?.Contains("UID512", StringComparison.OrdinalIgnoreCase) == true;
    }

    /// <summary>
    /// Tries, in order, a name that contains or is contained in the adapter string, then the first
    /// controller with a positive CurrentHorizontalResolution, then the only controller if there is
    /// exactly one; otherwise it returns null. A blank adapter string goes directly to the
    /// single-controller case.
    /// </summary>
    private static string? FindGpuForMonitor(IReadOnlyList<System.Management.ManagementBaseObject> gpus, string? adapterName)
    {
        if (string.IsNullOrWhiteSpace(adapterName))
        {
            return gpus.Count == 1 ? Cim.String(gpus[0], "Name") : null;
        }

        foreach (System.Management.ManagementBaseObject gpu in gpus)
        {
            string? gpuName = Cim.String(gpu, "Name");
            if (gpuName != null && (adapterName.Contains(gpuName, StringComparison.OrdinalIgnoreCase)
                || gpuName.Contains(adapterName, StringComparison.OrdinalIgnoreCase)))
            {
                return gpuName;
            }
        }

        // Sin coincidencia directa: la primera GPU con una resolucion activa.
        foreach (System.Management.ManagementBaseObject gpu in gpus)
        {
            long? width = Cim.Long(gpu, "CurrentHorizontalResolution");
            if (width.HasValue && width > 0)
            {
                return Cim.String(gpu, "Name");
            }
        }

        return gpus.Count == 1 ? Cim.String(gpus[0], "Name") : null;
    }

    /// <summary>
    /// DEVMODE orientation values 0 to 3 map to quarter turns and any other value gives null.
    /// BuildMonitor passes 0 when no current mode was read, so that case reads as landscape.
    /// </summary>
    private static string? OrientationText(uint orientation) => orientation switch
    {
        0 => "Horizontal (0°)",
        1 => "Vertical (90°)",
        2 => "Horizontal invertida (180°)",
        3 => "Vertical invertida (270°)",
        _ => null,
    };

    // Analysis

    private static HealthInfo Analyze(int currentWidth, int currentHeight, int? nativeWidth, int? nativeHeight,
        int? currentHz, int? maxRefresh, int? maxRefreshForNative, bool edidAvailable)
    {
        // Checks are ranked: a non-native resolution beats a low refresh rate, which beats a
        // missing EDID, and at most one warning is returned. reasons lists every known figure
        // whatever the outcome.
        List<string> reasons = new();
        List<string> suggestions = new();

        if (currentWidth > 0)
        {
            reasons.Add($"Resolucion actual: {currentWidth} x {currentHeight}");
        }

        if (nativeWidth != null && nativeHeight != null)
        {
            reasons.Add($"Resolucion nativa: {nativeWidth} x {nativeHeight}");
        }

        if (currentHz != null)
        {
            reasons.Add($"Frecuencia actual: {currentHz} Hz");
        }

        if (maxRefresh != null)
        {
            reasons.Add($"Frecuencia maxima soportada: {maxRefresh} Hz");
        }

        // Example: a native 2560x1440 panel shown at 1920x1080 is notNative.
        bool notNative = nativeWidth != null && nativeHeight != null
            && (currentWidth != nativeWidth || currentHeight != nativeHeight);

        // A gap of 5 Hz or more is flagged. A 144 Hz maximum with 120 Hz current is flagged, while
        // 60 Hz with 59 Hz current is not.
        bool lowerRefresh = currentHz != null && maxRefreshForNative != null
            && maxRefreshForNative - currentHz >= 5;

        if (notNative)
        {
            suggestions.Add("Ajustar la resolucion en Configuracion de pantalla a la resolucion nativa del panel");
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "La pantalla esta mostrando una resolucion distinta de su resolucion nativa, lo que reduce la nitidez.",
                Reasons = reasons,
                Suggestions = suggestions,
            };
        }

        if (lowerRefresh)
        {
            suggestions.Add("Cambiar la frecuencia de actualizacion en Configuracion de pantalla > Configuracion de pantalla avanzada");
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = $"El monitor soporta {maxRefreshForNative} Hz pero esta configurado a {currentHz} Hz, por lo que se pierde fluidez.",
                Reasons = reasons,
                Suggestions = suggestions,
            };
        }

        // Reached only when resolution and refresh pass. An unreadable EDID then gives Unknown
        // instead of Ok.
        if (!edidAvailable)
        {
            return new HealthInfo
            {
                Level = StatusLevel.Unknown,
                Title = "Sin informacion",
                Explanation = "No se pudo leer el EDID del monitor, por lo que la identificacion es limitada.",
                Reasons = reasons,
                Suggestions = Array.Empty<string>(),
            };
        }

        // Ok also results when the native size or the current rate is unknown, since the checks
        // above then evaluate to false.
        return new HealthInfo
        {
            Level = StatusLevel.Ok,
            Title = "Correcto",
            Explanation = "La pantalla esta configurada en su resolucion nativa y a su frecuencia maxima.",
            Reasons = reasons,
            Suggestions = Array.Empty<string>(),
        };
    }
}
