using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Converters;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// The type of authentication used.
/// </summary>
[GeneratedCode("MuseHub.CosmosGenerator", "1.0.0")]
[JsonConverter(typeof(DefaultFallbackStringEnumConverter<AuthType>))]
public enum AuthType
{
    /// <summary>
    /// Fallback for Enum default value.
    /// </summary>
    [JsonIgnore]
    Unknown,

    /// <summary>
    /// User has signed in with email.
    /// </summary>
    [JsonStringEnumMemberName("email")]
    Email,

    /// <summary>
    /// User has signed in with Google.
    /// </summary>
    [JsonStringEnumMemberName("google")]
    Google,

    /// <summary>
    /// User has not signed into an account.
    /// </summary>
    [JsonStringEnumMemberName("none")]
    None,
}
