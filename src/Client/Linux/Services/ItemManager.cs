/*
 * Turns one user action on a library into the next step of its lifecycle, based on the state
 * recorded by the state manager. It starts a download when there is none, stops an active
 * download, resumes a paused one, or uninstalls an installed one. A failure is shown as a queued
 * alert whose title names the library.
 */
using MuseHub.Core.CoreTypes;
using MuseHub.Core.Downloader;
using Dorbeza.Client.Linux.Interop;
using Dorbeza.Client.Linux.Models;

namespace Dorbeza.Client.Linux.Services;

public class ItemManager
{
   private readonly IDialogService _dialogService;
   private readonly MuseHubStateManager _museHubStateManager;
   private readonly MuseHubDownloader _museHubDownloader;

   public ItemManager(IDialogService dialogService, MuseHubStateManager museHubStateManager, MuseHubDownloader museHubDownloader)
   {
      _dialogService = dialogService;
      _museHubStateManager = museHubStateManager;
      _museHubDownloader = museHubDownloader;
   }

   public async Task InvokeLibraryAsync(LibraryModel library, CancellationToken cancellationToken)
   {
      var state = _museHubStateManager.GetItemState(ItemType.Library, library.Id);
      // A missing entry is treated like None, because the state manager removes items whose state
      // becomes None.
      if (state == null || state.State == DownloadState.None)
      {
         var downloadResult = await _museHubDownloader.StartInstrumentLibraryDownloadAsync(library.Id, cancellationToken);
         if (downloadResult.IsFailure)
         {
            await _dialogService.AlertQueuedAsync(downloadResult.Error, L.Localized("Unable to download") + " " + library.Title);
         }
      }
      else if (state.State == DownloadState.Downloading)
      {
         // Stopping an active download uses the same delete call that uninstalling uses below.
         var stopDownloadResult = _museHubDownloader.DeleteDownload(ItemType.Library, library.Id);
         if (stopDownloadResult.IsFailure)
         {
            await _dialogService.AlertQueuedAsync(stopDownloadResult.Error, L.Localized("Unable to stop downloading") + " " + library.Title);
         }
      }
      else if (state.State == DownloadState.Paused)
      {
         var resumeResult = _museHubDownloader.ResumeDownload(ItemType.Library, library.Id);
         if (resumeResult.IsFailure)
         {
            await _dialogService.AlertQueuedAsync(resumeResult.Error, L.Localized("Unable to resume downloading") + " " + library.Title);
         }
      }
      else if (state.State == DownloadState.Installed)
      {
         // Any state not handled by these branches, such as Installing, leaves the call without
         // effect.
         var deleteResult = _museHubDownloader.DeleteDownload(ItemType.Library, library.Id);
         if (deleteResult.IsFailure)
         {
            await _dialogService.AlertQueuedAsync(deleteResult.Error, L.Localized("Unable to uninstall") + " " + library.Title);
         }
      }
   }
}
