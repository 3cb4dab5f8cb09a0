using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Converters;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// The type of event that occurred
/// </summary>
[GeneratedCode("MuseHub.CosmosGenerator", "1.0.0")]
[JsonConverter(typeof(DefaultFallbackStringEnumConverter<NativeAppEventType>))]
public enum NativeAppEventType
{
    /// <summary>
    /// Fallback for Enum default value.
    /// </summary>
    [JsonIgnore]
    Unknown,

    /// <summary>
    /// App is being put to background.
    /// </summary>
    [JsonStringEnumMemberName("APP_BACKGROUND_SWITCH")]
    AppBackgroundSwitch,

    /// <summary>
    /// App closed.
    /// </summary>
    [JsonStringEnumMemberName("APP_CLOSE")]
    AppClose,

    /// <summary>
    /// App is being switched back to foreground.
    /// </summary>
    [JsonStringEnumMemberName("APP_FOREGROUND_SWITCH")]
    AppForegroundSwitch,

    /// <summary>
    /// App install is complete.
    /// </summary>
    [JsonStringEnumMemberName("APP_INSTALL_SUCCESS")]
    AppInstallSuccess,

    /// <summary>
    /// App is opened.
    /// </summary>
    [JsonStringEnumMemberName("APP_OPEN")]
    AppOpen,

    /// <summary>
    /// Trigered when some settings are changed.
    /// </summary>
    [JsonStringEnumMemberName("APP_SETTINGS_CHANGE")]
    AppSettingsChange,

    /// <summary>
    /// Any button click which is not of special type.
    /// </summary>
    [JsonStringEnumMemberName("BUTTON_CLICK")]
    ButtonClick,

    /// <summary>
    /// Event is sent to mark first session
    /// </summary>
    [JsonStringEnumMemberName("FIRST_SESSION")]
    FirstSession,

    /// <summary>
    /// Each time user browses to a different page.
    /// </summary>
    [JsonStringEnumMemberName("PAGE_VIEW")]
    PageView,

    /// <summary>
    /// Install, cancelled, trigered when product.
    /// </summary>
    [JsonStringEnumMemberName("PRODUCT_DOWNLOAD_ACTION")]
    ProductDownloadAction,

    /// <summary>
    /// Installation failure for the product.
    /// </summary>
    [JsonStringEnumMemberName("PRODUCT_INSTALL_FAILURE")]
    ProductInstallFailure,

    /// <summary>
    /// Installation success for the product.
    /// </summary>
    [JsonStringEnumMemberName("PRODUCT_INSTALL_SUCCESS")]
    ProductInstallSuccess,

    /// <summary>
    /// Fires when purchase is succesful.
    /// </summary>
    [JsonStringEnumMemberName("PURCHASE_SUCCESSFUL")]
    PurchaseSuccessful,

    /// <summary>
    /// Trigered when a search is clicked.
    /// </summary>
    [JsonStringEnumMemberName("SEARCH_CLICK")]
    SearchClick,

    /// <summary>
    /// Event is sent to count sessions
    /// </summary>
    [JsonStringEnumMemberName("SESSION_START")]
    SessionStart,

    /// <summary>
    /// Fires off when singned successfully.
    /// </summary>
    [JsonStringEnumMemberName("SIGN_IN_SUCCESS")]
    SignInSuccess,

    /// <summary>
    /// Fires off when signed off successfully.
    /// </summary>
    [JsonStringEnumMemberName("SIGN_OUT_SUCCESS")]
    SignOutSuccess,

    /// <summary>
    /// Fires off when signed up successfully.
    /// </summary>
    [JsonStringEnumMemberName("SIGN_UP_SUCCESS")]
    SignUpSuccess,

    /// <summary>
    /// Fires off when a trial is successful.
    /// </summary>
    [JsonStringEnumMemberName("TRIAL_SUCCESSFUL")]
    TrialSuccessful,

    /// <summary>
    /// New UTM codes were used for app start
    /// </summary>
    [JsonStringEnumMemberName("UTM_UPDATE")]
    UtmUpdate,
}
