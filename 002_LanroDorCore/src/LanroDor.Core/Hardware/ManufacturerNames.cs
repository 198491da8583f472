namespace LanroDor.Core.Hardware;

/// <summary>
/// Nombre del fabricante a partir del codigo PnP de tres letras que publican el EDID
/// y el identificador del monitor.
/// </summary>
public static class ManufacturerNames
{
    private static readonly Dictionary<string, string> Names = new(StringComparer.OrdinalIgnoreCase)
    {
        ["AAC"] = "AcerView",
        ["ACI"] = "ASUS",
        ["ACR"] = "Acer",
        ["AOC"] = "AOC",
        ["APP"] = "Apple",
        ["AUO"] = "AU Optronics",
        ["AUS"] = "ASUS",
        ["BNQ"] = "BenQ",
        ["BOE"] = "BOE Technology",
        ["CMN"] = "Chimei Innolux",
        ["CSO"] = "China Star Optoelectronics",
        ["DEL"] = "Dell",
        ["EIZ"] = "EIZO",
        ["ENC"] = "EIZO",
        ["GSM"] = "LG Electronics",
        ["HPN"] = "HP",
        ["HWP"] = "HP",
        ["IVM"] = "Iiyama",
        ["INL"] = "InnoLux",
        ["LEN"] = "Lenovo",
        ["LGD"] = "LG Display",
        ["MSI"] = "MSI",
        ["NEC"] = "NEC",
        ["NVT"] = "Novatek",
        ["PHL"] = "Philips",
        ["SAM"] = "Samsung",
        ["SDC"] = "Samsung Display",
        ["SEC"] = "Samsung",
        ["SHP"] = "Sharp",
        ["SNY"] = "Sony",
        ["VSC"] = "ViewSonic",
    };

    /// <summary>Nombre del fabricante, o null si el codigo no se conoce.</summary>
    public static string? Resolve(string? code)
        => code is not null && Names.TryGetValue(code.Trim(), out string? name) ? name : null;
}
