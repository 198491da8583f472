/*
 * Gathers battery data from several WMI classes and the system power status, and merges it into
 * one BatteryInfo report. Read queries every source first. It then derives the percentage,
 * remaining energy, health, power flow and time estimates, preferring firmware values over
 * power-status values, and passes the results to the helpers for classification and text.
 * DecodeChemistry, ParseManufactureDate, CleanText and TechnologyText turn raw firmware fields
 * into display values. ClassifyHealth and BuildHealth turn the health percentage into a class and
 * an explained HealthInfo. Values no source supplies stay null and are listed as unavailable notes
 * rather than guessed.
 */
using System.Globalization;
using System.Linq;
using System.Management;
using System.Text;
using LanroDor.Core.Models;

namespace LanroDor.Core.Hardware;

/// <summary>
/// Informe técnico operativo de la batería.
///
/// Fuentes:
///   * root\wmi BatteryStaticData   - diseño, química, serie, fabricante, fecha.
///   * root\wmi BatteryFullChargedCapacity - capacidad máxima real actual.
///   * root\wmi BatteryStatus       - capacidad restante, tasas, tensión.
///   * root\wmi BatteryCycleCount   - ciclos (mucha OEM no lo expone).
///   * root\wmi BatteryRuntime      - autonomía estimada.
///   * Win32_Battery + GetSystemPowerStatus - alimentación y fallback.
/// </summary>
public static class BatteryReader
{
    /// <summary>
    /// Each call queries WMI afresh and keeps no state between calls; only the first instance of
    /// each class is read, so a second battery is not reported.
    /// </summary>
    public static BatteryInfo Read()
    {
        // Win32_Battery and the power status serve as fallbacks for presence, name, device id,
        // charging, AC, critical state and run time.
        var battery = Cim.First("SELECT * FROM Win32_Battery");
        var power = SystemPowerStatus.Read();

        // All five root\wmi queries run before the presence check, so their results can feed both
        // the presence test and the fallback order below.
        var staticData = Cim.First(@"root\wmi", "SELECT * FROM BatteryStaticData");
        var fullCharge = Cim.First(@"root\wmi", "SELECT * FROM BatteryFullChargedCapacity");
        var status = Cim.First(@"root\wmi", "SELECT * FROM BatteryStatus");
        var cycles = Cim.First(@"root\wmi", "SELECT * FROM BatteryCycleCount");
        var runtime = Cim.First(@"root\wmi", "SELECT * FROM BatteryRuntime");

        // Zero or negative capacities count as absent, so a missing design capacity never reaches
        // the health division below.
        double? design = Cim.Long(staticData, "DesignedCapacity") is > 0 ? (double)Cim.Long(staticData, "DesignedCapacity")! : null;
        double? fullCharged = Cim.Long(fullCharge, "FullChargedCapacity") is > 0
            ? (double)Cim.Long(fullCharge, "FullChargedCapacity")! : null;
        // Unlike the capacities, any cycle count is kept, including zero.
        double? cycleCount = Cim.Long(cycles, "CycleCount") is { } rawCycles
            ? (double)rawCycles : null;

        // The battery counts as present if any one of the three sources reports it; only when none
        // does is the short not-present report returned.
        bool hasBattery = staticData != null || battery != null
            || (power?.HasBattery ?? false);
        if (!hasBattery)
        {
            // The not-present report sets only presence, name and health; every other field keeps
            // its default.
            return new BatteryInfo
            {
                Present = false,
                Name = "No hay bateria detectada",
                Health = HealthInfo.Unknown("Este equipo no tiene bateria o Windows no la expone."),
            };
        }

        // Remaining energy comes from BatteryStatus in mWh, while the charge percent comes only
        // from the power status.
        double? remaining = Cim.Long(status, "RemainingCapacity") is > 0
            ? (double)Cim.Long(status, "RemainingCapacity")! : null;
        double? currentPct = power?.BatteryPercent is { } p ? (double)p : null;

        // El porcentaje y la energia restante se completan mutuamente a
        // partir de la capacidad maxima actual cuando falta uno de ellos.
        if (currentPct == null && remaining.HasValue && fullCharged.HasValue && fullCharged > 0)
            currentPct = Math.Round(remaining.Value / fullCharged.Value * 100.0, 0);
        // Example: remaining 21000 mWh with full charge 42000 gives 50 %, and full charge 42000 at
        // 50 % gives 21000 mWh. The two fills need opposite states of remaining, so at most one of
        // them runs.
        if (!remaining.HasValue && fullCharged.HasValue && currentPct.HasValue)
            remaining = Math.Round(fullCharged.Value * currentPct.Value / 100.0, 0);

        // Salud = capacidad maxima actual / capacidad de diseño.
        // El indicador solo es calculable si AMBOS valores existen; sin
        // capacidad de diseño no hay forma justificable de afirmar nada.
        double? healthPct = null, wearPct = null;
        // Example: design 50000 mWh and full charge 42000 give 84.0 % health and 16.0 % wear.
        if (design is > 0 && fullCharged is > 0)
        {
            double computed = fullCharged.Value / design.Value * 100.0;
            // Ratios above 110 % or not above zero are discarded, leaving health, wear and the
            // class unknown instead of reporting, say, 130 % health.
            if (computed > 0 && computed <= 110)
            {
                healthPct = Math.Round(computed, 1);
                wearPct = Math.Round(100.0 - healthPct.Value, 1);
            }
        }
        // Thresholds: 80 % or more is Buena, 60 up to 80 is DesgasteModerado, below 60 is
        // DesgasteAlto, and null is Desconocida; so 65 gives DesgasteModerado.
        var healthClass = ClassifyHealth(healthPct);

        // Voltage arrives in millivolts and is divided by 1000, so 11400 becomes 11.4 V.
        double? voltage = Cim.Long(status, "Voltage") is > 0
            ? Cim.Long(status, "Voltage")!.Value / 1000.0 : null;

        // Each flag prefers BatteryStatus and falls back to the power status; charging alone may
        // stay null here and becomes false only in the final report.
        bool? charging = Cim.Bool(status, "Charging") ?? power?.IsCharging;
        bool discharging = Cim.Bool(status, "Discharging") ?? false;
        bool acOnline = Cim.Bool(status, "PowerOnline") ?? power?.OnAcPower ?? false;
        bool critical = Cim.Bool(status, "Critical") ?? power?.IsCritical ?? false;

        double? chargeRate = Cim.Long(status, "ChargeRate") is > 0
            ? (double)Cim.Long(status, "ChargeRate")! : null;
        double? dischargeRate = Cim.Long(status, "DischargeRate") is > 0
            ? (double)Cim.Long(status, "DischargeRate")! : null;

        // Charging wins only when a charge rate exists, and discharging only with a discharge
        // rate; otherwise AC power is reported, and a discharge without a rate comes last.
        // Example: charging true with no rate and AC online yields "Conectado a la corriente". If
        // nothing applies, the flow stays null.
        string? powerFlow = charging == true && chargeRate != null
            ? "Cargando"
            : (discharging && dischargeRate != null ? "Descargando"
                : (acOnline ? "Conectado a la corriente" : (discharging ? "Descargando" : null)));

        // Rates are in milliwatts, and the charge rate takes precedence, so 15000 mW becomes 15 W;
        // with neither rate the power is null.
        double? powerWatts = chargeRate is > 0 ? chargeRate / 1000.0
            : (dischargeRate is > 0 ? dischargeRate / 1000.0 : null);

        int? runtimeMinutes = null;
        // The firmware estimate in seconds is accepted only when positive and under 86400 s (one
        // day), then rounded to minutes, so 5460 s gives 91 minutes. Otherwise the power-status
        // estimate is used under the same limit.
        if (Cim.Long(runtime, "EstimatedRuntime") is { } runtimeRaw
            && runtimeRaw > 0 && runtimeRaw < 0xFFFFFFFFL && runtimeRaw < 86400)
        {
            runtimeMinutes = (int)Math.Round(runtimeRaw / 60.0);
        }
        else if (power?.EstimatedSecondsRemaining is { } secondsRemaining
                 && secondsRemaining > 0 && secondsRemaining < 86400)
        {
            runtimeMinutes = (int)Math.Round(secondsRemaining / 60.0);
        }

        // Time to full charge comes only from the power status, with the same one-day limit and
        // the same rounding to minutes.
        int? fullChargeMinutes = power?.EstimatedFullChargeSeconds is { } fullChargeSeconds
            && fullChargeSeconds > 0 && fullChargeSeconds < 86400
            ? (int)Math.Round(fullChargeSeconds / 60.0) : null;

        // The raw chemistry code is decoded here and also shown separately as eight hex digits in
        // the technical list.
        string? chemistry = DecodeChemistry(Cim.Long(staticData, "Chemistry"));
        string? manufacturer = CleanText(Cim.String(staticData, "ManufactureName"));
        string? serial = CleanText(Cim.String(staticData, "SerialNumber"));
        DateTime? manufactured = ParseManufactureDate(Cim.String(staticData, "ManufactureDate"));
        double? designVoltage = Cim.Long(battery, "DesignVoltage") is > 0
            ? Cim.Long(battery, "DesignVoltage")!.Value / 1000.0 : null;

        // Each note names a value no source supplied; the rate note is added only when both rates
        // are missing.
        var unavailable = new List<string>();
        if (design == null) unavailable.Add("La capacidad de diseno no esta expuesta por el firmware de este equipo");
        if (cycleCount == null) unavailable.Add("El recuento de ciclos no esta expuesto por el firmware");
        if (manufactured == null) unavailable.Add("La fecha de fabricacion no esta expuesta por el firmware");
        if (serial == null) unavailable.Add("El numero de serie de la bateria no esta expuesto por el firmware");
        if (chargeRate == null && dischargeRate == null) unavailable.Add("La tasa de carga o descarga instantanea no esta expuesta por el firmware");

        // ---------------- mosaico tecnico --------------------------------
        var advanced = new List<DataField>
        {
            DataField.Of("Identificador", Cim.String(staticData, "InstanceName") ?? Cim.String(battery, "DeviceID"),
                @"root\wmi BatteryStaticData", sensitive: true),
            DataField.Of("Nombre del dispositivo", Cim.String(staticData, "DeviceName") ?? Cim.String(battery, "Name"),
                @"root\wmi BatteryStaticData"),
            DataField.Of("Capacidad de diseno", Fmt.MilliWattHours(design), @"root\wmi BatteryStaticData.DesignedCapacity"),
            DataField.Of("Capacidad maxima actual", Fmt.MilliWattHours(fullCharged), @"root\wmi BatteryFullChargedCapacity"),
            DataField.Of("Energia restante", Fmt.MilliWattHours(remaining), @"root\wmi BatteryStatus.RemainingCapacity"),
            DataField.Of("Voltaje de diseno", Fmt.Volts(designVoltage), "Win32_Battery.DesignVoltage"),
            DataField.Of("Voltaje actual", Fmt.Volts(voltage), @"root\wmi BatteryStatus.Voltage"),
            DataField.Of("Tecnologia", TechnologyText(Cim.Int(staticData, "Technology")),
                @"root\wmi BatteryStaticData.Technology"),
            DataField.Of("Tasa de carga", chargeRate is { } cr ? Fmt.Watts(cr / 1000.0, 1) : null,
                @"root\wmi BatteryStatus.ChargeRate"),
            DataField.Of("Tasa de descarga", dischargeRate is { } dr ? Fmt.Watts(dr / 1000.0, 1) : null,
                @"root\wmi BatteryStatus.DischargeRate"),
            DataField.Of("Recuento de ciclos", cycleCount is { } c ? c.ToString() : null,
                @"root\wmi BatteryCycleCount"),
            DataField.Of("Tiempo restante (firmware)", runtimeMinutes is { } rm ? $"{rm} minutos" : null,
                @"root\wmi BatteryRuntime"),
            DataField.Of("Numero de serie", serial, @"root\wmi BatteryStaticData.SerialNumber", sensitive: true),
            DataField.Of("Fabricante", manufacturer, @"root\wmi BatteryStaticData.ManufactureName"),
            DataField.Of("Fecha de fabricacion", Fmt.Date(manufactured),
                @"root\wmi BatteryStaticData.ManufactureDate"),
            DataField.Of("Estado ACPI", Cim.String(battery, "Status"), "Win32_Battery"),
            DataField.Of("Codigo de quimica",
                Cim.Long(staticData, "Chemistry") is { } chem ? $"0x{chem:X8}" : null,
                @"root\wmi BatteryStaticData.Chemistry", sensitive: true),
        };

        // Name and device id prefer BatteryStaticData over Win32_Battery, and "Bateria" is the
        // last name fallback. A cycle count at or above int.MaxValue is dropped rather than cast.
        // IsLongTerm is true only when Capabilities is present and its 0x20000000 bit is clear.
        // CapacitySource is set only when a design capacity was read.
        return new BatteryInfo
        {
            Present = true,
            Name = Cim.String(staticData, "DeviceName") ?? Cim.String(battery, "Name") ?? "Bateria",
            DeviceId = Cim.String(staticData, "InstanceName") ?? Cim.String(battery, "DeviceID"),
            Manufacturer = manufacturer,
            Chemistry = chemistry,
            SerialNumber = serial,
            ManufactureDate = manufactured,
            DesignCapacityMwh = design,
            FullChargeCapacityMwh = fullCharged,
            CurrentCapacityMwh = remaining,
            ChargePercent = currentPct,
            CycleCount = cycleCount is < int.MaxValue ? (int)cycleCount.Value : null,
            DesignVoltageVolts = designVoltage,
            CurrentVoltageVolts = voltage,
            ChargeRateMw = chargeRate,
            DischargeRateMw = dischargeRate,
            PowerNowWatts = powerWatts,
            PowerFlow = powerFlow,
            IsCharging = charging ?? false,
            IsOnAc = acOnline,
            IsCritical = critical,
            EstimatedRunTimeMinutes = runtimeMinutes,
            EstimatedFullChargeMinutes = fullChargeMinutes,
            IsLongTerm = Cim.Long(staticData, "Capabilities") is { } caps
                         && (caps & 0x20000000L) == 0,
            HealthPercent = healthPct,
            WearPercent = wearPct,
            HealthClass = healthClass,
            Health = BuildHealth(healthPct, wearPct, healthClass, currentPct, cycleCount),
            Advanced = advanced,
            UnavailableNotes = unavailable,
            CapacitySource = design == null ? null : "WMI root\\wmi BatteryStaticData.DesignedCapacity",
        };
    }

    /// <summary>
    /// La química la devuelve el firmware como código numérico;
    /// muchas OEM escriben el nombre en ASCII dentro de los mismos 4 bytes.
    /// </summary>
    internal static string? DecodeChemistry(long? raw)
    {
        // Null and zero both mean no chemistry was reported.
        if (raw == null || raw == 0L) return null;
        // unchecked keeps only the low 32 bits, so negative or oversized longs wrap instead of
        // throwing.
        uint value = unchecked((uint)raw.Value);
        var bytes = BitConverter.GetBytes(value);
        // The four bytes come in the machine's byte order, low byte first on little-endian
        // hardware. Trimming NUL and space padding lets a three-letter name such as "LIP" pass the
        // length check.
        var ascii = Encoding.ASCII.GetString(bytes).Trim('\0', ' ');
        // Only strings of three or more letters are treated as names; an unrecognised name is
        // returned as read, keeping its original case.
        if (ascii.Length >= 3 && ascii.All(char.IsLetter))
        {
            return ascii.ToUpperInvariant() switch
            {
                "LION" => "Litio-ion (Li-ion)",
                "LIPO" or "LIP" => "Litio-polimero (Li-Po)",
                "NIMH" => "Niquel-metal hidruro (NiMH)",
                "NICD" => "Niquel-cadmio (NiCd)",
                "PBAC" => "Plomo-acido",
                "NIZN" => "Niquel-zinc (NiZn)",
                "RAM" => "Alcalina",
                _ => ascii,
            };
        }
        // Values that are not a readable name fall back to the numeric table from 1 to 8, and any
        // other value yields null.
        return value switch
        {
            1 => "Otra",
            2 => "Desconocida",
            3 => "Plomo-acido",
            4 => "Niquel-cadmio (NiCd)",
            5 => "Niquel-metal hidruro (NiMH)",
            6 => "Litio-ion (Li-ion)",
            7 => "Niquel-zinc (NiZn)",
            8 => "Litio-polimero (Li-Po)",
            _ => null,
        };
    }

    /// <summary>Formato WMI estándar: yyyy-MM-dd (a veces con barras).</summary>
    internal static DateTime? ParseManufactureDate(string? raw)
    {
        // A value made only of asterisks is treated as absent, the same as an empty one.
        if (string.IsNullOrWhiteSpace(raw) || raw.All(c => c == '*')) return null;
        var value = raw.Trim();
        // Parsing uses the invariant culture, so "2019/07/15" and "20190715" both parse, and a
        // slash date with the year last is read month first.
        string[] formats = ["yyyy-MM-dd", "yyyy/MM/dd", "yyyy.MM.dd", "yyyyMMdd", "MM/dd/yyyy"];
        if (DateTime.TryParseExact(value, formats, CultureInfo.InvariantCulture,
                DateTimeStyles.None, out var parsed))
        {
            // Se descartan los anos fuera de un rango razonable.
            int year = parsed.Year;
            // Years outside 1990 to 2100 yield null, as does text that matches no format.
            return year < 1990 || year > 2100 ? null : parsed;
        }
        return null;
    }

    /// <summary>
    /// Treats empty or all-asterisk strings as missing and trims the rest, matching the date
    /// parser's rule.
    /// </summary>
    private static string? CleanText(string? value)
        => string.IsNullOrWhiteSpace(value) || value.All(c => c == '*') ? null : value.Trim();

    /// <summary>
    /// Only codes 0 and 1 have names; any other code, or a missing one, gives null and leaves the
    /// field empty.
    /// </summary>
    private static string? TechnologyText(int? technology) => technology switch
    {
        0 => "No recargable",
        1 => "Recargable",
        _ => null,
    };

    /// <summary>
    /// Clasificacion explicable de la salud de la bateria (ver
    /// <see cref="BatteryHealthClass"/>). Solo emite Buena / DesgasteModerado
    /// / DesgasteAlto cuando la capacidad maxima actual respecto al diseno
    /// es conocida y fiable; sin base suficiente no inventa un diagnostico.
    /// </summary>
    internal static BatteryHealthClass ClassifyHealth(double? healthPercent) => healthPercent switch
    {
        null => BatteryHealthClass.Desconocida,
        >= 80 => BatteryHealthClass.Buena,
        >= 60 => BatteryHealthClass.DesgasteModerado,
        _ => BatteryHealthClass.DesgasteAlto,
    };

    /// <summary>
    /// Builds the explained health result. The reasons list is shared by every branch, including
    /// the local Build helper, so each level shows the same measured values.
    /// </summary>
    private static HealthInfo BuildHealth(
        double? healthPercent, double? wearPercent, BatteryHealthClass healthClass,
        double? chargePercent, double? cycleCount)
    {
        // Only known values add a reason, so with no data the list stays empty.
        var reasons = new List<string>();

        if (healthPercent is { } h)
            reasons.Add($"Salud: {h:0.#} % (capacidad maxima actual dividida por la capacidad de diseno)");
        if (wearPercent is { } w)
            reasons.Add($"Desgaste: {w:0.#} %");
        if (cycleCount is { } c)
            reasons.Add($"Ciclos de carga completados: {c:0}");
        if (chargePercent is { } pc)
            reasons.Add($"Carga actual: {pc:0} %");

        // Buena gets no suggestions, the unknown branch points to the Windows battery report, and
        // each wear class gets two suggestions.
        return healthClass switch
        {
            BatteryHealthClass.Buena => new HealthInfo
            {
                Level = StatusLevel.Ok, Title = "Buena",
                Explanation = "La bateria conserva practicamente toda su capacidad de diseno.",
                Reasons = reasons, Suggestions = Array.Empty<string>(),
            },
            BatteryHealthClass.DesgasteModerado => Build(StatusLevel.Warning, "Desgaste moderado",
                "La bateria ha perdido capacidad respecto a su estado original, pero sigue siendo utilizable.",
                [
                    "Usar el equipo conectado a la corriente en tareas exigentes",
                    "Evitar descargas completas frecuentes: el litio envejece menos entre el 20 % y el 80 %",
                ]),
            BatteryHealthClass.DesgasteAlto => Build(StatusLevel.Problem, "Desgaste alto",
                "La bateria ha perdido una parte importante de su capacidad original.",
                [
                    "Valorar la sustitucion de la bateria si la autonomia ya no cubre el uso habitual",
                    "Comprobar si el fabricante ofrece recambio oficial para este modelo",
                ]),
            _ => new HealthInfo
            {
                Level = StatusLevel.Unknown, Title = "Sin informacion",
                Explanation = "No se pudo calcular la salud porque falta la capacidad de diseno o la capacidad actual.",
                Reasons = reasons,
                Suggestions = new[] { "Comprobar con el informe oficial de energia de Windows: powercfg /batteryreport" },
            },
        };

        // Local helper that captures reasons from the enclosing method; it is used only by the two
        // wear classes.
        HealthInfo Build(StatusLevel level, string title, string explanation, string[] actions)
            => new() { Level = level, Title = title, Explanation = explanation, Reasons = reasons, Suggestions = actions };
    }
}
