/*
 * The launcher's start window. Once it has loaded it checks for the WebView2 runtime: without it,
 * UnsupportedWindow takes its place and nothing else starts; with it, the update check runs on a
 * background thread. It opens the players list for the address typed in and the settings dialog.
 * Its theme button sets CurrentThemeIsDark, which the other windows read when they are opened.
 */
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Microsoft.Web.WebView2.Core;

namespace MelreZa
{
    public partial class MainWindow : Window
    {
        public static bool CurrentThemeIsDark = true;

        public MainWindow()
        {
            InitializeComponent();
            ApplyTheme();
            Loaded += MainWindow_Loaded;
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                CoreWebView2Environment.GetAvailableBrowserVersionString();
            }
            catch (WebView2RuntimeNotFoundException)
            {
                // The application keeps running while UnsupportedWindow is open, and its own
                // buttons end it.
                new UnsupportedWindow().Show();
                Close();
                return;
            }
            Task.Run(() => Updater.PromptIfUpdateAvailable(this));
        }

        private void ApplyTheme()
        {
            if (CurrentThemeIsDark)
            {
                windowBorder.Background = new SolidColorBrush(Color.FromRgb(0x1a, 0x1a, 0x1a));
                windowBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x3a, 0x3a, 0x3a));
                lblTitle.Foreground = Brushes.White;
                lblServer.Foreground = Brushes.White;
                txtServer.Background = new SolidColorBrush(Color.FromRgb(0x1a, 0x1a, 0x1a));
                txtServer.Foreground = Brushes.White;
                btnTheme.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                btnClose.Foreground = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
            }
            else
            {
                windowBorder.Background = Brushes.White;
                windowBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xdd));
                lblTitle.Foreground = Brushes.Black;
                lblServer.Foreground = Brushes.Black;
                txtServer.Background = new SolidColorBrush(Color.FromRgb(0xf5, 0xf5, 0xf5));
                txtServer.Foreground = Brushes.Black;
                btnTheme.Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
                btnClose.Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
            }
        }

        private void WindowBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        // The other windows are owned by this one, so closing it closes them and ends the app.
        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();

        private void BtnTheme_Click(object sender, RoutedEventArgs e)
        {
            CurrentThemeIsDark = !CurrentThemeIsDark;
            ApplyTheme();
        }

        private void BtnPlayers_Click(object sender, RoutedEventArgs e)
        {
            // The port follows the last ':'; a colon at 0 leaves no host and none leaves no port.
            string address = txtServer.Text.Trim();
            int colon = address.LastIndexOf(':');
            if (colon < 1 || !int.TryParse(address.Substring(colon + 1), out int port))
            {
                var msg = new MessageWindow { Owner = this };
                msg.Set("Invalid address", "Enter the server address as host:port.");
                msg.ShowDialog();
                return;
            }
            new PlayerListWindow(address.Substring(0, colon).Trim(), port) { Owner = this }.Show();
        }

        // SettingsWindow sets DialogResult, which WPF accepts only on a modal window.
        private void BtnSettings_Click(object sender, RoutedEventArgs e)
        {
            new SettingsWindow { Owner = this }.ShowDialog();
        }
    }
}
