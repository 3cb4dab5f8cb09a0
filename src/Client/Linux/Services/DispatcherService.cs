/*
 * Runs an action on the Avalonia UI thread and completes once it has run.
 */
namespace Dorbeza.Client.Linux.Services;

using System;
using System.Threading.Tasks;
using Avalonia.Threading;

public class DispatcherService : IDispatcherService
{
    public async Task RunOnUIThreadAsync(Action action)
    {
        await Dispatcher.UIThread.InvokeAsync(action);
    }
}
