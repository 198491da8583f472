/*
 * Checks two static decoders of audio endpoint data without touching a device. One reads channel
 * count, sample rate and bit depth from a property blob that starts with an 8-byte header. The
 * other picks an index from a list of endpoint entries, each with an optional timestamp.
 */
using LanroDor.Core.Hardware;

namespace LanroDor.Core.Tests;

public class AudioReaderTests
{
    [Fact]
    public void DecodeDeviceFormat_reads_the_waveformat_after_the_8_byte_header()
    {
        // VT_BLOB header, then WAVE_FORMAT_EXTENSIBLE: 2 channels, 48000 Hz, 32-bit container with 24 valid bits.
        byte[] extensible = Convert.FromHexString(
            "41000000" + "28000000" +
            "FEFF" + "0200" + "80BB0000" + "00DC0500" + "0800" + "2000" + "1600" + "1800" + "03000000" +
            "0100000000001000800000AA00389B71");
        // Plain PCM: 1 channel, 44100 Hz, 16 bits.
        byte[] pcm = Convert.FromHexString("41000000" + "12000000" + "0100" + "0100" + "44AC0000" + "88580100" + "0200" + "1000" + "0000");

        Assert.Equal((2, 48000, 24), AudioReader.DecodeDeviceFormat(extensible));
        Assert.Equal((1, 44100, 16), AudioReader.DecodeDeviceFormat(pcm));
        // A 10-byte buffer, which is the header plus two bytes, is expected to give null rather
        // than a partial tuple.
        Assert.Null(AudioReader.DecodeDeviceFormat(new byte[10]));
    }

    [Fact]
    public void DefaultEndpoint_is_the_active_endpoint_with_the_latest_Role0_time()
    {
        // SYSTEMTIME: year, month, day of week, day, hour, minute, second, milliseconds.
        static byte[] Time(int year, int month, int day, int hour) =>
            new[] { year, month, 0, day, hour, 0, 0, 0 }.SelectMany(w => BitConverter.GetBytes((ushort)w)).ToArray();
        var older = Time(2026, 3, 1, 10);
        var newer = Time(2026, 3, 1, 11);
        var newest = Time(2027, 1, 1, 0);

        // Index 2 wins. Index 1 has the newest time but a different first value, and index 3 has
        // no time, so of the remaining entries the hour-11 one beats the hour-10 one.
        Assert.Equal(2, AudioReader.DefaultEndpoint([(1, older), (2, newest), (1, newer), (1, null)]));
        // -1 means that no entry qualifies.
        Assert.Equal(-1, AudioReader.DefaultEndpoint([(1, null), (8, newest)]));
    }
}
