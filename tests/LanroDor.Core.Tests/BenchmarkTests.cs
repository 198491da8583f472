/*
 * Runs the benchmark engine for real on this machine: short CPU runs, a 32 MB memory pass and disk
 * runs in a temporary folder. Each test checks success, a positive score and side effects. The
 * file also covers cancelling a run from another thread, and how the static baseline store turns
 * recorded results into a reference range and a rating.
 */
using LanroDor.Core.Benchmarks;
using LanroDor.Core.Models;

namespace LanroDor.Core.Tests;

/// <summary>One class, so the runs share no time with each other and only this class feeds the static BaselineStore.</summary>
public class BenchmarkTests
{
    /// <summary>
    /// xUnit builds a new class instance for each test, so each test gets its own engine; only
    /// BaselineStore is shared between them.
    /// </summary>
    private readonly BenchmarkEngine _engine = new();

    [Fact]
    public void Cpu_run_counts_operations_for_the_requested_time()
    {
        var result = _engine.RunCpuSingleCore(TimeSpan.FromMilliseconds(200));

        Assert.True(result.Success);
        Assert.True(result.Score > 0);
        Assert.InRange(result.Duration.TotalMilliseconds, 200, 5000);
        Assert.Equal(BenchmarkRating.Desconocido, result.Rating); // no baseline recorded for this kind
    }

    [Fact]
    public void Memory_read_walks_the_whole_block()
    {
        var result = _engine.RunMemory("read", 32);

        Assert.True(result.Success);
        Assert.True(result.Score > 0);
        // 32 MB of ints 0..n-1, n = 8 388 608: the sum is n(n-1)/2.
        Assert.Contains(result.Details, d => d.Label == "Suma de control" && d.Value == "35184367894528");
    }

    [Theory]
    [InlineData("write")]
    [InlineData("read")]
    public void Disk_run_measures_in_the_given_folder_and_leaves_no_file(string operation)
    {
        string folder = Directory.CreateTempSubdirectory("lanrodor-bench-").FullName;
        try
        {
            var result = _engine.RunDisk(operation, folder, 64);

            Assert.True(result.Success, result.Error);
            Assert.True(result.Score > 0);
            // The engine must delete its test file, so the folder is expected to be empty.
            Assert.Empty(Directory.EnumerateFileSystemEntries(folder));
        }
        finally
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    [Fact]
    public async Task Cancel_stops_a_running_test_and_marks_it_cancelled()
    {
        // Thirty seconds keeps the run going long enough for the cancel loop below to reach it
        // while it is still working.
        var run = Task.Run(() => _engine.RunCpuSingleCore(TimeSpan.FromSeconds(30)));
        while (!run.IsCompleted)
        {
            _engine.Cancel(); // the "Detener" button, pressed until the run has seen it
            await Task.Delay(50);
        }

        var result = await run;
        Assert.False(result.Success);
        Assert.Equal("Prueba cancelada por el usuario", result.Error);
    }

    [Fact]
    public void Baseline_gives_a_reference_and_a_rating_from_the_third_valid_result()
    {
        // The failed result with score 100 must not count: after it and two valid results there is
        // still no reference.
        BaselineStore.Record(MultiCore(100, success: false));
        BaselineStore.Record(MultiCore(1));
        BaselineStore.Record(MultiCore(3));
        Assert.Null(BaselineStore.GetReference(BenchmarkKind.CpuMultiCore));

        // This third valid result gives the store three scores: 1, 3 and 2.
        BaselineStore.Record(MultiCore(2));
        var result = _engine.RunCpuMultiCore(TimeSpan.FromMilliseconds(100));

        // 25th percentile 1 and 75th percentile 3, widened by 20 %.
        Assert.Equal(0.8, result.Reference?.Low);
        // Low is 1 × 0.8 = 0.8 and High is 3 × 1.2 = 3.6, so a real multi-core score above 3.6
        // rates PorEncima.
        Assert.Equal(3.6, result.Reference?.High);
        Assert.Equal(BenchmarkRating.PorEncima, result.Rating);
    }

    /// <summary>
    /// With a reference of 10 to 20, a score of 15 is inside the range and 25 is above it. The cut
    /// between PorDebajo and AnormalmenteBajo lies somewhere between 6 and 4.
    /// </summary>
    [Theory]
    [InlineData(15, BenchmarkRating.Normal)]
    [InlineData(25, BenchmarkRating.PorEncima)]
    [InlineData(6, BenchmarkRating.PorDebajo)]
    [InlineData(4, BenchmarkRating.AnormalmenteBajo)]
    public void Rate_places_a_score_against_its_reference(double score, BenchmarkRating expected)
    {
        var reference = new BenchmarkReference { Low = 10, High = 20, Basis = "prueba" };

        Assert.Equal(expected, BenchmarkEngine.Rate(score, reference));
    }

    /// <summary>
    /// Builds a result directly, without running anything, so the baseline test controls the exact
    /// scores fed to the store.
    /// </summary>
    private static BenchmarkResult MultiCore(double score, bool success = true) =>
        new() { Kind = BenchmarkKind.CpuMultiCore, Name = "CPU multinucleo", Unit = "Mops/s", Score = score, Success = success };
}
