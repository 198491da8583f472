/*
 * Feeds the hand-built test machine through the diagnostic engine with the user's warning
 * thresholds, changing only the CPU temperature. Each test then checks the findings, the overall
 * level and the Spanish texts shown to the user.
 */
using LanroDor.Core.Diagnostics;
using LanroDor.Core.Models;

namespace LanroDor.Core.Tests;

public class DiagnosticEngineTests
{
    // The Diagnóstico tab builds its options from the user's warning thresholds (CPU, GPU, disk).
    private static readonly DiagnosticOptions UserThresholds = DiagnosticOptions.FromWarningThresholds(85, 90, 75);

    [Fact]
    public void Analyze_warns_of_a_cpu_past_the_users_threshold()
    {
        // 88 °C is above the 85 °C CPU threshold, so a single medium finding raises the overall
        // level to Warning.
        var report = new DiagnosticEngine().Analyze(TestMachine.Build() with { CpuTemperatureC = 88 }, UserThresholds);

        var finding = Assert.Single(report.Findings, f => f.Id == "cpu.temperatura");
        Assert.Equal(Severity.Media, finding.Severity);
        Assert.Equal(StatusLevel.Warning, report.OverallLevel);
        Assert.Equal("Se detectaron 1 elementos que conviene revisar", report.OverallTitle);
    }

    [Fact]
    public void Analyze_finds_a_healthy_machine_in_order()
    {
        var report = new DiagnosticEngine().Analyze(TestMachine.Build() with { CpuTemperatureC = 70 }, UserThresholds);

        Assert.Equal(StatusLevel.Ok, report.OverallLevel);
        Assert.Equal("Sistema funcionando correctamente", report.OverallTitle);
        Assert.Equal("No se encontraron condiciones que requieran atencion.", report.OverallExplanation);
        // Info findings may still appear; the assertion only rules out severities above Info.
        Assert.DoesNotContain(report.Findings, f => f.Severity > Severity.Info);
    }
}
