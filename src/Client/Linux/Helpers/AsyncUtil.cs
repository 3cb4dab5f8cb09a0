namespace Dorbeza.Client.Linux.Helpers;

public static class AsyncUtil
{
    /// <summary>
    /// Runs work on the default thread pool scheduler rather than the caller's context, so an await
    /// inside the task does not need the blocked calling thread to resume.
    /// </summary>
    private static readonly TaskFactory _taskFactory = new TaskFactory(CancellationToken.None,
        TaskCreationOptions.None,
        TaskContinuationOptions.None,
        TaskScheduler.Default);
    
    /// <summary>
    /// Executes an async Task method which has a T result synchronously
    /// </summary>
    /// <typeparam name="TResult">Return Type</typeparam>
    /// <param name="task">Task&lt;T&gt; method to execute</param>
    public static TResult RunSync<TResult>(Func<Task<TResult>> task)
    {
        // Unwrap turns Task<Task<T>> into Task<T>; GetResult rethrows the original exception
        // instead of an AggregateException.
        return _taskFactory
            .StartNew(task)
            .Unwrap()
            .GetAwaiter()
            .GetResult();
    }
}
