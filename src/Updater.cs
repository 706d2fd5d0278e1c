/*
 * Downloads an update package in the background and runs it when the download finishes.
 * StartUpdate or StartDownloadFile set the downloading flag and start an asynchronous WebClient
 * download into the add-in's temp folder. The completion handler clears the flag and, on success,
 * runs the package with /update, waits for it to exit and raises updateCompletedHandler.
 * StopDownloadFile cancels a running download; the completion handler still runs afterwards but
 * skips the install.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.ComponentModel;
using System.IO;

namespace QuataVik
{
    class Updater
    {
        /// <summary>
        /// Blocks a second concurrent download. It is set before the async call and cleared by the
        /// completion handler or by a failed start.
        /// </summary>
        private volatile bool downloading = false;

        /// <summary>
        /// Fixed target path, deleted before each download so an old package is not kept.
        /// </summary>
        private static string lastestPackagePath = ThisAddIn.GetApplicationTempDataDirectory() + "QuataVik.exe";
        private WebClient client = new WebClient();
        /// <summary>
        /// Read from the UpdateUrl setting, with a built-in default address.
        /// </summary>
        static string downloadUrl = ThisAddIn.GetSetting("UpdateUrl", "http://desktop-updates.example/Windows/lastestpackage/QuataVik.exe");
        /// <summary>
        /// Last logged percentage, so each multiple of 5 is logged once per download.
        /// </summary>
        private int progressPercentageCache = 0; 

        public event UpdateCompletedHandler updateCompletedHandler;

        public Updater()
        {
            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(DownloadProgressChangedEventHandler);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(DownloadFileCompletedHandler);
        }

        /// <summary>
        /// Reports Running while a download is active, Start when a new one begins and Error when
        /// starting fails.
        /// </summary>
        public UpdateStatus StartUpdate()
        {
            if (downloading)
            {
                return UpdateStatus.UpdateStatus_Running;
            }
            else
            {
                if (StartDownloadFile())
                {
                    return UpdateStatus.UpdateStatus_Start;
                }
                return UpdateStatus.UpdateStatus_Error;
            }
        }
        public bool StartDownloadFile()
        {
            if (downloading)
            {
                return false;
            }

            try
            {
                downloading = true;
                Directory.CreateDirectory(ThisAddIn.GetApplicationTempDataDirectory());
                if (File.Exists(lastestPackagePath))
                {
                    File.Delete(lastestPackagePath);
                }
                client.DownloadFileAsync(new Uri(downloadUrl), lastestPackagePath);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e, "StartDownloadFile Failed");
                downloading = false;
                return false;
            }
            return true;

        }
        public void StopDownloadFile()
        {
            client.CancelAsync();
        }

        protected void DownloadProgressChangedEventHandler(object sender, DownloadProgressChangedEventArgs e)
        {
            // Logs only multiples of 5 that differ from the last logged value. Repeated events at
            // 10 produce a single line, then 15 logs next.
            if (progressPercentageCache != e.ProgressPercentage && e.ProgressPercentage % 5 == 0)
            {
                System.Diagnostics.Trace.WriteLine(string.Format("download file progress {0}", e.ProgressPercentage));
                progressPercentageCache = e.ProgressPercentage;
            }
        }

        protected void DownloadFileCompletedHandler(object sender, AsyncCompletedEventArgs e)
        {
            downloading = false;
            progressPercentageCache = 0;
            System.Diagnostics.Trace.WriteLine(string.Format("download file completed cancel:{0}", e.Cancelled));
            if (!e.Cancelled && e.Error == null)
            {
                // WaitForExit blocks this handler until the package process exits, so
                // updateCompletedHandler is raised only after the update has run.
                using (Process lastestPackageProcess = new Process())
                {
                    lastestPackageProcess.StartInfo.UseShellExecute = false;
                    lastestPackageProcess.StartInfo.FileName = lastestPackagePath;
                    lastestPackageProcess.StartInfo.CreateNoWindow = true;
                    lastestPackageProcess.StartInfo.Arguments = "/update";
                    lastestPackageProcess.Start();
                    lastestPackageProcess.WaitForExit();
                }
                if (updateCompletedHandler != null)
                {
                    updateCompletedHandler();
                }
            }
        }
    }
}
