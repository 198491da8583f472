using System.Management;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

/// <summary>
/// One USB device as reported by <c>Win32_PnPEntity</c>, with the controllers parsed out.
/// </summary>
public sealed record UsbDeviceInfo
{
    /// <summary>Friendly name.</summary>
    public required string Name { get; init; }

    /// <summary>Manufacturer, where WMI supplies one; null otherwise.</summary>
    public string? Manufacturer { get; init; }

    /// <summary>The raw PnP device id, e.g. <c>USB\VID_046D&amp;PID_C52B\...</c>.</summary>
    public string? PnpDeviceId { get; init; }

    /// <summary>Vendor id pulled out of the PnP id (<c>VID</c>).</summary>
    public string? VendorId { get; init; }

    /// <summary>Product id pulled out of the PnP id (<c>PID</c>).</summary>
    public string? ProductId { get; init; }

    /// <summary>Revision, when the PnP id carries one (<c>REV_</c>).</summary>
    public string? Revision { get; init; }

    /// <summary>Device class, e.g. HID or USB Mass Storage.</summary>
    public required string DeviceClass { get; init; }

    /// <summary>Windows status string, e.g. OK / Error.</summary>
    public string? Status { get; init; }

    /// <summary>True for the host controllers and root hubs.</summary>
    public bool IsControllerOrHub { get; init; }

    /// <summary>Bound driver service name, when known.</summary>
    public string? DriverService { get; init; }

    /// <summary>Bound driver version, where it could be read.</summary>
    public string? DriverVersion { get; init; }

    /// <summary>Declared speed or role for root hubs and host controllers; null otherwise.</summary>
    public string? DeclaredSpeed { get; init; }

    /// <summary>Plain-language note when the declared speed cannot be verified from user-mode.</summary>
    public string? SpeedNote { get; init; }

    /// <summary>True only when something concrete suggests the device negotiated a lower speed.</summary>
    public bool PossibleSpeedMismatch { get; init; }

    /// <summary>Technical details of the device.</summary>
    public IReadOnlyList<DataField> Advanced { get; init; } = Array.Empty<DataField>();

    /// <summary>Health assessment for this device.</summary>
    public HealthInfo Health { get; init; } = HealthInfo.Unknown("No hay informacion suficiente para valorarlo.");
}

/// <summary>
/// Enumerates the system's USB devices through <c>Win32_PnPEntity</c>.
/// </summary>
/// <remarks>
/// Negotiated link speed is deliberately NOT reported as verified here: it is not exposed to user-mode
/// queries, so at most the device is said to advertise a SuperSpeed-capable interface. The reasoning is
/// reproduced in <see cref="UsbDeviceInfo.SpeedNote"/>.
/// </remarks>
public static class UsbReader
{
    /// <summary>All USB devices currently enumerated, controllers included for diagnostic completeness.</summary>
    public static IReadOnlyList<UsbDeviceInfo> ReadAll()
    {
        var devices = new List<UsbDeviceInfo>();

        // Null DeviceIDs are filtered out so the set holds only real ids. The set ignores case,
        // like the other PnP id checks.
        var controllerIds = Cim.Query("SELECT * FROM Win32_USBController")
            .Select(c => Cim.String(c, "DeviceID"))
            .Where(id => id is not null)
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Los controladores de host cuelgan del bus PCI (PCI\VEN_...): se toman por su clase USB.
        var entities = Cim.Query(
            "SELECT Name, Manufacturer, PNPDeviceID, Status, Service, Description, DeviceID, PNPClass " +
            "FROM Win32_PnPEntity WHERE PNPDeviceID LIKE 'USB%' OR PNPDeviceID LIKE 'USBSTOR%' OR PNPClass = 'USB'");

        foreach (var entity in entities)
        {
            var pnpId = Cim.String(entity, "PNPDeviceID");
            // Every flag, id and class below is derived from the PnP id, so an entity without one
            // cannot be described and is skipped.
            if (string.IsNullOrWhiteSpace(pnpId))
            {
                continue;
            }

            bool isRootHub = pnpId.StartsWith(@"USB\ROOT_HUB", StringComparison.OrdinalIgnoreCase);
            // Win32_USBController.DeviceID carries the same PnP id string, so set membership marks
            // a host controller whatever its bus prefix.
            bool isController = controllerIds.Contains(pnpId);
            // An &MI_ token marks one interface of a composite device, which WMI lists as its own
            // entity.
            bool hasInterface = pnpId.Contains("&MI_", StringComparison.OrdinalIgnoreCase);
            string? service = Cim.String(entity, "Service");

            var ids = ParseUsbIds(pnpId);
            string deviceClass = DescribeDeviceClass(Cim.String(entity, "PNPClass"), service, Cim.String(entity, "Name"));
            string? status = Cim.String(entity, "Status");

            // Capability hints only: they say what the device advertises, not the speed it negotiated.
            bool looksSuperSpeed = pnpId.Contains("SS", StringComparison.OrdinalIgnoreCase)
                                   || service?.Contains("USBHUB3", StringComparison.OrdinalIgnoreCase) == true
                                   || service?.Contains("USBXHCI", StringComparison.OrdinalIgnoreCase) == true;

            // Any root hub whose id lacks ROOT_HUB30 is labelled USB 2.0. Controllers get a role,
            // not a speed, and plain devices get null.
            string? declaredSpeed = isRootHub
                ? (pnpId.Contains("ROOT_HUB30", StringComparison.OrdinalIgnoreCase)
                    ? "USB 3.0 (concentrador raiz)"
                    : "USB 2.0 (concentrador raiz)")
                : isController ? "Controlador de host" : null;

            var advanced = new List<DataField>
            {
                DataField.Of("Identificador PNP", pnpId, "Win32_PnPEntity"),
                DataField.Of("ID de fabricante (VID)", ids.VendorId, "Identificador PNP"),
                DataField.Of("ID de producto (PID)", ids.ProductId, "Identificador PNP"),
                DataField.Of("Revision", ids.Revision, "Identificador PNP"),
                DataField.Of("Clase de dispositivo", Cim.String(entity, "PNPClass"), "Win32_PnPEntity"),
                DataField.Of("Servicio del controlador", service, "Win32_PnPEntity"),
                DataField.Of("Descripcion", Cim.String(entity, "Description"), "Win32_PnPEntity"),
                DataField.Of("Interfaz compuesta", Fmt.Bool(hasInterface, "Si", "No"), "Identificador PNP"),
            };

            var health = Analyze(entity, isRootHub, isController, looksSuperSpeed);

            devices.Add(new UsbDeviceInfo
            {
                Name = Cim.String(entity, "Name") ?? Cim.String(entity, "Description") ?? "Dispositivo USB",
                Manufacturer = CleanManufacturer(Cim.String(entity, "Manufacturer")),
                PnpDeviceId = pnpId,
                VendorId = ids.VendorId,
                ProductId = ids.ProductId,
                Revision = ids.Revision,
                DeviceClass = deviceClass,
                Status = status,
                IsControllerOrHub = isController || isRootHub,
                DriverService = service,
                DriverVersion = null,
                DeclaredSpeed = declaredSpeed,
                SpeedNote = "La velocidad de enlace negociada no se expone por APIs de usuario; " +
                            "se comprueba en el administrador de dispositivos",
                PossibleSpeedMismatch = false,
                Advanced = advanced,
                Health = health,
            });
        }

        // Descending on a bool puts controllers and hubs (true) first; the rest follow by name,
        // ignoring case under the current culture.
        return devices
            .OrderByDescending(d => d.IsControllerOrHub)
            .ThenBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Pulls VID/PID/REV out of a PnP id such as <c>USB\VID_046D&amp;PID_C52B\5&amp;2F3B8B6&amp;0&amp;2</c>.
    /// </summary>
    internal static (string? VendorId, string? ProductId, string? Revision) ParseUsbIds(string? pnpDeviceId)
    {
        // Blank or null input yields all three parts as null, not empty strings.
        if (string.IsNullOrWhiteSpace(pnpDeviceId))
        {
            return (null, null, null);
        }

        string? vid = null, pid = null, rev = null;
        // Token boundaries are '\' and '&'.
        foreach (var token in pnpDeviceId.Split(['\\', '&']))
        {
            if (token.StartsWith("VID_", StringComparison.OrdinalIgnoreCase))
            {
                vid = token[4..].ToUpperInvariant();
            }
            else if (token.StartsWith("PID_", StringComparison.OrdinalIgnoreCase))
            {
                pid = token[4..].ToUpperInvariant();
            }
            else if (token.StartsWith("REV_", StringComparison.OrdinalIgnoreCase))
            {
                rev = token[4..].ToUpperInvariant();
            }
        }

        return (vid, pid, rev);
    }

    private static string? CleanManufacturer(string? manufacturer)
    {
        if (string.IsNullOrWhiteSpace(manufacturer))
        {
            return null;
        }

        // Generic driver-supplied labels are dropped so that only a real vendor name is shown.
        if (manufacturer.Contains("USB est", StringComparison.OrdinalIgnoreCase)
            || manufacturer.Contains("standard USB", StringComparison.OrdinalIgnoreCase)
            || manufacturer.Contains("Controladora de host USB", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        return manufacturer.Trim();
    }

    private static string DescribeDeviceClass(string? pnpClass, string? service, string? name)
    {
        // The WMI class always wins; the text heuristics apply only when it is blank.
        if (!string.IsNullOrWhiteSpace(pnpClass))
        {
            return pnpClass;
        }

        string haystack = $"{service} {name}";
        // HID is tested before USBSTOR, so text matching both is classed as HID.
        if (haystack.Contains("HID", StringComparison.OrdinalIgnoreCase))
        {
            return "HID";
        }

        if (haystack.Contains("USBSTOR", StringComparison.OrdinalIgnoreCase))
        {
            return "Almacenamiento USB";
        }

        return "No disponible";
    }

    private static HealthInfo Analyze(ManagementBaseObject entity, bool isRootHub, bool isController, bool looksSuperSpeed)
    {
        // Reasons are collected before any early return, so every outcome lists the role and
        // status that led to it.
        var reasons = new List<string>();
        string? status = Cim.String(entity, "Status");

        if (isController)
        {
            reasons.Add("Controlador de host USB");
        }

        if (isRootHub)
        {
            reasons.Add("Concentrador raiz USB");
        }

        if (status is not null)
        {
            reasons.Add($"Estado del dispositivo: {status}");
        }

        // A non-OK status wins over the SuperSpeed hint and is reported as Warning; a null status
        // is not treated as a fault and falls through.
        if (status is not null && !status.Equals("OK", StringComparison.OrdinalIgnoreCase))
        {
            return new HealthInfo
            {
                Level = StatusLevel.Warning,
                Title = "Revisar",
                Explanation = "Windows informa que este dispositivo USB no esta funcionando con normalidad.",
                Reasons = reasons,
                Suggestions = ["Revisar el dispositivo en el administrador de dispositivos"],
            };
        }

        // Controllers and root hubs are excluded because their xHCI or USBHUB3 service would
        // otherwise always send them to Unknown instead of Ok.
        if (looksSuperSpeed && !isController && !isRootHub)
        {
            reasons.Add("El identificador indica capacidad SuperSpeed (USB 3.x)");
            // Level Unknown means the negotiated speed was not confirmed; it does not mean the
            // device is faulty.
            return new HealthInfo
            {
                Level = StatusLevel.Unknown,
                Title = "Sin informacion",
                Explanation = "LanroDor no puede confirmar la velocidad de enlace negociada, por lo que " +
                              "no afirma si el dispositivo funciona a USB 3.x o a USB 2.0.",
                Reasons = reasons,
                Suggestions = ["Comprobar la velocidad en el administrador de dispositivos si el rendimiento del dispositivo es bajo"],
            };
        }

        return new HealthInfo
        {
            Level = StatusLevel.Ok,
            Title = "Correcto",
            Explanation = "El dispositivo USB esta presente y Windows lo reconoce sin avisos.",
            Reasons = reasons,
            Suggestions = [],
        };
    }
}
