using System.Collections.Generic;
using LanroDor.Core.Models;

namespace LanroDor.Core.Sensors;

/// <summary>
/// Proveedor de sensores. Soporta lectura por pollado.
/// </summary>
public interface ISensorProvider
{
    /// <summary>Nombre del proveedor (estable, se usa como identificador).</summary>
    string Name { get; }

    /// <summary>Grupo del dashboard en el que mostrar sus muestras.</summary>
    string Group { get; }

    /// <summary>Indica si el proveedor es utilizable en este equipo.</summary>
    bool IsAvailable { get; }

    /// <summary>Motivo si no está disponible.</summary>
    string? UnavailableReason { get; }

    /// <summary>Lectura completa. Cada llamada devuelve las muestras actuales.</summary>
    IEnumerable<SensorSample> Read();
}
