/*
 * Startup routine for the main view model, run as one awaited sequence. It records a home page
 * view and derives the sign-in state from whether a stored token exists. It then checks for
 * updates, runs migrations and refreshes, in that order, and continues past a failed update check.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using Avalonia.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using MsBox.Avalonia;
using MsBox.Avalonia.Enums;
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Services;
using CommunityToolkit.Mvvm.Input;
using MuseHub.Core;

namespace Dorbeza.Client.Linux.ViewModels;

public partial class MainViewModel : ObservableRecipient
{
    internal partial class LibraryModelListGenerationContext : JsonSerializerContext;

    private async Task Init()
    {
        AnalyticsManager.Instance.TrackEvent(new(Dorbeza.Generated.Cosmos.NativeAppEventType.PageView)
        {
            Page = Dorbeza.Generated.Cosmos.Page.Home
        });

        // A null or empty token counts as signed out; any other value counts as signed in, without
        // checking the token further.
        AuthState =
            string.IsNullOrEmpty(_coreAuth.GetToken())
                ? Auth.LoginState.SignedOut
                : Auth.LoginState.SignedIn;

        var updateResult = await UpdateManager.CheckForUpdatesAsync();
        // A failed update check is only logged as a warning, so startup still goes on to
        // migrations and refresh.
        if (updateResult.IsFailure)
        {
            _logger.LogWarning("Unable to check for updates on startup: {Message}", updateResult.Error);
        }

        // Migrations are awaited first, so the refresh starts only after they have finished.
        await _migrationManager.RunMigrationsAsync();
        await OnRefreshAsync();
    }
}
