/*
 * Lets the user choose the game folder and an alternative launcher folder, shows the client
 * version found in the game folder, and saves those choices. When the window loads, it looks up
 * each path in a fixed order. It tries the cached field first. For the game folder it then tries
 * the per-user SAMP registry key, and for both folders it then tries a key=value settings file in
 * the user's Documents folder. Saving merges the fields into whatever the file already holds,
 * rewrites the file, and writes the game executable path back to the registry. The version label
 * is refreshed whenever the game folder changes, and the colours follow the main window's theme as
 * read at construction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using colors = System.Windows.Media.Colors;
using brushes = System.Windows.Media.Brushes;

namespace MelreZa
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Placed under the current user's Personal (Documents) folder, so every Windows account
        /// keeps its own settings.
        /// </summary>
        private static readonly string ConfigDir = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.Personal),
            "MelreZa");
        /// <summary>
        /// Recomputed on each access, but it always resolves to the same file inside ConfigDir.
        /// </summary>
        private string configFile => Path.Combine(ConfigDir, "settings.cfg");
        /// <summary>
        /// Cached game folder, filled by GetGTAPath or by Save; once non-empty it short-circuits
        /// the registry and file lookups.
        /// </summary>
        private string _gtaPath = string.Empty;
        private string _ompPath = string.Empty;
        internal bool _isDarkTheme = true;

        public SettingsWindow()
        {
            InitializeComponent();

            int yearStart = 2024;
            int yearNow = DateTime.Now.Year;
            string ver = Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "1.0.0";
            if (yearStart == yearNow)
            {
                lblCopyright.Text = $"@{yearStart} RensaNix - All Rights Reserved | v{ver}";
            }
            else
            {
                lblCopyright.Text = $"@{yearStart} - {yearNow} RensaNix - All Rights Reserved | FENSALIX Launcher v{ver}";
            }

            // The theme is read only once, so a theme change in the main window is not picked up
            // while this window is open.
            _isDarkTheme = MainWindow.CurrentThemeIsDark;
            // Loaded handlers run in the order they are added: colours first, then field values,
            // then the icon.
            Loaded += (s, e) => ApplyTheme();
            Loaded += SettingsWindow_Loaded;
            Loaded += (s, e) => LoadIcon();
        }

        private void LoadIcon()
        {
            try
            {
                // The icon is taken from the running executable's own file and scaled to 16x16;
                // any failure leaves the image empty.
                using var icon = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
                if (icon != null)
                {
                    imgIcon.Source = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(
                        icon.Handle,
                        System.Windows.Int32Rect.Empty,
                        System.Windows.Media.Imaging.BitmapSizeOptions.FromWidthAndHeight(16, 16));
                }
            }
            catch { }
        }

        private void ApplyTheme()
        {
            if (_isDarkTheme)
            {
                windowBorder.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1A, 0x1A, 0x1A));
                windowBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x3A, 0x3A, 0x3A));
                lblTitle.Foreground = brushes.White;
                lblGTAPath.Foreground = brushes.White;
                lblOMPPath.Foreground = brushes.White;
                txtPath.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1A, 0x1A, 0x1A));
                txtPath.Foreground = brushes.White;
                txtOMPPath.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x1A, 0x1A, 0x1A));
                txtOMPPath.Foreground = brushes.White;
                lblSAMPVersionSettings.Foreground = brushes.White;
                lblCopyright.Foreground = brushes.White;
            }
            else
            {
                windowBorder.Background = brushes.White;
                windowBorder.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xDD, 0xDD, 0xDD));
                lblTitle.Foreground = brushes.Black;
                lblGTAPath.Foreground = brushes.Black;
                lblOMPPath.Foreground = brushes.Black;
                txtPath.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF5, 0xF5, 0xF5));
                txtPath.Foreground = brushes.Black;
                txtOMPPath.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0xF5, 0xF5, 0xF5));
                txtOMPPath.Foreground = brushes.Black;
                lblSAMPVersionSettings.Foreground = brushes.Black;
                lblCopyright.Foreground = brushes.Black;
            }
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // GetGTAPath returns null when no source has a path, so the box is left empty instead.
            txtPath.Text = GetGTAPath() ?? string.Empty;
            txtOMPPath.Text = GetOMPPath() ?? string.Empty;

            // The checkbox can only be used when a launcher folder is known, and it is greyed out
            // otherwise.
            bool hasOmp = !string.IsNullOrEmpty(txtOMPPath.Text);
            chkUseOMP.IsEnabled = hasOmp;
            chkUseOMP.Foreground = hasOmp
                ? new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xB4, 0xAE, 0xFF))
                : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(0x88, 0x88, 0x88));

            RefreshSAMPVersionLabel();

            var config = ReadConfig();
            // The saved flag counts only when the folder exists and the value is exactly "true";
            // key lookup ignores case, but this value comparison does not.
            chkUseOMP.IsChecked = hasOmp
                && config.TryGetValue("UseOMP", out var ompSetting)
                && ompSetting == "true";
        }

        /// <summary>
        /// Uses the path typed in the box and checks samp.dll before samp.exe; the first file with
        /// a non-blank version string wins, and a missing file, blank version or any exception
        /// shows "not detected".
        /// </summary>
        private void RefreshSAMPVersionLabel()
        {
            try
            {
                string? gta = txtPath.Text?.Trim();
                if (string.IsNullOrEmpty(gta))
                {
                    lblSAMPVersionSettings.Text = "SA-MP: not detected";
                    return;
                }
                // TrimEnd lets "C:\Games\GTA" and "C:\Games\GTA\" both yield
                // "C:\Games\GTA\samp.dll".
                string[] candidates = new[]
                {
                    Path.Combine(gta.TrimEnd('\\'), "samp.dll"),
                    Path.Combine(gta.TrimEnd('\\'), "samp.exe")
                };
                foreach (var path in candidates)
                {
                    if (File.Exists(path))
                    {
                        FileVersionInfo fvi = FileVersionInfo.GetVersionInfo(path);
                        // FileVersion is preferred, and ProductVersion is used only when
                        // FileVersion is null.
                        string? raw = fvi.FileVersion ?? fvi.ProductVersion;
                        if (!string.IsNullOrWhiteSpace(raw))
                        {
                            string mapped = MapSAMPVersion(raw.Trim());
                            lblSAMPVersionSettings.Text = "SA-MP " + mapped;
                            return;
                        }
                    }
                }
                lblSAMPVersionSettings.Text = "SA-MP: not detected";
            }
            catch
            {
                lblSAMPVersionSettings.Text = "SA-MP: not detected";
            }
        }

        private string MapSAMPVersion(string rawVersion)
        {
            string v = rawVersion.Replace(", ", ".").Replace(",", ".").Trim();
            switch (v)
            {
                case "0.3.8.0": return "0.3.DL";
                case "0.3.7.0": return "0.3.7-R1";
                case "0.3.7.1": return "0.3.7-R2";
                case "0.3.7.2": return "0.3.7-R3";
                case "0.3.7.3": return "0.3.7-R3-1";
                case "0.3.7.4": return "0.3.7-R4";
                case "0.3.7.5": return "0.3.7-R5";
                default: return v;
            }
        }

        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select gta_sa.exe",
                Filter = "GTA SA Executable|gta_sa.exe"
            };
            if (dialog.ShowDialog() == true)
            {
                // A trailing backslash keeps this folder in the same form as the one cut from the
                // registry value in GetGTAPath.
                string dir = System.IO.Path.GetDirectoryName(dialog.FileName);
                if (!dir.EndsWith("\\"))
                    dir += "\\";
                // The folder is accepted only if samp.exe sits beside the chosen executable;
                // otherwise the text box and label stay unchanged.
                if (!File.Exists(Path.Combine(dir, "samp.exe")))
                {
                    MessageBox.Show("samp.exe not found! Please install SAMP first.",
                        "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                    return;
                }
                txtPath.Text = dir;
                RefreshSAMPVersionLabel();
            }
        }

        private void BtnBrowseOMP_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog
            {
                Title = "Select omp-launcher.exe",
                Filter = "OMP Launcher|omp-launcher.exe"
            };
            if (dialog.ShowDialog() == true)
            {
                // Apart from the dialog's file-name filter, this folder is not checked; choosing
                // it also enables and ticks the checkbox.
                string dir = System.IO.Path.GetDirectoryName(dialog.FileName);
                if (!dir.EndsWith("\\"))
                    dir += "\\";
                txtOMPPath.Text = dir;
                chkUseOMP.IsEnabled = true;
                chkUseOMP.IsChecked = true;
                chkUseOMP.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(0xFF, 0xB4, 0xAE, 0xFF));
            }
        }

        private void ChkUseOMP_Checked(object sender, RoutedEventArgs e) { }
        private void ChkUseOMP_Unchecked(object sender, RoutedEventArgs e) { }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // An empty game box keeps the previously cached folder rather than clearing it, but an
            // empty launcher box does clear the launcher folder.
            if (!string.IsNullOrEmpty(txtPath.Text))
                _gtaPath = txtPath.Text.Trim();

            _ompPath = txtOMPPath.Text?.Trim() ?? string.Empty;

            EnsureConfigDir();
            // The existing file is read first so that keys this window does not set survive the
            // rewrite.
            var data = ReadConfig();
            data["GTAPath"] = _gtaPath;
            data["ompPath"] = _ompPath;
            data["UseOMP"] = chkUseOMP.IsChecked == true ? "true" : "false";
            bool saved = WriteConfig(data);

            // Update registry for SA-MP
            try
            {
                // CreateSubKey opens the key under the current user, or creates it if it is
                // missing. The stored value is the full executable path, for example "D:\GTA\"
                // becomes "D:\GTA\gta_sa.exe". Registry errors are swallowed, so the dialog still
                // closes as saved. With no game folder known, the value is left as it is.
                var reg = Registry.CurrentUser.CreateSubKey(@"Software\SAMP");
                if (reg != null && !string.IsNullOrEmpty(_gtaPath))
                {
                    reg.SetValue("gta_sa_exe", System.IO.Path.Combine(_gtaPath, "gta_sa.exe"));
                    reg.Close();
                }
            }
            catch { }

            // A settings file that could not be written keeps the dialog open, so the user can
            // retry or cancel.
            if (!saved)
            {
                MessageBox.Show("Settings could not be saved to " + configFile,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // A true result tells the ShowDialog caller that settings were written; Cancel and
            // Close both report false.
            DialogResult = true;
            Close();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        #region Config

        /// <summary>
        /// Errors are swallowed here, so a folder that cannot be created only shows up as a
        /// write failure later.
        /// </summary>
        private static void EnsureConfigDir()
        {
            try
            {
                if (!Directory.Exists(ConfigDir))
                    Directory.CreateDirectory(ConfigDir);
            }
            catch { }
        }

        /// <summary>
        /// Keys ignore case. Lines with no '=' or a leading '=' are skipped. The value is
        /// everything after the first '=', so it may contain '='. A later duplicate key overwrites
        /// an earlier one, so "GTAPath = C:\Games\ " gives the key "GTAPath" with the value
        /// "C:\Games\". A missing or unreadable file yields an empty dictionary.
        /// </summary>
        private Dictionary<string, string> ReadConfig()
        {
            var data = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                if (!File.Exists(configFile)) return data;
                foreach (var line in File.ReadAllLines(configFile))
                {
                    int idx = line.IndexOf('=');
                    if (idx < 1) continue;
                    data[line.Substring(0, idx).Trim()] = line.Substring(idx + 1).Trim();
                }
            }
            catch { }
            return data;
        }

        /// <summary>
        /// Rewrites the whole file with one key=value line per entry; any error returns false,
        /// which the caller reports.
        /// </summary>
        private bool WriteConfig(Dictionary<string, string> data)
        {
            try
            {
                EnsureConfigDir();
                var lines = new List<string>();
                foreach (var kv in data)
                    lines.Add(kv.Key + "=" + kv.Value);
                File.WriteAllLines(configFile, lines);
                return true;
            }
            catch { return false; }
        }

        /// <summary>
        /// Lookup order is cache, then registry, then settings file. The registry holds the full
        /// executable path, which is cut back to its folder with the trailing backslash kept, so
        /// "C:\Games\GTA\gta_sa.exe" becomes "C:\Games\GTA\". A value with no backslash gives
        /// Substring(0, 0), an empty string.
        /// </summary>
        private string? GetGTAPath()
        {
            if (!string.IsNullOrEmpty(_gtaPath))
                return _gtaPath;

            try
            {
                using var reg = Registry.CurrentUser.OpenSubKey(@"Software\SAMP");
                var val = reg?.GetValue("gta_sa_exe")?.ToString();
                if (!string.IsNullOrEmpty(val))
                {
                    _gtaPath = val.Substring(0, val.LastIndexOf('\\') + 1);
                    return _gtaPath;
                }
            }
            catch { }

            try
            {
                var config = ReadConfig();
                if (config.TryGetValue("GTAPath", out var path) && !string.IsNullOrEmpty(path))
                {
                    _gtaPath = path;
                    return _gtaPath;
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Only the cache and the settings file are consulted here, because no registry source
        /// exists for this folder.
        /// </summary>
        private string? GetOMPPath()
        {
            if (!string.IsNullOrEmpty(_ompPath))
                return _ompPath;

            try
            {
                var config = ReadConfig();
                if (config.TryGetValue("ompPath", out var path) && !string.IsNullOrEmpty(path))
                {
                    _ompPath = path;
                    return _ompPath;
                }
            }
            catch { }

            return null;
        }

        #endregion
    }
}
