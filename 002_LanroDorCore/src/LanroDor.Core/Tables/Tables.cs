/*
 * Turns the hardware models for processor, cache, memory, storage, battery, display and network
 * adapter into ordered lists of label/value rows, one list per card, each row built with
 * DataField.Of under a Spanish label. Raw values go through the Fmt helpers, and a few rows are
 * flagged advanced or sensitive, such as serial numbers, ProcessorId, MAC address and device
 * paths. The class holds no state, so each method depends only on its arguments and the helpers it
 * calls, and the methods can be called in any order. Where Windows does not report a value, some
 * rows carry a fixed explanatory text and others pass the possibly null value straight to
 * DataField.Of. Memory takes live usage figures as separate parameters instead of reading them
 * from MemoryInfo, and Battery turns milliwatt rates into watts by dividing by 1000.0, so 15000 mW
 * is passed to Fmt.Watts as 15.
 */
using LanroDor.Core.Models;

namespace LanroDor.Core;

/// <summary>
/// Presentacion de los datos de cada componente en filas de campo y valor comunes.
/// </summary>
public static class Tables
{
    /// <summary>Datos de la tarjeta del procesador.</summary>
    public static List<DataField> Cpu(CpuInfo cpu) =>
        [
            DataField.Of("Fabricante", cpu.Manufacturer),
            DataField.Of("Modelo", cpu.Model),
            DataField.Of("Codename", cpu.Codename),
            DataField.Of("Familia", cpu.Family),
            DataField.Of("Familia CPUID", cpu.FamilyNumber?.ToString()),
            DataField.Of("Modelo CPUID", cpu.ModelNumber?.ToString()),
            DataField.Of("Arquitectura", cpu.Architecture),
            DataField.Of("Paquete", cpu.Package),
            DataField.Of("Socket / encapsulado", cpu.Socket),
            DataField.Of("Nucleos fisicos", Fmt.Integer(cpu.PhysicalCores)),
            DataField.Of("Hilos logicos", Fmt.Integer(cpu.LogicalProcessors)),
            DataField.Of("P-Cores", TextOrNull(cpu.PerformanceCores)),
            DataField.Of("E-Cores", TextOrNull(cpu.EfficientCores)),
            DataField.Of("Topologia", cpu.CoreTopologyNote),
            DataField.Of("Frecuencia nominal", Fmt.MegaHertz(cpu.BaseClockMhz)),
            DataField.Of("Frecuencia boost nominal", cpu.BoostClockMhz is null ? "No expuesta por Windows" : Fmt.MegaHertz(cpu.BoostClockMhz)),
            DataField.Of("Cache L1", cpu.L1CacheKb is null ? cpu.L1Detail : Fmt.Integer(cpu.L1CacheKb, " KB")),
            DataField.Of("Cache L1 datos", Fmt.Integer(cpu.L1DataCacheKb, " KB")),
            DataField.Of("Cache L1 instrucciones", Fmt.Integer(cpu.L1InstructionCacheKb, " KB")),
            DataField.Of("Cache L2", Fmt.Integer(cpu.L2CacheKb, " KB")),
            DataField.Of("Cache L3", Fmt.Integer(cpu.L3CacheKb, " KB")),
            DataField.Of("Topologia de cache", cpu.CacheTopology, advanced: true),
            DataField.Of("Proceso de fabricacion", cpu.ProcessNode),
            DataField.Of("TDP", cpu.TdpWatts is null ? "No expuesto por Windows" : Fmt.Watts(cpu.TdpWatts)),
            DataField.Of("Virtualizacion (firmware)", Fmt.Bool(cpu.VirtualizationFirmwareEnabled, "Si", "No")),
            DataField.Of("Hipervisor presente", cpu.HypervisorPresent ? "Si" : "No"),
            DataField.Of("Stepping", cpu.Stepping, advanced: true),
            DataField.Of("Stepping CPUID", cpu.SteppingNumber?.ToString(), advanced: true),
            DataField.Of("Revision", cpu.Revision, advanced: true),
            DataField.Of("Microcodigo", cpu.Microcode, advanced: true),
            DataField.Of("Firma CPUID", cpu.CpuidSignature, advanced: true),
            DataField.Of("ProcessorId", cpu.ProcessorId, sensitive: true, advanced: true),
            DataField.Of(
                "Instrucciones detectadas",
                cpu.InstructionSets.Count == 0
                    ? "Windows no expone el conjunto de instrucciones"
                    : string.Join(", ", cpu.InstructionSets)),
        ];

    /// <summary>
    /// Keeps a missing core count as null instead of an empty string, so the P-Cores and E-Cores
    /// rows receive null exactly like the other unreported fields. A known count is turned into
    /// text with int.ToString, so 8 becomes "8".
    /// </summary>
    private static string? TextOrNull(int? value) => value is null ? null : value.Value.ToString();

    /// <summary>Datos de la tarjeta de cache.</summary>
    public static List<DataField> Cache(CpuInfo cpu)
    {
        // Base rows are always present, so the list starts with six entries. Unlike the processor
        // card, which falls back to L1Detail when the L1 total is unknown, this card shows a fixed
        // "not exposed" text for a missing L1 total.
        List<DataField> f =
            [
                DataField.Of("Cache L1 total", cpu.L1CacheKb is null ? "No expuesta por Windows" : Fmt.Integer(cpu.L1CacheKb, " KB")),
                DataField.Of("Cache L1 datos", Fmt.Integer(cpu.L1DataCacheKb, " KB")),
                DataField.Of("Cache L1 instrucciones", Fmt.Integer(cpu.L1InstructionCacheKb, " KB")),
                DataField.Of("Cache L2 total", Fmt.Integer(cpu.L2CacheKb, " KB")),
                DataField.Of("Cache L3 total", Fmt.Integer(cpu.L3CacheKb, " KB")),
                DataField.Of("Topologia CPUID", cpu.CacheTopology, advanced: true),
            ];

        // The pattern match skips the per-core rows when the core count is null, and the positive
        // check also excludes zero and negatives. The division below is floating point because the
        // cache sizes are double, so a zero divisor would not throw but would give infinity, for
        // example 12288 / 0.
        if (cpu.PhysicalCores is int cores && cores > 0)
        {
            // The per-core value is an average of the total, not a measured per-core size. With
            // 12288 KB of L2 and 8 cores, Fmt.Integer receives 1536, and the row ends with "(total
            // dividido entre 8 nucleos)". With 10 cores it receives 1228.8, and how that is
            // rounded is left to Fmt.Integer.
            if (cpu.L2CacheKb is double l2)
                f.Add(DataField.Of("Cache L2 por nucleo", $"{Fmt.Integer(l2 / cores, " KB")} (total dividido entre {cores} nucleos)"));
            // Follows the same rule as the L2 row, and each row is added independently, so a known
            // L3 with an unknown L2 still gets its per-core row.
            if (cpu.L3CacheKb is double l3)
                f.Add(DataField.Of("Cache L3 por nucleo", $"{Fmt.Integer(l3 / cores, " KB")} (total dividido entre {cores} nucleos)"));
        }

        // These two rows are appended after the optional per-core rows, so they always close the
        // list, and both are marked advanced because they only state that the value is
        // unavailable.
        f.Add(DataField.Of("Asociatividad", "No expuesta por Windows; requiere consultar la documentacion del fabricante", advanced: true));
        // Carries no data at all: the text is fixed and does not depend on the processor passed
        // in.
        f.Add(DataField.Of("Numero de instancias", "No expuesto por Windows", advanced: true));

        // The list has 8 rows when neither per-core row applies and 10 when both L2 and L3 totals
        // and a positive core count are known.
        return f;
    }

    /// <summary>Datos de la tarjeta de memoria.</summary>
    public static List<DataField> Memory(MemoryInfo memory, double? usedPercent, long? usedBytes, long? availableBytes) =>
        [
            DataField.Of("Memoria total", Fmt.Bytes(memory.TotalPhysicalBytes)),
            DataField.Of("Tipo", memory.MemoryType),
            DataField.Of("Velocidad configurada", Fmt.Integer(memory.ConfiguredSpeedMtps, " MT/s")),
            DataField.Of("Velocidad efectiva", memory.ConfiguredSpeedMtps is int mts ? $"{mts} MT/s (doble tasa de transferencia)" : null),
            DataField.Of("Velocidad nominal de los modulos", Fmt.Integer(memory.RatedSpeedMtps, " MT/s")),
            DataField.Of("Canales", memory.ChannelMode),
            DataField.Of("Numero de canales", Fmt.Integer(memory.ChannelCount)),
            DataField.Of("Modulos instalados", Fmt.Integer(memory.OccupiedSlots)),
            DataField.Of("Zocalos totales", Fmt.Integer(memory.TotalSlots)),
            DataField.Of("Zocalos libres", Fmt.Integer(memory.FreeSlots)),
            DataField.Of("Memoria en uso", Fmt.Bytes(usedBytes)),
            DataField.Of("Memoria disponible", Fmt.Bytes(availableBytes)),
            DataField.Of("Uso actual", Fmt.Percent(usedPercent, 1)),
            DataField.Of("Timings (tCL, tRCD, tRP, tRAS)", "No expuestos por Windows; requieren leer el chip SPD por SMBus"),
        ];

    /// <summary>Datos de la tarjeta de un dispositivo de almacenamiento.</summary>
    public static List<DataField> Storage(StorageDeviceInfo disk)
    {
        // Every disk gets the same 26 rows whatever its kind, so SMART, NVMe and wear rows appear
        // for USB and SD units too, with whatever values the model holds. Any StorageKind value
        // outside the five listed maps to "Sin determinar". The power cycle row uses
        // PowerCycleCount and only falls back to StartStopCount when the first is null.
        List<DataField> f =
            [
                DataField.Of("Modelo", disk.Model),
                DataField.Of("Fabricante", disk.Manufacturer),
                DataField.Of("Firmware", disk.Firmware),
                DataField.Of("Capacidad", Fmt.Bytes(disk.CapacityBytes)),
                DataField.Of("Tipo", disk.Kind switch
                {
                    StorageKind.Nvme => "SSD NVMe",
                    StorageKind.SataSsd => "SSD SATA",
                    StorageKind.Hdd => "Disco mecanico",
                    StorageKind.Usb => "Unidad externa USB",
                    StorageKind.Sd => "Tarjeta SD",
                    _ => "Sin determinar",
                }),
                DataField.Of("Interfaz", disk.BusType),
                DataField.Of("Tipo de medio", disk.MediaType),
                DataField.Of("Temperatura", Fmt.Celsius(disk.TemperatureC)),
                DataField.Of("Temperatura maxima declarada", Fmt.Celsius(disk.TemperatureMaxC)),
                DataField.Of("Horas de uso", Fmt.Integer(disk.PowerOnHours, " h")),
                DataField.Of("Ciclos de encendido", Fmt.Integer(disk.PowerCycleCount ?? disk.StartStopCount)),
                DataField.Of("Datos leidos", Fmt.Bytes(disk.DataReadBytes)),
                DataField.Of("Datos escritos", Fmt.Bytes(disk.DataWrittenBytes)),
                DataField.Of("Desgaste registrado", Fmt.Percent(disk.WearPercent, 0)),
                DataField.Of("Vida restante estimada", Fmt.Percent(disk.LifeRemainingPercent, 0)),
                DataField.Of("Estado SMART", disk.SmartStatus),
                DataField.Of("TRIM", Fmt.FeatureText(disk.Trim)),
                DataField.Of("Particionado", disk.PartitionStyle),
                DataField.Of("Particiones", Fmt.Integer(disk.PartitionCount)),
                DataField.Of("Disco de arranque", disk.IsBoot ? "Si" : "No"),
                DataField.Of("Version NVMe", disk.NvmeVersion, advanced: true),
                DataField.Of("Errores de medio", Fmt.Integer(disk.MediaErrors), advanced: true),
                DataField.Of("Espacio reservado", Fmt.Percent(disk.AvailableSparePercent, 0), advanced: true),
                DataField.Of("Apagados no seguros", Fmt.Integer(disk.UnsafeShutdowns), advanced: true),
                DataField.Of("Fuente de SMART", disk.SmartSource, advanced: true),
                DataField.Of("Numero de serie", disk.SerialNumber, sensitive: true, advanced: true),
            ];

        // The list is returned as built, with no rows added or removed afterwards, so its order is
        // the order written above.
        return f;
    }

    /// <summary>Datos de la tarjeta de bateria.</summary>
    public static List<DataField> Battery(BatteryInfo battery) =>
        [
            DataField.Of("Nombre", battery.Name),
            DataField.Of("Fabricante", battery.Manufacturer),
            DataField.Of("Quimica", battery.Chemistry),
            DataField.Of("Capacidad de diseno", Fmt.MilliWattHours(battery.DesignCapacityMwh)),
            DataField.Of("Capacidad maxima actual", Fmt.MilliWattHours(battery.FullChargeCapacityMwh)),
            DataField.Of("Energia restante", Fmt.MilliWattHours(battery.CurrentCapacityMwh)),
            DataField.Of("Salud", Fmt.Percent(battery.HealthPercent, 1)),
            DataField.Of("Desgaste", Fmt.Percent(battery.WearPercent, 1)),
            DataField.Of("Carga actual", Fmt.Percent(battery.ChargePercent, 0)),
            DataField.Of("Ciclos de carga", Fmt.Integer(battery.CycleCount)),
            DataField.Of("Voltaje actual", Fmt.Volts(battery.CurrentVoltageVolts)),
            DataField.Of("Voltaje de diseno", Fmt.Volts(battery.DesignVoltageVolts)),
            DataField.Of("Estado", battery.PowerFlow),
            DataField.Of("Cargando", battery.IsCharging ? "Si" : "No"),
            DataField.Of("Conectado a la corriente", battery.IsOnAc ? "Si" : "No"),
            DataField.Of("Tasa de carga", battery.ChargeRateMw is { } c ? Fmt.Watts(c / 1000.0) : null),
            DataField.Of("Tasa de descarga", battery.DischargeRateMw is { } d ? Fmt.Watts(d / 1000.0) : null),
            DataField.Of("Tiempo restante", battery.EstimatedRunTimeMinutes is int t ? Fmt.Duration(TimeSpan.FromMinutes(t)) : null),
            DataField.Of("Fecha de fabricacion", Fmt.Date(battery.ManufactureDate)),
            DataField.Of("Bateria de largo plazo", Fmt.Bool(battery.IsLongTerm, "Si", "No"), advanced: true),
            DataField.Of("Fuente de capacidad", battery.CapacitySource, advanced: true),
            DataField.Of("Numero de serie", battery.SerialNumber, sensitive: true, advanced: true),
            DataField.Of("Identificador", battery.DeviceId, sensitive: true, advanced: true),
        ];

    /// <summary>Datos de la tarjeta de una pantalla.</summary>
    public static List<DataField> Display(DisplayInfo display) =>
        [
            DataField.Of("Fabricante", display.ManufacturerName),
            DataField.Of("Modelo", display.ModelName),
            DataField.Of("Codigo de fabricante", display.ManufacturerCode),
            DataField.Of("Codigo de producto", display.ProductCode),
            DataField.Of("Ano de fabricacion", Fmt.Integer(display.YearOfManufacture)),
            DataField.Of("Diagonal", display.DiagonalInches is null ? null : $"{display.DiagonalInches:0.#} pulgadas"),
            DataField.Of("Tamano fisico", display.PhysicalSizeMm),
            DataField.Of("Resolucion actual", $"{display.CurrentWidth} x {display.CurrentHeight}"),
            DataField.Of("Resolucion nativa", Fmt.Integer(display.NativeWidth) + " x " + Fmt.Integer(display.NativeHeight)),
            DataField.Of("Frecuencia actual", Fmt.Integer(display.CurrentRefreshHz, " Hz")),
            DataField.Of("Frecuencia maxima soportada", Fmt.Integer(display.MaxRefreshHz, " Hz")),
            DataField.Of("Profundidad de color", Fmt.Integer(display.ColorDepthBits, " bits")),
            DataField.Of("HDR", Fmt.FeatureText(display.Hdr)),
            DataField.Of("VRR / Adaptive-Sync", Fmt.FeatureText(display.Vrr)),
            DataField.Of("Conexion", display.ConnectionType),
            DataField.Of("GPU asociada", display.AssociatedGpu),
            DataField.Of("Pantalla principal", display.IsPrimary ? "Si" : "No"),
            DataField.Of("Panel interno", display.IsInternal ? "Si" : "No"),
            DataField.Of("Orientacion", display.Orientation, advanced: true),
            DataField.Of("Version de EDID", display.EdidVersion, advanced: true),
            DataField.Of("Modos soportados", Fmt.Integer(display.SupportedModes.Count), advanced: true),
            DataField.Of("Numero de serie", display.SerialNumber, sensitive: true, advanced: true),
            DataField.Of("Ruta del dispositivo", display.MonitorDevicePath, sensitive: true, advanced: true),
        ];

    /// <summary>Datos de la tarjeta de un adaptador de red.</summary>
    public static List<DataField> Network(NetworkAdapterInfo adapter)
    {
        // Any AdapterKind value not listed falls into the discard arm, so a new enum member shows
        // as "Sin determinar" until it gets its own text here.
        string tipo = adapter.Kind switch
        {
            AdapterKind.Ethernet => "Ethernet",
            AdapterKind.Wifi => "Wi-Fi",
            AdapterKind.Virtual => "Adaptador virtual",
            AdapterKind.Bluetooth => "Bluetooth",
            AdapterKind.Movil => "Red movil",
            AdapterKind.Loopback => "Bucle local",
            _ => "Sin determinar",
        };

        // Wi-Fi rows are built for every adapter, not only wireless ones, and the standard goes
        // through NetworkReader.NormalizeWifiStandard before display. Address lists are joined
        // with ", " only when they hold at least one entry. An empty list yields null, the same as
        // a missing scalar, so two gateways read "a, b" and none reads as unreported. RSSI and
        // link rates are interpolated directly, so -58 becomes "-58 dBm".
        List<DataField> f =
            [
                DataField.Of("Nombre", adapter.Name),
                DataField.Of("Modelo", adapter.Description),
                DataField.Of("Tipo", tipo),
                DataField.Of("Estado", adapter.Status),
                DataField.Of("Velocidad de enlace negociada", adapter.LinkSpeedText),
                DataField.Of("Velocidad maxima teorica", adapter.MaximumSpeedText),
                DataField.Of("Estandar Wi-Fi", Hardware.NetworkReader.NormalizeWifiStandard(adapter.WifiStandard)),
                DataField.Of("Banda", adapter.WifiBand),
                DataField.Of("Canal", Fmt.Integer(adapter.WifiChannel)),
                DataField.Of("Senal", Fmt.Percent(adapter.WifiSignalPercent, 0)),
                DataField.Of("RSSI", adapter.WifiRssiDbm is null ? null : $"{adapter.WifiRssiDbm} dBm"),
                DataField.Of("Velocidad de recepcion Wi-Fi", adapter.WifiRxMbps is null ? null : $"{adapter.WifiRxMbps} Mbps"),
                DataField.Of("Velocidad de transmision Wi-Fi", adapter.WifiTxMbps is null ? null : $"{adapter.WifiTxMbps} Mbps"),
                DataField.Of("Red conectada", adapter.WifiSsid),
                DataField.Of("Seguridad", adapter.WifiSecurity),
                DataField.Of("Direccion IP", adapter.IpAddresses.Count == 0 ? null : string.Join(", ", adapter.IpAddresses)),
                DataField.Of("Puerta de enlace", adapter.Gateways.Count == 0 ? null : string.Join(", ", adapter.Gateways)),
                DataField.Of("Servidores DNS", adapter.DnsServers.Count == 0 ? null : string.Join(", ", adapter.DnsServers)),
                DataField.Of("DHCP", adapter.DhcpEnabled),
                DataField.Of("Direccion MAC", adapter.MacAddress, sensitive: true, advanced: true),
                DataField.Of("Identificador", adapter.Id, sensitive: true, advanced: true),
            ];

        // Returns a fixed list of 21 rows, and the MAC address and identifier are the only
        // sensitive ones.
        return f;
    }
}
