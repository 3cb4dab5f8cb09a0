/*
 * Async dialog contract: queued alerts, queued yes/no prompts, and a folder picker whose result
 * may be null.
 */
using System.Threading.Tasks;

namespace Dorbeza.Client.Linux.Services;

public interface IDialogService
{
    Task AlertQueuedAsync(string message, string title);
    Task<bool> PromptQueuedAsync(string question, string title);
    Task<string?> PickFolderAsync();
}
