/*
 * Writes the report twice into one temporary root, once with sensitive rows and once without. It
 * then reads every file back to check the summary, the table rows and whether a serial marked
 * sensitive appears.
 */
using LanroDor.Core.Models;
using LanroDor.Core.Reports;

namespace LanroDor.Core.Tests;

public class ReportWriterTests
{
    [Fact]
    public void WriteAll_writes_the_summary_and_the_tables_and_leaves_sensitive_rows_out_when_asked()
    {
        var machine = TestMachine.Build();
        // The memory serial is flagged as sensitive, so it must appear only in the report written
        // without hiding.
        var data = machine with
        {
            Memory = machine.Memory with { Advanced = [DataField.Of("Numero de serie (SPD)", "SN-RAM-456", "Win32_PhysicalMemory", sensitive: true)] },
        };
        string root = Path.Combine(Path.GetTempPath(), "ReportWriterTests-" + Guid.NewGuid().ToString("N"));
        try
        {
            var shown = ReportWriter.WriteAll(data, hideSensitive: false, root);
            var hidden = ReportWriter.WriteAll(data, hideSensitive: true, root);

            // Each call gets its own folder, so the second run does not overwrite the first.
            Assert.NotEqual(shown.Folder, hidden.Folder);
            Assert.All(shown.Files.Concat(hidden.Files), f => Assert.True(File.Exists(f), f));
            string Text(ReportResult r) => string.Join("\n", r.Files.Select(File.ReadAllText));
            string all = Text(hidden);
            Assert.Contains(SummaryBuilder.Build(data), all);
            Assert.Contains("Modelo: Ryzen 7 5800X", all);
            Assert.Contains("Cache L1 total: No expuesta por Windows", all);
            Assert.Contains("Zocalos totales: 4", all);
            Assert.Contains("[Samsung 980]", all);
            // 1 000 204 886 016 bytes / 2^30 ≈ 931.5, so the capacity is shown in binary
            // gigabytes.
            Assert.Contains("Capacidad: 931.5 GB", all);
            Assert.Contains("Numero de serie (SPD): SN-RAM-456", Text(shown));
            Assert.DoesNotContain("SN-RAM-456", all);
        }
        finally
        {
            if (Directory.Exists(root)) Directory.Delete(root, recursive: true);
        }
    }
}
