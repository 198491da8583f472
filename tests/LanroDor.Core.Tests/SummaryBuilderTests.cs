/*
 * Builds the plain-text summary from the test machine with Secure Boot set off. It checks the
 * header, one line from each section and the closing line.
 */
using LanroDor.Core.Models;
using LanroDor.Core.Reports;

namespace LanroDor.Core.Tests;

public class SummaryBuilderTests
{
    [Fact]
    public void Build_prints_each_section_of_the_snapshot()
    {
        var machine = TestMachine.Build();
        string text = SummaryBuilder.Build(machine with { Motherboard = machine.Motherboard with { SecureBoot = FeatureState.No("Arranque seguro") } });

        Assert.StartsWith("=== InfoTotal · resumen del equipo ===", text);
        Assert.Contains("[CPU] Ryzen 7 5800X", text);
        Assert.Contains("Nucleos: 8 · Hilos: 16 · Socket: AM4", text);
        Assert.Contains("[GPU] GeForce RTX 3070", text);
        // 32L << 30 bytes prints as 32.0 GB.
        Assert.Contains("[RAM] 32.0 GB DDR4", text);
        Assert.Contains("Modulos: 2 de 4 zocalos", text);
        Assert.Contains("[Disco] Samsung 980 · 931.5 GB", text);
        Assert.Contains("Estado: ✔ Correcto", text);
        Assert.Contains("Encendido: 5 h 0 min", text);
        // TPM is left unset in the test machine, and it prints as "No se pudo comprobar".
        Assert.Contains("Arranque seguro: Desactivado · TPM: No se pudo comprobar", text);
        // The empty BatteryInfo yields no battery section at all.
        Assert.DoesNotContain("[Bateria]", text);
        Assert.EndsWith("=== fin del resumen ===" + Environment.NewLine, text);
    }
}
