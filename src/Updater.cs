/*
 * Compares the running assembly's version with a plain-text version fetched online and offers the
 * download page if the fetched one is greater. PromptIfUpdateAvailable chains GetCurrentVersion,
 * GetLatestVersion and IsNewer, then runs the dialog on the owner's dispatcher, so the check
 * itself may run on a background thread. Every failure becomes a neutral result, so a failed check
 * simply shows nothing.
 */
using System;
using System.Net;
using System.Reflection;
using System.Windows;

namespace MelreZa
{
    public static class Updater
    {
        private const string LatestUrl = "https://updates.example/launcher/latest.txt";
        private const string DownloadUrl = "https://updates.example/launcher";

        public static string GetCurrentVersion()
        {
            try
            {
                var ver = Assembly.GetExecutingAssembly().GetName().Version;
                return ver != null ? $"{ver.Major}.{ver.Minor}.{ver.Build}" : "0.0.0";
            }
            catch { return "0.0.0"; }
        }

        public static string? GetLatestVersion()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.Headers.Add("User-Agent", "VeldeVan-Updater");
                    // The whole response body is used after trimming; any network error returns
                    // null, which the caller treats as no update.
                    return client.DownloadString(LatestUrl).Trim();
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// System.Version compares field by field as numbers, so "1.10.0" is newer than "1.9.0".
        /// "1.2" is not newer than "1.2.0", because a missing build counts as -1. Unparseable input
        /// returns false.
        /// </summary>
        public static bool IsNewer(string latest, string current)
        {
            try
            {
                var l = new Version(latest);
                var c = new Version(current);
                return l.CompareTo(c) > 0;
            }
            catch { return false; }
        }

        /// <summary>
        /// Checks for updates and prompts the user to download if a newer version is available.
        /// </summary>
        public static void PromptIfUpdateAvailable(Window owner)
        {
            try
            {
                var current = GetCurrentVersion();
                var latest = GetLatestVersion();

                if (!string.IsNullOrEmpty(latest) && IsNewer(latest, current))
                {
                    // Invoke blocks the calling thread until the dialog has been answered.
                    owner.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            var msg = new MessageWindow { Owner = owner };
                            msg.Set(
                                "Update Available",
                                $"A new launcher version v{latest} is available. Do you want to download it?",
                                true);
                            // The download page opens only on an explicit true result; a closed or
                            // declined dialog does nothing.
                            if (msg.ShowDialog() == true)
                            {
                                try
                                {
                                    System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(DownloadUrl) { UseShellExecute = true });
                                }
                                catch
                                {
                                    // Shown when the shell cannot open the page.
                                    MessageBox.Show(
                                        "Please visit our website to download the latest version.",
                                        "Update", MessageBoxButton.OK, MessageBoxImage.Information);
                                }
                            }
                        }
                        catch { }
                    });
                }
            }
            catch { }
        }

    }
}
