/*
 * Runs a command with elevated rights through the first installed graphical frontend it finds,
 * checking pkexec, kdesudo and gksudo in that order, after optional user confirmation. Returns the
 * exit code, or -1 when the user declines, no frontend exists, or the process fails to start.
 */
using System.Diagnostics;
using Microsoft.Extensions.Logging;
using Dorbeza.Client.Linux.Services;

namespace Dorbeza.Client.Linux.Helpers;

public static class ProcessHelpers
{
    public static async Task<int> RunCommandAsSudoAsync(string command, string reason, IDialogService dialogService, ILogger logger, bool prompt = true)
    {
        // Declining the confirmation returns -1 without running anything.
        if (prompt && !await dialogService.PromptQueuedAsync($"{reason}\n\nCommand: {command}\n\nContinue?", L.Localized("Permission Required")))
        {
            return -1;
        }
        
        ProcessStartInfo processStartInfo;
        if (File.Exists("/usr/bin/pkexec"))
        {
            // This flag makes pkexec use the desktop's authentication agent instead of a text
            // prompt.
            processStartInfo = new("/usr/bin/pkexec", "--disable-internal-agent " + command);
        }
        else if (File.Exists("/usr/bin/kdesudo"))
        {
            processStartInfo = new("/usr/bin/kdesudo", command ?? "");
        }
        else if (File.Exists("/usr/bin/gksudo"))
        {
            processStartInfo = new("/usr/bin/gksudo", "--preserve-env --sudo-mode " + command);
        }
        else
        {
            await dialogService.AlertQueuedAsync(L.Localized("adminPermissionError.unsupported"), L.Localized("Contact Support"));
            return -1;
        }

        // The value stays -1 if Start throws, so a launch failure is handled like a failed
        // command.
        int exitCode = -1;
        try
        {
            logger.LogInformation("Running command: {Command} {Args} ...", processStartInfo.FileName, processStartInfo.Arguments);
            using (var process = new Process() { StartInfo = processStartInfo })
            {
                process.Start();
                await process.WaitForExitAsync();
                exitCode = process.ExitCode;
            }
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Unable to run command!");
        }

        // Any non-zero result, including a cancelled authentication, offers a retry. The retry
        // skips the first confirmation and repeats for as long as the user accepts; declining
        // returns the failing code.
        if (exitCode != 0)
        {
            if (await dialogService.PromptQueuedAsync(L.Localized("adminPermissionError.process"), L.Localized("Permission Required")))
            {
                return await RunCommandAsSudoAsync(command, reason, dialogService, logger, false);
            }
        }

        return exitCode;
    }
}
