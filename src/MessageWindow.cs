/*
 * Shows a borderless, themed dialog that reports the user's choice through DialogResult. The
 * constructor builds the layout, colors it from MainWindow.CurrentThemeIsDark and loads the icon.
 * The caller then calls Set to fill in the title and text and to choose a single OK button or a
 * Yes and No pair, and shows the window modally. OK or Yes returns true, while No and the title
 * bar's close button both return false.
 */
using System.Windows;
using System.Windows.Input;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MelreZa
{
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
            // The theme is read only here, so a theme change made while the dialog is open does
            // not recolor it.
            ApplyTheme();
            LoadIcon();
        }

        /// <summary>
        /// Takes the icon tied to the running executable's file and scales it to 16x16 for the
        /// title bar. Any failure is swallowed and leaves the image empty.
        /// </summary>
        private void LoadIcon()
        {
            try
            {
                using var ico = System.Drawing.Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
                if (ico != null)
                    imgIcon.Source = Imaging.CreateBitmapSourceFromHIcon(
                        ico.Handle,
                        Int32Rect.Empty,
                        BitmapSizeOptions.FromWidthAndHeight(16, 16));
            }
            catch { }
        }

        /// <summary>
        /// With showNo true, the No button appears and OK is relabelled Yes, which turns the dialog
        /// into a yes/no question. With showNo false, only OK remains.
        /// </summary>
        public void Set(string title, string message, bool showNo = false)
        {
            txtTitle.Text = title;
            txtMessage.Text = message;
            btnNo.Visibility = showNo ? Visibility.Visible : Visibility.Collapsed;
            btnOk.Content = showNo ? "Yes" : "OK";
        }

        private void ApplyTheme()
        {
            if (MainWindow.CurrentThemeIsDark)
            {
                windowBorder.Background      = new SolidColorBrush(Color.FromRgb(0x1a, 0x1a, 0x1a));
                windowBorder.BorderBrush     = new SolidColorBrush(Color.FromRgb(0x3a, 0x3a, 0x3a));
                titleBarBorder.Background    = new SolidColorBrush(Color.FromRgb(0x0d, 0x0d, 0x0d));
                footerBorder.Background      = new SolidColorBrush(Color.FromRgb(0x11, 0x11, 0x11));
                txtTitle.Foreground          = Brushes.White;
                txtMessage.Foreground        = new SolidColorBrush(Color.FromRgb(0xcc, 0xcc, 0xcc));
                btnClose.Foreground          = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
            }
            else
            {
                windowBorder.Background      = Brushes.White;
                windowBorder.BorderBrush     = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xdd));
                titleBarBorder.Background    = new SolidColorBrush(Color.FromRgb(0xf5, 0xf5, 0xf5));
                footerBorder.Background      = new SolidColorBrush(Color.FromRgb(0xee, 0xee, 0xee));
                txtTitle.Foreground          = Brushes.Black;
                txtMessage.Foreground        = new SolidColorBrush(Color.FromRgb(0x33, 0x33, 0x33));
                btnClose.Foreground          = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // WPF accepts a DialogResult only on a window opened with ShowDialog and throws
            // otherwise, so this dialog must be shown modally.
            DialogResult = true;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            // This handler also serves the title bar's close button, so dismissing the dialog
            // there counts as No.
            DialogResult = false;
            Close();
        }

    }
}
