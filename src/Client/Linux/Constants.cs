/*
 * Supplies the app's version and its per-user file locations, each computed again on every read
 * from the entry assembly or the user's profile directory; logs and settings sit under
 * AppDataPath.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using MuseHub.Core;

namespace Dorbeza.Client.Linux;

public static class Constants {
	public static string AppVersion => Assembly.GetEntryAssembly()?.GetName()?.Version?.ToString() ?? "0.0.0.0";

	/// <summary>
	/// A version string that MuseVersion cannot parse yields MuseVersion.Zero instead of an error.
	/// </summary>
	public static MuseVersion AppMuseVersion =>
	   MuseVersion.TryParse(AppVersion, out var v) ? v : MuseVersion.Zero;
	
	public static string AppDataPath => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "muse-sounds-manager");
	public static string DefaultMuseSoundsDownloadLocation => Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
	/// <summary>
	/// Caches live under the profile's .cache, where no other user can read or replace them.
	/// Settings and logs stay under the profile's .local/share.
	/// </summary>
	public static string ImagesCachePath => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache", "muse-sounds-manager", "images");
	public static string RequestsCachePath => Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".cache", "muse-sounds-manager", "requests");
	public static string LogPath => Path.Join(AppDataPath, "logs");
	public static string SettingLocation => Path.Join(AppDataPath, "settings.json");
	/// <summary>
	/// An absolute path outside the profile, so it is the same for every user.
	/// </summary>
	public static string OldCommonSettingLocation => Path.Join("/srv/muse-hub", "Settings.json");
}
