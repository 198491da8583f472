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
        Assert.Null(AudioReader.DecodeDeviceFormat(new byte[10]));
    }
}
