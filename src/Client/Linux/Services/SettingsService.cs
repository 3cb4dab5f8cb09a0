/*
 * Keeps application settings in an in-memory dictionary keyed by property name, exposes them as
 * typed observable properties, and stores them as JSON at Constants.SettingLocation. Property
 * getters read through GetSetting with a default value. Setters go through SetSetting, which
 * stores the value, raises notifications, saves the whole object and tracks an analytics event.
 * Reload first moves settings files from the older client locations and copies three values from
 * the old common file once, then reads the current file and notifies for each entry that differs
 * from memory.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using MuseHub.Core;
using MuseHub.Core.Analytics;
using Dorbeza.Client.Linux;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Generated.Cosmos;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.Json;

namespace Dorbeza.Client.Linux.Services;

public class SettingsService : ObservableObject
{
	private readonly ILogger<SettingsService> _logger;

	/// <summary>
	/// Reload checks these in order: the first one found is moved to the current location if no
	/// file exists there yet, and each later one found is deleted because the current file then
	/// exists.
	/// </summary>
	private static string[] _oldClientSettingLocations = new string[4]
	{
		Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-hub", "Settings.json"),
		Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-hub", "settings.json"),
		Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-sounds-manager", "Settings.json"),
		Path.Join(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".muse-sounds-manager", "settings.json")
	};

	/// <summary>
	/// Holds strings, ints and bools read from JSON plus whatever setters store, keyed by the
	/// caller's member name.
	/// </summary>
	private readonly Dictionary<string, object> _settings;

	public event EventHandler? OnReload;

	public event EventHandler<string>? SettingChanged;

	public SettingsService(ILogger<SettingsService> logger)
	{
		_logger = logger;
		_settings = new Dictionary<string, object>();
		// Creates the settings folder up front so Save can create the file inside it.
		Directory.CreateDirectory(Path.GetDirectoryName(Constants.SettingLocation));
	}

	public string AppLanguage
	{
		get
		{
			// The system locale is the default when nothing is stored; an unsupported result falls
			// back to the default locale.
			string setting = GetSetting(L.SystemLanguage.Locale, "AppLanguage");
			if (L.SupportsLangauge(setting))
			{
				return setting;
			}
			_logger.LogInformation("Setting language is {Language} which is not supported. Falling back to default ({})!", new object[2] { setting, L.DefaultLanguage.Locale });
			return L.DefaultLanguage.Locale;
		}
		set
		{
			// The key is "AppLanguage" because CallerMemberName gives the property name inside its
			// setter; an unsupported value stores the default locale instead.
			if (L.SupportsLangauge(value))
			{
				SetSetting(value);
			}
			else
			{
				_logger.LogInformation("Attempting to set language to {Language} which is not supported. Falling back to default ({})!", new object[2] { value, L.DefaultLanguage.Locale });
				SetSetting(L.DefaultLanguage.Locale);
			}
		}
	}

	public string MuseDownloadLocation
	{
		get
		{
			return GetSetting(Constants.DefaultMuseSoundsDownloadLocation);
		}
		set
		{
			SetSetting(value);
		}
	}

	public bool AutomaticallyKeepApplicationsUpToDate
	{
		get
		{
			return GetSetting(false);
		}
		set
		{
			SetSetting(value);
		}
	}

	public bool AutomaticallyKeepSoundsUpToDate
	{
		get
		{
			return GetSetting(true);
		}
		set
		{
			SetSetting(value);
		}
	}

	public ValueResult Save()
	{
		_logger.LogInformation("Saving settings...", Array.Empty<object>());
		try
		{
			using FileStream value = new FileStream(Constants.SettingLocation, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
			JsonSerializer.Serialize((Stream)(object)value, this, SettingsServiceGenerationContext.Default.SettingsService);
			value.Flush();
			return ValueResult.Success();
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Unable to save settings", Array.Empty<object>());
			// Errors are returned as a failure result, not thrown.
			return ValueResult.Failure("Unable to save settings: " + ex.Message);
		}
	}

	public ValueResult Reload(bool createFileIfMissing = true)
	{
		_logger.LogInformation("Reloading settings...", Array.Empty<object>());
		// Set when migration put values into _settings, so the file is saved again after loading.
		bool flag = false;
		try
		{
			string[] oldClientSettingLocations = _oldClientSettingLocations;
			foreach (string text in oldClientSettingLocations)
			{
				if (File.Exists(text))
				{
					_logger.LogInformation("Old client settings file exists at {Path}", new object[1] { text });
					// A marker beside an old file is moved into AppDataPath, which stops the
					// common-file migration below from running.
					string text2 = Path.Combine(Path.GetDirectoryName(text) ?? string.Empty, ".settings_migrated");
					if (File.Exists(text2))
					{
						File.Move(text2, Path.Combine(Constants.AppDataPath, ".settings_migrated"), overwrite: true);
					}
					if (!File.Exists(Constants.SettingLocation))
					{
						_logger.LogInformation("Renaming file as per migration logic...", Array.Empty<object>());
						File.Move(text, Constants.SettingLocation);
					}
					else
					{
						_logger.LogInformation("We have already migrated this file. Deleting...", Array.Empty<object>());
						File.Delete(text);
					}
				}
			}
			// Runs only while the AppDataPath marker is absent; the marker created at the end
			// makes this a one-time copy. Each value is taken only when its JSON kind matches.
			if (File.Exists(Constants.OldCommonSettingLocation) && !File.Exists(Path.Combine(Constants.AppDataPath, ".settings_migrated")))
			{
				_logger.LogInformation("Old common settings file exists! Migrating these values to the client settings file", Array.Empty<object>());
				using JsonDocument jsonDocument = JsonDocument.Parse(File.ReadAllText(Constants.OldCommonSettingLocation));
				JsonElement rootElement = jsonDocument.RootElement;
				if (rootElement.TryGetProperty("MuseDownloadLocation", out var value) && value.ValueKind == JsonValueKind.String)
				{
					_logger.LogInformation("Extracted 'MuseDownloadLocation' setting from old common settings, migrating to client settings...", Array.Empty<object>());
					_settings["MuseDownloadLocation"] = value.GetString() ?? Constants.DefaultMuseSoundsDownloadLocation;
					flag = true;
				}
				rootElement = jsonDocument.RootElement;
				if (rootElement.TryGetProperty("AutomaticallyKeepApplicationsUpToDate", out var value2) && (value2.ValueKind == JsonValueKind.True || value2.ValueKind == JsonValueKind.False))
				{
					_logger.LogInformation("Extracted 'AutomaticallyKeepApplicationsUpToDate' setting from old common settings, migrating to client settings...", Array.Empty<object>());
					_settings["AutomaticallyKeepApplicationsUpToDate"] = value2.GetBoolean();
					flag = true;
				}
				rootElement = jsonDocument.RootElement;
				if (rootElement.TryGetProperty("AutomaticallyKeepSoundsUpToDate", out var value3) && (value3.ValueKind == JsonValueKind.True || value3.ValueKind == JsonValueKind.False))
				{
					_logger.LogInformation("Extracted 'AutomaticallyKeepSoundsUpToDate' setting from old common settings, migrating to client settings...", Array.Empty<object>());
					_settings["AutomaticallyKeepSoundsUpToDate"] = value3.GetBoolean();
					flag = true;
				}
				_logger.LogInformation("Creating .settings_migrated file to ensure we don't migrate settings again in the future", Array.Empty<object>());
				using (File.Create(Path.Combine(Constants.AppDataPath, ".settings_migrated")))
				{
				}
			}
		}
		catch (Exception ex)
		{
			// Migration errors are only logged; loading the current file still goes ahead.
			_logger.LogError(ex, "Unable to migrate old settings file", Array.Empty<object>());
		}
		try
		{
			using JsonDocument jsonDocument2 = JsonDocument.Parse(File.ReadAllText(Constants.SettingLocation));
			JsonElement rootElement = jsonDocument2.RootElement;
			// File entries overwrite migrated values that share a key; keys held in memory but
			// absent from the file are left unchanged.
			foreach (JsonProperty item in rootElement.EnumerateObject())
			{
				void UpdateAndNotifyIfChanged(object value4)
				{
					// Notifies only for a new key or a changed value, so reloading an unchanged
					// file raises no change events.
					if (!_settings.TryGetValue(item.Name, out object value5) || !object.Equals(value4, value5))
					{
						_settings[item.Name] = value4;
						OnPropertyChanged(item.Name);
						this.SettingChanged?.Invoke(this, item.Name);
					}
				}
				switch (item.Value.ValueKind)
				{
				case JsonValueKind.String:
					UpdateAndNotifyIfChanged(item.Value.GetString());
					break;
				case JsonValueKind.Number:
					// GetInt32 throws for a number with a fraction or outside int range, which
					// reaches the general catch below and resets the file.
					UpdateAndNotifyIfChanged((object)item.Value.GetInt32());
					break;
				case JsonValueKind.True:
					UpdateAndNotifyIfChanged(true);
					break;
				case JsonValueKind.False:
					UpdateAndNotifyIfChanged(false);
					break;
				default:
					// Arrays, objects and null values are logged and skipped.
					Debugger.Break();
					_logger.LogError("Unhanded element type: key: {Key}, type: {Type}", new object[2] { item.Name, item.Value.ValueKind });
					break;
				}
			}
			OnReload?.Invoke(this, EventArgs.Empty);
			// Saving here writes migrated values into the current file.
			if (!flag)
			{
				return ValueResult.Success();
			}
			_logger.LogInformation("'saveAfterReload' flag is set, so saving settings...", Array.Empty<object>());
			return Save();
		}
		catch (FileNotFoundException)
		{
			// With createFileIfMissing, Save writes a new file from the getters, which return
			// their defaults for absent keys.
			if (createFileIfMissing)
			{
				_logger.LogInformation("Settings file does not exist. 'createFileIfMissing' is set to true, so creating a new default settings file.", Array.Empty<object>());
				return Save();
			}
			_logger.LogInformation("Settings file does not exist. 'createFileIfMissing' is set to false, so default settings will be used in memory.", Array.Empty<object>());
			return ValueResult.Failure("Settings file was not found, and the CreateFileIfMissing flag was set to false!");
		}
		catch (Exception ex2)
		{
			// Covers malformed JSON: Save overwrites the file with the in-memory state, and the
			// result is still a failure.
			_logger.LogError(ex2, "Unable to load settings, resetting to default", Array.Empty<object>());
			Save();
			return ValueResult.Failure("Unable to load settings, resetting to default: " + ex2.Message);
		}
	}

	/// <summary>
	/// propertyName is filled with the calling member's name. A stored null returns the default. A
	/// stored value of another type makes the cast throw; for example,
	/// "AutomaticallyKeepSoundsUpToDate": "yes" is stored as a string, and casting it to bool
	/// throws InvalidCastException.
	/// </summary>
	protected T GetSetting<T>(T defaultValue, [CallerMemberName] string propertyName = null)
	{
		if (string.IsNullOrEmpty(propertyName))
		{
			throw new ArgumentNullException(nameof(propertyName));
		}
		if (_settings.TryGetValue(propertyName, out object value))
		{
			if (value == null)
			{
				return defaultValue;
			}
			return (T)value;
		}
		return defaultValue;
	}

	/// <summary>
	/// Order matters: the value is stored, PropertyChanged is raised, the file is saved,
	/// SettingChanged fires, and finally an analytics event records the key and the value's text.
	/// </summary>
	protected void SetSetting<T>(T value, [CallerMemberName] string propertyName = null)
	{
		if (string.IsNullOrEmpty(propertyName))
		{
			throw new ArgumentNullException(nameof(propertyName));
		}
		if (value == null)
		{
			throw new ArgumentNullException(nameof(value));
		}
		// If the stored value has a different type, the cast throws; the exception is swallowed so
		// the new value replaces it.
		try
		{
			object value2;
			if (_settings.TryGetValue(propertyName, out value2) && object.Equals((T)value2, value))
			{
				return;
			}
		}
		catch (Exception)
		{
		}
		_settings[propertyName] = value;
		OnPropertyChanged(propertyName);
		// The save result is ignored here; a failure is only logged inside Save.
		Save();
		SettingChanged?.Invoke(this, propertyName);
		AnalyticsManager.Instance.TrackEvent(new AnalyticEvent(NativeAppEventType.AppSettingsChange)
		{
			Params = new EventParam[1]
			{
				new EventParam(propertyName, value?.ToString() ?? "DefVal")
			}
		});
	}
}
