namespace LanroDor.Core.Models;

/// <summary>
/// Estado de carga, salud y fabricacion de una bateria.
/// </summary>
public sealed record BatteryInfo
{
    /// <summary>
    /// Verdadero cuando se detecta al menos una bateria. Un equipo sin bateria
    /// reporta <c>false</c>; no se considera error.
    /// </summary>
    public bool Present { get; init; }

    /// <summary>Nombre legible de la bateria; por defecto indica que no se detecto ninguna.</summary>
    public string? Name { get; init; } = "No hay bateria detectada";

    /// <summary>Identificador WMI o DeviceID persistente de la bateria.</summary>
    public string? DeviceId { get; init; }

    /// <summary>Fabricante reportado por Windows (puede ser nulo).</summary>
    public string? Manufacturer { get; init; }

    /// <summary>Quimica de la celda traducida a etiqueta legible, o nulo.</summary>
    public string? Chemistry { get; init; }

    /// <summary>Numero de serie reportado por Windows o <c>null</c>.</summary>
    public string? SerialNumber { get; init; }

    /// <summary>Fecha de fabricacion o nulo si no se expone.</summary>
    public DateTime? ManufactureDate { get; init; }

    /// <summary>Capacidad de diseno en mWh, o nulo.</summary>
    public double? DesignCapacityMwh { get; init; }

    /// <summary>Capacidad actual con carga completa en mWh si esta disponible.</summary>
    public double? FullChargeCapacityMwh { get; init; }

    /// <summary>Capacidad disponible ahora en mWh si esta disponible.</summary>
    public double? CurrentCapacityMwh { get; init; }

    /// <summary>Porcentaje de carga actual 0..100, o nulo.</summary>
    public double? ChargePercent { get; init; }

    /// <summary>Ciclos reportados o nulo.</summary>
    public int? CycleCount { get; init; }

    /// <summary>Voltaje de diseno o nulo.</summary>
    public double? DesignVoltageVolts { get; init; }

    /// <summary>Voltaje actual o nulo.</summary>
    public double? CurrentVoltageVolts { get; init; }

    /// <summary>Potencia de carga en mW, o nulo.</summary>
    public double? ChargeRateMw { get; init; }

    /// <summary>Potencia de descarga en mW, o nulo.</summary>
    public double? DischargeRateMw { get; init; }

    /// <summary>Potencia actual en W, o nulo.</summary>
    public double? PowerNowWatts { get; init; }

    /// <summary>Sentido del flujo energetico; <c>null</c> si no se conoce.</summary>
    public string? PowerFlow { get; init; }

    /// <summary>Verdadero cuando la bateria esta cargando.</summary>
    public bool IsCharging { get; init; }

    /// <summary>Verdadero cuando el sistema funciona con alimentacion AC.</summary>
    public bool IsOnAc { get; init; }

    /// <summary>Verdadero cuando el sistema indica carga critica.</summary>
    public bool IsCritical { get; init; }

    /// <summary>Autonomia estimada en minutos o nulo.</summary>
    public int? EstimatedRunTimeMinutes { get; init; }

    /// <summary>Tiempo estimado para carga completa en minutos o nulo.</summary>
    public int? EstimatedFullChargeMinutes { get; init; }

    /// <summary>Verdadero cuando la autonomia se marca como de largo plazo.</summary>
    public bool IsLongTerm { get; init; }

    /// <summary>Salud de la bateria 0..100 o nulo si no se dispone.</summary>
    public double? HealthPercent { get; init; }

    /// <summary>Desgaste 0..100 o nulo.</summary>
    public double? WearPercent { get; init; }

    /// <summary>Clasificacion cualitativa.</summary>
    public BatteryHealthClass HealthClass { get; init; }

    /// <summary>Veredicto agregado; desconocido por defecto.</summary>
    public HealthInfo Health { get; init; } = HealthInfo.Unknown("No hay informacion suficiente para valorarlo.");

    /// <summary>Lote de hechos avanzados para la seccion expandible del detalle.</summary>
    public IReadOnlyList<DataField> Advanced { get; init; } = [];

    /// <summary>Notas operativas no bloqueantes.</summary>
    public IReadOnlyList<string> UnavailableNotes { get; init; } = [];

    /// <summary>Procedencia de las capacidades de diseno y actual, o nulo.</summary>
    public string? CapacitySource { get; init; }
}
