/*
 * Immutable record of volume details, set only through initializers; its nullable properties let
 * any value be left absent.
 */
namespace LanroDor.Core.Models {
	public sealed record VolumeInfo {
		public string? MountPoint { get; init; }
		public string? DriveLetter { get; init; }
		public string? Label { get; init; }
		public string? FileSystem { get; init; }
		/// <summary>
		/// The byte counts and percentage are stored independently, so nothing here derives them
		/// from each other or checks that they agree.
		/// </summary>
		public long? SizeBytes { get; init; }
		public long? FreeBytes { get; init; }
		public long? UsedBytes { get; init; }
		public double? UsedPercent { get; init; }
		public string? HealthStatus { get; init; }
		public bool IsBoot { get; init; }
		public bool IsSystem { get; init; }
	}
}
