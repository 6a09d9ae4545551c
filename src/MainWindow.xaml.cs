/*
 * Builds the launcher window's state at startup and turns clicks into Launcher actions. The
 * constructor checks for a connection, then fetches plain-text files holding the embedded page's
 * address, the newest game and launcher versions, and the install or update archive address. It
 * compares the newest game version with the text of cato\bin\Version Control.ini and sets the play
 * button's label, falling back to offline mode if a fetch fails. Launcher sets the shared public
 * flags as its downloads finish, and PlayButton_Click reads them to pick the next step.
 */
using System;
using System.Windows;
using System.Net;
using System.IO;
using System.Windows.Controls;
using System.IO.Compression;
using System.Windows.Media;
using Microsoft.Win32;
using System.Windows.Input;

namespace CATOLauncher {
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window {
        /// <summary>
        /// Used only to check for a connection: any answer that opens a stream counts as online.
        /// </summary>
        private static string connectionURL = "http://www.google.com";
        private static string rtpRegistry = @"SOFTWARE\WOW6432Node\Enterbrain\RGSS\RTP";

        private string launcherTitle = "CA-TO Launcher";
        /// <summary>
        /// Compared with the fetched launcher version by exact string equality, so any difference
        /// in the fetched text, surrounding whitespace included, shows the new-launcher notice.
        /// </summary>
        private string launcherVersion = "v1.1";
        private string newestLauncherVersion = "";
        private string launcherURL = "";

        
        /// <summary>
        /// Opened once, when the window is created, under HKEY_LOCAL_MACHINE. It is null when the
        /// key is absent, which setRtpInstalled treats as RTP missing, and it is not reopened after
        /// an RTP install.
        /// </summary>
        private RegistryKey key = Registry.LocalMachine.OpenSubKey(rtpRegistry);
        public bool rtpInstalled;

        private string websiteURL = "https://website.example";

        private string twitterURL = "https://twitter.example/exampledev";
        private string redditURL = "https://reddit.example/r/examplegame/";
        private string youtubeURL = "https://youtube.example/user/exampledev";

        //URLs
        private string newestGameVersionURL = "https://updates.example/Game/version.txt";
        /// <summary>
        /// Each of these addresses serves a text file whose whole content is read as a value: a
        /// version string or another address.
        /// </summary>
        private string installGameVersionURL = "https://updates.example/Game/version_url.txt";
        private string updateGameVersionURL = "https://updates.example/Game/update_url.txt";
        private string newestLauncherVersionURL = "https://updates.example/Launcher/launcher_version.txt";
        private string downloadLauncherURL = "https://updates.example/Launcher/launcher_url.txt";
        private string webbrowserSourceURL = "https://updates.example/Launcher/launcher_website_url.txt";
        private string rtpDownload = "https://s3-ap-northeast-1.amazonaws.com/degica-prod.product-files/20/xp_rtp104e.exe";

        ImageSource greenButton = new System.Windows.Media.Imaging.BitmapImage(new Uri("green_button.png", UriKind.Relative));
        ImageSource greenButtonHover = new System.Windows.Media.Imaging.BitmapImage(new Uri("green_button_hover.png", UriKind.Relative));
        ImageSource greyButton = new System.Windows.Media.Imaging.BitmapImage(new Uri("grey_button.png", UriKind.Relative));
        ImageSource greyButtonHover = new System.Windows.Media.Imaging.BitmapImage(new Uri("grey_button_hover.png", UriKind.Relative));

        /// <summary>
        /// Shared with Launcher. installing guards both the game download and the RTP download, and
        /// updating guards updates; each is set when a download starts and cleared when it ends,
        /// whether it succeeds or fails.
        /// </summary>
        public bool installed;
        public bool updated;
        public bool installing;
        public bool updating;
        private bool online;

        /// <summary>
        /// Empty until setInstalledVersion reads the version file. downloadURL and updateURL stay
        /// empty unless the matching constructor branch fetches them.
        /// </summary>
        private string installedVersion = "";
        private string downloadURL = "";
        private string updateURL = "";
        private string newestVersion = "";

        public MainWindow() {
            InitializeComponent();
            //Check if you are online
            LauncherWindow.Title = launcherTitle + " " + launcherVersion;
            // The connection is checked before any fetch; if the check fails, the whole online
            // block is skipped.
            online = CheckForInternetConnection();
            //When you are online
            if(online) {
                // The fetches run in order, so a failure part way through leaves earlier values
                // set. The catch then switches to offline, and the block below overwrites the
                // labels and recomputes installed.
                try {
                    //Load Browser Website
                    Browser.Source = new Uri(new WebClient().DownloadString(webbrowserSourceURL));

                    //Check for Newest Version (of the game)
                    newestVersion = new WebClient().DownloadString(newestGameVersionURL);
                    Console.WriteLine("Newest Version = " + newestVersion);

                    //Check for new Launcher Version
                    newestLauncherVersion = new WebClient().DownloadString(newestLauncherVersionURL);
                    Console.WriteLine("Newest Launcher Version = " + newestLauncherVersion);
                    //Check if current launcher version is the newest
                    if (!launcherVersion.Equals(newestLauncherVersion)) {
                        //Load Newest Version
                        launcherURL = new WebClient().DownloadString(downloadLauncherURL);
                        Console.WriteLine("Launcher URL = " + launcherURL);
                        //Make Warning Visible
                        NewLauncher.Visibility = Visibility.Visible;
                    }

                    // The presence of the cato folder decides installed, and the version file
                    // decides whether versions can be compared. With cato present but no version
                    // file, neither branch runs, so updated stays false and rtpInstalled is not
                    // checked.
                    installed = Directory.Exists("cato");
                    if(!installed) {
                        downloadURL = new WebClient().DownloadString(installGameVersionURL);
                        Console.WriteLine("Download URL = " + downloadURL);
                        PlayButtonText.Content = "Installieren";
                        VersionLabel.Content = "";
                        NewestVersionLabel.Content = newestVersion;
                    } else if (File.Exists(@"cato\bin\Version Control.ini")) {
                        setInstalledVersion();

                        // Exact comparison of the file text with the fetched version. For example,
                        // installed "1.2" against newest "1.3" takes the update path; only an
                        // exact match marks the game updated and goes on to the RTP check.
                        if(!installedVersion.Equals(newestVersion)) {
                            //Set new URLs
                            updateURL = new WebClient().DownloadString(updateGameVersionURL);
                            Console.WriteLine("Update URL = " + updateURL);
                            PlayButtonText.Content = "Aktualisieren";
                            NewestVersionLabel.Content = newestVersion;
                        } else {
                            updated = true;
                            this.setRtpInstalled();
                        }
                    }
                } catch (Exception ex) when (ex is WebException || ex is UriFormatException) {
                    //Update server unreachable or its answer no valid address: go on as offline
                    online = false;
                }
            }
            // Reached after a failed connection check or a fetch error caught above. Exceptions of
            // other types are not caught and leave the constructor.
            if(!online) {
                Browser.Visibility = Visibility.Hidden;
                Offline.Visibility = Visibility.Visible;
                NewestVersionLabel.Content = "";
                //Check if Game exists
                installed = Directory.Exists("cato");
                if (!installed) {
                    PlayButtonText.Content = "Nicht Installiert";
                    // Borrowing the website button's image greys the play button, and the hover
                    // handlers leave it that way because installed is false.
                    PlayButton.Source = WebsiteButton.Source;
                    VersionLabel.Content = "";
                } else if (File.Exists(@"cato\bin\Version Control.ini")) {
                    setInstalledVersion();
                    this.setRtpInstalled();
                }
            }

            //Set Progress Bar and its infos to hidden
            ProgressBar.Visibility = Visibility.Hidden;
            ProgressInfo.Visibility = Visibility.Hidden;
            DataInfo.Visibility = Visibility.Hidden;
        }
        

        /// <summary>
        /// Reads only the key opened when the window was created. When online, a missing RTP turns
        /// the play button into a download offer that PlayButton_Click routes to DownloadRTP; when
        /// offline, the button is greyed like an uninstalled game.
        /// </summary>
        public void setRtpInstalled() {
            if (key == null) {
                Console.WriteLine("RTP Standard not found!");
                rtpInstalled = false;
                if(online) {
                    PlayButtonText.Content = "Herunterladen";
                    NewestVersionLabel.Content = "RTP fehlt!";
                } else {
                    PlayButtonText.Content = "RTP fehlt!";
                    PlayButton.Source = WebsiteButton.Source;
                    NewestVersionLabel.Visibility = Visibility.Hidden;
                }
            } else {
                Console.WriteLine("RTP Standard found! At: " + key);
                rtpInstalled = true;
                PlayButtonText.Content = "Spielen";
                NewestVersionLabel.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Returns true as soon as a read stream opens, and an exception of any type yields false.
        /// Both the client and the stream are disposed on the way out.
        /// </summary>
        public static bool CheckForInternetConnection() {
            try {
                using (var client = new WebClient())
                using (client.OpenRead(connectionURL))
                    return true;
            } catch {
                return false;
            }
        }

        /// <summary>
        /// Takes the file's whole text, any line break included, as the version, both for the label
        /// and for the comparison in the constructor.
        /// </summary>
        public void setInstalledVersion() {
            installedVersion = File.ReadAllText(@"cato\bin\Version Control.ini");
            
            VersionLabel.Content = installedVersion;
            Console.WriteLine("Installed Version = " + installedVersion);
        }

        /*
        *  --------------------------
        *      Action Listeners
        *  --------------------------
        */

        //When Play Button is clicked
        
        private void PlayButton_Click(object sender, MouseButtonEventArgs e) {
            // When online, the checks run in a fixed order: play, install, update, then RTP. For
            // example, a game that is installed and updated but has no RTP reaches the last branch
            // and downloads the RTP installer. Each start call only begins an asynchronous
            // download, so the flag set after it blocks repeat clicks until Launcher's completion
            // handler clears it. When offline, the game can only be started, and updated is not
            // required for that.
            if(online) {
                //if game is installed and updated is and rtp found
                if (installed && updated && rtpInstalled) {
                    //start game
                    Launcher.playGame();
                    return;
                } else if (!installed) {
                    //If game is not installed yet
                    if(!installing) {
                        Launcher.installGame(downloadURL);
                        installing = true;
                    }
                } else if (!updated) {
                    //If game is not updated
                    if (!updating) {
                        Launcher.updateGame(updateURL);
                        updating = true;
                    }
                } else if(!installing) {
                    //If RTP is not installed
                    Launcher.DownloadRTP(rtpDownload);
                    installing = true;
                }
                return;
            } else {
                //if game is installed
                if (installed && rtpInstalled) {
                    //start game
                    Launcher.playGame();
                }
                return;
            }
        }

        //When Website button is clicked
        
        private void WebsiteButton_Click(object sender, MouseButtonEventArgs e) {
            if (online) {
                Launcher.launchWebsite(websiteURL);
            }
        }

        /// <summary>
        /// Resolves the name against the current working directory and does nothing when the file
        /// is absent.
        /// </summary>
        public static void deleteFile(string filename) {
            if (File.Exists(filename)) {
                File.Delete(filename);
            }
        }

        /// <summary>
        /// The link buttons do nothing while offline.
        /// </summary>
        private void Twitter_Clicked(object sender, MouseButtonEventArgs e) {
            if(online) {
                Launcher.launchWebsite(twitterURL);
            }
        }
        private void Reddit_Clicked(object sender, MouseButtonEventArgs e) {
            if (online) {
                Launcher.launchWebsite(redditURL);
            }
        }
        private void YouTube_Clicked(object sender, MouseButtonEventArgs e) {
            if (online) {
                Launcher.launchWebsite(youtubeURL);
            }
        }

        //Button Hover stuff
        private void PlayButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            // Images are swapped only while the play button is active, so its borrowed grey image
            // stays in place when offline with no playable game.
            if(online || (installed && rtpInstalled)) {
                PlayButton.Source = greenButtonHover;
            }
        }
        private void PlayButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if (online || (installed && rtpInstalled)) {
                PlayButton.Source = greenButton;
            }
        }
        /// <summary>
        /// Offline, the website button keeps its image, since it has no action then.
        /// </summary>
        private void WebsiteButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e) {
            if (online) {
                WebsiteButton.Source = greyButtonHover;
            }
        }
        private void WebsiteButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e) {
            if (online) {
                WebsiteButton.Source = greyButton;
            }
        }
        
        /// <summary>
        /// launcherURL is fetched in the same branch that makes NewLauncher visible; otherwise it
        /// stays empty.
        /// </summary>
        private void NewLauncher_Click(object sender, MouseButtonEventArgs e) {
            if(online) {
                Launcher.launchWebsite(launcherURL);
            }
        }
    }
}
