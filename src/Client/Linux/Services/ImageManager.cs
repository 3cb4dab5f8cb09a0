/*
 * Downloads images over HTTP and keeps a disk copy per URI, so requests within thirty days are
 * served from a file instead. LoadImageStreamAsync first tries the cache file. On a miss it takes
 * a slot from a process-wide semaphore, fetches the image into memory, writes it over the cache
 * file and returns the in-memory stream. The caller gets a FileStream or a MemoryStream positioned
 * at the start, or null when the download fails or returns a non-success status.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Logging;
using System.Security.Cryptography;
using System.Text;

namespace Dorbeza.Client.Linux.Services;

public class ImageManager
{
    private readonly ILogger<ImageManager> _logger;
    private readonly HttpClient _httpClient;

    private static readonly TimeSpan DiskCacheLifeTime = TimeSpan.FromDays(30);
    /// <summary>
    /// Static, so the initial count of five limits concurrent downloads across every instance; each
    /// slot taken below is released in the finally block.
    /// </summary>
    private static readonly SemaphoreSlim WebRequestsLock = new(5, 20);

    public ImageManager(ILogger<ImageManager> logger, IHttpClientFactory httpClientFactory)
    {
        _logger = logger;

        _httpClient = httpClientFactory.CreateClient("ImageManager");

        Directory.CreateDirectory(Constants.ImagesCachePath);
    }

    public async Task<Stream?> LoadImageStreamAsync(Uri uri, bool noCache = false, CancellationToken cancellationToken = default)
    {
        // MD5 gives 16 bytes, so the cache file name is 32 hex characters and is the same for
        // equal URI strings.
        var key = Convert.ToHexString(MD5.HashData(Encoding.ASCII.GetBytes(uri.ToString())));
        var diskFilePath = Path.Combine(Constants.ImagesCachePath, key + ".musehub_image");

        if (File.Exists(diskFilePath) && !noCache)
        {
            try
            {
                // A file last written ten days ago is returned as is, while one written forty days
                // ago is downloaded again; any error here also falls through to the download.
                if (File.GetLastWriteTimeUtc(diskFilePath) >= DateTime.UtcNow - DiskCacheLifeTime)
                {
                    return new FileStream(diskFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                }
                _logger.LogDebug("Content on disk is outdated, continuing with web execution...");
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Unable to determine last write time for image on disk, or unable to open image on disk, treating this image as non existing, and continuing with web execution");
            }
        }

        // If cancellation happens while waiting, this throws before the try, so no slot is
        // released that was never taken.
        await WebRequestsLock.WaitAsync(cancellationToken);
        try
        {
            // This throw is outside the inner catch and reaches the caller, while later
            // cancellations are caught there and turn into a null result.
            cancellationToken.ThrowIfCancellationRequested();
            
            try
            {
                var memoryStream = new MemoryStream();
               
                // The five-second timeout, linked with the caller's token, covers the request and
                // opening the body; the body copy below uses only the caller's token.
                var timeoutCancellationSource = new CancellationTokenSource(TimeSpan.FromSeconds(5));
                var httpCombinedToken = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, timeoutCancellationSource.Token).Token;
                using var response = await Task.Run(async () =>
                {
                    return await _httpClient.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead, httpCombinedToken);
                }, httpCombinedToken);
                if (!response.IsSuccessStatusCode)
                {
                    _logger.LogDebug("No image content, trying next...");
                    return null;
                }
                
                httpCombinedToken.ThrowIfCancellationRequested();
                
                await using var httpStream = await response.Content.ReadAsStreamAsync(httpCombinedToken);

                await httpStream.CopyToAsync(memoryStream, cancellationToken);
                await memoryStream.FlushAsync(cancellationToken);
                // Each copy leaves the position at the end, so the stream is rewound before
                // writing the file and again before returning it.
                memoryStream.Seek(0, SeekOrigin.Begin);

                // Recreated in case the folder was removed after construction; FileMode.Create
                // then overwrites any stale entry.
                Directory.CreateDirectory(Constants.ImagesCachePath);

                await using var fileStream = new FileStream(diskFilePath, FileMode.Create, FileAccess.Write, FileShare.ReadWrite);
                await memoryStream.CopyToAsync(fileStream, cancellationToken);
                await fileStream.FlushAsync(cancellationToken);
                memoryStream.Seek(0, SeekOrigin.Begin);

                return memoryStream;
            }
            catch (Exception e)
            {
                _logger.LogDebug(e, "Unable to download image, trying next...");
            }
        }
        finally
        {
            WebRequestsLock.Release();
        }
        
        return null;
    }
}
