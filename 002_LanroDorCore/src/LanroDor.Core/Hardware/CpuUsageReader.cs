using LanroDor.Core.Hardware.Native;

namespace LanroDor.Core.Hardware;

/// <summary>Gestiona el estado público "CpuUsageReader" para el módulo de hardware o las pruebas.</summary>
public sealed class CpuUsageReader
{
    private long _prevIdle;
    private long _prevKernel;
    private long _prevUser;
    private bool _hasPrevious;

    /// <summary>Lee el uso total de CPU estimado desde los tiempos acumulados del sistema.</summary>
    public double? ReadPercent()
    {
        if (!Win32.GetSystemTimes(out var idle, out var kernel, out var user)) return null;
        if (!_hasPrevious)
        {
            _prevIdle = idle;
            _prevKernel = kernel;
            _prevUser = user;
            _hasPrevious = true;
            return null;
        }

        var idleDelta = idle - _prevIdle;
        var kernelDelta = kernel - _prevKernel;
        var userDelta = user - _prevUser;
        _prevIdle = idle;
        _prevKernel = kernel;
        _prevUser = user;
        var total = kernelDelta + userDelta;
        if (total <= 0) return null;
        return Math.Clamp((total - idleDelta) * 100.0 / total, 0.0, 100.0);
    }

    /// <summary>Obtiene un valor derivado de "PerCoreLimitation" sin modificar el estado externo.</summary>
    public static string PerCoreLimitation =>
        "Windows no expone el uso por nucleo mediante GetSystemTimes; LanroDor no estima valores por nucleo.";
}
