/*
 * Detects leftover files from an older layout and, after telling the user, removes them with
 * elevated rights. GetMigrationActions yields one step per leftover file found, and each step
 * carries its own action. RunMigrationsAsync shows an introduction, then for each step an alert
 * with its description and command, then runs it. It stops at the first step that reports a
 * non-zero result.
 */
using Dorbeza.Client.Linux.Models;
using Dorbeza.Client.Linux.Helpers;
using Microsoft.Extensions.Logging;

namespace Dorbeza.Client.Linux.Services;

public class MigrationManager
{
    private readonly IDialogService _dialogService;
    private readonly ILogger<MigrationManager> _logger;

    public MigrationManager(IDialogService dialogService, ILogger<MigrationManager> logger)
    {
        _dialogService = dialogService;
        _logger = logger;
    }

    /// <summary>
    /// A lazy iterator, so the file checks run when the sequence is enumerated, not when this
    /// method is called.
    /// </summary>
    private IEnumerable<MigrationStep> GetMigrationActions()
    {
        if (File.Exists("/usr/lib/libMuseSamplerCoreLib.so"))
        {
            // The action receives its own step so it can pass the command and description to the
            // sudo helper.
            yield return new MigrationStep(
                L.Localized("migration.sampler.title"),
                L.Localized("migration.sampler.description"), 
                "/usr/bin/rm /usr/lib/libMuseSamplerCoreLib.so",
                self => ProcessHelpers.RunCommandAsSudoAsync(self.Command!, self.Description, _dialogService, _logger));
        }

        if (File.Exists(Constants.OldCommonSettingLocation))
        {
            yield return new MigrationStep(
                L.Localized("migration.settings.title"),
                L.Localized("migration.settings.description"), 
                $"/usr/bin/rm {Constants.OldCommonSettingLocation}",
                async self =>
                {
                    return await ProcessHelpers.RunCommandAsSudoAsync(self.Command!, self.Description, _dialogService, _logger);
                });
        }
    }

    public async Task RunMigrationsAsync()
    {
        // Materialized once so the empty check and the loop see the same set of steps.
        var migrationActions = GetMigrationActions().ToList();

        if (migrationActions.Count == 0)
        {
            return;
        }
        
        await _dialogService.AlertQueuedAsync(L.Localized("migrationsInfo.description"), L.Localized("migrationsInfo.title"));

        foreach (var migration in migrationActions)
        {
            var controlDescription = migration.Description;
            if (!string.IsNullOrEmpty(migration.Command))
            {
                controlDescription += "\n\n" + migration.Command;
            }
            await _dialogService.AlertQueuedAsync(controlDescription, migration.Title);

            var installRequestResult = await migration.Action(migration);
            // A non-zero result counts as failure; the remaining steps are skipped after the error
            // alert.
            if (installRequestResult != 0)
            {
                await _dialogService.AlertQueuedAsync(L.Localized("migrationsError.description"), L.Localized("migrationsError.title"));
                return;
            }
        }
    }
}
