using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

/// <summary>Entrada de arranque automatico. Solo lectura.</summary>
public sealed record StartupEntry
{
    /// <summary>Display name.</summary>
    public required string Name { get; init; }

    /// <summary>Comando completo.</summary>
    public required string Command { get; init; }

    /// <summary>Origen del entry.</summary>
    public required string Location { get; init; }

    /// <summary>Publisher si resuelto.</summary>
    public string? Publisher { get; init; }

    /// <summary>Path del ejecutable extraido del comando.</summary>
    public string? ExecutablePath { get; init; }

    /// <summary>True si el ejecutable existe en disco.</summary>
    public bool Exists { get; init; }

    /// <summary>True si el entry esta activo.</summary>
    public bool Enabled { get; init; }

    /// <summary>True si el entry es del usuario actual (HKCU/Startup user).</summary>
    public bool IsUserScope { get; init; }

    /// <summary>
    /// Path completo de la clave del registro. Presente solo cuando Location es
    /// una clave del registro; null cuando Location es una carpeta del sistema.
    /// </summary>
    public string? RegistryKeyPath { get; init; }

    /// <summary>
    /// Impacto del programa en arranque: "High" | "Medium" | "Low"; null si no
    /// se pudo determinar.
    /// </summary>
    public string? Impact { get; init; }

    /// <summary>Justificacion legible del impacto; null si no se pudo determinar.</summary>
    public string? ImpactNote { get; init; }

    /// <summary>Valoracion de salud de la entrada.</summary>
    public HealthInfo Health { get; init; } = HealthInfo.Unknown("No hay informacion suficiente para valorarlo.");
}
