/*
 * Turns a captured MachineData snapshot into a DiagnosticReport by running a fixed, ordered list
 * of rule functions, each of which returns one finding or null. Analyze calls every rule in order,
 * keeps the non-null findings, and turns a rule's exception into an informative note so the
 * remaining rules still run. When no rule fires it adds a single "no problems" finding, then
 * derives the overall level, title and explanation from the severities present. The rules are
 * static, read only the snapshot and the thresholds in DiagnosticOptions (one also reads
 * NvmlGpu.Available), and share no state, so their order only decides the order of findings. Most
 * rules that scan several devices report just the first one that matches.
 */
using LanroDor.Core.Hardware.Native;
using LanroDor.Core.Models;
using LanroDor.Core.Reports;

namespace LanroDor.Core.Diagnostics;

/// <summary>
/// Analiza una captura del equipo y genera una lectura en lenguaje claro.
/// Cada comprobación es independiente, produce evidencias textuales y sugiere
/// páginas de LanroDor donde profundizar.
/// </summary>
public sealed class DiagnosticEngine
{
    /// <summary>
    /// Ordered rule table; each entry takes the snapshot and the options and returns a finding, or
    /// null when it has nothing to report. It is filled once in the constructor and only read
    /// afterwards, and its order becomes the order of findings in the report.
    /// </summary>
    private readonly List<Func<MachineData, DiagnosticOptions, DiagnosticFinding?>> _rules;

    public DiagnosticEngine()
    {
        // A new check only runs if its method is listed here with this exact signature. The number
        // of entries also appears as evidence in the fallback "no problems" finding built by
        // Analyze.
        _rules = new List<Func<MachineData, DiagnosticOptions, DiagnosticFinding?>>
        {
            CheckSingleChannel,
            CheckMemorySpeed,
            CheckLowMemory,
            CheckMemoryUsageHigh,
            CheckDisplayRefresh,
            CheckDisplayResolution,
            CheckDiskHealth,
            CheckDiskSpace,
            CheckDiskTemperature,
            CheckCpuTemperature,
            CheckGpuDriverAge,
            CheckGpuTemperature,
            CheckGpuThrottling,
            CheckBatteryHealth,
            CheckBatteryDrain,
            CheckFirmwareAndSecurity,
            CheckUptime,
            CheckSensorAvailability,
        };
    }

    /// <summary>
    /// Runs every rule against the snapshot and builds the report. The rules' exceptions are
    /// absorbed per rule, so apart from the snapshot's own properties being read, a failing rule
    /// never aborts the analysis.
    /// </summary>
    public DiagnosticReport Analyze(MachineData data, DiagnosticOptions? options = null)
    {
        // Start time in local clock time, used only to compute Duration at the end.
        var startedAt = DateTime.Now;
        var findings = new List<DiagnosticFinding>();
        var notes = new List<string>();
        // A missing options object falls back to a fresh DiagnosticOptions, so every
        // threshold-based rule sees its default thresholds.
        var opts = options ?? new DiagnosticOptions();

        foreach (var rule in _rules)
        {
            // Each rule has its own try block so that one rule throwing, for example on unexpected
            // sensor data, costs only that rule's finding; the others still run.
            try
            {
                var finding = rule(data, opts);
                if (finding is not null)
                {
                    findings.Add(finding);
                }
            }
            catch (Exception ex)
            {
                // The note carries the exception message but not which rule failed.
                notes.Add($"Una comprobacion no pudo completarse: {ex.Message}");
            }
        }

        // Fires only when every rule returned null or threw. Because failures add notes rather
        // than findings, they also lead here.
        if (findings.Count == 0)
        {
            findings.Add(new DiagnosticFinding
            {
                Id = "general.correcto",
                Title = "No se detectaron problemas",
                Category = "Sistema",
                Severity = Severity.Info,
                Meaning = "Todas las comprobaciones que LanroDor puede hacer sin privilegios de administrador han pasado sin incidencias.",
                ProbableCause = null,
                WhatToCheck = new[] { "No hay nada que corregir por ahora" },
                Evidence = new[] { $"Comprobaciones realizadas: {_rules.Count}" },
                RelatedPage = "Diagnóstico"
            });
        }

        // Bucketing by severity. The >= comparison relies on the enum order, so any severity
        // ranked at or above Alta counts as critical. Media and Baja are matched exactly, so
        // findings of any other severity fall into none of the three lists.
        var critical = findings.Where(f => f.Severity >= Severity.Alta).ToList();
        var onlyMedium = findings.Where(f => f.Severity == Severity.Media).ToList();
        var onlyLow = findings.Where(f => f.Severity == Severity.Baja).ToList();

        StatusLevel level;
        string title;
        string explanation;

        // Critical findings take precedence over everything else. For example, one Alta finding
        // plus three Media findings gives Problem, while two Media and one Baja give Warning.
        if (critical.Count > 0)
        {
            level = StatusLevel.Problem;
            title = "Se detectaron problemas que conviene atender";
            explanation = "Hay al menos una condicion objetivamente mala. Revisa la lista: cada elemento explica el motivo y los datos que lo sustentan.";
        }
        else if (onlyMedium.Count > 0 || onlyLow.Count > 0)
        {
            level = StatusLevel.Warning;
            // The count covers only Media and Baja findings. In the example above the title reads
            // "Se detectaron 3 elementos…"; Info findings are not counted.
            title = $"Se detectaron {onlyMedium.Count + onlyLow.Count} elementos que conviene revisar";
            explanation = "El equipo funciona, pero algunas condiciones pueden mejorarse. Cada aviso indica que significa y que revisar.";
        }
        else
        {
            // Reached when no finding is Alta, Media or Baja, such as when only the fallback
            // finding or Info-level findings are present.
            level = StatusLevel.Ok;
            title = "Sistema funcionando correctamente";
            explanation = "No se encontraron condiciones que requieran atencion.";
        }

        // Nota informativa cuando faltan datos por no tener privilegios de administrador.
        if (!data.OperatingSystem.IsElevated)
        {
            // These notes are appended after the rules have run, so any rule-failure notes appear
            // before them. They depend only on IsElevated, not on which values were actually
            // missing.
            notes.Add("LanroDor se ejecuta sin privilegios de administrador: el TPM, el arranque seguro, la temperatura del procesador por ACPI y los datos SMART de los discos NVMe no estan accesibles. Se muestran como 'No disponible' en lugar de estimarse. Puedes reiniciar la aplicacion con permisos elevados desde el aviso que aparece en esas pestanas.");
            notes.Add("Datos no comprobados en este analisis: TPM, arranque seguro y temperatura del procesador por ACPI.");
        }

        // GeneratedAt and the end of Duration come from separate DateTime.Now calls. Duration
        // therefore covers the rules plus the report assembly.
        return new DiagnosticReport
        {
            GeneratedAt = DateTime.Now,
            Findings = findings,
            OverallLevel = level,
            OverallTitle = title,
            OverallExplanation = explanation,
            InformativeNotes = notes,
            Duration = DateTime.Now - startedAt
        };
    }

    /// <summary>
    /// Reports only when exactly one memory channel is in use; any other channel count returns
    /// null.
    /// </summary>
    private static DiagnosticFinding? CheckSingleChannel(MachineData data, DiagnosticOptions options)
    {
        if (data.Memory.ChannelCount != 1)
        {
            return null;
        }

        // The evidence reuses the reasons already computed for Memory.Health rather than building
        // its own lines.
        return new DiagnosticFinding
        {
            Id = "ram.single-channel",
            Title = "La memoria funciona en un solo canal",
            Category = "Memoria RAM",
            Severity = Severity.Media,
            Meaning = "La placa tiene varios canales de memoria, pero solo uno esta en uso. El ancho de banda disponible para el procesador y para la grafica integrada es aproximadamente la mitad.",
            ProbableCause = "Solo hay un modulo instalado, o los modulos estan en zocalos que no forman pareja.",
            WhatToCheck = new[]
            {
                "Comprobar si la placa tiene un zocalo libre para un segundo modulo",
                "Instalar dos modulos de caracteristicas equivalentes en los zocalos del mismo canal par"
            },
            Evidence = data.Memory.Health.Reasons,
            RelatedPage = "RAM"
        };
    }

    private static DiagnosticFinding? CheckMemorySpeed(MachineData data, DiagnosticOptions options)
    {
        // Needs both speeds known and the rated speed to exceed the configured one by at least 200
        // MT/s. For example, rated 3200 with configured 2133 gives a gap of 1067 and fires, and a
        // gap of exactly 200 also fires. Rated 3200 with configured 3066 gives 134 and is ignored,
        // and a configured speed above the rated one gives a negative gap and is ignored too.
        if (data.Memory.ConfiguredSpeedMtps is not { } configured ||
            data.Memory.RatedSpeedMtps is not { } rated ||
            rated - configured < 200)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "ram.velocidad-baja",
            Title = "La memoria funciona por debajo de su velocidad nominal",
            Category = "Memoria RAM",
            Severity = Severity.Media,
            Meaning = $"Los modulos estan anunciados a {rated} MT/s pero funcionan a {configured} MT/s.",
            ProbableCause = "El perfil XMP o EXPO esta desactivado en la UEFI, o la placa no sostiene esa velocidad con esta configuracion.",
            WhatToCheck = new[]
            {
                "Entrar en la UEFI y activar el perfil de memoria (XMP en Intel, EXPO o DOCP en AMD)",
                "Comprobar que la placa soporta esa velocidad con el numero de modulos instalado"
            },
            Evidence = new[] { $"Velocidad configurada: {configured} MT/s", $"Velocidad nominal: {rated} MT/s" },
            RelatedPage = "RAM"
        };
    }

    private static DiagnosticFinding? CheckLowMemory(MachineData data, DiagnosticOptions options)
    {
        // The threshold is 8 × 1024³ = 8,589,934,592 bytes. The L suffix keeps the multiplication
        // in long, since that product does not fit in an int. An unknown total never produces a
        // finding.
        if (data.Memory.TotalPhysicalBytes is not { } total || total >= 8L * 1024 * 1024 * 1024)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "ram.insuficiente",
            Title = "Memoria instalada por debajo de 8 GB",
            Category = "Memoria RAM",
            Severity = Severity.Media,
            Meaning = "Con menos de 8 GB, Windows recurre al archivo de paginacion con frecuencia, lo que produce pausas y ralentizaciones.",
            ProbableCause = "Configuracion de memoria de origen o ampliacion incompleta.",
            WhatToCheck = new[]
            {
                "Comprobar el uso de memoria con las aplicaciones habituales abiertas",
                "Ampliar la memoria si el uso supera el 80 % de forma sostenida"
            },
            Evidence = new[] { $"Memoria total: {Fmt.Bytes(total)}" },
            RelatedPage = "RAM"
        };
    }

    private static DiagnosticFinding? CheckMemoryUsageHigh(MachineData data, DiagnosticOptions options)
    {
        // The threshold is inclusive: 90 % fires and 89.9 % does not. Meaning rounds with "0"
        // while Evidence keeps one decimal, so 92.46 is shown as 92 and 92.5.
        if (data.MemoryUsedPercent is not { } used || used < 90)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "ram.uso-alto",
            Title = "Uso de memoria muy alto en este momento",
            Category = "Memoria RAM",
            Severity = Severity.Baja,
            Meaning = $"El sistema esta usando el {used:0} % de la memoria fisica. Con ese nivel, Windows empieza a paginar en disco.",
            ProbableCause = "Muchas aplicaciones abiertas, o una aplicacion con fuga de memoria.",
            WhatToCheck = new[]
            {
                "Revisar la pestana RAM y cerrar las aplicaciones que mas memoria consuman",
                "Cerrar las aplicaciones que no se esten usando"
            },
            Evidence = new[] { $"Uso actual: {used:0.#} %", $"Disponible: {Fmt.Bytes(data.MemoryAvailableBytes)}" },
            RelatedPage = "RAM"
        };
    }

    private static DiagnosticFinding? CheckDisplayRefresh(MachineData data, DiagnosticOptions options)
    {
        // A display counts as lowered only when both rates are known and the maximum exceeds the
        // current rate by at least 5 Hz. For example, 165 Hz max running at 60 Hz fires, while 60
        // against 59 does not.
        var lowered = data.Displays
            .Where(d => d.CurrentRefreshHz is { } cur && d.MaxRefreshHz is { } max && max - cur >= 5)
            .ToList();

        if (lowered.Count == 0)
        {
            return null;
        }

        // Only the first lowered display is reported; any others are not mentioned.
        var display = lowered[0];
        return new DiagnosticFinding
        {
            Id = "pantalla.frecuencia-baja",
            Title = "Monitor configurado por debajo de su frecuencia maxima",
            Category = "Pantallas",
            Severity = Severity.Media,
            Meaning = $"El monitor admite {display.MaxRefreshHz} Hz pero esta trabajando a {display.CurrentRefreshHz} Hz, por lo que se pierde fluidez.",
            ProbableCause = "Windows elige 60 Hz de forma predeterminada al conectar una pantalla nueva; tambien puede ser un limite del cable o del puerto.",
            WhatToCheck = new[]
            {
                "Abrir Configuracion de pantalla avanzada y seleccionar la frecuencia maxima",
                "Si la frecuencia no aparece, comprobar el cable (DisplayPort o HDMI 2.1) y el puerto usado"
            },
            Evidence = new[]
            {
                $"Pantalla: {display.ManufacturerName} {display.ModelName}",
                $"Frecuencia actual: {display.CurrentRefreshHz} Hz",
                $"Frecuencia maxima: {display.MaxRefreshHz} Hz"
            },
            RelatedPage = "Pantallas"
        };
    }

    private static DiagnosticFinding? CheckDisplayResolution(MachineData data, DiagnosticOptions options)
    {
        // Only displays whose native width and height are both known are checked. A mismatch in
        // either dimension counts, so 1920×1080 on a 2560×1440 panel is flagged.
        var off = data.Displays
            .Where(d => d.NativeWidth is { } nw && d.NativeHeight is { } nh &&
                        (d.CurrentWidth != nw || d.CurrentHeight != nh))
            .ToList();

        if (off.Count == 0)
        {
            return null;
        }

        // As with refresh rate, only the first display not at native resolution is described.
        var d = off[0];
        return new DiagnosticFinding
        {
            Id = "pantalla.resolucion-no-nativa",
            Title = "Resolucion distinta de la nativa del panel",
            Category = "Pantallas",
            Severity = Severity.Media,
            Meaning = $"La pantalla esta mostrando {d.CurrentWidth}×{d.CurrentHeight} cuando su resolucion nativa es {d.NativeWidth}×{d.NativeHeight}. Cualquier resolucion que no sea la nativa reduce la nitidez porque obliga a escalar.",
            ProbableCause = "Configuracion manual de resolucion, o escalado establecido por una aplicacion.",
            WhatToCheck = new[] { "Ajustar la resolucion en Configuracion de pantalla a la nativa del panel" },
            Evidence = new[] { $"Actual: {d.CurrentWidth}×{d.CurrentHeight}", $"Nativa: {d.NativeWidth}×{d.NativeHeight}" },
            RelatedPage = "Pantallas"
        };
    }

    /// <summary>
    /// Translates health levels that are computed elsewhere into findings: Problem becomes Alta and
    /// Warning becomes Media. Other levels are skipped.
    /// </summary>
    private static DiagnosticFinding? CheckDiskHealth(MachineData data, DiagnosticOptions options)
    {
        // Returns on the first disk, in list order, whose level is Problem or Warning. A Warning
        // on an earlier disk is therefore reported in place of a Problem on a later one. The Id
        // includes the disk index.
        foreach (var disk in data.Disks)
        {
            if (disk.Health.Level == StatusLevel.Problem)
            {
                return new DiagnosticFinding
                {
                    Id = $"disco.riesgo.{disk.Index}",
                    Title = $"Estado preocupante en {disk.Model}",
                    Category = "Almacenamiento",
                    Severity = Severity.Alta,
                    Meaning = disk.Health.Explanation,
                    ProbableCause = "Los datos SMART de la unidad indican desgaste avanzado o errores registrados.",
                    WhatToCheck = new[]
                    {
                        "Guardar copia de seguridad de los datos importantes cuanto antes",
                        "Comprobar la unidad con la herramienta oficial del fabricante"
                    },
                    Evidence = disk.Health.Reasons,
                    RelatedPage = "Disco"
                };
            }
            if (disk.Health.Level == StatusLevel.Warning)
            {
                return new DiagnosticFinding
                {
                    Id = $"disco.revisar.{disk.Index}",
                    Title = $"Revisar el estado de {disk.Model}",
                    Category = "Almacenamiento",
                    Severity = Severity.Media,
                    Meaning = disk.Health.Explanation,
                    ProbableCause = "Desgaste o temperatura por encima de lo deseable.",
                    WhatToCheck = disk.Health.Suggestions.Count > 0
                        ? disk.Health.Suggestions
                        : new[] { "Vigilar la unidad en los proximos dias" },
                    Evidence = disk.Health.Reasons,
                    RelatedPage = "Disco"
                };
            }
        }

        return null;
    }

    private static DiagnosticFinding? CheckDiskSpace(MachineData data, DiagnosticOptions options)
    {
        foreach (var disk in data.Disks)
        {
            foreach (var volume in disk.Volumes)
            {
                // Volumes with an unknown usage or below 90 % are skipped. The first volume at or
                // above 90 %, across all disks in order, ends the search.
                if (volume.UsedPercent is not { } used || used < 90)
                {
                    continue;
                }

                return new DiagnosticFinding
                {
                    Id = $"disco.espacio.{volume.DriveLetter}",
                    Title = $"La unidad {volume.DriveLetter}: esta al {used:0} % de su capacidad",
                    Category = "Almacenamiento",
                    Severity = used >= 95 ? Severity.Alta : Severity.Media,
                    Meaning = "Un volumen casi lleno reduce el rendimiento de escritura de los SSD y puede impedir que Windows aplique actualizaciones.",
                    ProbableCause = "Acumulacion de archivos temporales, juegos instalados o copias de seguridad locales.",
                    WhatToCheck = new[]
                    {
                        "Liberar espacio con el Sensor de almacenamiento de Windows",
                        "Mover archivos grandes a otra unidad",
                        "Comprobar la carpeta de descargas y los archivos temporales"
                    },
                    Evidence = new[]
                    {
                        $"Tamano del volumen: {Fmt.Bytes(volume.SizeBytes)}",
                        $"Libre: {Fmt.Bytes(volume.FreeBytes)}"
                    },
                    RelatedPage = "Disco"
                };
            }
        }

        return null;
    }

    private static DiagnosticFinding? CheckDiskTemperature(MachineData data, DiagnosticOptions options)
    {
        // Picks the first disk whose known temperature reaches the warning threshold. The severity
        // then compares that same temperature with the problem threshold. With hypothetical
        // thresholds of 60 and 70, a 65 °C disk gives Media and a 72 °C disk gives Alta. The "??
        // 0" only satisfies the nullable type, since the filter already guarantees a value.
        var hot = data.Disks.FirstOrDefault(d => d.TemperatureC is { } t && t >= options.DiskTemperatureWarningC);
        if (hot is null)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = $"disco.temperatura.{hot.Index}",
            Title = "Temperatura alta en el disco",
            Category = "Temperaturas y refrigeracion",
            Severity = (hot.TemperatureC ?? 0) >= options.DiskTemperatureProblemC ? Severity.Alta : Severity.Media,
            Meaning = $"El disco alcanza {hot.TemperatureC} °C. Por encima de {options.DiskTemperatureWarningC:0.#} °C muchos SSD reducen su velocidad para protegerse.",
            ProbableCause = "Ventilacion insuficiente o carga de trabajo intensa y sostenida.",
            WhatToCheck = new[]
            {
                "Comprobar que las rejillas de ventilacion no estan obstruidas",
                "Evitar trabajos intensivos de disco en superficies blandas"
            },
            Evidence = new[] { $"Temperatura medida: {hot.TemperatureC} °C" },
            RelatedPage = "Disco"
        };
    }

    private static DiagnosticFinding? CheckCpuTemperature(MachineData data, DiagnosticOptions options)
    {
        // No reading means no finding here; a missing CPU temperature is reported instead by
        // CheckSensorAvailability. The warning threshold is inclusive.
        if (data.CpuTemperatureC is not { } temp || temp < options.CpuTemperatureWarningC)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "cpu.temperatura",
            Title = "Temperatura del procesador muy alta",
            Category = "Temperaturas y refrigeracion",
            Severity = temp >= options.CpuTemperatureProblemC ? Severity.Alta : Severity.Media,
            Meaning = $"El procesador alcanza {temp:0} °C. A partir de cierto punto el propio procesador reduce su frecuencia para protegerse.",
            ProbableCause = "Refrigeracion insuficiente, polvo en el disipador o pasta termica degradada.",
            WhatToCheck = new[]
            {
                "Limpiar el polvo de las salidas de aire",
                "Comprobar en la pestana Sensores si la frecuencia baja cuando la temperatura sube"
            },
            Evidence = new[] { $"Temperatura medida: {temp:0} °C" },
            RelatedPage = "Sensores"
        };
    }

    private static DiagnosticFinding? CheckGpuDriverAge(MachineData data, DiagnosticOptions options)
    {
        // Only drivers more than 365 days old qualify, and only the first such GPU is reported.
        var gpu = data.Gpus.FirstOrDefault(g => g.DriverAgeDays is { } d && d > 365);
        if (gpu is null)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = $"gpu.controlador.{gpu.Index}",
            Title = "Controlador de la GPU desactualizado",
            Category = "Graficos",
            Severity = gpu.DriverAgeDays > 730 ? Severity.Media : Severity.Baja,
            Meaning = $"El controlador de {gpu.Name} tiene {gpu.DriverAgeDays} dias. Los controladores antiguos pueden rendir menos en juegos y aplicaciones recientes.",
            ProbableCause = "No se ha actualizado el controlador desde su instalacion.",
            WhatToCheck = new[]
            {
                "Comprobar la version mas reciente en la web oficial del fabricante de la GPU",
                "Instalar el controlador con la opcion de instalacion limpia"
            },
            Evidence = new[]
            {
                $"Controlador instalado: {gpu.DriverVersionDisplay}",
                $"Fecha: {Fmt.Date(gpu.DriverDate, includeTime: false)}"
            },
            RelatedPage = "GPU"
        };
    }

    private static DiagnosticFinding? CheckGpuTemperature(MachineData data, DiagnosticOptions options)
    {
        // Mirrors the CPU rule, using the GPU thresholds from the options; an unknown temperature
        // returns null.
        if (data.GpuTemperatureC is not { } temp || temp < options.GpuTemperatureWarningC)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "gpu.temperatura",
            Title = "Temperatura alta en la tarjeta grafica",
            Category = "Temperaturas y refrigeracion",
            Severity = temp >= options.GpuTemperatureProblemC ? Severity.Alta : Severity.Media,
            Meaning = $"La GPU alcanza {temp:0} °C. Las GPU modernas pueden reducir su frecuencia a partir de unos {options.GpuTemperatureWarningC:0.#} °C.",
            ProbableCause = "Refrigeracion insuficiente, perfil de ventiladores conservador o carga sostenida.",
            WhatToCheck = new[]
            {
                "Revisar el perfil de ventiladores en la utilidad del fabricante",
                "Comprobar que las salidas de aire no estan bloqueadas"
            },
            Evidence = new[] { $"Temperatura medida: {temp:0} °C" },
            RelatedPage = "GPU"
        };
    }

    private static DiagnosticFinding? CheckGpuThrottling(MachineData data, DiagnosticOptions options)
    {
        // Works on a text summary produced elsewhere. A null text, or one containing "Sin
        // reduccion", means no active limit, and any other text is treated as a limit in effect.
        var text = data.GpuThrottleText;
        if (text is null || text.Contains("Sin reduccion", StringComparison.OrdinalIgnoreCase))
        {
            return null;
        }

        // Both the accented and unaccented spellings are matched, ignoring case. A thermal cause
        // raises the severity from Baja to Media and changes the title and probable cause.
        var thermal = text.Contains("termico", StringComparison.OrdinalIgnoreCase) ||
                      text.Contains("térmico", StringComparison.OrdinalIgnoreCase);

        return new DiagnosticFinding
        {
            Id = "gpu.throttling",
            Title = thermal ? "La GPU esta reduciendo su frecuencia por temperatura" : "La GPU esta reduciendo su frecuencia",
            Category = "Graficos",
            Severity = thermal ? Severity.Media : Severity.Baja,
            Meaning = "El controlador de la GPU informa que en este momento hay una limitacion activa, por lo que la tarjeta no esta dando su maximo rendimiento.",
            ProbableCause = thermal
                ? "Limite termico alcanzado: la refrigeracion no logra disipar el calor generado."
                : "Limite de potencia, relojes fijados por una aplicacion o la GPU en reposo.",
            WhatToCheck = new[]
            {
                "Comprobar el motivo indicado en la pestana GPU",
                "Si es termico, mejorar la ventilacion o revisar el perfil del ventilador"
            },
            Evidence = new[] { "Motivos informados por el controlador: " + text },
            RelatedPage = "GPU"
        };
    }

    private static DiagnosticFinding? CheckBatteryHealth(MachineData data, DiagnosticOptions options)
    {
        // Requires a present battery with a known health percentage below 80. For example, 72
        // gives Media and the meaning "un 28 % menor", while 55 gives Alta because it is below 60.
        if (!data.Battery.Present ||
            data.Battery.HealthPercent is not { } health ||
            health >= 80)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "bateria.salud",
            Title = $"La bateria conserva el {health:0} % de su capacidad",
            Category = "Bateria",
            Severity = health < 60 ? Severity.Alta : Severity.Media,
            Meaning = $"La capacidad maxima actual es un {100 - health:0} % menor que la de diseno, por lo que la autonomia es proporcionalmente menor.",
            ProbableCause = "Envejecimiento normal de las celdas de litio por ciclos de carga y exposicion al calor.",
            WhatToCheck = new[]
            {
                "Valorar la sustitucion si la autonomia ya no cubre el uso habitual",
                "Comprobar si el fabricante ofrece recambio oficial"
            },
            Evidence = new[]
            {
                "Capacidad de diseno: " + Fmt.MilliWattHours(data.Battery.DesignCapacityMwh),
                "Capacidad actual: " + Fmt.MilliWattHours(data.Battery.FullChargeCapacityMwh),
                "Ciclos: " + Fmt.Integer(data.Battery.CycleCount)
            },
            RelatedPage = "Bateria"
        };
    }

    private static DiagnosticFinding? CheckBatteryDrain(MachineData data, DiagnosticOptions options)
    {
        // Only a battery that is discharging, meaning present, not on AC and with a known rate, is
        // evaluated. The rate is in milliwatts.
        if (!data.Battery.Present || data.Battery.IsOnAc || data.Battery.DischargeRateMw is not { } rate)
        {
            return null;
        }

        // Converts milliwatts to watts. A draw below 25 W is ignored, from 25 W it is Baja, and
        // from 45 W it is Media; for example, 30000 mW gives 30 W and Baja.
        var watts = rate / 1000.0;
        if (watts < 25)
        {
            return null;
        }

        // Remaining energy divided by the draw. For example, 50000 mWh full capacity at 60 % gives
        // 30000 mWh, and at 30000 mW that is 1.0 hours. Division by zero cannot occur, because
        // rate is at least 25000 mW by this point. A missing or zero capacity, or an unknown
        // charge level, leaves the estimate null and drops it from Meaning.
        var estimate = data.Battery.FullChargeCapacityMwh is { } capacity && data.Battery.ChargePercent is { } percent && capacity > 0
            ? capacity * (percent / 100.0) / rate // horas = (mWh restantes) / (mW)
            : (double?)null;

        return new DiagnosticFinding
        {
            Id = "bateria.consumo",
            Title = "La bateria se esta descargando a un ritmo alto",
            Category = "Bateria",
            Severity = watts >= 45 ? Severity.Media : Severity.Baja,
            Meaning = $"El consumo instantaneo es de {watts:0.0} W." + (estimate is null ? string.Empty : " A ese ritmo, la autonomia estimada es de unas " + Fmt.Hours(estimate) + "."),
            ProbableCause = "Carga de trabajo intensa (juegos, compilacion, renderizado), brillo alto o plan de energia de maximo rendimiento.",
            WhatToCheck = new[]
            {
                "Usar el plan de energia equilibrado cuando no se necesite el maximo rendimiento",
                "Reducir el brillo de la pantalla",
                "Registrar una sesion de consumo desde la pestana Bateria para comparar escenarios"
            },
            Evidence = new[] { "Tasa de descarga: " + Fmt.Watts(watts, 1) },
            RelatedPage = "Bateria"
        };
    }

    /// <summary>
    /// Collects up to three independent firmware conditions and folds them into one Baja finding,
    /// which is returned only when at least one condition holds.
    /// </summary>
    private static DiagnosticFinding? CheckFirmwareAndSecurity(MachineData data, DiagnosticOptions options)
    {
        var bios = data.Motherboard;
        var notes = new List<string>();

        // Comparing with == false means only a definite false adds a note. If these flags are
        // nullable, an unknown value, as when not elevated, adds nothing.
        if (bios.SecureBoot.Enabled == false)
        {
            notes.Add("el arranque seguro esta desactivado");
        }
        if (bios.Tpm.Enabled == false)
        {
            notes.Add("el TPM no esta habilitado");
        }
        if (bios.BiosDate is { } biosDate)
        {
            var age = DateTime.Now - biosDate;
            // 365 × 4 = 1460 days, an approximation of four years that ignores leap days. The age
            // is measured against the local clock.
            if (age.TotalDays > 365 * 4)
            {
                notes.Add($"la BIOS tiene mas de cuatro anos (version {Fmt.Text(bios.BiosVersion)} de {Fmt.Date(biosDate, includeTime: false)})");
            }
        }

        if (notes.Count == 0)
        {
            return null;
        }

        // The same note list feeds both the joined Meaning sentence and the Evidence lines.
        return new DiagnosticFinding
        {
            Id = "sistema.firmware",
            Title = "Funciones de plataforma a revisar",
            Category = "Sistema",
            Severity = Severity.Baja,
            Meaning = "Se detectaron condiciones del firmware que conviene revisar: " + string.Join(", ", notes) + ".",
            ProbableCause = "Configuracion del firmware o falta de actualizaciones del fabricante.",
            WhatToCheck = new[]
            {
                "Revisar la configuracion de seguridad en la UEFI",
                "Comprobar en la web del fabricante si hay una version de BIOS mas reciente"
            },
            Evidence = notes,
            RelatedPage = "Placa"
        };
    }

    private static DiagnosticFinding? CheckUptime(MachineData data, DiagnosticOptions options)
    {
        // Fires only when uptime is strictly more than 14 days, so exactly 14.0 days does not
        // qualify. An unknown uptime returns null.
        if (data.OperatingSystem.Uptime is not { } uptime || uptime.TotalDays <= 14)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "sistema.uptime",
            Title = "El equipo lleva mucho tiempo encendido sin reiniciar",
            Category = "Sistema",
            Severity = Severity.Baja,
            Meaning = "Windows lleva encendido " + Fmt.Duration(uptime) + ". Las actualizaciones pendientes y ciertas tareas de mantenimiento solo se aplican al reiniciar.",
            ProbableCause = "Uso continuado con suspension en lugar de apagado o reinicio.",
            WhatToCheck = new[] { "Reiniciar el equipo cuando sea posible" },
            Evidence = new[] { "Encendido desde: " + Fmt.Date(data.OperatingSystem.LastBootTime) },
            RelatedPage = "Sistema"
        };
    }

    /// <summary>
    /// Lists the sensors that could not be read and reports them at Info level. Whenever this rule
    /// fires, the findings are non-empty, so the "no problems" fallback in Analyze is not added.
    /// </summary>
    private static DiagnosticFinding? CheckSensorAvailability(MachineData data, DiagnosticOptions options)
    {
        var missing = new List<string>();

        // This flag is static state read directly rather than taken from the snapshot, so it
        // reflects NVML availability at analysis time.
        if (!NvmlGpu.Available)
        {
            missing.Add("sensores NVIDIA (NVML no disponible)");
        }
        // All returns true for an empty sequence, so a snapshot with no disks at all also reports
        // disk temperature as missing.
        if (data.Disks.All(d => d.TemperatureC is null))
        {
            missing.Add("temperatura de los discos");
        }
        if (data.CpuTemperatureC is null)
        {
            missing.Add("temperatura del procesador");
        }

        // When every checked sensor is readable the rule stays silent.
        if (missing.Count == 0)
        {
            return null;
        }

        return new DiagnosticFinding
        {
            Id = "sensores.no-disponibles",
            Title = "Algunos sensores no estan disponibles en este equipo",
            Category = "Temperaturas y refrigeracion",
            Severity = Severity.Info,
            Meaning = "LanroDor solo muestra sensores que el equipo expone de verdad. Los siguientes no se pudieron leer: " + string.Join(", ", missing) + ". No se estiman valores sustitutos.",
            ProbableCause = "El firmware o el controlador no publican ese dato, o requiere permisos de administrador.",
            WhatToCheck = new[]
            {
                "Ejecutar LanroDor como administrador para intentar acceder a mas sensores",
                "Comprobar si el fabricante ofrece una utilidad que si los exponga"
            },
            Evidence = missing.ToArray(),
            RelatedPage = "Sensores",
            IsConfirmed = true
        };
    }
}
