using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.NetworkInformation;
using System.Windows;

namespace CA_TO_Launcher
{
    public class Launcher
    {
        /// <summary>
        /// Every method in this class reads or writes the controls and flags of this window. It is
        /// taken from the first open window when the class is first used.
        /// </summary>
        public static MainWindow Form = Application.Current.Windows[0] as MainWindow;

        // start the game and delete the zip file
        public static void playGame()
        {
            Form.deleteFile("cato.zip");
            // The directory change comes before the start, so Launcher.exe is looked up in cato
            // and runs with cato as its working directory.
            Directory.SetCurrentDirectory("cato");
            Process.Start("Launcher.exe");
            // This ends the launcher straight away and does not wait for the started game.
            Environment.Exit(0);
        }

        // opens the websites of links
        public static void launchWebsite(string url)
        {
            Process.Start(url);
        }

        /// <summary>
        /// The caller sets installing only after this returns. The download runs in the background,
        /// so this returns at once.
        /// </summary>
        public static void installGame(string link)
        {
            Form.deleteFile("cato.zip");
            startDownload(link);
        }

        // Updates the game by deleting bin folder and installing new content
        public static void updateGame(string link)
        {
            Form.deleteFile("cato.zip");
            // bin is already gone when an update is started again after a failed download
            if (Directory.Exists("cato/bin"))
            {
                // A later ExtractToDirectory throws when a file it writes already exists, so the
                // old bin has to be gone first. If the download then fails, the install is left
                // without bin.
                Directory.Delete("cato/bin", true);
            }
            startDownload(link);
        }

        // starts the download of the game content
        private static void startDownload(string link)
        {
            Form.ProgressBar.Visibility = Visibility.Visible;
            Form.ProgressInfo.Visibility = Visibility.Visible;
            Form.DataInfo.Visibility = Visibility.Visible;
            Form.ProgressInfo.Content = "Herunterladen";

            using (WebClient wc = new WebClient())
            {
                wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += Wc_DownloadFileCompleted;
                // Install or update continues in Wc_DownloadFileCompleted, not here.
                wc.DownloadFileAsync(new Uri(link), "cato.zip");
            }
        }

        private static double fileSize = 0;
        private static double downloadedSize = 0;

        // Updates the ProgressBar and DataInfo label to the progress
        private static void wc_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            // Sizes are in decimal megabytes rounded to two places. For example, 52,428,800 bytes
            // gives 52.43, shown as "12.5MB/52.43MB".
            fileSize = Math.Round(e.TotalBytesToReceive / 1000000.0, 2);
            downloadedSize = Math.Round(e.BytesReceived / 1000000.0, 2);
            Form.DataInfo.Content = downloadedSize.ToString() + "MB/" + fileSize.ToString() + "MB";
            Form.ProgressBar.Value = e.ProgressPercentage;
        }

        // starts extracting the content, or resets if the download failed or was cancelled
        private static void Wc_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // A partial cato.zip may stay behind. It is deleted when the next install or update
            // starts.
            if (e.Error != null || e.Cancelled)
            {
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

        // Extracts and installs content . Updates if after deleting bin folder while updateing
        private static void unzipFile()
        {
            Form.ProgressInfo.Content = "Entpacken";
            if (Directory.Exists("cato"))
            {
                // During an update the archive content goes into cato. On a fresh install it goes
                // to the current directory, so the archive must bring its own cato folder.
                ZipFile.ExtractToDirectory(@".\cato.zip", @".\cato");
            }
            else
            {
                ZipFile.ExtractToDirectory(@".\cato.zip", @".\");
            }
            extractionFinished();
        }

        // Resets labels and GUI after installation. Also prepares for RTP download
        private static void extractionFinished()
        {
            Form.ProgressBar.Visibility = Visibility.Hidden;
            Form.ProgressInfo.Visibility = Visibility.Hidden;
            Form.DataInfo.Visibility = Visibility.Hidden;
            resetDownloadInfo();
            // This reads cato\bin\Version Control.ini, so the extracted content must contain that
            // file or this throws.
            Form.setInstalledVersion();
            Form.setRtpInstalled();
            Form.installed = true;
            Form.updated = true;
            Form.installing = false;
            Form.updating = false;
            Form.deleteFile("cato.zip");
        }

        // methods for downloading the RTP and starting the installation
        public static void DownloadRTP(string link)
        {
            Console.WriteLine("Download RTP started!");
            Form.ProgressBar.Visibility = Visibility.Visible;
            Form.ProgressInfo.Visibility = Visibility.Visible;
            Form.DataInfo.Visibility = Visibility.Visible;
            Form.ProgressInfo.Content = "Herunterladen";

            using (WebClient wc = new WebClient())
            {
                wc.DownloadProgressChanged += wc_DownloadProgressChanged;
                wc.DownloadFileCompleted += Rtp_DownloadFileCompleted;
                wc.DownloadFileAsync(new Uri(link), "RTP_Standard.exe");
            }
        }

        // Resets labels and installs RTP Standard EXE
        private static void Rtp_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Console.WriteLine("Download RTP finished!");
            Form.ProgressBar.Visibility = Visibility.Hidden;
            Form.ProgressInfo.Visibility = Visibility.Hidden;
            Form.DataInfo.Visibility = Visibility.Hidden;
            resetDownloadInfo();

            // download failed or cancelled: do not run the installer, so it can be started again
            if (e.Error != null || e.Cancelled)
            {
                Form.installing = false;
                return;
            }

            Process myProcess = new Process();
            myProcess.StartInfo.FileName = "RTP_Standard.exe";
            myProcess.Start();
            // This blocks the thread running this handler until the installer closes, so HasExited
            // is then true.
            myProcess.WaitForExit();

            //check if process has exited
            if (myProcess.HasExited)
            {
                // The flag is set without reading the registry again.
                Form.rtpInstalled = true;
                Form.PlayButtonText.Content = "Spielen";
                Form.NewestVersionLabel.Visibility = Visibility.Hidden;
                Form.installing = false;
                Form.deleteFile("RTP_Standard.exe");
            }
        }

        // resets the ProgressBar and clear ProgressInfo and DataInfo
        private static void resetDownloadInfo()
        {
            Form.ProgressBar.Value = 0;
            Form.ProgressInfo.Content = "";
            Form.DataInfo.Content = "";
        }
    }
}
