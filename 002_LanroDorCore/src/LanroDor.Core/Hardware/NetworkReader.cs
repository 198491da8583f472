/*
 * Builds a read-only inventory of the machine's network adapters and measures their traffic rates.
 * ReadAll runs netsh once and parses its text into Wi-Fi details keyed by adapter description. It
 * then passes each interface to BuildAdapter, which classifies it, collects IPv4 addresses,
 * gateways, DNS servers, counters and advanced fields, attaches a matching Wi-Fi record, and
 * derives notes and a health verdict. If reading one adapter fails, a minimal entry takes its
 * place and the list is not aborted. SampleTraffic works on its own: the caller keeps a dictionary
 * of counters between calls, and each call computes rates from it and then overwrites it with the
 * current readings.
 */
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using LanroDor.Core.Hardware.Native;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

/// <summary>Inventario de adaptadores de red en modo solo lectura.</summary>
public static class NetworkReader
{
    public static IReadOnlyList<NetworkAdapterInfo> ReadAll()
    {
        // Wi-Fi details are read once, before enumeration, so netsh runs only one time however
        // many adapters exist.
        var wifi = ReadWifiDetails();
        var result = new List<NetworkAdapterInfo>();
        NetworkInterface[] interfaces;
        try
        {
            interfaces = NetworkInterface.GetAllNetworkInterfaces();
        }
        catch
        {
            // If enumeration itself throws, the caller gets an empty list rather than an
            // exception.
            return result;
        }

        foreach (var nic in interfaces)
        {
            try
            {
                result.Add(BuildAdapter(nic, wifi));
            }
            catch (Exception ex)
            {
                // The fallback entry keeps name, description, kind and status, forces IsUp to
                // false and Health to Unknown, and puts the exception message in Notes; SafeId is
                // used because reading Id may throw too.
                result.Add(new NetworkAdapterInfo
                {
                    Id = SafeId(nic),
                    Name = nic.Name,
                    Description = nic.Description,
                    Kind = ClassifyKind(nic),
                    Status = nic.OperationalStatus.ToString(),
                    IsUp = false,
                    Notes = ["No se pudo leer la configuracion de este adaptador: " + ex.Message],
                    Health = HealthInfo.Unknown("No se pudo leer la configuracion de este adaptador.")
                });
            }
        }
        return result;
    }

    /// <summary>
    /// Returns the interface name instead when reading Id throws.
    /// </summary>
    private static string SafeId(NetworkInterface nic)
    {
        try { return nic.Id; } catch { return nic.Name; }
    }

    private static NetworkAdapterInfo BuildAdapter(NetworkInterface nic, Dictionary<string, WifiDetails> wifi)
    {
        var kind = ClassifyKind(nic);
        IPInterfaceProperties? props = null;
        // When the IP properties can't be read, props stays null, so the address lists stay empty
        // and the DNS suffix and DHCP fields are left out of Advanced.
        try { props = nic.GetIPProperties(); } catch { }

        var ipv4 = new List<string>();
        var gateways = new List<string>();
        var dns = new List<string>();
        if (props != null)
        {
            // All three lists keep only IPv4 (InterNetwork) entries; IPv6 addresses are dropped.
            foreach (var addr in props.UnicastAddresses)
            {
                if (addr.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    ipv4.Add(addr.Address.ToString());
            }
            foreach (var gw in props.GatewayAddresses)
            {
                if (gw.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    gateways.Add(gw.Address.ToString());
            }
            foreach (var d in props.DnsAddresses)
            {
                if (d.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    dns.Add(d.ToString());
            }
        }

        // Speed is in bits per second, and a non-positive value is treated as unknown. Later it is
        // divided by 8 for Fmt.BytesPerSecond, e.g. 1,000,000,000 bps becomes 125,000,000 bytes
        // per second.
        long? speed = nic.Speed > 0 ? nic.Speed : null;

        WifiDetails? wifiMatch = null;
        // Only adapters classified as Wifi look for a record. The interface description must
        // contain the netsh description, ignoring case, and the first such record in dictionary
        // order wins.
        if (kind == AdapterKind.Wifi)
        {
            foreach (var w in wifi.Values)
            {
                if (nic.Description.Contains(w.AdapterDescription, StringComparison.OrdinalIgnoreCase))
                {
                    wifiMatch = w;
                    break;
                }
            }
        }
        // The identifier and MAC address are flagged sensitive; the MAC appears here unformatted,
        // unlike MacAddress below.
        var advanced = new List<DataField>
        {
            DataField.Of("Identificador", nic.Id, "NetworkInterface", sensitive: true),
            DataField.Of("Tipo de interfaz", nic.NetworkInterfaceType.ToString(), "NetworkInterface"),
            DataField.Of("Direccion MAC", nic.GetPhysicalAddress().ToString(), "NetworkInterface", sensitive: true),
            DataField.Of("Estado operativo", nic.OperationalStatus.ToString(), "NetworkInterface"),
            DataField.Of("Soporta multicast", Fmt.Bool(nic.SupportsMulticast, "Si", "No"), "NetworkInterface"),
            DataField.Of("Soporta IPv6", Fmt.Bool(nic.Supports(NetworkInterfaceComponent.IPv6), "Si", "No"), "NetworkInterface"),
            DataField.Of("Soporta IPv4", Fmt.Bool(nic.Supports(NetworkInterfaceComponent.IPv4), "Si", "No"), "NetworkInterface")
        };

        if (props != null)
        {
            advanced.Add(DataField.Of("Sufijo DNS", props.DnsSuffix, "NetworkInterface"));
            // GetIPv4Properties is pattern-matched, so when it returns null the field gets a null
            // value instead of "Si"/"No".
            advanced.Add(DataField.Of("DHCP habilitado", props.GetIPv4Properties() is { } v4 ? Fmt.Bool(v4.IsDhcpEnabled, "Si", "No") : null, "NetworkInterface"));
            advanced.Add(DataField.Of("Servidor DHCP", props.DhcpServerAddresses.FirstOrDefault()?.ToString(), "NetworkInterface"));
        }

        // The maximum-speed text needs both a Wifi kind and a matched record that reported a radio
        // type.
        var maxSpeedText = (kind == AdapterKind.Wifi && wifiMatch?.RadioType != null)
            ? MaxWifiSpeedText(wifiMatch.RadioType) : null;

        // If statistics throw, all four counters stay null and their fields get null values. The
        // packet total adds unicast and non-unicast packets in both directions.
        long? bytesIn = null, bytesOut = null, packets = null, packetErrors = null;
        try
        {
            var stats = nic.GetIPStatistics();
            bytesIn = stats.BytesReceived;
            bytesOut = stats.BytesSent;
            packets = stats.UnicastPacketsReceived + stats.UnicastPacketsSent +
                      stats.NonUnicastPacketsReceived + stats.NonUnicastPacketsSent;
            packetErrors = stats.IncomingPacketsWithErrors + stats.OutgoingPacketsWithErrors;
        }
        catch { }

        advanced.Add(DataField.Of("Bytes recibidos (acumulado)", Fmt.Bytes(bytesIn, 2), "NetworkInterface"));
        advanced.Add(DataField.Of("Bytes enviados (acumulado)", Fmt.Bytes(bytesOut, 2), "NetworkInterface"));
        // The es-ES culture groups thousands with dots, e.g. 1234567 becomes "1.234.567".
        advanced.Add(DataField.Of("Paquetes (acumulado)", packets?.ToString("N0", CultureInfo.GetCultureInfo("es-ES")), "NetworkInterface"));
        advanced.Add(DataField.Of("Paquetes con error", packetErrors?.ToString(), "NetworkInterface"));

        return new NetworkAdapterInfo
        {
            Id = nic.Id,
            Name = nic.Name,
            Description = nic.Description,
            Kind = kind,
            Status = nic.OperationalStatus.ToString(),
            IsUp = nic.OperationalStatus == OperationalStatus.Up,
            MacAddress = FormatMac(nic.GetPhysicalAddress().ToString()),
            LinkSpeedBps = speed,
            LinkSpeedText = speed is { } s ? Fmt.BytesPerSecond(s / 8.0, 1) : null,
            DriverVersion = null,
            DriverProvider = null,
            MaximumSpeedText = maxSpeedText,
            IpAddresses = ipv4,
            Gateways = gateways,
            DnsServers = dns,
            DhcpEnabled = props?.GetIPv4Properties() is { } cfg ? Fmt.Bool(cfg.IsDhcpEnabled, "Si", "No") : null,
            WifiStandard = wifiMatch?.RadioType,
            WifiBand = wifiMatch?.Band,
            WifiChannel = wifiMatch?.Channel,
            WifiSignalPercent = wifiMatch?.SignalPercent,
            WifiRssiDbm = wifiMatch?.Rssi,
            WifiRxMbps = wifiMatch?.RxMbps,
            WifiTxMbps = wifiMatch?.TxMbps,
            WifiSsid = wifiMatch?.Ssid,
            WifiSecurity = wifiMatch?.Security,
            Advanced = advanced,
            Notes = BuildAdapterNotes(nic, kind == AdapterKind.Wifi, wifiMatch),
            Health = AnalyzeAdapter(nic, ipv4, gateways, dns, wifiMatch)
        };
    }

    /// <summary>
    /// Adds one note when the adapter is not Up, and one when it is Wi-Fi but no netsh record
    /// matched its description.
    /// </summary>
    private static IReadOnlyList<string> BuildAdapterNotes(NetworkInterface nic, bool isWifi, WifiDetails? wifi)
    {
        var notes = new List<string>();
        if (nic.OperationalStatus != OperationalStatus.Up)
            notes.Add("El adaptador no esta conectado en este momento");
        if (isWifi && wifi == null)
            notes.Add("Windows no informo del detalle de Wi-Fi (SSID, banda, canal) para este adaptador");
        return notes;
    }

    /// <summary>
    /// The checks run in a fixed order and the first one that hits ends the analysis. An adapter
    /// that is not Up gives Unknown with no suggestions. Wi-Fi signal below 40 % gives Warning. No
    /// IPv4 address on a non-loopback adapter gives Warning. Otherwise the result is Ok. For
    /// example, an Up adapter with 35 % signal returns Warning before the IPv4 check runs. A
    /// loopback adapter without IPv4 reaches Ok.
    /// </summary>
    private static HealthInfo AnalyzeAdapter(NetworkInterface nic, IReadOnlyList<string> ipv4, IReadOnlyList<string> gateways, IReadOnlyList<string> dns, WifiDetails? wifi)
    {
        var reasons = new List<string>();
        var suggestions = new List<string>();

        if (nic.OperationalStatus != OperationalStatus.Up)
        {
            return new HealthInfo
            {
                Level = StatusLevel.Unknown,
                Title = "Sin informacion",
                Explanation = "El adaptador no esta conectado, por lo que no hay datos de rendimiento que valorar.",
                Reasons = reasons,
                Suggestions = Array.Empty<string>()
            };
        }

        if (ipv4.Count > 0) reasons.Add("Direccion IPv4: " + string.Join(", ", ipv4));
        if (gateways.Count > 0) reasons.Add("Puerta de enlace: " + string.Join(", ", gateways));
        if (nic.Speed > 0) reasons.Add("Velocidad de enlace negociada: " + Fmt.BytesPerSecond(nic.Speed / 8.0, 1));

        if (wifi != null)
        {
            if (wifi.SignalPercent is { } signal) reasons.Add($"Senal Wi-Fi: {signal} %");
            if (wifi.Rssi is { } rssi) reasons.Add($"RSSI: {rssi} dBm");
            // Channel may be null while Band is set, and then nothing follows "canal" in the text.
            if (wifi.Band != null) reasons.Add($"Banda: {wifi.Band} · canal {wifi.Channel}");
            if (wifi.SignalPercent is { } sig && sig < 40)
            {
                suggestions.Add("Acercar el equipo al punto de acceso o usar la banda de 5 GHz si esta disponible");
                return new HealthInfo
                {
                    Level = StatusLevel.Warning,
                    Title = "Revisar",
                    Explanation = "La intensidad de la senal Wi-Fi es baja, lo que puede provocar perdidas de paquetes y lentitud.",
                    Reasons = reasons,
                    Suggestions = suggestions
                };
            }
        }

        // Reasons gathered so far are kept in this result, but the DNS check below is skipped.
        if (ipv4.Count == 0 && nic.NetworkInterfaceType != NetworkInterfaceType.Loopback)
        {
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "El adaptador esta activo pero no tiene direccion IPv4 asignada.",
                Reasons = reasons,
                Suggestions = ["Comprobar el cable o la conexion Wi-Fi y renovar la concesion DHCP"]
            };
        }

        // A missing DNS server doesn't lower the level; it only adds a reason and a suggestion to
        // the Ok result.
        if (dns.Count == 0)
        {
            reasons.Add("No hay servidores DNS configurados");
            suggestions.Add("Configurar un servidor DNS si la resolucion de nombres falla");
        }

        return new HealthInfo
        {
            Level = StatusLevel.Ok,
            Title = "Correcto",
            Explanation = "El adaptador esta conectado y tiene configuracion de red valida.",
            Reasons = reasons,
            Suggestions = suggestions
        };
    }

    /// <summary>
    /// The order of the tests decides the result. Loopback and tunnel types are settled first. Name
    /// and description are then joined and searched for keywords. A name containing both "Wireless"
    /// and "Virtual" counts as Wifi because that test comes first. Ethernet types are checked only
    /// after the virtual keywords, so an Ethernet-typed adapter named "Hyper-V" is Virtual.
    /// </summary>
    internal static AdapterKind ClassifyKind(NetworkInterface nic)
    {
        var name = nic.Name + " " + nic.Description;
        if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback)
            return AdapterKind.Loopback;
        if (nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
            return AdapterKind.Virtual;
        if (name.Contains("Wi-Fi", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("Wireless", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("WLAN", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("802.11", StringComparison.OrdinalIgnoreCase))
            return AdapterKind.Wifi;
        if (name.Contains("Bluetooth", StringComparison.OrdinalIgnoreCase))
            return AdapterKind.Bluetooth;
        if (name.Contains("Hyper-V", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("Virtual", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("VMware", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("VirtualBox", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("TAP-", StringComparison.OrdinalIgnoreCase) ||
            name.Contains("WSL", StringComparison.OrdinalIgnoreCase))
            return AdapterKind.Virtual;
        if (nic.NetworkInterfaceType is NetworkInterfaceType.Ethernet or NetworkInterfaceType.Ethernet3Megabit or NetworkInterfaceType.FastEthernetT or NetworkInterfaceType.FastEthernetFx or NetworkInterfaceType.GigabitEthernet)
            return AdapterKind.Ethernet;
        if (nic.NetworkInterfaceType == NetworkInterfaceType.Wman ||
            name.Contains("Mobile", StringComparison.OrdinalIgnoreCase))
            return AdapterKind.Movil;
        return AdapterKind.Desconocido;
    }

    /// <summary>
    /// Holds one parsed netsh block. AdapterDescription is both the dictionary key and the text
    /// matched against interface descriptions; the other fields stay null when netsh omitted them
    /// or ParseInt failed.
    /// </summary>
    private sealed record WifiDetails
    {
        public required string AdapterDescription { get; init; }
        public string? Ssid { get; init; }
        public string? Band { get; init; }
        public int? Channel { get; init; }
        public string? RadioType { get; init; }
        public int? SignalPercent { get; init; }
        public int? Rssi { get; init; }
        public int? RxMbps { get; init; }
        public int? TxMbps { get; init; }
        public string? Security { get; init; }
    }

    /// <summary>
    /// Enriquece la visibilidad del Wi-Fi consultando netsh wlan. Si no esta disponible
    /// o el adaptador no tiene Wi-Fi, no anade datos.
    /// </summary>
    private static Dictionary<string, WifiDetails> ReadWifiDetails()
    {
        // Keys compare ignoring case, so a later block with the same description replaces an
        // earlier one.
        var result = new Dictionary<string, WifiDetails>(StringComparer.OrdinalIgnoreCase);
        try
        {
            // netsh escribe en la pagina de codigos OEM de la consola (850 en Windows en espanol), no en UTF-8.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // Without the registered code-pages provider, Encoding.GetEncoding can't return OEM
            // code pages on .NET; the current OEM page is used to decode netsh's output.
            using var process = Process.Start(new ProcessStartInfo
            {
                FileName = "netsh",
                Arguments = "wlan show interfaces",
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                CreateNoWindow = true,
                StandardOutputEncoding = Encoding.GetEncoding((int)Win32.GetOEMCP())
            });
            // Process.Start can return null, and then no Wi-Fi data is added.
            if (process == null) return result;
            // ReadToEnd returns only once netsh closes its output. The wait after it is capped at
            // 4000 ms, and its result isn't checked.
            var output = process.StandardOutput.ReadToEnd();
            process.WaitForExit(4000);

            // Each description line starts a new adapter block, and the fields below accumulate
            // until the next description or the end of the output.
            string? currentDescription = null;
            string? ssid = null, band = null, radio = null, security = null;
            int? channel = null, signal = null, rssi = null, rx = null, tx = null;

            // Stores the current block, then clears the fields so values don't leak into the next
            // adapter. It does nothing until a description has been seen.
            void flush()
            {
                if (currentDescription == null) return;
                result[currentDescription] = new WifiDetails
                {
                    AdapterDescription = currentDescription,
                    Ssid = ssid,
                    Band = band,
                    Channel = channel,
                    RadioType = radio,
                    SignalPercent = signal,
                    Rssi = rssi,
                    RxMbps = rx,
                    TxMbps = tx,
                    Security = security
                };
                ssid = band = radio = security = null;
                channel = signal = rssi = rx = tx = null;
            }

            foreach (var raw in output.Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0) continue;
                // Splitting at the first colon keeps values that contain colons intact. Lines with
                // no colon, or one in first position, are skipped.
                var colon = line.IndexOf(':');
                if (colon <= 0) continue;
                var key = line[..colon].Trim().ToLowerInvariant();
                var value = line[(colon + 1)..].Trim();

                // Keys are lowercased and tested in order, and the first branch that matches wins.
                // Spanish keys are matched by stems such as "descripci", so accented and
                // unaccented forms both match. "bssid" matches none of the branches because ssid
                // needs an exact key.
                if (key.StartsWith("descripci") || key.StartsWith("description"))
                {
                    flush();
                    currentDescription = value;
                }
                else if (key == "ssid")
                    ssid = value;
                else if (key.Contains("banda") || key.Contains("band"))
                    band = value;
                else if (key.StartsWith("canal") || key.StartsWith("channel"))
                    channel = ParseInt(value);
                else if (key.Contains("tipo de radio") || key.Contains("radio type"))
                    radio = value;
                else if (key.Contains("señal") || key.Contains("senal") ||
                         key.Contains("signal"))
                {
                    // Signal is only overwritten when a number parses, e.g. "85%" gives 85.
                    if (ParseInt(value) is { } pct) signal = pct;
                }
                else if (key.Contains("rssi"))
                    rssi = ParseInt(value);
                else if (key.Contains("recepci") || key.Contains("receive rate"))
                    rx = ParseInt(value);
                else if (key.Contains("transmisi") || key.Contains("transmit rate"))
                    tx = ParseInt(value);
                else if (key.Contains("autenticaci") || key.Contains("authentication"))
                    security = value;
            }
            // The last block has no description after it, so it must be flushed here.
            flush();
        }
        catch
        {
            // netsh puede no estar disponible (p.ej. sin adaptador Wi-Fi): opcional.
        }
        return result;
    }

    /// <summary>
    /// Keeps only leading digits and minus signs: "866 Mbps" gives 866, "-56" gives -56, and a
    /// value starting with a letter gives "" and then null.
    /// </summary>
    private static int? ParseInt(string value)
    {
        var digits = new string(value.TakeWhile(c => char.IsDigit(c) || c == '-').ToArray());
        return int.TryParse(digits, out var n) ? n : null;
    }

    private static string FormatMac(string raw)
    {
        // Strings shorter than 12 characters come back unchanged. Otherwise the string is cut into
        // Length/2 pairs joined by hyphens, e.g. "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
        if (string.IsNullOrWhiteSpace(raw) || raw.Length < 12) return raw;
        return string.Join("-", Enumerable.Range(0, raw.Length / 2).Select(i => raw.Substring(i * 2, 2)));
    }

    /// <summary>
    /// Substrings are tested from the newest standard down, so "802.11ax" hits "ax" before "ac",
    /// and "802.11n" only reaches the "n" test. Anything that matches no test gives null.
    /// </summary>
    internal static string? MaxWifiSpeedText(string radioType)
    {
        if (string.IsNullOrWhiteSpace(radioType)) return null;
        var normalized = radioType.ToLowerInvariant();
        // Se comprueba 802.11be (Wi-Fi 7) antes que la familia "ax" por si el driver la distingue.
        if (normalized.Contains("be")) return "Wi-Fi 7 (802.11be) · hasta 46 Gbps teoricos";
        if (normalized.Contains("ax")) return "Wi-Fi 6 / 6E (802.11ax) · hasta 9,6 Gbps teoricos";
        if (normalized.Contains("ac")) return "Wi-Fi 5 (802.11ac) · hasta 6,9 Gbps teoricos";
        if (normalized.Contains("n")) return "Wi-Fi 4 (802.11n) · hasta 600 Mbps teoricos";
        if (normalized.Contains("g")) return "802.11g · hasta 54 Mbps";
        return null;
    }

    /// <summary>
    /// Uses the same test order as MaxWifiSpeedText but has no 802.11g case. An unrecognised radio
    /// type is returned as given instead of null.
    /// </summary>
    internal static string? NormalizeWifiStandard(string radioType)
    {
        if (string.IsNullOrWhiteSpace(radioType)) return null;
        var normalized = radioType.ToLowerInvariant();
        if (normalized.Contains("be")) return "Wi-Fi 7 (802.11be)";
        if (normalized.Contains("ax")) return "Wi-Fi 6 (802.11ax)";
        if (normalized.Contains("ac")) return "Wi-Fi 5 (802.11ac)";
        if (normalized.Contains("n")) return "Wi-Fi 4 (802.11n)";
        return radioType;
    }

    /// <summary>Calcula bytes por segundo de cada adaptador a partir de dos lecturas.</summary>
    public static Dictionary<string, (double BytesInPerSec, double BytesOutPerSec)> SampleTraffic(
        Dictionary<string, (long Received, long Sent, DateTime Time)> previous)
    {
        // Only interfaces that are Up are sampled. A rate needs a previous reading and more than
        // 0.2 s since it; a counter that went down is clamped to 0. For example, 1,000,000 bytes
        // received 2 s ago and 3,000,000 now gives 1,000,000 bytes per second. The first call
        // returns nothing but seeds previous.
        var result = new Dictionary<string, (double, double)>();
        var now = DateTime.UtcNow;
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up) continue;
                IPInterfaceStatistics stats;
                try { stats = nic.GetIPStatistics(); } catch { continue; }

                if (previous.TryGetValue(nic.Id, out var prev))
                {
                    var seconds = (now - prev.Time).TotalSeconds;
                    if (seconds > 0.2)
                    {
                        var inPerSec = Math.Max(0, stats.BytesReceived - prev.Received) / seconds;
                        var outPerSec = Math.Max(0, stats.BytesSent - prev.Sent) / seconds;
                        result[nic.Id] = (inPerSec, outPerSec);
                    }
                }
                // The baseline is refreshed even when no rate was produced. Entries for interfaces
                // that are down or skipped keep their old values.
                previous[nic.Id] = (stats.BytesReceived, stats.BytesSent, now);
            }
        }
        catch { }
        // If enumeration throws, the rates gathered before the failure are still returned.
        return result;
    }
}
