namespace LanroDor.Core.Models;

/// <summary>
/// Un atributo SMART (S.M.A.R.T.) leido de un disco.
/// </summary>
public sealed record SmartAttribute
{
    /// <summary>
    /// Identificador del atributo en notacion hexadecimal de dos digitos en
    /// mayuscula (por ejemplo, <c>"05"</c>, <c>"C4"</c>). Cadena vacia por defecto.
    /// </summary>
    public string Id { get; init; } = string.Empty;

    /// <summary>
    /// Nombre conocido del atributo; cadena vacia si no se reconoce.
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// Valor crudo; nulo si el proveedor no lo entrega.
    /// </summary>
    public long? Raw { get; init; }

    /// <summary>
    /// Valor actual normalizado o nulo si no se dispone.
    /// </summary>
    public int? Current { get; init; }

    /// <summary>
    /// Peor valor historico o nulo si no se dispone.
    /// </summary>
    public int? Worst { get; init; }

    /// <summary>
    /// Umbral definido por el fabricante o nulo si no se dispone.
    /// </summary>
    public int? Threshold { get; init; }

    /// <summary>
    /// Lectura descriptiva del estado del atributo.
    /// </summary>
    public string? Status { get; init; }
}
