namespace LanroDor.Core.Models;

/// <summary>Gravedad de un hallazgo.</summary>
public enum Severity
{
    /// <summary>
    /// Values rise with gravity, so numeric comparison ranks severities.
    /// </summary>
    Info  = 0,
    Baja  = 1,
    Media = 2,
    Alta  = 3,
}

/// <summary>Estado agregado de un servicio o recurso monitorizado.</summary>
public enum StatusLevel
{
    /// <summary>
    /// Zero makes Unknown the default of an unassigned status.
    /// </summary>
    Unknown = 0,
    Ok      = 1,
    Warning = 2,
    Problem = 3,
}

/// <summary>Modelo de almacenamiento, a título orientativo.</summary>
public enum StorageKind
{
    Desconocido = 0,
    Nvme,
    SataSsd,
    Hdd,
    Usb,
    Sd,
    Optico,
}
