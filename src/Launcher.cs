/*
 * Drives the launcher's long-running actions against the shared MainWindow: downloading the game
 * archive or the RTP installer with WebClient, extracting the archive, running the installer and
 * starting the game. installGame and updateGame both go through startDownload, whose completion
 * handler either resets the window or calls unzipFile and then extractionFinished, while
 * DownloadRTP has its own completion handler. Results go back through the window's controls and
 * its public installed, updated, installing, updating and rtpInstalled fields, which
 * PlayButton_Click reads to choose the next action.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Windows;

namespace CATOLauncher {
    public class Launcher {

        //Get Instance of the window
        public static MainWindow Form = Application.Current.Windows[0] as MainWindow;

        /// <summary>
        /// Last download figures in megabytes, written only by the progress handler, which the game
        /// and RTP downloads share.
        /// </summary>
        static double fileSize = 0;
        static double downloadedSize = 0;

        /// <summary>
        /// The working directory is switched to cato first so that the relative Launcher.exe
        /// resolves there, and then this process exits, so nothing after Exit runs.
        /// </summary>
        public static void playGame() {
            MainWindow.deleteFile("cato.zip");
            Directory.SetCurrentDirectory("cato");
            Process.Start("Launcher.exe");
            System.Environment.Exit(0);
        }

        public static void launchWebsite(string url) {
            Process.Start(url);
        }

        public static void installGame(string link) {
            // Removes an archive left from an earlier run before the new download writes to the
            // same cato.zip.
            MainWindow.deleteFile("cato.zip");

            //Start Download
            startDownload(link);
        }

        /// <summary>
        /// Extraction later uses ExtractToDirectory into cato, which throws on any file that
        /// already exists, so the old files under bin are removed before the download starts.
        /// </summary>
        public static void updateGame(string link) {
            MainWindow.deleteFile("cato.zip");
            //bin is already gone when an update is started again after a failed download
            if(Directory.Exists("cato/bin")) {
                Directory.Delete("cato/bin", true);
            }
            startDownload(link);
        }

        /// <summary>
        /// The download call returns at once; the outcome arrives later through
        /// wc_DownloadFileCompleted.
        /// </summary>
        private static void startDownload(string link) {
            Form.ProgressBar.Visibility = Visibility.Visible;
            Form.ProgressInfo.Visibility = Visibility.Visible;
            Form.DataInfo.Visibility = Visibility.Visible;
            Form.ProgressInfo.Content = "Herunterladen";

            using (WebClient wc = new WebClient()) {
                wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += wc_DownloadFileCompleted;
                wc.DownloadFileAsync(new Uri(link), "cato.zip");
            }
        }

        /// <summary>
        /// Converts bytes to megabytes with a divisor of 1,000,000 and two decimals. For example,
        /// 52,345,678 of 104,857,600 bytes shows as 52.35MB/104.86MB, while the bar takes
        /// ProgressPercentage directly.
        /// </summary>
        static void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            fileSize = Math.Round((double)e.TotalBytesToReceive / 1000000, 2);
            downloadedSize = Math.Round((double)e.BytesReceived / 1000000, 2);
            Form.DataInfo.Content = downloadedSize.ToString() + "MB/" + fileSize.ToString() + "MB";
            Form.ProgressBar.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// On success the archive is extracted right here in the completion callback, and the flags
        /// are cleared only after that.
        /// </summary>
        private static void wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            //If the download failed or was cancelled, nothing is extracted and it can be started again
            if(e.Error != null || e.Cancelled) {
                Form.ProgressBar.Visibility = Visibility.Hidden;
                Form.ProgressInfo.Visibility = Visibility.Hidden;
                Form.DataInfo.Visibility = Visibility.Hidden;
                resetDownloadInfo();
                Form.installing = false;
                Form.updating = false;
                return;
            }
            Console.WriteLine("Heruntergeladen!");
            unzipFile();
        }

        private static void unzipFile() {
            Form.ProgressInfo.Content = "Entpacken";
            //If its in cato mode, extract in cato directory
            if(Directory.Exists("cato")) {
                ZipFile.ExtractToDirectory(@".\cato.zip", @".\cato");
            } else {
                // With no cato directory, as on a first install, the archive goes into the working
                // directory itself.
                ZipFile.ExtractToDirectory(@".\cato.zip", @".\");
            }
            extractionFinished();
        }

        /// <summary>
        /// Refreshes the window from disk: setInstalledVersion reads cato\bin\Version Control.ini
        /// and setRtpInstalled sets the play label from the registry key. The flags then mark the
        /// game as installed and current.
        /// </summary>
        private static void extractionFinished() {
            Form.ProgressBar.Visibility = Visibility.Hidden;
            Form.ProgressInfo.Visibility = Visibility.Hidden;
            Form.DataInfo.Visibility = Visibility.Hidden;
            resetDownloadInfo();

            Form.setInstalledVersion();
            Form.setRtpInstalled();
            Form.installed = true;
            Form.updated = true;
            Form.installing = false;
            Form.updating = false;
            //Delete Zip File
            MainWindow.deleteFile("cato.zip");
        }

        /// <summary>
        /// Works like startDownload but saves the installer as RTP_Standard.exe and finishes in
        /// rtp_DownloadFileCompleted. It shares the progress handler and the installing flag with
        /// the game install.
        /// </summary>
        public static void DownloadRTP(string link) {
            Console.WriteLine("Download RTP started!");
            Form.ProgressBar.Visibility = Visibility.Visible;
            Form.ProgressInfo.Visibility = Visibility.Visible;
            Form.DataInfo.Visibility = Visibility.Visible;
            Form.ProgressInfo.Content = "Herunterladen";

            using (WebClient wc = new WebClient()) {
                wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += rtp_DownloadFileCompleted;
                wc.DownloadFileAsync(new Uri(link), "RTP_Standard.exe");
            }
        }

        private static void rtp_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            Console.WriteLine("Download RTP finished!");
            Form.ProgressBar.Visibility = Visibility.Hidden;
            Form.ProgressInfo.Visibility = Visibility.Hidden;
            Form.DataInfo.Visibility = Visibility.Hidden;
            resetDownloadInfo();
            //If the download failed or was cancelled, the installer is not run and it can be started again
            if(e.Error != null || e.Cancelled) {
                Form.installing = false;
                return;
            }
            // WaitForExit blocks the calling thread until the installer closes. rtpInstalled is
            // set from that alone, without reading the registry again, and the installer file is
            // then removed.
            Process process = new Process();
            process.StartInfo.FileName = @"RTP_Standard.exe";
            process.Start();
            process.WaitForExit();
            if(process.HasExited) {
                Form.rtpInstalled = true;
                Form.PlayButtonText.Content = "Spielen";
                Form.NewestVersionLabel.Visibility = Visibility.Hidden;
                Form.installing = false;
                MainWindow.deleteFile("RTP_Standard.exe");
            }
        }

        /// <summary>
        /// Zeroes the bar and empties both labels so that the next download starts from a blank
        /// display.
        /// </summary>
        private static void resetDownloadInfo() {
            Form.ProgressBar.Value = 0;
            Form.ProgressInfo.Content = "";
            Form.DataInfo.Content = "";
        }
    }
}
