/*
 * Downloads one file at a time from a URL into a fixed destination directory and reports the
 * result through completion and error events. Download builds the target path, then the
 * overridable DownloadFile starts an asynchronous transfer whose progress and completion callbacks
 * enforce a size limit and clean up failures. The _downloading flag is set when a download starts
 * and cleared only in HandleFileCompleted, so a second Download call is ignored until the first
 * one finishes.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using Shared.Debug;

namespace Shared.Client.Logic.Components.AutoUpdate
{
    public delegate void FileDownloadCompleted(string filePath);

    public delegate void FileDownloadErrored(Exception exception);

    public class FileDownloader
    {
        private readonly string _downloadDestinationPath;
        private bool _downloading;
        /// <summary>
        /// Set by subclasses; when true, a failed download also removes the destination directory.
        /// </summary>
        protected bool UsesTemporaryDirs;

        public event FileDownloadCompleted OnDownloadCompleted;
        public event FileDownloadErrored OnDownloadErrored;

        public FileDownloader(string downloadDestinationPath)
        {
            _downloadDestinationPath = downloadDestinationPath;
        }

        /// <summary>
        /// Hook called after Download creates a missing parent directory; it does nothing here.
        /// </summary>
        public virtual void SetFolderPermission(string path)
        {
        }

        /// <summary>
        /// Returns as soon as the transfer starts. Results arrive through HandleFileCompleted,
        /// which gets the target path captured by the lambda.
        /// </summary>
        protected virtual void DownloadFile(string url, string filePath)
        {
            using (var client = new WebClient())
            {
                client.DownloadFileCompleted += (sender, e) => HandleFileCompleted(sender, e, filePath);
                client.DownloadProgressChanged += DownloadProgressChanged;

                client.DownloadFileAsync(new Uri(url), filePath);
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            var client = (WebClient) sender;

            // We won't allow downloads larger than 150MB. Total download size is set at start,
            // so we can abort as soon as that happens.
            const long maxDownloadSize = 150000000; // 150 MB
            // When the server sends no length, TotalBytesToReceive is -1 and the limit never
            // applies. CancelAsync leads to a completion with Cancelled set, which deletes the
            // partial file.
            if (e.TotalBytesToReceive > maxDownloadSize)
            {
                Log.Warn("Update file too large, aborting.");
                client.CancelAsync();
            }
        }

        public void Download(string url)
        {
            // A URL passed while a transfer is running is dropped, not kept for later.
            if (_downloading)
            {
                Log.Warn("New url is queued while download in progress.");
                return;
            }

            _downloading = true;

            var downloadDirectory = _downloadDestinationPath;

            // Only the destination's parent is created here.
            var directoryParent = Directory.GetParent(downloadDirectory);
            if (!directoryParent.Exists)
            {
                directoryParent.Create();
                SetFolderPermission(directoryParent.FullName);
            }

            var pathFromUrl = new Uri(url).LocalPath;
            var filename = Path.GetFileName(pathFromUrl);

            var downloadPath = Path.Combine(downloadDirectory, filename);

            Log.Info(
                $"Starting downloading package to '{downloadPath}' from '{url}'.");
            DownloadFile(url, downloadPath);
        }

        protected void HandleFileCompleted(object sender, AsyncCompletedEventArgs e, string filePath)
        {
            if (e.Error != null || e.Cancelled)
            {
                Log.Error("Error during downloading file. " + e.Error?.Message);
                if (e.Error?.InnerException != null && e.Error != e.Error.InnerException)
                {
                    Log.Warn("Failure detail: " + e.Error.InnerException.Message);
                }

                // Delete the directory so we won't try to use the failed downloads
                try
                {
                    File.Delete(filePath);
                    if (UsesTemporaryDirs)
                    {
                        // A non-recursive delete throws if other files remain; that exception is
                        // caught and logged below.
                        Directory.Delete(_downloadDestinationPath, false);
                    }
                }
                catch (Exception exception)
                {
                    Log.Warn($"Failed to delete failed download in {filePath}. {exception.Message}");
                }

                // For a cancelled download e.Error is null, so handlers may receive null.
                OnDownloadErrored?.Invoke(e.Error);
            }
            else
            {
                Log.Info($"Download completed, file is in '{filePath}'");
                OnDownloadCompleted?.Invoke(filePath);
            }

            // Cleared on both paths so that the next Download call can start.
            _downloading = false;
        }
    }
}
