namespace LanroDor.Core.Tests;

public class SensorSanityTests
{
    [Fact]
    public void Reject_keeps_plausible_or_missing_readings_and_discards_the_rest()
    {
        Assert.Null(SensorSanity.Reject(null, SensorSanity.Temperature));  // sensor not exposed: nothing to discard
        Assert.Null(SensorSanity.Reject(125, SensorSanity.Temperature));   // the edge of the range is kept

        Assert.Equal("Lectura descartada: 0 °C esta fuera del rango plausible (1 a 125 °C)",
            SensorSanity.Reject(0, SensorSanity.Temperature));              // a zeroed ACPI zone
        // Storage has a lower ceiling: 101 is rejected there, though the general temperature range
        // allows up to 125.
        Assert.NotNull(SensorSanity.Reject(101, SensorSanity.StorageTemperature));
        // NaN fails every comparison, so it gets its own message instead of a range one.
        Assert.Equal("Lectura descartada: el valor recibido no es un numero valido",
            SensorSanity.Reject(double.NaN, SensorSanity.CpuClock));
    }
}
