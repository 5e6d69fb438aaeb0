/*
 * Shown when the browser runtime is missing. It can open the runtime's download page in the
 * default browser, and closing it shuts down the whole application. The borderless window drags by
 * its border, and the close glyph's strokes turn white under the pointer.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace MelreZa
{
    public partial class UnsupportedWindow : Window
    {
        private const string WebView2DownloadURL = "https://go.microsoft.com/fwlink/p/?LinkId=2124703";

        private static readonly SolidColorBrush CloseNormal = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
        private static readonly SolidColorBrush CloseHover = new SolidColorBrush(Colors.White);

        public UnsupportedWindow()
        {
            InitializeComponent();
            // Hover recolours the two stroke brushes named in the XAML, and leaving the button
            // restores their grey.
            btnClose.MouseEnter += (s, e) => { closeStrokeBrushA.Color = CloseHover.Color; closeStrokeBrushB.Color = CloseHover.Color; };
            btnClose.MouseLeave += (s, e) => { closeStrokeBrushA.Color = CloseNormal.Color; closeStrokeBrushB.Color = CloseNormal.Color; };
        }

        private void Border_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove needs the left button held down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left)
                DragMove();
        }

        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With shell execute, the link goes to the default browser instead of being run as
                // a program.
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
                {
                    FileName = WebView2DownloadURL,
                    UseShellExecute = true
                });
            }
            catch (Exception ex)
            {
                // The link is shown in the message so the user can open it by hand.
                MessageBox.Show("Failed to open browser: " + ex.Message + "\n\nPlease visit:\n" + WebView2DownloadURL,
                    "Error", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // This ends the application, not just this window, so the launcher never continues
            // without the runtime.
            System.Windows.Application.Current.Shutdown();
        }
    }
}
