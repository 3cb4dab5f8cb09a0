/*
 * Contract for running an action on the UI thread and awaiting its completion.
 */
using System;
using System.Threading.Tasks;

namespace Dorbeza.Client.Linux.Services;

public interface IDispatcherService
{
    Task RunOnUIThreadAsync(Action action);
}
