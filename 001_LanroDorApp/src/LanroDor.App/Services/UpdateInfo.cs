namespace LanroDor.App.Services;

/// <summary>
/// Datos de una actualización disponible: versión, URL y notas de la versión.
/// </summary>
public sealed record UpdateInfo(string Version, string Url, string ReleaseNotes);
