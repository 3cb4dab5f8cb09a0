namespace Dorbeza.Client.Linux.Services;

using System.Threading.Tasks;

public class HeadlessDialogService : IDialogService
{
    public Task AlertQueuedAsync(string message, string title)
    {
        System.Console.WriteLine(title + " : " + message);
        return Task.CompletedTask;
    }

    public Task<bool> PromptQueuedAsync(string question, string title)
    {
        System.Console.WriteLine(title + " : " + question);
        System.Console.WriteLine("[Y] yes, [N] no");
        // Any key other than Y or y counts as No. ReadKey throws when stdin is a pipe, so then a character is read.
        var response = System.Console.IsInputRedirected ? (char)System.Console.Read() : System.Console.ReadKey().KeyChar;
        return Task.FromResult(response is 'Y' or 'y');
    }

    public Task<string?> PickFolderAsync()
    {
        System.Console.WriteLine("Enter folder path:");
        // Returns null at end of input, which callers treat as cancelled.
        return Task.FromResult(System.Console.ReadLine());
    }
}
