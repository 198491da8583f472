using System.Diagnostics;
using System.Linq;

namespace LanroDor.Core.Hardware;

/// <summary>
/// Gestiona los permisos de administrador. LanroDor nunca pide elevación al arrancar:
/// las secciones que lo necesitan ofrecen reiniciar la aplicación con permisos desde su
/// propio aviso, con un mensaje explicativo. Si el usuario cancela la petición UAC, el
/// resto de la información sigue mostrándose sin privilegios.
/// </summary>
public static class ElevationHelper
{
    /// <summary>Argumento que distingue una ejecución ya elevada de una primera ejecución.</summary>
    public const string ElevatedArgument = "--elevado";

    public const string LimitationNote =
        "LanroDor se ejecuta sin privilegios de administrador: el TPM, el arranque seguro, " +
        "la temperatura del procesador por ACPI y los datos SMART de los discos NVMe no " +
        "estan accesibles. Se muestran como 'No disponible' en lugar de estimarse. Puedes " +
        "reiniciar la aplicacion con permisos elevados desde el aviso que aparece en esas " +
        "pestanas.";

    /// <summary>True cuando el proceso actual tiene privilegios de administrador.</summary>
    public static bool IsElevated
    {
        get
        {
            try
            {
                using var identity = System.Security.Principal.WindowsIdentity.GetCurrent();
                // IsInRole checks the current token. Under UAC an administrator account without
                // elevation reads as false.
                return new System.Security.Principal.WindowsPrincipal(identity)
                    .IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch
            {
                // Any failure reading the identity counts as not elevated.
                return false;
            }
        }
    }

    /// <summary>True cuando esta ejecución ha sido lanzada por <see cref="RestartElevated"/>.</summary>
    public static bool StartedElevated
        => Environment.GetCommandLineArgs()
            .Any(a => a.Equals(ElevatedArgument, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Resuelve la ruta del ejecutable de la aplicación de forma fiable, con fallbacks
    /// porque resultan inseguros por separado en empaquetado mono-archivo:
    /// 1) Assembly.Location es null en host mono-archivo (.NET 5+ nunca rellena
    ///    ese campo para el assembly principal), pero Environment.ProcessPath sí
    ///    puede contener la ruta del propio .exe LanroDor.exe ahí.
    /// 2) A la inversa, ProcessPath puede devolver dotnet.exe (host ajeno) cuando la aplicación se ejecuta fuera del empaquetado
    ///    mono-archivo (ejecución fuente o publicación no mono-archivo), donde el
    ///    assembly principal sí tiene Location real.
    /// Se valida cada candidato: tiene que ser un .exe que exista en disco antes de
    /// devolverlo.
    /// </summary>
    public static string? ResolveExecutablePath()
    {
        try
        {
            // 1. Assembly.Location (vacía en host mono-archivo para .NET 5+).
            var fromAssembly = System.Reflection.Assembly.GetEntryAssembly()?.Location;
            // GetEntryAssembly can be null and Location can be empty, so both fall through to the
            // next candidate.
            if (!string.IsNullOrWhiteSpace(fromAssembly)
                && fromAssembly.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                && File.Exists(fromAssembly))
            {
                return fromAssembly;
            }

            // 2. Environment.ProcessPath (mono-file) -> puede ser dotnet.exe, no LanroDor.
            var fromProcessPath = Environment.ProcessPath;
            // dotnet.exe is rejected because relaunching the host alone would not start this
            // application.
            if (!string.IsNullOrWhiteSpace(fromProcessPath)
                && fromProcessPath.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                && !Path.GetFileName(fromProcessPath).Equals("dotnet.exe", StringComparison.OrdinalIgnoreCase)
                && File.Exists(fromProcessPath))
            {
                return fromProcessPath;
            }

            // No queda más remedio que preguntar al proceso actual, que es lo que el
            // SO sabe con certeza que está ejecutándose.
            var fromMainModule = Process.GetCurrentProcess().MainModule?.FileName;
            // The last candidate only has to exist. It skips the .exe and dotnet.exe checks
            // applied to the first two.
            return !string.IsNullOrWhiteSpace(fromMainModule) && File.Exists(fromMainModule) ? fromMainModule : null;
        }
        catch
        {
            // Any exception means no path, never a throw.
            return null;
        }
    }

    public static bool RestartElevated(out string? error)
    {
        error = null;
        try
        {
            // Any exception while resolving returns null here, so a path failure becomes the
            // "could not locate" message rather than a caught exception.
            var exe = ResolveExecutablePath();
            if (exe is null)
            {
                error = "No se pudo localizar el ejecutable de LanroDor";
                return false;
            }

            // Verb "runas" only takes effect with UseShellExecute = true. The new process gets
            // ElevatedArgument, so it can tell itself apart from a first launch.
            Process.Start(new ProcessStartInfo
            {
                FileName = exe,
                UseShellExecute = true,
                Verb = "runas",
                Arguments = ElevatedArgument,
                WorkingDirectory = Path.GetDirectoryName(exe) ?? Environment.CurrentDirectory,
            });
            // True only means the elevated copy was started. This process is not closed here, so
            // the caller has to end it.
            return true;
        }
        catch (System.ComponentModel.Win32Exception ex) when (ex.NativeErrorCode == 1223)
        {
            // 1223 is ERROR_CANCELLED, raised when the user declines the UAC prompt. It gets its
            // own message instead of the generic one.
            error = "Se cancelo la solicitud de permisos de administrador";
            return false;
        }
        catch (Exception ex)
        {
            // Any other failure is reported by exception type and message, and the method never
            // throws.
            error = $"{ex.GetType().Name}: {ex.Message}";
            return false;
        }
    }

    /// <summary>
    /// Explica un error al abrir un disco físico, distinguiendo «sin privilegios» de
    /// «no existe» en lugar de devolver simplemente «no disponible».
    /// </summary>
    public static string ExplainDiskAccess(int win32Error) => win32Error switch
    {
        5 => "Windows deniega el acceso al disco fisico a un proceso sin permisos de administrador",
        2 => "El disco fisico no existe en este equipo",
        32 => "El disco esta en uso exclusivo por otra aplicacion",
        _ => $"No se pudo abrir el disco fisico (codigo {win32Error})",
    };
}
