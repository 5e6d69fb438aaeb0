/*
 * Lists the players online on a game server by sending one UDP query and drawing the reply as
 * striped rows. Both Loaded and the refresh button run LoadPlayers. It resets the view, runs
 * QueryPlayers on a worker thread, then returns to the UI thread through the Dispatcher to set the
 * count, status line, status dot and rows. QueryPlayers returns null for any failure and an empty
 * list when the server answers with nobody online, and LoadPlayers shows these two cases
 * differently. Colors follow MainWindow.CurrentThemeIsDark, which is read when the window and each
 * row are built.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace MelreZa
{
    public partial class PlayerListWindow : Window
    {
        /// <summary>
        /// These come from the caller and stay fixed for the window's life. Every query and refresh
        /// uses them.
        /// </summary>
        private readonly string _host;
        private readonly int    _port;

        public PlayerListWindow(string host, int port)
        {
            InitializeComponent();
            _host = host;
            _port = port;
            ApplyTheme();
            LoadIcon();
            // The first query starts only after the window has loaded, not inside the constructor,
            // so the querying state is shown on a visible window.
            Loaded += (s, e) => LoadPlayers();
        }

        /// <summary>
        /// Takes the executable's associated icon at 16x16. Any failure is swallowed and leaves the
        /// image empty.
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

        private void ApplyTheme()
        {
            if (MainWindow.CurrentThemeIsDark)
            {
                windowBorder.Background        = new SolidColorBrush(Color.FromRgb(0x11, 0x11, 0x11));
                windowBorder.BorderBrush       = new SolidColorBrush(Color.FromRgb(0x2a, 0x2a, 0x2a));
                titleBarBorder.Background      = new SolidColorBrush(Color.FromRgb(0x0d, 0x0d, 0x0d));
                columnHeaderBorder.Background  = new SolidColorBrush(Color.FromRgb(0x0a, 0x0a, 0x0a));
                columnHeaderBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0x1e, 0x1e, 0x1e));
                statusBarBorder.Background     = new SolidColorBrush(Color.FromRgb(0x0d, 0x0d, 0x0d));
                statusBarBorder.BorderBrush    = new SolidColorBrush(Color.FromRgb(0x1e, 0x1e, 0x1e));
                lblTitle.Foreground            = Brushes.White;
                lblColId.Foreground            = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
                lblColPlayer.Foreground        = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
                lblColScore.Foreground         = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
                lblStatus.Foreground           = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55));
            }
            else
            {
                windowBorder.Background        = Brushes.White;
                windowBorder.BorderBrush       = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xdd));
                titleBarBorder.Background      = new SolidColorBrush(Color.FromRgb(0xf0, 0xf0, 0xf0));
                columnHeaderBorder.Background  = new SolidColorBrush(Color.FromRgb(0xf5, 0xf5, 0xf5));
                columnHeaderBorder.BorderBrush = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xdd));
                statusBarBorder.Background     = new SolidColorBrush(Color.FromRgb(0xf0, 0xf0, 0xf0));
                statusBarBorder.BorderBrush    = new SolidColorBrush(Color.FromRgb(0xdd, 0xdd, 0xdd));
                lblTitle.Foreground            = Brushes.Black;
                lblColId.Foreground            = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                lblColPlayer.Foreground        = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                lblColScore.Foreground         = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                lblStatus.Foreground           = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
            }
        }

        private void WindowBorder_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This handler sits on the whole outer border, so a left press on the window outside
            // the buttons drags it.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void BtnRefresh_Click(object sender, RoutedEventArgs e) => LoadPlayers();

        /// <summary>
        /// Must run on the UI thread. It resets the view to a querying state, then queries on a
        /// worker thread so the window stays responsive while DNS and UDP waits of up to a few
        /// seconds run.
        /// </summary>
        private void LoadPlayers()
        {
            stkPlayers.Children.Clear();
            lblCount.Text = "";
            lblStatus.Text = "Querying server...";
            dotStatus.Fill = new SolidColorBrush(Color.FromRgb(0xf3, 0xc1, 0x2a));
            // Refresh stays disabled until the reply has been handled, so the button cannot start
            // a second query while one is running.
            btnRefresh.IsEnabled = false;

            Task.Run(() =>
            {
                var players = QueryPlayers(_host, _port, 2000);
                // Controls may only be touched on the thread that created them, so every result is
                // applied through the Dispatcher.
                Dispatcher.Invoke(() =>
                {
                    btnRefresh.IsEnabled = true;
                    stkPlayers.Children.Clear();
                    // null means the query failed for any reason: a slow DNS lookup, no reply, a
                    // malformed reply or an exception. The failure is shown with a red dot.
                    if (players == null)
                    {
                        lblCount.Text = "";
                        lblStatus.Text = "Failed to connect to server";
                        dotStatus.Fill = new SolidColorBrush(Color.FromRgb(0xe5, 0x39, 0x35));
                        AddMessage("Could not reach server");
                        return;
                    }
                    // An empty list means the server answered but listed nobody. A grey dot and a
                    // different note keep this apart from the failure case.
                    if (players.Count == 0)
                    {
                        lblCount.Text = "(0)";
                        lblStatus.Text = "No players online";
                        dotStatus.Fill = new SolidColorBrush(Color.FromRgb(0x88, 0x88, 0x88));
                        AddMessage("No players currently online");
                        return;
                    }
                    lblCount.Text = $"({players.Count})";
                    lblStatus.Text = $"Updated {DateTime.Now:HH:mm:ss}";
                    dotStatus.Fill = new SolidColorBrush(Color.FromRgb(0x4c, 0xaf, 0x50));
                    // The index and the total are passed so that each row can pick its stripe and
                    // know whether a separator follows it.
                    for (int i = 0; i < players.Count; i++)
                        AddPlayerRow(players[i], i, players.Count);
                });
            });
        }

        /// <summary>
        /// Puts a centered grey note where rows would go. It is used only for the failure and
        /// no-players cases.
        /// </summary>
        private void AddMessage(string text)
        {
            stkPlayers.Children.Add(new TextBlock
            {
                Text = text,
                Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55)),
                FontSize = 11,
                HorizontalAlignment = HorizontalAlignment.Center,
                Margin = new Thickness(0, 24, 0, 0)
            });
        }

        /// <summary>
        /// Builds one row whose three columns use the header's widths (32, star, 90) so the values
        /// line up under ID, PLAYER and SCORE. It then appends the row to the list, followed by a
        /// separator unless it is the last row.
        /// </summary>
        private void AddPlayerRow(SampPlayer p, int index, int total)
        {
            bool isDark = MainWindow.CurrentThemeIsDark;

            // Even indexes stay transparent and odd ones get a faint tint (alpha 15 of 255), white
            // on dark and black on light, which stripes the list.
            var row = new Border
            {
                Background = index % 2 == 0
                    ? Brushes.Transparent
                    : new SolidColorBrush(isDark
                        ? Color.FromArgb(15, 255, 255, 255)
                        : Color.FromArgb(15, 0, 0, 0)),
                Padding = new Thickness(12, 5, 12, 5)
            };

            row.MouseEnter += (s, e) =>
                ((Border)s).Background = new SolidColorBrush(Color.FromArgb(35, 0xf3, 0xc1, 0x2a));
            // The hover brush replaced the stripe, so leaving the row rebuilds the same stripe
            // from the captured index and theme.
            row.MouseLeave += (s, e) =>
                ((Border)s).Background = index % 2 == 0
                    ? Brushes.Transparent
                    : new SolidColorBrush(isDark
                        ? Color.FromArgb(15, 255, 255, 255)
                        : Color.FromArgb(15, 0, 0, 0));

            var grid = new Grid();
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(32) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(90) });

            // Id is the row's 1-based position in the reply, not a value read from the server.
            var txtId = new TextBlock
            {
                Text = $"{p.Id}",
                Foreground = new SolidColorBrush(isDark
                    ? Color.FromRgb(0x44, 0x44, 0x44)
                    : Color.FromRgb(0xaa, 0xaa, 0xaa)),
                FontSize = 9,
                VerticalAlignment = VerticalAlignment.Center,
                FontFamily = new FontFamily("Consolas"),
                TextWrapping = TextWrapping.NoWrap
            };
            Grid.SetColumn(txtId, 0);

            var txtName = new TextBlock
            {
                Text = p.Name,
                Foreground = isDark ? Brushes.White : Brushes.Black,
                FontSize = 11,
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis,
                TextWrapping = TextWrapping.NoWrap,
                ToolTip = p.Name
            };
            Grid.SetColumn(txtName, 1);

            // N0 groups digits by the current culture and shows no decimals; for example, 12345
            // shows as 12,345 under en-US.
            var txtScore = new TextBlock
            {
                Text = p.Score.ToString("N0"),
                Foreground = new SolidColorBrush(Color.FromRgb(0xf3, 0xc1, 0x2a)),
                FontSize = 10,
                VerticalAlignment = VerticalAlignment.Center,
                HorizontalAlignment = HorizontalAlignment.Right,
                FontFamily = new FontFamily("Consolas"),
                FontWeight = FontWeights.Bold,
                TextWrapping = TextWrapping.NoWrap
            };
            Grid.SetColumn(txtScore, 2);

            grid.Children.Add(txtId);
            grid.Children.Add(txtName);
            grid.Children.Add(txtScore);
            row.Child = grid;
            stkPlayers.Children.Add(row);

            // A separator follows every row except the last; with a total of 3, separators come
            // after indexes 0 and 1 only.
            if (index < total - 1)
                stkPlayers.Children.Add(new Rectangle
                {
                    Fill = new SolidColorBrush(isDark
                        ? Color.FromArgb(25, 255, 255, 255)
                        : Color.FromArgb(25, 0, 0, 0)),
                    Height = 1
                });
        }

        /// <summary>
        /// Sends one request and parses one reply. Returns null on any failure: no DNS answer
        /// within 2 seconds, no IPv4 address, no reply within 1.5 seconds, a reply too short or
        /// with the wrong prefix, or any exception.
        /// </summary>
        private List<SampPlayer> QueryPlayers(string host, int port, int timeoutMs)
        {
            try
            {
                var addrTask = Dns.GetHostAddressesAsync(host);
                if (!addrTask.Wait(timeoutMs)) return null;
                IPAddress ip = null;
                // Takes the first IPv4 address, because the request has room for exactly four
                // address bytes.
                foreach (var addr in addrTask.Result)
                    if (addr.AddressFamily == AddressFamily.InterNetwork) { ip = addr; break; }
                if (ip == null) return null;

                var parts = ip.GetAddressBytes();
                // The 11-byte request holds a fixed four-byte prefix, the server's IPv4 address in
                // bytes 4 to 7, the port in bytes 8 and 9, and a one-byte request code in byte 10.
                var req = new byte[11];
                req[0]  = 0x53; req[1]  = 0x41; req[2]  = 0x4D; req[3]  = 0x50;
                req[4]  = parts[0]; req[5]  = parts[1]; req[6]  = parts[2]; req[7]  = parts[3];
                // The port is written low byte first; for example, port 7777 (0x1E61) gives byte 8
                // = 0x61 and byte 9 = 0x1E.
                req[8]  = (byte)(port & 0xFF); req[9]  = (byte)((port >> 8) & 0xFF);
                req[10] = 0x63;

                using (var udp = new UdpClient())
                {
                    udp.Client.SendTimeout    = 1500;
                    // If no reply arrives, Receive throws after 1.5 seconds, and the outer catch
                    // turns that into null.
                    udp.Client.ReceiveTimeout = 1500;
                    udp.Send(req, req.Length, host, port);

                    var remoteEP = new IPEndPoint(IPAddress.Any, 0);
                    var resp     = udp.Receive(ref remoteEP);
                    // 13 bytes is the 11-byte header plus the 2-byte player count; any shorter
                    // reply cannot be parsed.
                    if (resp.Length < 13) return null;
                    // The reply must begin with the same four-byte prefix the request used.
                    if (resp[0] != 0x53 || resp[1] != 0x41 || resp[2] != 0x4D || resp[3] != 0x50)
                        return null;

                    var result = new List<SampPlayer>();
                    using (var ms = new MemoryStream(resp))
                    using (var br = new BinaryReader(ms))
                    {
                        // Skips the 11-byte header. BinaryReader then reads the count as a
                        // little-endian 16-bit integer, and a negative count reads no entries.
                        ms.Position = 11;
                        short count = br.ReadInt16();
                        // Each entry is a length byte, that many name bytes and a little-endian
                        // 32-bit score.
                        for (int i = 0; i < count; i++)
                        {
                            if (ms.Position + 1 > ms.Length) break;
                            int len = br.ReadByte();
                            // Stops at a zero length, a length over 24 or an entry that would run
                            // past the end, and keeps the players already read. For example, with
                            // a 20-byte reply at position 14 and length 5, 14+5+4=23 exceeds 20,
                            // so parsing stops.
                            if (len == 0 || len > 24 || ms.Position + len + 4 > ms.Length) break;
                            var nameBytes = br.ReadBytes(len);
                            int score     = br.ReadInt32();
                            // Decodes the name bytes with Windows code page 1252, one character
                            // per byte.
                            string raw    = CodePagesEncodingProvider.Instance.GetEncoding(1252)!.GetString(nameBytes);
                            // Removes every brace-wrapped run of exactly six hex digits, such as
                            // {FF00AA}. The loop below then drops characters below 32 and
                            // character 127.
                            string name   = Regex.Replace(raw, @"\{[a-fA-F0-9]{6}\}", "");
                            var clean = new StringBuilder();
                            foreach (char c in name)
                                if (c >= 32 && c != 127) clean.Append(c);
                            name = clean.ToString().Trim();
                            // A name left empty after cleaning gets a placeholder built from its
                            // 1-based position, so the row is never blank.
                            if (string.IsNullOrEmpty(name)) name = $"Player_{i + 1}";
                            result.Add(new SampPlayer { Id = i + 1, Name = name, Score = score });
                        }
                    }
                    return result;
                }
            }
            catch { return null; }
        }

        /// <summary>
        /// Holds one parsed reply entry. Id is the 1-based position in the reply, and Score is the
        /// raw 32-bit value.
        /// </summary>
        public class SampPlayer
        {
            public int    Id    { get; set; }
            public string Name  { get; set; }
            public int    Score { get; set; }
        }
    }
}
