namespace Dorbeza.Client.Linux.Services;

using System.Text.Json.Serialization;

[JsonSourceGenerationOptions(WriteIndented = true)]
[JsonSerializable(typeof(SettingsService))]
internal partial class SettingsServiceGenerationContext : JsonSerializerContext
{
}
