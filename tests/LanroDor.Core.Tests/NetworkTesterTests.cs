/*
 * Exercises the latency tester in two cases. Against the loopback address it needs ICMP to work on
 * the test machine; with a blank host nothing is sent.
 */
using LanroDor.Core.Hardware;

namespace LanroDor.Core.Tests;

public class NetworkTesterTests
{
    [Fact]
    public void Run_measures_the_loopback_latency()
    {
        var result = NetworkTester.Run("127.0.0.1", 10, 1500); // as the Red tab calls it

        Assert.True(result.UsedIcmp, result.Note);
        // Sent and Received both match the second argument of the call.
        Assert.Equal(10, result.Sent);
        Assert.Equal(10, result.Received);
        Assert.Equal(0, result.PacketLossPercent);
        // The average must lie between the minimum and the maximum of the replies.
        Assert.InRange(result.AverageMs!.Value, result.MinMs!.Value, result.MaxMs!.Value);
        Assert.NotNull(result.JitterMs);
    }

    [Fact]
    public void Run_without_a_host_sends_nothing_and_says_why()
    {
        var result = NetworkTester.Run(" ");

        Assert.Equal("(sin destino)", result.Host);
        Assert.Equal(0, result.Sent);
        Assert.False(result.UsedIcmp);
        Assert.Equal("No hay un servidor de prueba configurado", result.Note);
    }
}
