using System.CodeDom.Compiler;
using System.Text.Json.Serialization;
using Dorbeza.Converters;

namespace Dorbeza.Generated.Cosmos;

/// <summary>
/// The Muse Hub page with in query params, don't track product, asset, or user info.
/// </summary>
[GeneratedCode("MuseHub.CosmosGenerator", "1.0.0")]
[JsonConverter(typeof(DefaultFallbackStringEnumConverter<Page>))]
public enum Page
{
    /// <summary>
    /// Fallback for Enum default value.
    /// </summary>
    [JsonIgnore]
    Unknown,

    /// <summary>
    /// accountBilling option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("AccountBilling")]
    AccountBilling,

    /// <summary>
    /// accountDevices option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("AccountDevices")]
    AccountDevices,

    /// <summary>
    /// accountSettings option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("AccountSettings")]
    AccountSettings,

    /// <summary>
    /// apps option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Apps")]
    Apps,

    /// <summary>
    /// cancelSubscription option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("CancelSubscription")]
    CancelSubscription,

    /// <summary>
    /// communitySpaces option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("CommunitySpaces")]
    CommunitySpaces,

    /// <summary>
    /// courses option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Courses")]
    Courses,

    /// <summary>
    /// customerSupport option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("CustomerSupport")]
    CustomerSupport,

    /// <summary>
    /// detailView option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("DetailView")]
    DetailView,

    /// <summary>
    /// diveIn option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("DiveIn")]
    DiveIn,

    /// <summary>
    /// featured option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Featured")]
    Featured,

    /// <summary>
    /// home option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Home")]
    Home,

    /// <summary>
    /// learn option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Learn")]
    Learn,

    /// <summary>
    /// learnArticle option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("LearnArticle")]
    LearnArticle,

    /// <summary>
    /// library option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Library")]
    Library,

    /// <summary>
    /// loopsAndAudio option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("LoopsAndAudio")]
    LoopsAndAudio,

    /// <summary>
    /// museSounds option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("MuseSounds")]
    MuseSounds,

    /// <summary>
    /// notifications option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Notifications")]
    Notifications,

    /// <summary>
    /// plugins option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Plugins")]
    Plugins,

    /// <summary>
    /// product option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Product")]
    Product,

    /// <summary>
    /// productReviews option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("ProductReviews")]
    ProductReviews,

    /// <summary>
    /// purchase option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Purchase")]
    Purchase,

    /// <summary>
    /// reportContent option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("ReportContent")]
    ReportContent,

    /// <summary>
    /// reportProblem option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("ReportProblem")]
    ReportProblem,

    /// <summary>
    /// requestRefund option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("RequestRefund")]
    RequestRefund,

    /// <summary>
    /// searchMain option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("SearchMain")]
    SearchMain,

    /// <summary>
    /// searchNoResults option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("SearchNoResults")]
    SearchNoResults,

    /// <summary>
    /// settings option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Settings")]
    Settings,

    /// <summary>
    /// signInToContinue option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("SignInToContinue")]
    SignInToContinue,

    /// <summary>
    /// signin option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Signin")]
    Signin,

    /// <summary>
    /// startTrial option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("StartTrial")]
    StartTrial,

    /// <summary>
    /// submitReview option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("SubmitReview")]
    SubmitReview,

    /// <summary>
    /// subscribe option for client.page.
    /// </summary>
    [JsonStringEnumMemberName("Subscribe")]
    Subscribe,
}
