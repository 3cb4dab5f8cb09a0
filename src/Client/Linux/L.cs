using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using Microsoft.Extensions.Logging;
using Dorbeza.Client.Linux.Models;

namespace Dorbeza.Client.Linux;

public static class L
{
    /// <summary>
    /// Lookup is case-insensitive through SupportsLangauge, but resource names are built from the
    /// code as given, so a differently cased code still misses its resource file.
    /// </summary>
    private static readonly List<string> _supportedLanguageCodes =
    [
        "ar-SA",
        "de-DE",
        "en-US",
        "es",
        "fr-FR",
        "it-IT",
        "ja-JP",
        "ko-KR",
        "no-NO",
        "pl-PL",
        "pt-PT",
        "ru-RU",
        "zh-Hans",
        "zh-Hant"
    ];

    private static readonly string _defaultLanguageCode = "en-US";
    /// <summary>
    /// Starts empty rather than null, so Localize before SetApplicationLanguage returns keys
    /// unchanged instead of throwing.
    /// </summary>
    private static Dictionary<string, string> _translations = [];
    /// <summary>
    /// Null once English itself is loaded, so the fallback lookup is skipped instead of checking
    /// the same strings twice.
    /// </summary>
    private static Dictionary<string, string>? _defaultTranslations = [];

    /// <summary>
    /// An observable collection of supported language codes.
    /// </summary>
    public static ObservableCollection<LanguageInfo> LanguageCodes { get; } =
        new(_supportedLanguageCodes.Select(x => new LanguageInfo(x)));

    /// <summary>
    /// The default language.
    /// </summary>
    public static LanguageInfo DefaultLanguage { get; } = new(_defaultLanguageCode);

    /// <summary>
    /// The system language, which is currently the default language.
    /// </summary>
    public static LanguageInfo SystemLanguage { get; } = DefaultLanguage;

    /// <summary>
    /// Localizes a string and formats the result with given arguments.
    /// </summary>
    /// <param name="key">The key to fetch the localization for.</param>
    /// <param name="args">The arguments.</param>
    /// <returns>The translated string.</returns>
    public static string Localized(this string key, params object[] args)
    {
        return Localize(key, args);
    }

    /// <summary>
    /// Uppercases a localized string.
    /// </summary>
    /// <param name="key">The key to fetch the localization for.</param>
    /// <returns>An uppercase string.</returns>
    public static string LocalizeUpper(string key)
    {
        return Localize(key).ToUpper();
    }

    /// <summary>
    /// Lowercases a localized string.
    /// </summary>
    /// <param name="key">The key to fetch the localization for.</param>
    /// <returns>An lowercase string.</returns>
    public static string LocalizeLower(string key)
    {
        return Localize(key).ToLower();
    }

    /// <summary>
    /// Localizes a string and formats the result with given arguments.
    /// </summary>
    /// <param name="key">The key to fetch the localization for.</param>
    /// <param name="args">The arguments.</param>
    /// <returns>The translated string.</returns>
    public static string Localize(string key, params object[] args)
    {
        if (_translations == null)
        {
            throw new Exception("The translations dictionary is not ready, did you call SetApplicationLanguageAsync()?");
        }

        // Lookup order is current language, then English, then the key itself, so a missing
        // translation never throws.
        if (_translations.ContainsKey(key))
        {
            return string.Format(_translations[key], args);
        }

        if (_defaultTranslations?.ContainsKey(key) ?? false)
        {
            return string.Format(_defaultTranslations[key], args);
        }

        // The key itself is used as the format string, so a key containing braces can throw a
        // FormatException.
        return string.Format(key, args);
    }

    /// <summary>
    /// Localizes a string.
    /// </summary>
    /// <param name="key">The key to fetch the localization for.</param>
    /// <returns>The localized string.</returns>
    public static string Localize(string key)
    {
        if (_translations == null)
        {
            throw new Exception("The translations dictionary is not ready, did you call SetApplicationLanguageAsync()?");
        }

        if (_translations.ContainsKey(key))
        {
            return _translations[key];
        }

        if (_defaultTranslations?.ContainsKey(key) ?? false)
        {
            return _defaultTranslations[key];
        }

        return key;
    }

    /// <summary>
    /// Checks to see if a language code is supported.
    /// </summary>
    /// <param name="language">The language to check.</param>
    /// <returns>True if supported.</returns>
    public static bool SupportsLangauge(string language)
    {
        // Compares case-insensitively, so "EN-US" and "en-us" both match "en-US".
        return _supportedLanguageCodes.Select(x => x.ToLowerInvariant()).Contains(language.ToLowerInvariant());
    }

    /// <summary>
    /// Sets the application language.
    /// </summary>
    /// <param name="language">The language to set to.</param>
    /// <param name="logger">The logger to use.</param>
    /// <returns>The actual language which was set.</returns>
    /// <exception cref="InvalidOperationException">Thrown if there was a problem loading language resources.</exception>
    public static string SetApplicationLanguage(string language, ILogger logger)
    {
        // Get the strings paths
        string defaultStringsFilePath = $"Muse.Client.Linux.Assets.Strings.{_defaultLanguageCode.Replace('-', '_')}.Localizable.strings";
        // Resource names use underscores where the code has hyphens, so "pt-PT" maps to
        // "Muse.Client.Linux.Assets.Strings.pt_PT.Localizable.strings".
        string stringsFilePath = $"Muse.Client.Linux.Assets.Strings.{language.Replace('-', '_')}.Localizable.strings";

        // Attempt to open the users files
        logger.LogInformation("Attempting to set the users language to {Language} using resource {StringsPath}", language, stringsFilePath);
        var availableResources = Assembly.GetExecutingAssembly().GetManifestResourceNames();
        Stream stream;
        string languageUsed;
        // An exact, case-sensitive match against the embedded resource names; anything else falls
        // back to English.
        if (availableResources.Contains(stringsFilePath))
        {
            stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(stringsFilePath)!;
            languageUsed = language;
        }
        else
        {
            logger.LogWarning("Unable to find localization file for {Language}! Falling back to {StringsPath}.", language, _defaultLanguageCode);
            stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(defaultStringsFilePath)!;
            languageUsed = _defaultLanguageCode;
        }

        if (stream == null)
        {
            throw new InvalidOperationException("Unable to load language resource file!");
        }

        // Replaces the whole dictionary, so keys from an earlier language never linger.
        _translations = LoadLanguageDictionary(stream);
        stream.Dispose();

        // Load the default language if we need it
        if (!string.Equals(languageUsed, _defaultLanguageCode, StringComparison.OrdinalIgnoreCase))
        {
            using var defaultStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(defaultStringsFilePath);
            if (defaultStream == null)
            {
                throw new InvalidOperationException("Unable to load language resource file!");
            }

            _defaultTranslations = LoadLanguageDictionary(defaultStream);
        }
        else
        {
            _defaultTranslations = null;
        }

        // Set the current culture
        Thread.CurrentThread.CurrentCulture = new CultureInfo(languageUsed);

        return languageUsed;
    }

    /// <summary>
    /// Loads a language dictionary file into memory.
    /// </summary>
    /// <param name="languageStream">The stream of the file.</param>
    /// <returns>The loaded dictionary.</returns>
    private static Dictionary<string, string> LoadLanguageDictionary(Stream languageStream)
    {
        // A repeated key on a later line overwrites the earlier one.
        Dictionary<string, string> dictionary = [];

        // Move through each line in the strings file
        using (StreamReader reader = new StreamReader(languageStream))
        {
            // String builder for key and value
            StringBuilder key = new StringBuilder();
            StringBuilder value = new StringBuilder();

            // Move through the file line by line
            while (true)
            {
                string? line = reader.ReadLine();
                if (line == null)
                {
                    break;
                }

                // Parse for the key
                int index = 1;
                for (; index < line.Length; index++)
                {
                    if (line[index] == '\"')
                    {
                        break;
                    }

                    key.Append(line[index]);
                }

                // Parse for the value
                index += 1;
                for (; index < line.Length; index++)
                {
                    if (line[index] == '\"')
                    {
                        break;
                    }
                }

                index += 1;
                // Stops two characters short of the line end to drop the closing quote and
                // semicolon, so "k" = "v"; yields v.
                while (index < line.Length - 2)
                {
                    // A backslash before a quote is dropped and the quote is then appended on the
                    // next pass, unescaping \" to ".
                    if (line[index] == '\\' && line[index + 1] == '\"')
                    {
                        index += 1;
                    }
                    else
                    {
                        value.Append(line[index]);
                        index += 1;
                    }
                }

                // Set to dictionary
                string keyString = key.ToString();
                // Only the \n escape is turned into a newline; other escapes stay literal.
                string valueString = value.ToString().Replace("\\n", "\n");
                dictionary[keyString] = valueString;

                // Reset key and value builders
                key.Clear();
                value.Clear();
            }

            // Return the populated strings dictionary
            return dictionary;
        }
    }
}
