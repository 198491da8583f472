using LanroDor.Core.Hardware.Native;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

/// <summary>
/// GPUs físicas del equipo. Combina Win32_VideoController con NVML (solo GPU NVIDIA) y
/// la clave de registro HwSchMode, que es la configuración de programación acelerada por
/// hardware en GPU que usa Windows.
/// </summary>
public static class GpuReader
{
    public static IReadOnlyList<GpuInfo> ReadAll()
    {
        // One GpuInfo is produced per WMI controller, virtual adapters included. Index follows WMI
        // order starting at 0.
        var wmi = Cim.Query("SELECT * FROM Win32_VideoController");
        // NVML devices are read once and shared by every controller in the loop.
        var nvmlDevices = NvmlGpu.GetDevices();

        var result = new List<GpuInfo>();
        var index = 0;

        foreach (var controlador in wmi)
        {
            var pnp = Cim.String(controlador, "PNPDeviceID");
            var (vendorIdHex, deviceIdHex, subsystemIdHex) = ParsePnpId(pnp);
            var vendor = DetectVendor(
                Cim.String(controlador, "Name"),
                Cim.String(controlador, "VideoProcessor"),
                vendorIdHex);

            // El orden de índice NVML y WMI no tiene por qué coincidir, pero es lo más
            // fiable disponible sin P/Invoke extra: en equipos con una sola GPU NVIDIA
            // -el caso habitual- ambos coinciden de todos modos.
            var nvml = vendor == GpuVendor.Nvidia ? MatchNvml(nvmlDevices, deviceIdHex) : null;

            // VRAM con dos fuentes y procedencia explícita. Win32_VideoController.AdapterRAM
            // es un valor de 32 bits sin signo: en GPU con más de 4 GB, Windows informa un
            // tamaño menor que el real, y en ese caso se muestra con una advertencia.
            var reportedVram = Cim.Long(controlador, "AdapterRAM");
            long? dedicated = null;
            string? vramSource = null;

            // NVML takes priority over AdapterRAM. TotalMb is converted from MiB to bytes, so 8192
            // → 8,589,934,592.
            if (nvml?.GetMemoryInfo() is { } memInfo)
            {
                dedicated = (long)Math.Round(memInfo.TotalMb * 1024.0 * 1024.0);
                vramSource = "NVML (nvmlDeviceGetMemoryInfo)";
            }
            else if (reportedVram is > 0 and < uint.MaxValue)
            {
                // Only values strictly between 0 and uint.MaxValue are used. Null, 0 and the
                // saturated 4,294,967,295 leave dedicated and vramSource null.
                dedicated = reportedVram;
                vramSource = "Win32_VideoController.AdapterRAM";
                // 1L << 30 is 1,073,741,824 bytes (1 GiB). Below that the value is still used, but
                // its source carries a warning.
                if (reportedVram < 1L << 30)
                {
                    // Un valor bajo puede ser el resto de un desbordamiento de 32 bits
                    // (p. ej. NVIDIA RTX).
                    vramSource += " (valor limitado a 32 bits; puede ser incorrecto en GPU con mas de 4 GB)";
                }
            }

            var features = new List<FeatureState>();
            var encoders = new List<FeatureState>();
            var notes = new List<string>();

            // This runs for every vendor. With nvml null it only adds the four Unknown encoders
            // and leaves every out value null.
            ReadNvidiaFeatures(nvml, features, encoders, notes, out var memoryType, out var busWidth,
                out var busWidthSource, out var bandwidth, out var architecture);

            // This is the NVIDIA-without-NVML case. It is added after any notes from
            // ReadNvidiaFeatures.
            if (nvml is null && vendor == GpuVendor.Nvidia)
            {
                notes.Add("El controlador NVIDIA no expone NVML en este equipo: los sensores y funciones avanzadas no estan disponibles");
            }

            // No queda más remedio que preguntar al registro: no hay WMI ni NVML que
            // reporte la planificación de la GPU por hardware. 1 = desactivada, 2 =
            // activada, ausente o inaccesible = no disponible.
            var hwSchMode = RegistryReader.Int("HKLM",
                @"SYSTEM\CurrentControlSet\Control\GraphicsDrivers", "HwSchMode");
            // Any value other than 1 or 2, including null from a missing or unreadable key,
            // becomes Unknown.
            var hags = hwSchMode switch
            {
                2 => FeatureState.Yes("HAGS", "Planificacion de GPU acelerada por hardware activada"),
                1 => FeatureState.No("HAGS", "Planificacion de GPU acelerada por hardware desactivada"),
                _ => FeatureState.Unknown("HAGS", "No se pudo comprobar"),
            };
            features.Add(hags);
            // ReBAR is always reported as Unknown, and ReBarCapable is likewise left null.
            features.Add(FeatureState.Unknown("Resizable BAR",
                "NVML no confirma si Resizable BAR esta activo; se comprueba en el panel del controlador"));
            var driverDate = Cim.Date(controlador, "DriverDate");
            // Days are truncated toward zero and measured against local time.
            var driverAge = driverDate is not null
                ? (int)(DateTime.Now - driverDate.Value).TotalDays
                : (int?)null;
            // This passes dedicated, not reportedVram, so a null there is treated as integrated
            // unless the name says otherwise.
            var kind = DetectKind(
                Cim.String(controlador, "Name"),
                Cim.String(controlador, "VideoProcessor"),
                vramBytes: dedicated);
            var health = Analyze(vendor, nvml, driverAge, notes);

            // The PNP identifier is the only field flagged sensitive.
            var advanced = new List<DataField>
            {
                DataField.Of("Identificador PNP", pnp, "Win32_VideoController", sensitive: true),
                DataField.Of("ID de fabricante", vendorIdHex is null ? null : "0x" + vendorIdHex, "Win32_VideoController"),
                DataField.Of("ID de dispositivo", deviceIdHex is null ? null : "0x" + deviceIdHex, "Win32_VideoController"),
                DataField.Of("ID de subsistema", subsystemIdHex is null ? null : "0x" + subsystemIdHex, "Win32_VideoController"),
                DataField.Of("Procesador de video", Cim.String(controlador, "VideoProcessor"), "Win32_VideoController"),
                DataField.Of("Proveedor del controlador", Cim.String(controlador, "AdapterCompatibility"), "Win32_VideoController"),
                DataField.Of("Version del controlador (WMI)", Cim.String(controlador, "DriverVersion"), "Win32_VideoController"),
                DataField.Of("Fecha del controlador", Fmt.Date(driverDate), "Win32_VideoController"),
                DataField.Of("Antiguedad del controlador", driverAge is null ? null : $"{driverAge} dias", "Calculado"),
                DataField.Of("Resolucion actual",
                    Cim.Long(controlador, "CurrentHorizontalResolution") is { } h && Cim.Long(controlador, "CurrentVerticalResolution") is { } v
                        ? $"{h} x {v}"
                        : null,
                    "Win32_VideoController"),
                DataField.Of("Bits por pixel actual", Cim.Long(controlador, "CurrentBitsPerPixel")?.ToString(), "Win32_VideoController"),
                DataField.Of("Modo de video", Cim.String(controlador, "VideoModeDescription"), "Win32_VideoController"),
                DataField.Of("Estado", Cim.String(controlador, "Status"), "Win32_VideoController"),
                DataField.Of("BIOS de la GPU", nvml?.GetVbiosVersion(), "NVML"),
                DataField.Of("Ancho de bus", busWidth is null ? null : $"{busWidth} bits", busWidthSource),
                DataField.Of("Tipo de memoria", memoryType, "NVML"),
                DataField.Of("Tipo de memoria (DAC)", Cim.String(controlador, "AdapterDACType"), "Win32_VideoController"),
            };

            result.Add(new GpuInfo
            {
                Index = index++,
                Name = Cim.String(controlador, "Name") ?? "No disponible",
                Vendor = vendor,
                Kind = kind,
                VendorName = Cim.String(controlador, "AdapterCompatibility"),
                DeviceId = deviceIdHex,
                SubsystemId = subsystemIdHex,
                PnpDeviceId = pnp,
                Location = Cim.String(controlador, "LocationInformation") ?? ExtractPciLocation(pnp),

                VramBytesReported = reportedVram,
                VramBytesDedicated = dedicated,
                VramSource = vramSource,
                MemoryType = memoryType,
                MemoryBusWidthBits = busWidth,
                MemoryBusWidthSource = busWidthSource,
                MemoryBandwidthGbs = bandwidth,

                DriverVersion = Cim.String(controlador, "DriverVersion"),
                DriverVersionDisplay = FormatDriverVersion(
                    vendor,
                    Cim.String(controlador, "DriverVersion"),
                    NvmlGpu.DriverVersion),
                DriverDate = driverDate,
                DriverAgeDays = driverAge,
                DriverProvider = Cim.String(controlador, "AdapterCompatibility"),

                PcieLinkGen = null,
                PcieLinkWidth = null,
                PcieSource = null,

                BiosVersion = nvml?.GetVbiosVersion(),
                Arch = architecture,
                ReBarCapable = null,

                Features = features,
                Encoders = encoders,
                Notes = notes,
                Advanced = advanced,
                Health = health,
            });
        }

        return result;
    }

    private static void ReadNvidiaFeatures(
        NvmlGpu? nvml,
        List<FeatureState> features,
        List<FeatureState> encoders,
        List<string> notes,
        out string? memoryType,
        out int? busWidth,
        out string? busWidthSource,
        out double? bandwidth,
        out string? architecture)
    {
        // The out values must be assigned before the early return, and they stay null for
        // non-NVIDIA GPUs.
        memoryType = null;
        busWidth = null;
        busWidthSource = null;
        bandwidth = null;
        architecture = null;

        // Without NVML the same four encoder entries are added, in the same order as the NVML
        // path, so the list shape does not depend on NVML.
        if (nvml is null)
        {
            encoders.Add(FeatureState.Unknown("NVENC", null));
            encoders.Add(FeatureState.Unknown("AV1 (codificacion)", null));
            encoders.Add(FeatureState.Unknown("HEVC (H.265)", null));
            encoders.Add(FeatureState.Unknown("H.264", null));
            return;
        }

        // NVENC: el recuento de sesiones simultáneas indica si el bloque de codificación está presente.
        var encoderCount = nvml.GetAttribute(109);
        // Null means the driver did not report the attribute, which becomes Unknown. Zero is read
        // as an explicit NotSupported.
        if (encoderCount is not null)
        {
            encoders.Add(encoderCount > 0
                ? FeatureState.Yes("NVENC", "Codificador de video por hardware disponible")
                : FeatureState.NotSupported("NVENC", "Este modelo no incluye codificador NVENC"));
        }
        else
        {
            encoders.Add(FeatureState.Unknown("NVENC", null));
        }

        // Arquitectura por número de generación NVML cuando el driver lo expone; en
        // otro caso, se deduce del nombre del modelo.
        var gen = nvml.GetAttribute(96);
        // Any unlisted generation, including null, falls back to name inference. That result
        // carries the "(deducido del nombre del modelo)" suffix, which StartsWith still matches
        // for AV1.
        architecture = gen switch
        {
            1 => "Kepler",
            2 => "Maxwell",
            3 => "Pascal",
            4 => "Volta",
            5 => "Turing",
            6 => "Ampere",
            7 => "Ada Lovelace",
            8 => "Hopper",
            9 => "Blackwell",
            _ => InferArchitectureFromName(nvml.Name),
        };

        // Ancho de bus y tipo de memoria: atributos explícitos de NVML cuando el driver
        // los expone (NVML_DEVICE_ATTR_MEMORY_BUS_WIDTH, NVML_DEVICE_ATTR_MEMORY_TYPE_ENUM);
        // si no, nulo.
        var bus = nvml.GetAttribute(97);
        // A bus width of null or 0 leaves both the width and its source null. Bandwidth then stays
        // null as well.
        if (bus is > 0)
        {
            busWidth = bus;
            busWidthSource = "NVML (NVML_DEVICE_ATTR_MEMORY_BUS_WIDTH)";
        }

        var memType = nvml.GetAttribute(98);
        // Codes outside 1–7, including null, give no memory type.
        memoryType = memType switch
        {
            // 1=HBM2, 2=GDDR5, 3=GDDR6, 4=GDDR6X, 5=HBM3, 6=GDDR7, 7=LPDDR5.
            1 => "HBM2",
            2 => "GDDR5",
            3 => "GDDR6",
            4 => "GDDR6X",
            5 => "HBM3",
            6 => "GDDR7",
            7 => "LPDDR5",
            _ => null,
        };

        // This only runs when both bus width and memory clock are positive, and it is rounded to
        // whole GB/s. For example, 10501 MHz × 2 × 384 bits / 8 / 1000 = 1008.096, shown as 1008.
        if (busWidth is > 0 && nvml.GetClockMemoryMhz() is { } memClock and > 0)
        {
            // Frecuencia efectiva DDR: 2x reloj de memoria; se multiplica por el ancho
            // de bus en bytes y se pasa a GB/s.
            bandwidth = Math.Round(memClock * 2.0 * busWidth.Value / 8.0 / 1000.0, 0);
        }

        // AV1: las generaciones Ada Lovelace y Blackwell lo soportan; el resto no.
        encoders.Add(FeatureState.Unknown("AV1 (codificacion)", architecture switch
        {
            { } arch when arch.StartsWith("Ada Lovelace") || arch.StartsWith("Blackwell")
                => "El modelo soporta AV1; la confirmacion depende del controlador",
            null => "No se pudo comprobar",
            _ => "Este modelo no incluye codificacion AV1",
        }));
        // HEVC and H.264 stay Unknown even when NVENC is present.
        encoders.Add(FeatureState.Unknown("HEVC (H.265)", "Soportado por NVENC cuando el modelo lo incluye"));
        encoders.Add(FeatureState.Unknown("H.264", "Soportado por NVENC cuando el modelo lo incluye"));
        // This note is added only on the NVML path.
        notes.Add("El detalle de codecs soportados no se expone por APIs de Windows; se confirma mejor con la herramienta del fabricante");
    }

    private static NvmlGpu? MatchNvml(IReadOnlyList<NvmlGpu> devices, string? deviceId)
    {
        // An empty list gives null. Otherwise the first device is always returned.
        if (devices.Count == 0) return null;
        // NVML no expone el ID de dispositivo PCI del PNP directamente; se toma el primer
        // dispositivo. Si solo hay una GPU NVIDIA, coinciden siempre.
        return devices[0];
    }

    /// <summary>
    /// Deduce la arquitectura NVIDIA a partir del nombre del modelo. El orden es
    /// intencionado: las generaciones más recientes antes que las más antiguas (p. ej.
    /// «RTX 40» de Ada Lovelace antes que «GTX 4»). Nombres sin coincidencia dan null:
    /// no se supone una arquitectura inexistente.
    ///
    /// Al añadir generaciones nuevas, mantén el orden de más reciente a más antiguo de los
    /// prefijos que sean estrictamente prefijos de la serie de otra generación.
    /// </summary>
    internal static string? InferArchitectureFromName(string? gpuName)
    {
        if (string.IsNullOrWhiteSpace(gpuName)) return null;
        // Upper-casing lets "ADA" and "T4" match regardless of how the model name is cased.
        var n = gpuName.ToUpperInvariant();

        if (n.Contains("RTX 50") || n.Contains("B100") || n.Contains("B200") || n.Contains("GB20"))
            return "Blackwell (deducido del nombre del modelo)";
        // The "ADA" test sits above Ampere and Turing. A name like "RTX 2000 Ada Generation" also
        // contains "RTX 20" and would otherwise resolve to Turing.
        if (n.Contains("RTX 40") || n.Contains("RTX 4090") || n.Contains("L40") || n.Contains("ADA"))
            return "Ada Lovelace (deducido del nombre del modelo)";
        if (n.Contains("RTX 30") || n.Contains("RTX A"))
            return "Ampere (deducido del nombre del modelo)";
        if (n.Contains("RTX 20") || n.Contains("GTX 16") || n.Contains("QUADRO RTX") || n.Contains("T4"))
            return "Turing (deducido del nombre del modelo)";
        if (n.Contains("GTX 10") || n.Contains("GTX 1050") || n.Contains("GTX 1060") || n.Contains("GTX 1070")
            || n.Contains("GTX 1080") || n.Contains("P100") || n.Contains("P40"))
            return "Pascal (deducido del nombre del modelo)";
        // This must stay above Kepler, because "GTX 750" also contains "GTX 7".
        if (n.Contains("GTX 9") || n.Contains("GTX 750") || n.Contains("GTX 950") || n.Contains("GTX 960")
            || n.Contains("GTX 970") || n.Contains("GTX 980") || n.Contains("M40"))
            return "Maxwell (deducido del nombre del modelo)";
        if (n.Contains("GTX 7") || n.Contains("GTX 6") || n.Contains("K80") || n.Contains("K40"))
            return "Kepler (deducido del nombre del modelo)";

        // An unrecognised name yields null, and the AV1 entry then reads "No se pudo comprobar".
        return null;
    }

    internal static GpuVendor DetectVendor(string? name, string? videoProcessor, string? vendorId)
    {
        // vendorId is compared case-sensitively against upper-case hex. A lower-case ID falls back
        // to name matching, and NVIDIA is tested first.
        var combinado = (name ?? "") + " " + (videoProcessor ?? "");
        if (vendorId == "10DE" || combinado.Contains("NVIDIA", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("GeForce", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Quadro", StringComparison.OrdinalIgnoreCase))
        {
            return GpuVendor.Nvidia;
        }

        // "ATI " keeps its trailing space, so "ATI" only matches when followed by a space.
        if (vendorId is "1002" or "1022" || combinado.Contains("Radeon", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("AMD", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("ATI ", StringComparison.OrdinalIgnoreCase))
        {
            return GpuVendor.Amd;
        }

        if (vendorId == "8086" || combinado.Contains("Intel", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Arc ", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("UHD Graphics", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Iris", StringComparison.OrdinalIgnoreCase))
        {
            return GpuVendor.Intel;
        }

        if (combinado.Contains("Qualcomm", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Adreno", StringComparison.OrdinalIgnoreCase))
        {
            return GpuVendor.Qualcomm;
        }

        if (combinado.Contains("Microsoft Basic Display", StringComparison.OrdinalIgnoreCase))
        {
            return GpuVendor.Microsoft;
        }

        return GpuVendor.Desconocida;
    }

    private static GpuKind DetectKind(string? name, string? videoProcessor, long? vramBytes)
    {
        var combinado = (name ?? "") + " " + (videoProcessor ?? "");
        // Virtual adapters are checked first, so a virtual device is never classed as dedicated by
        // name.
        if (combinado.Contains("Basic Display", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Remote", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
        {
            return GpuKind.Virtual;
        }

        if (combinado.Contains("GeForce", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("RTX", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("GTX", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Radeon RX", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Quadro", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Arc A", StringComparison.OrdinalIgnoreCase)
            || combinado.Contains("Arc B", StringComparison.OrdinalIgnoreCase))
        {
            return GpuKind.Dedicada;
        }

        // 2L << 30 is 2,147,483,648 bytes (2 GiB). A null VRAM fails this pattern but still ends
        // up as Integrada below.
        if (combinado.Contains("Graphics", StringComparison.OrdinalIgnoreCase) && vramBytes is < 2L << 30)
        {
            // Los gráficos integrados reportan poca, o ninguna, VRAM dedicada; lo prudente es no afirmar "dedicada" sin pruebas.
            return GpuKind.Integrada;
        }

        // Names with no marker are decided by VRAM alone, and an unknown VRAM counts as
        // integrated.
        return vramBytes is null or < (2L << 30) ? GpuKind.Integrada : GpuKind.Dedicada;
    }

    /// <summary>
    /// Extrae "bus/dispositivo/función" de un PNPDeviceId PCIe (p. ej.
    /// "PCI\VEN_10DE&DEV_2684&SUBSYS_...&REV_FF\3&25667eb2&0&10"). La parte final es la
    /// dirección del bus/dispositivo/función tal como la expone el firmware, y es lo más
    /// cerca que se está de la ubicación física del adaptador dentro del PC sin llegar a
    /// estimarla.
    /// </summary>
    internal static string? ExtractPciLocation(string? pnpDeviceId)
    {
        if (string.IsNullOrWhiteSpace(pnpDeviceId)) return null;
        var partes = pnpDeviceId.Split('\\');
        // A PNP ID with fewer than three '\' segments gives null. Otherwise the third segment is
        // returned, e.g. "3&25667eb2&0&10".
        return partes.Length >= 3 ? "Bus/dispositivo/funcion: " + partes[2] : null;
    }

    /// <summary>Extrae (ID de fabricante, ID de dispositivo, ID de subsistema) de un PNPDeviceId PCIe, sin distinguir mayúsculas/minúsculas; null si falta alguno.</summary>
    internal static (string? VendorId, string? DeviceId, string? SubsystemId) ParsePnpId(string? pnpDeviceId)
    {
        if (string.IsNullOrWhiteSpace(pnpDeviceId)) return (null, null, null);

        string? vendor = null, device = null, subsys = null;
        // Splitting on both '&' and '\' turns VEN_, DEV_ and SUBSYS_ into standalone tokens. For
        // example, "PCI\VEN_10DE&DEV_2684&..." gives "10DE" and "2684". Each ID missing its token
        // stays null independently.
        foreach (var parte in pnpDeviceId.Split('&', '\\'))
        {
            if (parte.StartsWith("VEN_", StringComparison.OrdinalIgnoreCase)) vendor = parte[4..];
            else if (parte.StartsWith("DEV_", StringComparison.OrdinalIgnoreCase)) device = parte[4..];
            else if (parte.StartsWith("SUBSYS_", StringComparison.OrdinalIgnoreCase)) subsys = parte[7..];
        }
        return (vendor, device, subsys);
    }

    /// <summary>
    /// Da formato a la versión del controlador. En NVIDIA con NVML disponible se usa la
    /// versión de NVML. Sin NVML, una versión NVIDIA de Windows de cuatro partes se muestra
    /// junto a la versión comercial reconstruida a partir del último dígito de la tercera
    /// parte y la cuarta parte (p. ej. 32.0.15.6663 -> 566.63); otros fabricantes, tal cual.
    /// </summary>
    internal static string? FormatDriverVersion(GpuVendor vendor, string? wmiVersion, string? nvmlVersion)
    {
        // The NVML version wins only for NVIDIA.
        if (vendor == GpuVendor.Nvidia && !string.IsNullOrWhiteSpace(nvmlVersion))
        {
            return nvmlVersion + " (NVIDIA)";
        }

        if (!string.IsNullOrWhiteSpace(wmiVersion) && wmiVersion.Contains('.'))
        {
            var partes = wmiVersion.Split('.');
            // Reconstruction needs exactly four parts, with the third and fourth parsing as
            // integers.
            if (vendor == GpuVendor.Nvidia && partes.Length == 4 && int.TryParse(partes[2], out var tercera) && int.TryParse(partes[3], out var build))
            {
                // For example, 32.0.15.6663 gives digit 5 plus "6663", so "56663" becomes
                // "566.63". A short build is padded first: 123 becomes "0123", giving "501.23".
                var ultimoDigito = tercera % 10;
                var digitosComerciales = ultimoDigito + build.ToString().PadLeft(4, '0');
                var reconstruido = digitosComerciales[..3] + "." + digitosComerciales[3..];
                return wmiVersion + " (Windows) · " + reconstruido + " (comercial)";
            }
            return wmiVersion;
        }

        // Null, blank or undotted versions are returned unchanged.
        return wmiVersion;
    }

    private static HealthInfo Analyze(GpuVendor vendor, NvmlGpu? nvml, int? driverAgeDays, List<string> notes)
    {
        var motivos = new List<string>();
        var sugerencias = new List<string>();

        if (driverAgeDays is not null)
        {
            motivos.Add($"El controlador tiene {driverAgeDays} dias");
        }

        if (nvml is not null)
        {
            if (nvml.GetTemperatureCelsius() is { } tempC)
            {
                motivos.Add($"Temperatura actual: {tempC:0} °C");
            }

            if (nvml.GetPowerWatts() is { } power)
            {
                motivos.Add($"Consumo actual: {power:0.0} W");
            }

            var throttle = nvml.GetThrottleReasons();
            // Thermal throttling returns Warning immediately, ahead of the driver-age check, so no
            // driver suggestion is added then.
            if (throttle.HasFlag(NvmlThrottleReasons.HwThermalSlowdown) ||
                throttle.HasFlag(NvmlThrottleReasons.SwThermalSlowdown))
            {
                sugerencias.Add("Revisar la refrigeracion del equipo: el controlador informa reduccion por temperatura");
                return new HealthInfo
                {
                    Level = StatusLevel.Warning,
                    Title = "Revisar",
                    Explanation = "La GPU esta reduciendo su frecuencia por temperatura en este momento.",
                    Reasons = motivos,
                    Suggestions = sugerencias,
                };
            }
        }

        // Strictly more than 365 days, and only reached when there is no thermal warning.
        if (driverAgeDays is > 365)
        {
            sugerencias.Add("Comprobar si hay un controlador mas reciente en la web de NVIDIA o AMD");
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "El controlador de la GPU tiene mas de un año, lo que puede afectar al rendimiento en juegos recientes.",
                Reasons = motivos,
                Suggestions = sugerencias,
            };
        }

        // An unknown vendor only reaches here when no warning applied. Its collected reasons are
        // discarded.
        if (vendor == GpuVendor.Desconocida)
        {
            return HealthInfo.Unknown("No se pudo identificar el fabricante de la GPU.");
        }

        return new HealthInfo
        {
            Level = StatusLevel.Ok,
            Title = "Correcto",
            Explanation = "La GPU responde correctamente y el controlador esta actualizado.",
            Reasons = motivos,
            Suggestions = [],
        };
    }
}
