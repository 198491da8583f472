/*
 * Builds the CPU, battery and memory tables from the test machine. It checks that each label the
 * tabs look up is present, and also checks the text of one derived speed row.
 */
using LanroDor.Core.Models;

namespace LanroDor.Core.Tests;

public class TablesTests
{
    /// <summary>The labels CpuTabView, BatteryTabView and MemoryTabView pick with AddBlock: a renamed one would empty its row.</summary>
    [Fact]
    public void Every_label_a_tab_picks_exists_in_its_table()
    {
        var machine = TestMachine.Build();

        // The test machine fills only a few CPU fields, so these rows are expected even when their
        // values are missing.
        AssertHasLabels(Tables.Cpu(machine.Cpu),
            "Fabricante", "Modelo", "Codename", "Familia", "Arquitectura", "Paquete", "Socket / encapsulado", "Topologia",
            "Familia CPUID", "Modelo CPUID", "Stepping CPUID", "Stepping", "Revision", "Microcodigo", "Firma CPUID",
            "Nucleos fisicos", "Hilos logicos", "P-Cores", "E-Cores",
            "Frecuencia nominal", "Frecuencia boost nominal",
            "Cache L1", "Cache L1 datos", "Cache L1 instrucciones", "Cache L2", "Cache L3", "Topologia de cache",
            "Virtualizacion (firmware)", "Hipervisor presente", "Instrucciones detectadas");
        // BatteryInfo is empty in the test machine, yet every one of these rows is still expected.
        AssertHasLabels(Tables.Battery(machine.Battery),
            "Capacidad de diseno", "Capacidad maxima actual", "Energia restante",
            "Fabricante", "Quimica", "Ciclos de carga", "Fecha de fabricacion");
        AssertHasLabels(Tables.Memory(machine.Memory, null, null, null),
            "Memoria total", "Tipo", "Velocidad configurada", "Velocidad efectiva", "Velocidad nominal de los modulos",
            "Canales", "Numero de canales", "Modulos instalados", "Zocalos totales", "Zocalos libres",
            "Timings (tCL, tRCD, tRP, tRAS)");
        // Windows already gives the configured speed in MT/s: the double data rate is not counted twice.
        Assert.Equal("3200 MT/s (doble tasa de transferencia)",
            Tables.Memory(machine.Memory with { ConfiguredSpeedMtps = 3200 }, null, null, null).Single(f => f.Label == "Velocidad efectiva").Value);
    }

    /// <summary>
    /// Except lists the labels missing from the table, ignoring duplicates and extra table rows; an
    /// empty result means every label was found.
    /// </summary>
    private static void AssertHasLabels(List<DataField> table, params string[] labels) =>
        Assert.Empty(labels.Except(table.Select(f => f.Label)));
}
