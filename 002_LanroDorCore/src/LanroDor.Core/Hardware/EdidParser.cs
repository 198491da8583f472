/*
 * Decodes a raw EDID byte array into an EdidResult of nullable monitor facts. Parse first checks
 * the 128-byte base block and its header, then reads fixed-offset identity, date, version and size
 * fields. It walks the four 18-byte descriptors for the preferred timing, name, serial text and
 * range limits, then scans any CTA-861 extension blocks for an HDR static metadata block.
 * ReadDescriptorText turns descriptor payload bytes into printable text for the name, serial and
 * free-text descriptors.
 */
namespace LanroDor.Core.Hardware;

public static class EdidParser
{
    public sealed record EdidResult
    {
        public string? ManufacturerCode { get; init; }
        public string? ManufacturerName { get; init; }
        public string? ProductCode { get; init; }
        public string? SerialNumber { get; init; }
        public int? YearOfManufacture { get; init; }
        public int? WeekOfManufacture { get; init; }
        public int? WidthMm { get; init; }
        public int? HeightMm { get; init; }
        public double? DiagonalInches { get; init; }
        public int? MaxPixelClockMhz { get; init; }
        public int? HorizontalActivePixels { get; init; }
        public int? VerticalActivePixels { get; init; }
        public int? PreferredRefreshHz { get; init; }
        public string? MonitorName { get; init; }
        public string? SerialText { get; init; }
        public string? RangeLimits { get; init; }
        public int? MinVerticalHz { get; init; }
        public int? MaxVerticalHz { get; init; }
        public int? MinHorizontalKhz { get; init; }
        public int? MaxHorizontalKhz { get; init; }
        public string EdidVersion { get; init; } = "No disponible";
        public int ExtensionCount { get; init; }
        public bool HasCta861 { get; init; }
        public bool HasHdrStaticMetadata { get; init; }
        public bool HasFreeSyncRange { get; init; }
        public IReadOnlyList<string> Notes { get; init; } = Array.Empty<string>();
    }

    /// <summary>
    /// Returns null when the array is null, shorter than 128 bytes, or the first four header bytes
    /// do not match; otherwise every field that cannot be decoded stays null.
    /// </summary>
    public static EdidResult? Parse(byte[] edid)
    {
        if (edid == null || edid.Length < 128)
            return null;

        // EDID Header Check
        if (edid[0] != 0x00 || edid[1] != 0xFF || edid[2] != 0xFF || edid[3] != 0xFF)
            return null;

        // Collects free-text (0xFE) descriptors and becomes the result's Notes list.
        var notes = new List<string>();

        // Manufacturer ID
        int mfgIdInt = (edid[8] << 8) | edid[9];
        // The big-endian manufacturer word packs three 5-bit letters where 1 means 'A'; for
        // example bytes 0x04,0x43 give 0x0443, split into 1, 2 and 3, which yields "ABC".
        char c1 = (char)('A' + (((mfgIdInt >> 10) & 0x1F) - 1));
        char c2 = (char)('A' + (((mfgIdInt >> 5) & 0x1F) - 1));
        char c3 = (char)('A' + ((mfgIdInt & 0x1F) - 1));
        string mfgCode = $"{c1}{c2}{c3}";

        // Product Code
        int productCode = edid[10] | (edid[11] << 8);

        // Serial Number (Int)
        uint serialNumberInt = (uint)(edid[12] | (edid[13] << 8) | (edid[14] << 16) | (edid[15] << 24));

        // Week & Year
        int week = edid[16];
        // The raw year byte counts from 1990, so a byte of 0 gives 1990, which the result later
        // rejects as unknown.
        int year = edid[17] + 1990;

        // EDID Version
        int version = edid[18];
        int revision = edid[19];
        string edidVersion = $"{version}.{revision}";

        // Physical size in cm
        int widthCm = edid[21];
        int heightCm = edid[22];
        double? diagonalInches = null;
        // Diagonal is only computed when both sizes are non-zero; for example 60 by 34 cm gives
        // about 68.96 cm, 689.6 mm, and 27.2 inches after rounding.
        if (widthCm > 0 && heightCm > 0)
        {
            double diagonalCm = Math.Sqrt(widthCm * widthCm + heightCm * heightCm);
            double diagonalMm = diagonalCm * 10.0;
            diagonalInches = Math.Round(diagonalMm / 25.4, 1);
        }

        // Descriptors
        string? monitorName = null;
        string? serialText = null;
        string? rangeLimits = null;
        int? minVertical = null;
        int? maxVertical = null;
        int? minHorizontal = null;
        int? maxHorizontal = null;

        int? preferredWidth = null;
        int? preferredHeight = null;
        int? preferredPixelClockMhz = null;
        int? rangeMaxPixelClockMhz = null;
        bool rangeLimitsOnly = false;

        // The four descriptors sit at offsets 54, 72, 90 and 108, each 18 bytes long.
        for (int i = 0; i < 4; i++)
        {
            int offset = 54 + i * 18;
            if (offset + 18 > 128) break;

            // Check if descriptor is a timing / pixel clock descriptor
            if (edid[offset] != 0 || edid[offset + 1] != 0)
            {
                // Pixel Clock descriptor
                if (preferredWidth == null)
                {
                    int horizActiveLow = edid[offset + 2];
                    // Active sizes are 12 bits: the low byte plus the upper nibble of a shared
                    // byte, so low 0x80 with nibble 7 gives 0x780, which is 1920.
                    int horizActiveHigh = (edid[offset + 4] & 0xF0) >> 4;
                    int width = (horizActiveHigh << 8) | horizActiveLow;

                    int vertActiveLow = edid[offset + 5];
                    int vertActiveHigh = (edid[offset + 7] & 0xF0) >> 4;
                    int height = (vertActiveHigh << 8) | vertActiveLow;

                    // The clock is little-endian in 10 kHz units; bytes 0x02,0x3A give 14850, so
                    // 148500 kHz and 148 MHz after integer division.
                    int pixelClockKhz = ((edid[offset + 1] << 8) | edid[offset]) * 10;
                    bool interlaced = (edid[offset + 17] & 0x80) != 0;

                    if (width > 0 && height > 0 && !interlaced)
                    {
                        preferredWidth = width;
                        preferredHeight = height;
                        preferredPixelClockMhz = pixelClockKhz / 1000;
                    }
                }
            }
            else
            {
                // Descriptor tag
                byte tag = edid[offset + 3];
                switch (tag)
                {
                    case 0xFC: // Monitor Name
                        monitorName = ReadDescriptorText(edid, offset + 5, 13);
                        break;
                    case 0xFF: // Monitor Serial Number
                        serialText = ReadDescriptorText(edid, offset + 5, 13);
                        break;
                    case 0xFD: // Monitor Range Limits (bytes numericos, no texto)
                        // The text form keeps zero values, while the separate numeric fields are
                        // set only for non-zero bytes.
                        rangeLimits = $"{edid[offset + 5]}-{edid[offset + 6]} Hz, {edid[offset + 7]}-{edid[offset + 8]} kHz";
                        if (edid[offset + 5] > 0) minVertical = edid[offset + 5];
                        if (edid[offset + 6] > 0) maxVertical = edid[offset + 6];
                        if (edid[offset + 7] > 0) minHorizontal = edid[offset + 7];
                        if (edid[offset + 8] > 0) maxHorizontal = edid[offset + 8];
                        // For example a byte of 17 gives 170 MHz.
                        if (edid[offset + 9] > 0) rangeMaxPixelClockMhz = edid[offset + 9] * 10; // en unidades de 10 MHz
                        rangeLimitsOnly = edid[offset + 10] == 0x01; // solo limites, sin formula de temporizacion
                        break;
                    case 0xFE: // ASCII Text
                        notes.Add($"Descriptor de texto: {ReadDescriptorText(edid, offset + 5, 13)}");
                        break;
                }
            }
        }

        // Extension blocks parsing (CTA-861)
        int extensionCount = edid[126];
        bool hasCta861 = false;
        bool hasHdr = false;

        if (extensionCount > 0 && edid.Length >= 128 * (extensionCount + 1))
        {
            for (int k = 1; k <= extensionCount; k++)
            {
                int blockOffset = k * 128;
                if (edid[blockOffset] == 0x02) // CTA-861 extension
                {
                    hasCta861 = true;
                    // The third byte of a CTA block is where detailed timings start, so data
                    // blocks lie between byte 4 and that offset.
                    int detailedTimingStart = edid[blockOffset + 2];
                    if (detailedTimingStart >= 4 && detailedTimingStart < 128)
                    {
                        int dataBlocksEnd = blockOffset + detailedTimingStart;
                        int dataIndex = blockOffset + 4;
                        while (dataIndex < dataBlocksEnd)
                        {
                            byte header = edid[dataIndex];
                            // Each data block header holds a 3-bit tag and a 5-bit payload length;
                            // for example 0xE3 means tag 7 with 3 payload bytes.
                            int tagCode = (header >> 5) & 0x07;
                            int length = header & 0x1F;

                            // Stops on a zero header or a block that would reach the end of the
                            // data block area, so the scan never reads past it.
                            if (header == 0 || dataIndex + length >= dataBlocksEnd)
                                break;

                            // Extended tag (0x07)
                            if (tagCode == 0x07)
                            {
                                byte extendedTag = edid[dataIndex + 1];
                                if (extendedTag == 0x06) // HDR Static Metadata Data Block
                                {
                                    hasHdr = true;
                                }
                            }

                            // Skips the header byte plus its payload to the next data block.
                            dataIndex += length + 1;
                        }
                    }
                }
            }
        }

        return new EdidResult
        {
            ManufacturerCode = mfgCode,
            ManufacturerName = ManufacturerNames.Resolve(mfgCode),
            ProductCode = productCode.ToString("X4"),
            SerialNumber = serialNumberInt == 0 ? null : serialNumberInt.ToString(),
            YearOfManufacture = year > 1990 && year < 2100 ? year : null,
            WeekOfManufacture = week > 0 && week < 54 ? week : null,
            WidthMm = widthCm > 0 ? widthCm * 10 : null,
            HeightMm = heightCm > 0 ? heightCm * 10 : null,
            DiagonalInches = diagonalInches,
            MaxPixelClockMhz = rangeMaxPixelClockMhz ?? preferredPixelClockMhz,
            HorizontalActivePixels = preferredWidth,
            VerticalActivePixels = preferredHeight,
            MonitorName = monitorName,
            SerialText = serialText,
            RangeLimits = rangeLimits,
            MinVerticalHz = minVertical > 0 ? minVertical : null,
            MaxVerticalHz = maxVertical > 0 ? maxVertical : null,
            MinHorizontalKhz = minHorizontal > 0 ? minHorizontal : null,
            MaxHorizontalKhz = maxHorizontal > 0 ? maxHorizontal : null,
            EdidVersion = edidVersion,
            ExtensionCount = extensionCount,
            HasCta861 = hasCta861,
            HasHdrStaticMetadata = hasHdr,
            // Rango variable (FreeSync/Adaptive-Sync): solo limites de rango y mas de 10 Hz entre minimo y maximo.
            HasFreeSyncRange = rangeLimitsOnly && maxVertical - minVertical > 10,
            Notes = notes
        };
    }

    /// <summary>
    /// Returns an empty string when the span runs past the array.
    /// </summary>
    private static string ReadDescriptorText(byte[] edid, int offset, int length)
    {
        if (offset + length > edid.Length) return string.Empty;
        var chars = new List<char>(length);
        for (int i = 0; i < length; i++)
        {
            byte b = edid[offset + i];
            // A line feed or zero byte ends the text; other bytes outside printable ASCII are
            // skipped rather than ending it.
            if (b == 0x0A || b == 0x00) break;
            if (b >= 0x20 && b < 0x7F)
            {
                chars.Add((char)b);
            }
        }
        // Trim drops the space padding that follows the text.
        return new string(chars.ToArray()).Trim();
    }
}
