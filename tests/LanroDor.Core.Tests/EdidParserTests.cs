using LanroDor.Core.Hardware;

namespace LanroDor.Core.Tests;

public class EdidParserTests
{
    [Fact]
    public void Parse_reads_vendor_model_and_native_resolution()
    {
        var edid = EdidParser.Parse(Edid())!;

        Assert.Equal("DEL", edid.ManufacturerCode);
        Assert.Equal("Dell", edid.ManufacturerName);
        Assert.Equal("1234", edid.ProductCode);
        Assert.Equal("DELL U2720Q", edid.MonitorName);
        Assert.Equal(1920, edid.HorizontalActivePixels);
        Assert.Equal(1080, edid.VerticalActivePixels);
        // Without a range-limits descriptor, the 148.5 MHz detailed timing is reported as 148.
        Assert.Equal(148, edid.MaxPixelClockMhz);
        Assert.Equal(2020, edid.YearOfManufacture);
        // 60 x 34 cm gives a diagonal of about 68.96 cm, which is 27.15 inches, shown as 27.2.
        Assert.Equal(27.2, edid.DiagonalInches);
    }

    [Fact]
    public void Range_limits_give_the_maximum_pixel_clock_and_a_variable_refresh_range()
    {
        var e = Edid();
        // Third descriptor: range limits (tag 0xFD), 48-144 Hz, 30-160 kHz, 60 x 10 MHz, "range limits only".
        e[93] = 0xFD; e[95] = 48; e[96] = 144; e[97] = 30; e[98] = 160; e[99] = 60; e[100] = 0x01;
        var edid = EdidParser.Parse(e)!;

        // 60 x 10 MHz from the range limits replaces the 148 of the detailed timing.
        Assert.Equal(600, edid.MaxPixelClockMhz);
        Assert.Equal((48, 144), (edid.MinVerticalHz, edid.MaxVerticalHz));
        // A 48-144 Hz span with the range-limits-only flag is read as an adaptive range.
        Assert.True(edid.HasFreeSyncRange);

        e[100] = 0x00; // default GTF: a fixed-rate monitor's limits, not an adaptive range
        // The same block is reparsed, so only byte 100 decides the flag.
        Assert.False(EdidParser.Parse(e)!.HasFreeSyncRange);
    }

    [Fact]
    public void Parse_rejects_a_missing_or_short_block_and_a_wrong_header()
    {
        Assert.Null(EdidParser.Parse(null!));
        // 127 bytes is one short of a base block.
        Assert.Null(EdidParser.Parse(Edid()[..127]));

        var badHeader = Edid();
        // Any change to the fixed 8-byte header rejects the whole block.
        badHeader[1] = 0x00;
        Assert.Null(EdidParser.Parse(badHeader));
    }

    /// <summary>A 128-byte base block as a Dell 27" monitor would send it.</summary>
    private static byte[] Edid()
    {
        var e = new byte[128];
        new byte[] { 0x00, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0x00 }.CopyTo(e, 0);
        e[8] = 0x10; e[9] = 0xAC;   // "DEL": three 5-bit letters, big-endian
        e[10] = 0x34; e[11] = 0x12; // product code 0x1234, little-endian
        e[17] = 30;                 // year 1990 + 30
        e[21] = 60; e[22] = 34;     // 60 x 34 cm
        // First detailed timing: 148.5 MHz pixel clock, 1920 (0x780) x 1080 (0x438).
        e[54] = 0x02; e[55] = 0x3A; e[56] = 0x80; e[58] = 0x70; e[59] = 0x38; e[61] = 0x40;
        // Second descriptor: monitor name (tag 0xFC), text from its 6th byte.
        e[75] = 0xFC;
        "DELL U2720Q\n"u8.CopyTo(e.AsSpan(77));
        return e;
    }
}
