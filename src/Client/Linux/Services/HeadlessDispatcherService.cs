/*
 * Runs the action straight away on the calling thread and returns a completed task.
 */
namespace Dorbeza.Client.Linux.Services;

using System.Threading.Tasks;

public class HeadlessDispatcherService : IDispatcherService
{
    public Task RunOnUIThreadAsync(System.Action action)
    {
        action.Invoke();
        return Task.CompletedTask;
    }
}
