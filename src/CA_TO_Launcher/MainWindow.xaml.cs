/*
 * Decides at startup what the launcher can do and wires its buttons to the static Launcher
 * methods. The constructor first checks connectivity, then reads version strings and download
 * links from the update server, compares them with the version text in the local ini file, and
 * sets the play button label. The public flags installed, updated, installing, updating and
 * rtpInstalled are shared with Launcher, which changes them when downloads and extraction finish
 * or fail. PlayButton_Click picks its action from those flags, and the hover handlers follow them
 * too.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace CA_TO_Launcher
{
    public partial class MainWindow : Window
    {
        // defines LauncherWindow LabelNames
        private string launcherTitle = "CA-TO Launcher";
        /// <summary>
        /// Compared with the fetched text by exact string equality, so "v1.0" against a fetched
        /// "v1.0\n" counts as different and shows the NewLauncher control.
        /// </summary>
        private string launcherVersion = "v1.0";
        private string newestLauncherVersion = "";
        /// <summary>
        /// Stays empty unless the launcher versions differ; NewLauncher_Click passes it unchanged
        /// to launchWebsite.
        /// </summary>
        private string launcherURL = "";
        private string websiteURL = "https://ca-to.example";
        private string twitterURL = "https://twitter.com/BeldeRia";
        private string redditURL = "https://www.reddit.com/r/castawaytheoddysee/";
        private string youtubeURL = "https://www.youtube.com/user/BeldeRia";
        /// <summary>
        /// Static because the static CheckForInternetConnection reads it.
        /// </summary>
        private static string connectionURL = "http://www.google.com";

        // defines RTP Information
        private static string rtpRegistry = @"SOFTWARE\WOW6432Node\Enterbrain\RGSS\RTP";
        /// <summary>
        /// Opened once when the window is created; null when the subkey does not exist, and
        /// setRtpInstalled looks only at this field.
        /// </summary>
        private RegistryKey key = Registry.LocalMachine.OpenSubKey(rtpRegistry);
        private string rtpDownload = "https://s3-ap-northeast-1.amazonaws.com/degica-prod.product-files/20/xp_rtp104e.exe";
        /// <summary>
        /// Set by setRtpInstalled, or by Launcher once the RTP installer process has exited.
        /// </summary>
        public bool rtpInstalled;

        // defines CA-TO related Information
        public bool installed;
        public bool updated;
        /// <summary>
        /// installing and updating block a second click from starting another download; Launcher
        /// clears them on completion or failure.
        /// </summary>
        public bool installing;
        public bool updating;

        /// <summary>
        /// Holds the raw ini file text and is compared exactly with newestVersion.
        /// </summary>
        private string installedVersion = "";
        /// <summary>
        /// downloadURL is fetched only when the game folder is missing and updateURL only when the
        /// versions differ; otherwise both stay empty.
        /// </summary>
        private string downloadURL = "";
        private string updateURL = "";
        private string newestVersion = "";

        // Defines Online Status
        private bool online;

        // Define Images
        private ImageSource greenButton = new BitmapImage(new Uri("green_button.png", UriKind.Relative));
        private ImageSource greenButtonHover = new BitmapImage(new Uri("green_button_hover.png", UriKind.Relative));
        private ImageSource greyButton = new BitmapImage(new Uri("grey_button.png", UriKind.Relative));
        private ImageSource greyButtonHover = new BitmapImage(new Uri("grey_button_hover.png", UriKind.Relative));

        public MainWindow()
        {
            InitializeComponent();
            LauncherWindow.Title = launcherTitle + " " + launcherVersion;

            // A WebException while querying the update server below also sets online to false, so
            // both failures end in the offline branch.
            online = CheckForInternetConnection();

            if (online)
            {
                try
                {
                    // check for new versions and set up download links
                    WebClient client = new WebClient();
                    // These DownloadString calls are synchronous, so the window waits for each
                    // reply before it can show.
                    newestVersion = client.DownloadString("https://raw.githubusercontent.com/BeldeRia/catoupdates/master/version.txt");
                    Console.WriteLine("Newest Version = " + newestVersion);

                    newestLauncherVersion = client.DownloadString("https://raw.githubusercontent.com/BeldeRia/catoupdates/master/launcher_version.txt");
                    Console.WriteLine("Newest Launcher Version = " + newestLauncherVersion);

                    if (!launcherVersion.Equals(newestLauncherVersion))
                    {
                        launcherURL = client.DownloadString("https://raw.githubusercontent.com/BeldeRia/catoupdates/master/launcher_url.txt");
                        Console.WriteLine("Launcher URL = " + launcherURL);
                        NewLauncher.Visibility = Visibility.Visible;
                    }

                    // check if game is installed and up to date
                    installed = Directory.Exists("cato");

                    // Installed only means the cato folder exists; the version file inside it is
                    // checked separately.
                    if (!installed) {
                        downloadURL = client.DownloadString("https://raw.githubusercontent.com/BeldeRia/catoupdates/master/version_url.txt");
                        Console.WriteLine("Download URL = " + downloadURL);
                        PlayButtonText.Content = "Installieren";
                        VersionLabel.Content = "";
                        NewestVersionLabel.Content = newestVersion;
                    }
                    else
                    {
                        // If the folder exists without this ini file, no label or flag is set
                        // here, so updated and rtpInstalled stay false.
                        string ini_file = Environment.CurrentDirectory + "\\cato\\bin\\Version Control.ini";
                        if (File.Exists(ini_file))
                        {
                            setInstalledVersion();
                            // Example: installed "1.2" and newest "1.3" fetch the update link and
                            // show "Aktualisieren"; equal text sets updated and lets the RTP check
                            // set the label.
                            if (!installedVersion.Equals(newestVersion))
                            {
                                updateURL = client.DownloadString("https://raw.githubusercontent.com/BeldeRia/catoupdates/master/update_url.txt");
                                Console.WriteLine("Update URL = " + updateURL);

                                PlayButtonText.Content = "Aktualisieren";
                                NewestVersionLabel.Content = newestVersion;
                            }
                            else
                            {
                                updated = true;
                                setRtpInstalled();
                            }
                        }
                    }
                }
                catch (WebException)
                {
                    // update server unreachable: go on as offline
                    online = false;
                }
            }

            // Also reached after a mid-way WebException, so labels already set in the online
            // branch are overwritten here.
            if (!online)
            {
                // clean lines etc...
                Browser.Source = null;
                Browser.Visibility = Visibility.Hidden;
                Offline.Visibility = Visibility.Visible;
                NewestVersionLabel.Content = "";

                installed = Directory.Exists("cato");
                if (!installed)
                {
                    PlayButtonText.Content = "Nicht Installiert";
                    // Reuses the website button's image to make the play button look inactive; the
                    // hover handlers leave it alone while offline and not installed.
                    PlayButton.Source = WebsiteButton.Source;
                    VersionLabel.Content = "";
                }
                else
                {
                    string ini_file = Environment.CurrentDirectory + "\\cato\\bin\\Version Control.ini";
                    if (File.Exists(ini_file))
                    {
                        setInstalledVersion();
                        setRtpInstalled();
                    }
                }
            }

            // Hidden until Launcher shows them for a download.
            ProgressBar.Visibility = Visibility.Hidden;
            ProgressInfo.Visibility = Visibility.Hidden;
            DataInfo.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Chooses the play button label from the registry key and online state; online with the
        /// RTP missing, the button reads "Herunterladen" and PlayButton_Click reaches its RTP
        /// branch once the game is installed and up to date.
        /// </summary>
        public void setRtpInstalled()
        {
            if (key == null)
            {
                Console.WriteLine("RTP Standard not found!");
                rtpInstalled = false;
                if (online)
                {
                    PlayButtonText.Content = "Herunterladen";
                    NewestVersionLabel.Content = "RTP fehlt!";
                }
                else
                {
                    PlayButtonText.Content = "RTP fehlt!";
                    // Offline the RTP cannot be fetched, so the button is given the inactive
                    // image.
                    PlayButton.Source = WebsiteButton.Source;
                    NewestVersionLabel.Visibility = Visibility.Hidden;
                }
            }
            else
            {
                Console.WriteLine("RTP Standard found! At: " + key.ToString());
                rtpInstalled = true;
                PlayButtonText.Content = "Spielen";
                NewestVersionLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Only tests whether a stream to connectionURL can be opened and disposes it at once; any
        /// exception counts as offline.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            try
            {
                using (var client = new WebClient())
                {
                    using (client.OpenRead(connectionURL))
                    {
                        return true;
                    }
                }
            }
            catch
            {
                // return false if can't connect
                return false;
            }
        }

        /// <summary>
        /// File.ReadAllText throws if the ini file is missing, so the constructor checks
        /// File.Exists first; Launcher also calls this after extraction.
        /// </summary>
        public void setInstalledVersion()
        {
            string ini_file = Environment.CurrentDirectory + "\\cato\\bin\\Version Control.ini";
            installedVersion = File.ReadAllText(ini_file);
            VersionLabel.Content = installedVersion;
            Console.WriteLine("Installed Version = " + installedVersion);
        }

        // methods for play button
        private void PlayButton_Click(object sender, MouseButtonEventArgs e)
        {
            if (online)
            {
                // Branch order matters: play when everything is ready, otherwise install, then
                // update, then RTP. Example: installed and updated true with rtpInstalled false
                // leads to the RTP download.
                if (installed && updated && rtpInstalled)
                {
                    Launcher.playGame();
                }
                else if (!installed)
                {
                    if (!installing)
                    {
                        Launcher.installGame(downloadURL);
                        // The download runs asynchronously, so the call returns at once and the
                        // flag is set while it is still running.
                        installing = true;
                    }
                }
                else if (!updated)
                {
                    if (!updating)
                    {
                        // updateGame deletes the bin folder before downloading, so updated must
                        // stay false until Launcher reports extraction finished.
                        Launcher.updateGame(updateURL);
                        updating = true;
                    }
                }
                else if (!installing)
                {
                    Launcher.DownloadRTP(rtpDownload);
                    installing = true;
                }
            }
            else if (installed && rtpInstalled)
            {
                // Offline the button can only start an installed game with the RTP present; clicks
                // do nothing otherwise.
                Launcher.playGame();
            }

        }

        private void WebsiteButton_Click(object sender, MouseButtonEventArgs e)
        {
            if (online)
            {
                Launcher.launchWebsite(websiteURL);
            }
        }

        // deletes files before or after installation, and after running the game
        public void deleteFile(string filename)
        {
            // Paths are relative to the current directory, which is the launcher folder until
            // playGame changes it.
            if (File.Exists(filename))
            {
                File.Delete(filename);
            }
        }

        // Socials Buttons
        private void Twitter_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (online)
            {
                Launcher.launchWebsite(twitterURL);
            }
        }

        private void Reddit_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (online)
            {
                Launcher.launchWebsite(redditURL);
            }
        }

        private void YouTube_Clicked(object sender, MouseButtonEventArgs e)
        {
            if (online)
            {
                Launcher.launchWebsite(youtubeURL);
            }
        }

        private void NewLauncher_Click(object sender, MouseButtonEventArgs e)
        {
            if (online)
            {
                // launcherURL is still empty when the versions matched, since it is only fetched
                // when they differ.
                Launcher.launchWebsite(launcherURL);
            }
        }

        // start methods for play button
        private void PlayButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Swaps the hover image only while the button is active; offline without the game or
            // RTP it keeps the inactive image.
            if (online || (installed && rtpInstalled))
            {
                PlayButton.Source = greenButtonHover;
            }
        }

        private void PlayButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (online || (installed && rtpInstalled))
            {
                PlayButton.Source = greenButton;
            }
        }
        // end methods for play button

        // start methods for website button
        private void WebsiteButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The website button only reacts while online, matching WebsiteButton_Click.
            if (online)
            {
                WebsiteButton.Source = greyButtonHover;
            }
        }

        private void WebsiteButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (online)
            {
                WebsiteButton.Source = greyButton;
            }
        }
        // end methods for website button
    }
}
