/*
 * Table-driven checks of the static parsing and classification helpers that the hardware readers
 * use. Each case feeds a raw string or code as the system would hand it over and compares the
 * result with the text, enum or tuple shown to the user. Null, blank and unrecognised input is
 * expected to come back as null or an unknown value.
 */
using LanroDor.Core.Hardware;
using LanroDor.Core.Models;

namespace LanroDor.Core.Tests;

/// <summary>The rules the readers apply to what WMI, the registry and netsh return.</summary>
public class ReaderRulesTests
{
    /// <summary>
    /// A null input gives null, and numeric code 9 also gives null, so an unmatched code is not
    /// shown as a number.
    /// </summary>
    [Theory]
    [InlineData(null, null)]
    [InlineData(0x4E4F494CL, "Litio-ion (Li-ion)")] // "LION" written in ASCII by the OEM
    [InlineData(0x57585958L, "XYXW")]               // unknown ASCII name shown as it is
    [InlineData(8L, "Litio-polimero (Li-Po)")]       // WMI numeric code
    [InlineData(9L, null)]
    public void Battery_chemistry_is_read_from_ascii_or_from_the_wmi_code(long? raw, string? expected) =>
        Assert.Equal(expected, BatteryReader.DecodeChemistry(raw));

    /// <summary>
    /// Of these inputs only the slash-separated, year-first form is accepted. Asterisks, a 1980
    /// year and a dotted day-first date all give null.
    /// </summary>
    [Theory]
    [InlineData("2021/03/15", "2021-03-15")]
    [InlineData("********", null)]
    [InlineData("1980-01-01", null)]
    [InlineData("15.03.2021", null)]
    public void Battery_manufacture_date_accepts_known_formats_within_plausible_years(string raw, string? expected) =>
        Assert.Equal(expected, BatteryReader.ParseManufactureDate(raw)?.ToString("yyyy-MM-dd"));

    /// <summary>
    /// Each mark is inclusive: exactly 80 is Buena and exactly 60 is DesgasteModerado, while 59.9
    /// drops to DesgasteAlto.
    /// </summary>
    [Theory]
    [InlineData(null, BatteryHealthClass.Desconocida)]
    [InlineData(80.0, BatteryHealthClass.Buena)]
    [InlineData(60.0, BatteryHealthClass.DesgasteModerado)]
    [InlineData(59.9, BatteryHealthClass.DesgasteAlto)]
    public void Battery_health_class_follows_the_80_and_60_percent_marks(double? health, BatteryHealthClass expected) =>
        Assert.Equal(expected, BatteryReader.ClassifyHealth(health));

    /// <summary>
    /// Distinct channel letters in the labels decide the count. Plain BANK labels carry no channel,
    /// so one, two and four modules map to single, dual and quad-or-dual, while three modules or an
    /// empty list give no answer.
    /// </summary>
    [Theory]
    [InlineData("", null, null)]
    [InlineData("P0 CHANNEL A|P0 CHANNEL B", "Dual Channel", 2)]
    [InlineData("ChannelA-DIMM0|ChannelA-DIMM1", "Single Channel", 1)] // two modules sharing one channel
    [InlineData("BANK 0", "Single Channel", 1)]
    [InlineData("BANK 0|BANK 1", "Dual Channel", 2)]
    [InlineData("BANK 0|BANK 1|BANK 2|BANK 3", "Quad Channel o Dual Channel con dos modulos por canal", 4)]
    [InlineData("BANK 0|BANK 1|BANK 2", null, null)]
    public void Memory_channels_come_from_the_firmware_labels_else_from_the_module_count(string banks, string? mode, int? count)
    {
        var modules = banks.Split('|', StringSplitOptions.RemoveEmptyEntries).Select(b => new MemoryModuleInfo { Bank = b }).ToList();

        var (actualMode, actualCount, _) = MemoryReader.DetectChannels(modules);

        Assert.Equal(mode, actualMode);
        Assert.Equal(count, actualCount);
    }

    /// <summary>
    /// A model with no known brand, such as a virtual disk, gives null.
    /// </summary>
    [Theory]
    [InlineData("Samsung SSD 980 PRO 1TB", "Samsung")]
    [InlineData("KINGSTON SA400S37240G", "Kingston")] // also holds "ST": the full brand wins
    [InlineData("VBOX HARDDISK", null)]
    public void Disk_manufacturer_comes_from_the_model_name(string model, string? expected) =>
        Assert.Equal(expected, StorageReader.DetectDiskManufacturer(model));

    /// <summary>
    /// The hex ids come back upper-case even when the PnP id writes them lower-case. A root hub id
    /// with no vid or pid gives three nulls, and so does a null input.
    /// </summary>
    [Theory]
    [InlineData(@"USB\vid_046d&pid_c52b&rev_1201\5&2F3B8B6&0&2", "046D", "C52B", "1201")]
    [InlineData(@"USB\ROOT_HUB30\4&1B2C3D4&0&0", null, null, null)]
    [InlineData(null, null, null, null)]
    public void Usb_ids_are_taken_from_the_pnp_id(string? pnp, string? vid, string? pid, string? rev) =>
        Assert.Equal((vid, pid, rev), UsbReader.ParseUsbIds(pnp));

    [Fact]
    public void Startup_executable_is_cut_from_the_command_line()
    {
        // A quoted path loses its quotes and arguments, and an unclosed quote gives null.
        Assert.Equal(@"C:\Program Files\App\app.exe", StartupReader.ExtractExecutable(@"""C:\Program Files\App\app.exe"" /min"));
        Assert.Null(StartupReader.ExtractExecutable(@"""C:\Program Files\App\app.exe /min"));
        // For unquoted paths only the end of the result is checked, so the result may carry more
        // text before the path. The cut falls at the first space whether or not the name has an
        // extension.
        Assert.EndsWith(@"C:\Tools\sync.exe", StartupReader.ExtractExecutable(@"C:\Tools\sync.exe --background"));
        Assert.EndsWith(@"C:\Tools\sync", StartupReader.ExtractExecutable(@"C:\Tools\sync --background"));
        Assert.Null(StartupReader.ExtractExecutable(" "));

        // This is a real file whose name contains a space, and the test expects the whole path
        // back instead of a cut at that space.
        string shortcut = Path.Combine(Path.GetTempPath(), $"lanrodor {Guid.NewGuid():N}.lnk");
        File.WriteAllText(shortcut, "");
        try
        {
            Assert.Equal(shortcut, StartupReader.ExtractExecutable(shortcut)); // a startup-folder file, spaces and all
        }
        finally
        {
            File.Delete(shortcut);
        }
    }

    /// <summary>
    /// A known PCI vendor id decides on its own, as 10DE does with no names at all. Otherwise the
    /// adapter or processor name is matched; 80EE with a VirtualBox name gives Desconocida.
    /// </summary>
    [Theory]
    [InlineData(null, null, "10DE", GpuVendor.Nvidia)]
    [InlineData("AMD Radeon(TM) Graphics", null, null, GpuVendor.Amd)]
    [InlineData("Standard VGA", "Intel(R) UHD Graphics Family", null, GpuVendor.Intel)]
    [InlineData("Qualcomm(R) Adreno(TM) 690 GPU", null, null, GpuVendor.Qualcomm)]
    [InlineData("Microsoft Basic Display Adapter", null, null, GpuVendor.Microsoft)]
    [InlineData("VirtualBox Graphics Adapter", null, "80EE", GpuVendor.Desconocida)]
    public void Gpu_vendor_comes_from_the_pci_id_or_the_names(string? name, string? processor, string? vendorId, GpuVendor expected) =>
        Assert.Equal(expected, GpuReader.DetectVendor(name, processor, vendorId));

    [Theory]
    [InlineData(@"PCI\VEN_10DE&DEV_2684&SUBSYS_16F310DE&REV_A1\4&2283F625&0&0019", "10DE", "2684", "16F310DE")]
    [InlineData(null, null, null, null)]
    public void Gpu_pci_ids_are_taken_from_the_pnp_id(string? pnp, string? vendor, string? device, string? subsystem) =>
        Assert.Equal((vendor, device, subsystem), GpuReader.ParsePnpId(pnp));

    /// <summary>
    /// Without NVML, NVIDIA's Windows version is rebuilt from its last five digits: "15.6636" gives
    /// 56636, written as 566.36. Other vendors keep the Windows string.
    /// </summary>
    [Theory]
    [InlineData(GpuVendor.Nvidia, "32.0.15.6636", "566.36", "566.36 (NVIDIA)")]
    [InlineData(GpuVendor.Nvidia, "32.0.15.6636", null, "32.0.15.6636 (Windows) · 566.36 (comercial)")]
    [InlineData(GpuVendor.Amd, "31.0.21921.1000", null, "31.0.21921.1000")]
    [InlineData(GpuVendor.Intel, "10.18.10", null, "10.18.10")]
    [InlineData(GpuVendor.Desconocida, null, null, null)]
    public void Gpu_driver_version_prefers_nvml_else_rebuilds_the_retail_number(GpuVendor vendor, string? wmi, string? nvml, string? expected) =>
        Assert.Equal(expected, GpuReader.FormatDriverVersion(vendor, wmi, nvml));

    /// <summary>
    /// Matching ignores case, as 802.11AX shows, and older standards are passed through unchanged.
    /// </summary>
    [Theory]
    [InlineData("802.11be", "Wi-Fi 7 (802.11be)")]
    [InlineData("802.11AX", "Wi-Fi 6 (802.11ax)")]
    [InlineData("802.11ac", "Wi-Fi 5 (802.11ac)")]
    [InlineData("802.11n", "Wi-Fi 4 (802.11n)")]
    [InlineData("802.11g", "802.11g")]
    [InlineData(" ", null)]
    public void Wifi_standard_is_named_by_its_generation(string radioType, string? expected) =>
        Assert.Equal(expected, NetworkReader.NormalizeWifiStandard(radioType));
}
