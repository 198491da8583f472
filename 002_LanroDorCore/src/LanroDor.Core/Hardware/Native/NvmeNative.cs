/*
 * Reads NVMe identity and health data from Windows physical drives, and ACPI thermal-zone
 * temperatures, through DeviceIoControl. QueryNvme is the shared path. It opens \\.\PhysicalDriveN
 * and lays out an 8-byte property-query header, a 40-byte protocol descriptor and a zeroed payload
 * in one unmanaged buffer. It sends that buffer as both input and output, then copies back only
 * the bytes that the driver's descriptor and byte count both cover. TryIdentifyController and
 * TrySmartLog call it with Identify and log-page requests and decode fixed offsets of the reply
 * into init-only records, while TryReadAcpiThermalZones works on its own against the ACPI thermal
 * device.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using static LanroDor.Core.Hardware.Native.Win32;

namespace LanroDor.Core.Hardware.Native;

public static class NvmeNative
{
    // ============================================================
    // Constantes Windows SDK (winioctl.h, nvme.h, acpiioctl.h)
    // ============================================================
    private const uint FileDeviceStorage = 0x0000002D;
    private const uint FileDeviceAcpi    = 0x00000032;
    private const uint MethodBuffered    = 0;
    private const uint FileAnyAccess     = 0;

    private const uint GenericRead         = 0x80000000;
    private const uint FileShareRead       = 0x00000001;
    private const uint FileShareWrite      = 0x00000002;
    private const uint OpenExisting        = 3;
    private const uint FileAttributeNormal = 0x00000080;

    /// <summary>
    /// Built with the CTL_CODE layout (device type &lt;&lt; 16, access &lt;&lt; 14, function
    /// &lt;&lt; 2, method); for example 0x2D &lt;&lt; 16 is 0x2D0000, 0x500 &lt;&lt; 2 is 0x1400,
    /// so this yields 0x2D1400.
    /// </summary>
    internal static readonly uint IoctlStorageQueryProperty = ((FileDeviceStorage << 16) | (FileAnyAccess << 14) | (0x0500 << 2) | MethodBuffered);
    internal static readonly uint IoctlStorageProtocolCommand = ((FileDeviceStorage << 16) | (FileAnyAccess << 14) | (0x0420 << 2) | MethodBuffered);
    internal static readonly uint IoctlAcpiGetThermalInformation = ((FileDeviceAcpi << 16) | (FileAnyAccess << 14) | (0x0000 << 2) | MethodBuffered);

    /// <summary>
    /// PropertyId values for STORAGE_PROPERTY_QUERY; only the device-level one is written by
    /// QueryNvme.
    /// </summary>
    public const int StorageDeviceProtocolSpecificProperty = 49;
    internal const int StorageAdapterProtocolSpecificProperty = 50;
    internal const int PropertyStandardQuery = 0;

    /// <summary>
    /// DataType and request values written into the protocol descriptor; the Identify CNS or log
    /// page id goes into ProtocolDataRequestValue.
    /// </summary>
    public const int ProtocolTypeNvme = 3;
    public const int NVMeDataTypeIdentify = 1;
    public const int NVMeDataTypeLogPage = 2;
    public const int NVMeDataTypeFeature = 3;

    public const int NVMeLogPageSmartHealthInfo = 0x02;
    public const int NVMeLogPageErrorInfo = 0x01;
    public const int NVMeLogPageFirmwareSlotInfo = 0x03;
    public const int NVMeIdentifyCnsController = 0x01;
    public const int NVMeIdentifyCnsNamespace = 0x00;

    // Offsets de prueba para verificar el layout de memoria
    public static int TestInputHeaderSize => STORAGE_PROPERTY_QUERY.HeaderSize;
    /// <summary>
    /// Expose the layout constants so tests can check offsets: the descriptor starts right after
    /// the 8-byte header, and the payload follows at 8 + 40 = 48.
    /// </summary>
    public static int TestProtocolOffset => STORAGE_PROPERTY_QUERY.HeaderSize;
    public static int TestProtocolSize => STORAGE_PROTOCOL_SPECIFIC_DATA.Size;
    public static int TestDataOffset(int dataLength)
        => STORAGE_PROPERTY_QUERY.HeaderSize + STORAGE_PROTOCOL_SPECIFIC_DATA.Size;

    public static int TestProtocolDataOffset => STORAGE_PROTOCOL_SPECIFIC_DATA.Size;

    // ============================================================
    // Estructuras nativas (layout exacto del SO)
    // ============================================================

    // STORAGE_PROPERTY_QUERY (cabecera de 8 bytes)
    // [0..3]: PropertyId
    // [4..7]: QueryType
    //
    // Los datos del protocolo se escriben como:
    // [8..47]:  STORAGE_PROTOCOL_SPECIFIC_DATA completo (40 bytes)
    // [48..]:   Payload de datos
    internal struct STORAGE_PROPERTY_QUERY
    {
        /// <summary>
        /// Only HeaderSize is used when building the buffer; the fields are written by offset with
        /// Marshal.WriteInt32 rather than by marshalling this struct.
        /// </summary>
        public int PropertyId;
        public int QueryType;
        public byte AdditionalParameters;
        public static int HeaderSize => 8;
    }

    // STORAGE_PROTOCOL_SPECIFIC_DATA (tamaño 40 bytes)
    // [0..3]:   ProtocolType (3 = NVMe)
    // [4..7]:   DataType (1=Identify, 2=LogPage, 3=Feature)
    // [8..11]:  ProtocolDataRequestValue (CNS o LogPageId)
    // [12..15]: ProtocolDataRequestSubValue (CNS secondary, NSID)
    // [16..19]: ProtocolDataOffset (40)
    // [20..23]: ProtocolDataLength (4096/512)
    // [24..27]: FixedProtocolReturnData
    // [28..31]: ProtocolDataRequestSubValue2
    // [32..35]: ProtocolDataRequestSubValue3
    // [36..39]: ProtocolDataRequestSubValue4
    internal struct STORAGE_PROTOCOL_SPECIFIC_DATA
    {
        /// <summary>
        /// Ten 32-bit fields make the 40 bytes returned by Size; QueryNvme writes the first six and
        /// reads back ProtocolDataOffset and ProtocolDataLength.
        /// </summary>
        public int ProtocolType;
        public int DataType;
        public int ProtocolDataRequestValue;
        public int ProtocolDataRequestSubValue;
        public int ProtocolDataOffset;
        public int ProtocolDataLength;
        public int FixedProtocolReturnData;
        public int ProtocolDataRequestSubValue2;
        public int ProtocolDataRequestSubValue3;
        public int ProtocolDataRequestSubValue4;
        public static int Size => 40;
    }

    // ============================================================
    // Apertura de disco fisico
    // ============================================================
    private static Win32.SafeFileHandleRaw? OpenPhysicalDrive(int index, out int win32Error)
    {
        // Read-only access with read and write sharing lets the drive be queried while other
        // processes keep using it.
        var raw = CreateFile($"\\\\.\\PhysicalDrive{index}",
            GenericRead,
            FileShareRead | FileShareWrite,
            IntPtr.Zero, OpenExisting, FileAttributeNormal,
            IntPtr.Zero);
        // The error is captured immediately after CreateFile so that no later call can overwrite
        // the last Win32 error.
        win32Error = Marshal.GetLastWin32Error();

        var handle = new Win32.SafeFileHandleRaw(raw);
        if (handle.IsInvalid)
        {
            handle.Dispose();
            return null;
        }

        // Reset on success so callers see 0 whenever a handle is returned; the caller owns and
        // must dispose the handle.
        win32Error = 0;
        return handle;
    }

    // ============================================================
    // Pasa por IOCTL_STORAGE_QUERY_PROPERTY — API estándar de disco
    // ============================================================
    public static byte[]? QueryNvme(int driveIndex,
        int dataType, int requestValue, int requestSubValue, int dataLength)
    {
        // Convenience overloads discard the byte count, diagnostic and error code, all forwarding
        // to the full overload.
        return QueryNvme(driveIndex, dataType, requestValue,
            requestSubValue, dataLength, out _, out _);
    }

    public static byte[]? QueryNvme(int driveIndex,
        int dataType, int requestValue, int requestSubValue, int dataLength,
        out uint bytesReturned, out string? diagnostic)
    {
        return QueryNvme(driveIndex, dataType, requestValue,
            requestSubValue, dataLength, out bytesReturned, out diagnostic, out _);
    }

    public static byte[]? QueryNvme(int driveIndex,
        int dataType, int requestValue, int requestSubValue, int dataLength,
        out uint bytesReturned, out string? diagnostic, out int win32Error)
    {
        bytesReturned = 0;
        diagnostic = null;
        win32Error = 0;

        // The using declaration disposes the drive handle on every return path, including the
        // catch.
        using var handle = OpenPhysicalDrive(driveIndex, out win32Error);
        if (handle == null)
        {
            // Maps the well-known CreateFile errors (access denied, not found, sharing violation)
            // to readable text; any other code is reported with the device path.
            diagnostic = win32Error switch
            {
                5 => "Windows deniega el acceso al disco fisico sin permisos de administrador",
                2 => "El disco fisico no existe en este equipo",
                32 => "El disco esta en uso exclusivo por otra aplicacion",
                _ => $"No se pudo abrir \\\\.\\PhysicalDrive{driveIndex} (codigo {win32Error})",
            };
            return null;
        }

        int spsd = STORAGE_PROTOCOL_SPECIFIC_DATA.Size; // 40

        // Example: a 512-byte log request needs 8 + 40 + 512 = 560 bytes.
        int totalSize = STORAGE_PROPERTY_QUERY.HeaderSize + spsd + dataLength; // 48 + datos

        nint buffer = Marshal.AllocHGlobal(totalSize);
        try
        {
            // AllocHGlobal does not zero memory, so every byte is cleared to leave reserved
            // descriptor fields and the payload area at zero.
            for (int i = 0; i < totalSize; i++) Marshal.WriteByte(buffer, i, 0);

            // Header de entrada
            Marshal.WriteInt32(buffer, 0, StorageDeviceProtocolSpecificProperty);  // PropertyId
            Marshal.WriteInt32(buffer, 4, PropertyStandardQuery);  // QueryType

            // STORAGE_PROTOCOL_SPECIFIC_DATA en offset +8
            int d = STORAGE_PROPERTY_QUERY.HeaderSize;  // datos empiezan en buffer[+8]
            Marshal.WriteInt32(buffer, d + 0, ProtocolTypeNvme);  // ProtocolType = NVMe
            Marshal.WriteInt32(buffer, d + 4, dataType);   // DataType
            Marshal.WriteInt32(buffer, d + 8, requestValue);  // ProtocolDataRequestValue
            Marshal.WriteInt32(buffer, d + 12, requestSubValue); // ProtocolDataRequestSubValue
            // The offset is relative to the start of the descriptor, not the buffer, so 40 places
            // the payload directly after it at buffer offset 48.
            Marshal.WriteInt32(buffer, d + 16, spsd);  // ProtocolDataOffset
            Marshal.WriteInt32(buffer, d + 20, dataLength);   // ProtocolDataLength

            // The same buffer serves as input and output; the driver overwrites the descriptor and
            // fills the payload in place.
            if (!DeviceIoControl(handle.Handle, IoctlStorageQueryProperty,
                    buffer, (uint)totalSize,
                    buffer, (uint)totalSize,
                    out bytesReturned, IntPtr.Zero))
            {
                int err = Marshal.GetLastWin32Error();
                diagnostic = err switch
                {
                    1 => "El controlador de almacenamiento no soporta consultas NVMe por IOCTL",
                    5 => "Acceso denegado al disco fisico (requiere administrador)",
                    24 => "El controlador rechaza la peticion por longitud incorrecta",
                    87 => "Parametros rechazados por el controlador",
                    111 => "El controlador de disco no reconoce la peticion",
                    _ => $"DeviceIoControl fallo con el codigo {err}",
                };
                return null;
            }

            // Los datos retornados estan en buffer[+8 + offsetInData]
            int retLen = Marshal.ReadInt32(buffer, d + 20);
            // The driver may rewrite offset and length; an offset that would point inside the
            // descriptor is raised to 40 so the copy never starts in header bytes.
            int retOffset = Marshal.ReadInt32(buffer, d + 16);

            if (retOffset < spsd) retOffset = spsd;

            // Los datos comienzan donde el controlador indica el offset;
            // se valida contra el tamaño efectivamente devuelto
            int dataStart = STORAGE_PROPERTY_QUERY.HeaderSize + retOffset;
            // Bounds the readable region by both the allocation and what the driver reported
            // writing.
            int effectiveLen = (int)Math.Min((uint)totalSize, bytesReturned);

            // Example: if only 48 bytes came back, dataStart 48 is not below 48 and there is no
            // payload to copy.
            if (dataStart >= effectiveLen)
            {
                diagnostic = "El descriptor de respuesta no indica datos validos";
                return null;
            }

            // Longitud util: minimo entre dataLength e indicaciones del controlador
            int usable = Math.Min(effectiveLen - dataStart, dataLength);
            // A returned length of zero or less is ignored; otherwise the smallest of the space
            // left, the requested length and the driver's length wins, e.g. min(512, 512, 512) =
            // 512 for a full log page.
            if (retLen > 0) usable = Math.Min(usable, retLen);

            if (usable <= 0)
            {
                diagnostic = "El controlador respondio sin datos";
                return null;
            }

            var result = new byte[usable];
            Marshal.Copy(buffer + dataStart, result, 0, usable);
            return result;
        }
        catch (Exception ex)
        {
            diagnostic = ex.Message;
            return null;
        }
        finally
        {
            // Freed in finally so the unmanaged buffer is released on success, failure and
            // exception alike.
            Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Identify Controller (CNS=1). Devuelve 4096 bytes con datos basicos.
    /// </summary>
    public static NvmeIdentifyController? TryIdentifyController(int driveIndex)
    {
        // CNS=1 es Identify Controller
        var data = QueryNvme(driveIndex,
            NVMeDataTypeIdentify,
            NVMeIdentifyCnsController, 0, 4096);

        // At least 1024 bytes are required because every decoded field lies below offset 1024;
        // shorter replies yield null.
        if (data == null || data.Length < 1024)
            return null;

        // Offsets follow the NVMe Identify Controller layout: vendor ids at 0 and 2, serial 4–23,
        // model 24–63, firmware 64–71, controller id at 78, version at 80, warning and critical
        // composite temperature thresholds at 266 and 268; MaxHwSectors is read only when more
        // than 1028 bytes came back.
        return new NvmeIdentifyController
        {
            PciVendorId = BitConverter.ToUInt16(data, 0),
            PciSubsystemVendorId = BitConverter.ToUInt16(data, 2),
            SerialNumber = ReadAscii(data, 4, 20),
            ModelNumber = ReadAscii(data, 24, 40),
            FirmwareRevision = ReadAscii(data, 64, 8),
            RecommendedArbitrationBurst = data[72],
            ControllerId = BitConverter.ToUInt16(data, 78),
            NvmeVersion = BitConverter.ToInt32(data, 80),
            WarningCompositeTemperature = BitConverter.ToUInt16(data, 266),
            CriticalCompositeTemperature = BitConverter.ToUInt16(data, 268),
            MaxHwSectors = data.Length > 1028
                ? BitConverter.ToInt32(data, 1024)
                : null,
        };
    }

    /// <summary>
    /// Lee el SMART/Health Information Log (512 bytes) via NVMe Storage Protocol.
    /// </summary>
    public static NvmeSmartLog? TrySmartLog(int driveIndex)
    {
        var data = QueryNvme(driveIndex,
            NVMeDataTypeLogPage,
            NVMeLogPageSmartHealthInfo, 0, 512);

        // The decoded counters end at byte 191, so 200 bytes is enough; Temperature2 additionally
        // checks for 206 bytes.
        if (data == null || data.Length < 200)
            return null;

        // Composite temperature is a 16-bit Kelvin value at bytes 1–2, and the 128-bit counters
        // start at byte 32 in 16-byte steps; Temperature2 reads the word at byte 202, treats 0 as
        // absent and converts nonzero values to Celsius.
        return new NvmeSmartLog
        {
            CriticalWarning = data[0],
            TemperatureKelvin = BitConverter.ToUInt16(data, 1),
            AvailableSparePercent = data[3],
            AvailableSpareThresholdPercent = data[4],
            PercentageUsed = data[5],
            DataUnitsRead = ReadUInt128(data, 32),
            DataUnitsWritten = ReadUInt128(data, 48),
            HostReadCommands = ReadUInt128(data, 64),
            HostWriteCommands = ReadUInt128(data, 80),
            ControllerBusyTimeMinutes = ReadUInt128(data, 96),
            PowerCycles = ReadUInt128(data, 112),
            PowerOnHours = ReadUInt128(data, 128),
            UnsafeShutdowns = ReadUInt128(data, 144),
            MediaErrors = ReadUInt128(data, 160),
            ErrorLogEntries = ReadUInt128(data, 176),
            // Los umbrales de temperatura no estan en este log (bytes 192-199 son minutos sobre cada
            // umbral): son WCTEMP y CCTEMP de TryIdentifyController, que ya consulta StorageReader.
            Temperature2 = data.Length >= 206 && BitConverter.ToUInt16(data, 202) is var t2 && t2 > 0 ? t2 - 273.15 : null,
            Name = $"PhysicalDrive{driveIndex}",
        };
    }

    /// <summary>
    /// Returns null when the 16 bytes do not fit in the array, and long.MaxValue when any of the
    /// high 8 bytes is set, so callers get either the low 64 bits or a saturated value.
    /// </summary>
    private static long? ReadUInt128(byte[] data, int offset)
    {
        if (offset + 16 > data.Length) return null;
        // Si los 8 bytes altos no son cero, el valor no cabe en un long
        for (int i = 8; i < 16; i++)
            if (data[offset + i] != 0) return long.MaxValue; // valor desbordado
        return BitConverter.ToInt64(data, offset);
    }

    private static string? ReadAscii(byte[] data, int offset, int length)
    {
        if (offset + length > data.Length) return null;
        // Controller strings are fixed-width and padded, so trailing and leading NULs and spaces
        // are removed; an empty or blank result becomes null.
        var str = Encoding.ASCII.GetString(data, offset, length).Trim('\0', ' ');
        return string.IsNullOrWhiteSpace(str) ? null : str;
    }

    // ============================================================
    // Temperaturas ACPI por zona termica
    // ============================================================

    public static double[]? TryReadAcpiThermalZones()
    {
        Win32.SafeFileHandleRaw? handle = null;
        try
        {
            // The handle is assigned before the validity check so the outer finally disposes it
            // even when it is invalid.
            handle = new Win32.SafeFileHandleRaw(CreateFile(
                "\\\\.\\ACPIthermaldriver",
                GenericRead,
                FileShareRead | FileShareWrite,
                IntPtr.Zero, OpenExisting, FileAttributeNormal,
                IntPtr.Zero));

            if (handle.IsInvalid) return null;

            // A 4-byte count followed by room for 256 32-bit readings: 4 + 4 × 256 = 1028 bytes.
            int bufSize = 4 + (sizeof(uint) * 256);
            var buf = Marshal.AllocHGlobal(bufSize);
            try
            {
                for (int i = 0; i < bufSize; i++) Marshal.WriteByte(buf, i, 0);

                // No input buffer is sent; the driver fills the count and readings into buf.
                if (!DeviceIoControl(handle.Handle, IoctlAcpiGetThermalInformation,
                    IntPtr.Zero, 0,
                    buf, (uint)bufSize,
                    out uint bytesReturned, IntPtr.Zero))
                {
                    return null;
                }

                // Fewer than 4 bytes means not even the count arrived.
                if (bytesReturned < sizeof(uint)) return null;

                uint validBytes = Math.Min(bytesReturned, (uint)bufSize);
                uint requestedCount = (uint)Marshal.ReadInt32(buf);
                // Entries are limited by both the count the driver wrote and the readings that
                // actually fit in the returned bytes. Example: bytesReturned 12 with a count of 3
                // gives (12 − 4) / 4 = 2 available readings, so only 2 are read.
                int available = (int)(validBytes - 4) / 4;
                int entries = (int)Math.Min(requestedCount, (uint)Math.Max(0, available));
                entries = Math.Min(entries, 256); // como maximo las entradas que caben en el buffer

                if (entries <= 0) return null;

                var temps = new List<double>(entries);
                for (int i = 0; i < entries; i++)
                {
                    // Example: a raw 3032 is 303.2 K, about 30.05 °C, which passes the filter and
                    // is stored rounded to one decimal.
                    uint tk = (uint)Marshal.ReadInt32(buf, 4 + i * 4);
                    // ACPI retorna temperaturas en decimas de Kelvin (scale 0.1 K)
                    double celsius = (tk / 10.0) - 273.15;
                    // Readings outside the open range (−20, 130) °C are dropped, so 4100 (about
                    // 136.85 °C) is skipped.
                    if (celsius > -20 && celsius < 130) // limite termico razonable
                        temps.Add(Math.Round(celsius, 1));
                }

                // An empty list after filtering is reported as null, the same as a failed call.
                return temps.Count == 0 ? null : temps.ToArray();
            }
            finally
            {
                Marshal.FreeHGlobal(buf);
            }
        }
        catch
        {
            return null;
        }
        finally
        {
            // The handle is disposed here even on early returns and swallowed exceptions.
            handle?.Dispose();
        }
    }

    // ============================================================
    // Tipos resultantes
    // ============================================================

    public sealed record NvmeIdentifyController
    {
        public string? SerialNumber { get; init; }
        public string? ModelNumber { get; init; }
        public string? FirmwareRevision { get; init; }
        public int? NvmeVersion { get; init; }
        public int? PciVendorId { get; init; }
        public int? PciSubsystemVendorId { get; init; }
        public int? ControllerId { get; init; }
        public int? RecommendedArbitrationBurst { get; init; }
        public int? WarningCompositeTemperature { get; init; }
        public int? CriticalCompositeTemperature { get; init; }
        public int? MaxHwSectors { get; init; }

        /// <summary>
        /// Formats the version dword as major.minor.tertiary from bits 31–16, 15–8 and 7–0;
        /// 0x00010400 becomes "1.4.0", and a missing or non-positive value gives "No disponible".
        /// </summary>
        public string NvmeVersionText
        {
            get
            {
                if (NvmeVersion is not > 0) return "No disponible";
                int v = NvmeVersion.Value;
                return $"{(v >> 16) & 0xFFFF}.{(v >> 8) & 0xFF}.{v & 0xFF}";
            }
        }
    }

    public sealed record NvmeSmartLog
    {
        public int? CriticalWarning { get; init; }
        public int? TemperatureKelvin { get; init; }
        public int? AvailableSparePercent { get; init; }
        public int? AvailableSpareThresholdPercent { get; init; }
        public int? PercentageUsed { get; init; }
        public long? DataUnitsRead { get; init; }
        public long? DataUnitsWritten { get; init; }
        public long? HostReadCommands { get; init; }
        public long? HostWriteCommands { get; init; }
        public long? ControllerBusyTimeMinutes { get; init; }
        public long? PowerCycles { get; init; }
        public long? PowerOnHours { get; init; }
        public long? UnsafeShutdowns { get; init; }
        public long? MediaErrors { get; init; }
        public long? ErrorLogEntries { get; init; }
        public int? WarningTemperatureKelvin { get; init; }
        public int? CriticalTemperatureKelvin { get; init; }
        public double? Temperature2 { get; init; }
        public string? Name { get; init; }

        /// <summary>
        /// True only when TemperatureKelvin is present and positive, since TemperatureCelsius is
        /// null otherwise.
        /// </summary>
        public bool TemperatureValid => TemperatureCelsius is not null;

        public double? TemperatureCelsius => TemperatureKelvin is > 0
            ? TemperatureKelvin.Value - 273.15
            : null;

        /// <summary>
        /// NVMe data units are counted in thousands of 512-byte blocks, so 2 units give 2 × 1000 ×
        /// 512 = 1,024,000 bytes; a null count stays null.
        /// </summary>
        public long? DataReadBytes => DataUnitsRead * 1000L * 512L;
        public long? DataWrittenBytes => DataUnitsWritten * 1000L * 512L;
    }
    // ============================================================
    // Estructuras para IOCTL_STORAGE_PROTOCOL_COMMAND
    // ============================================================
    internal struct STORAGE_PROTOCOL_COMMAND
    {
        /// <summary>
        /// Field order mirrors the Windows storage protocol command header, read as consecutive
        /// 32-bit values before the embedded NVMe command.
        /// </summary>
        public int Version;
        public int Length;
        public int ProtocolType;
        public int Flags;
        public int ReturnStatus;
        public int CommandLength;
        public int ErrorInfoLength;
        public int DataToDeviceTransferLength;
        public int DataFromDeviceTransferLength;
        public int TimeOutValue;
        public int ErrorInfoOffset;
        public int DataToDeviceBufferOffset;
        public int DataFromDeviceBufferOffset;
        public int CommandSpecific;
        public int Reserved0;
        public int FixedProtocolReturnData;
        public int Reserved1;
        public int Reserved2;
        public int Reserved3;
        public NvmeCommandBytes Command;
    }

    internal struct NvmeCommandBytes
    {
        /// <summary>
        /// Sixteen 32-bit dwords form the 64-byte NVMe command, D0 being the first dword.
        /// </summary>
        public int D0, D1, D2, D3, D4, D5, D6, D7;
        public int D8, D9, D10, D11, D12, D13, D14, D15;
    }
}
