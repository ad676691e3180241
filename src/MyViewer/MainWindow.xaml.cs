/*
 * Runs the main window of an image viewer that opens an archive, a directory or the directory
 * holding a single image file, collects its image nodes into a naturally sorted list and shows
 * them one page at a time. Every page move goes through Paging. Paging updates the page number,
 * seek bar and title, then starts a short background thread that queues SetImageSource back onto
 * the UI dispatcher. The split/join mode decides how 1-based page numbers map to file indexes: one
 * file per page, two half pages per file, or two files side by side, with _pageShift offsetting
 * the pairs. The property setters keep menu highlights and toolbar icons in step with the mode and
 * redraw when it changes, while the reading position is saved to a log as a file index and read
 * back when a file is opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Text.RegularExpressions;

using Microsoft.Win32;
using MyViewer.ctrl;
using System.IO.Compression;
using Ionic.Zip;

namespace MyViewer
{
    /// <summary>
    /// MainWindow.xaml の相互作用ロジック
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Icons for each split/join mode, shared by the toolbar button and the menu items and
        /// loaded from the Resources folder through the siteoforigin pack URI.
        /// </summary>
        static readonly Dictionary<SplitJoinEnum, BitmapImage> _dicSplitJoinBmp = new Dictionary<SplitJoinEnum, BitmapImage>
        {
            {SplitJoinEnum.Default, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/default.png"))},
            {SplitJoinEnum.Split, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/split.png"))},
            {SplitJoinEnum.Join, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/join.png"))}
        };
        static readonly Dictionary<DirectionEnum, BitmapImage> _dicDirectionBmp = new Dictionary<DirectionEnum, BitmapImage>
        {
            {DirectionEnum.RightToLeft, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/rightToLeft.png"))},
            {DirectionEnum.LeftToRight, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/leftToRight.png"))}
        };
        static readonly Dictionary<StretchEnum, BitmapImage> _dicStretchBmp = new Dictionary<StretchEnum, BitmapImage>
        {
            {StretchEnum.Both, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/stretchBoth.png"))},
            {StretchEnum.Horizontal, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/stretchH.png"))},
            {StretchEnum.Vertical, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/stretchV.png"))}
        };
        /// <summary>
        /// Keyed by the window state before the toggle; see ButtonMaximize_Click.
        /// </summary>
        static readonly Dictionary<bool, BitmapImage> _dicMaximizeBmp = new Dictionary<bool, System.Windows.Media.Imaging.BitmapImage>
        {
            {true, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/windowStateMaximize.png"))},
            {false, new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/windowStateNormal.png"))}
        };
        /// <summary>
        /// Used both as the height given to a shown header or footer row and as the depth of the
        /// edge zone a click must fall in to reveal that row.
        /// </summary>
        static readonly int _toolbarHeight = 40;
        static readonly Brush _colorSelected = Brushes.LightGray;
        static readonly Brush _colorDefault = Brushes.White;

        /// <summary>
        /// Path written to the log and shown in the title; for a single image file it is the file's
        /// parent directory.
        /// </summary>
        string _filePath;

        ImageNode _rootNode = null;
        /// <summary>
        /// Images of the open file in display order; page numbers are mapped to indexes into this
        /// list.
        /// </summary>
        List<ImageNode> _childNode = null;

        /// <summary>
        /// 1-based page number in the current split/join mode, compared against
        /// SliderSeekBar.Maximum by Paging.
        /// </summary>
        int _currentPageNo = 0;
        /// <summary>
        /// Join only: true when page 1 shows file 0 alone, so later pairs are files 1-2, 3-4 and so
        /// on instead of 0-1, 2-3.
        /// </summary>
        bool _pageShift = false;
        /// <summary>
        /// False while code sets the slider, so SliderSeekBar_ValueChanged ignores changes that did
        /// not come from the user.
        /// </summary>
        bool _seekBarOn = true;
        bool _maximized = false;

        SplitJoinEnum _splitJoin = SplitJoinEnum.Default;
        /// <summary>
        /// The setter paints the highlight and icon before the equality check, so setting the
        /// current value, as Initialize does, still paints the menu.
        /// </summary>
        SplitJoinEnum SplitJoin
        {
            get
            {
                return _splitJoin;
            }

            set
            {
                MenuItemSplitJoinDefault.Background = value == SplitJoinEnum.Default ? _colorSelected : _colorDefault;
                MenuItemSplitJoinSplit.Background = value == SplitJoinEnum.Split ? _colorSelected : _colorDefault;
                MenuItemSplitJoinJoin.Background = value == SplitJoinEnum.Join ? _colorSelected : _colorDefault;
                ImageButtonSplitJoin.Source = _dicSplitJoinBmp[value];

                if (_splitJoin == value)
                {
                    return;
                }

                // Converts the current page to a one-file-per-page number under the old mode.
                // Split page 3 gives (3+1)/2 = 2; Join page 2 gives (2-1)*2+1 = 3 without shift
                // and 2 with it; joined page 1 with shift gives 0, raised to 1.
                int pageNo;
                switch (_splitJoin)
                {
                    case SplitJoinEnum.Split:
                        pageNo = (_currentPageNo + 1) / 2;
                        break;

                    case SplitJoinEnum.Join:
                        pageNo = (_currentPageNo - 1) * 2 + (_pageShift ? 0 : 1);
                        pageNo = pageNo < 1 ? 1 : pageNo;
                        break;

                    default:
                        pageNo = _currentPageNo;
                        break;
                }

                // Converts that number to the new mode. Split lands on the first half of the file,
                // so 2 becomes 3. For Join, 4 gives 5/2 + 5%2 = 3 with _pageShift true, so page 3
                // starts with file index 3, while 3 gives page 2 without shift.
                switch (value)
                {
                    case SplitJoinEnum.Split:
                        _currentPageNo = pageNo * 2 - 1;
                        break;

                    case SplitJoinEnum.Join:
                        _currentPageNo = (pageNo + 1) / 2 + (pageNo + 1) % 2;
                        _pageShift = pageNo % 2 == 0;
                        break;

                    default:
                        _currentPageNo = pageNo;
                        break;
                }

                // Stored before SetMaximum and Paging, because both read the mode through
                // SplitJoin.
                _splitJoin = value;
                SetMaximum();
                Paging(PagingEnum.Reload);
            }
        }

        DirectionEnum _rightToLeft = DirectionEnum.RightToLeft;
        /// <summary>
        /// A change redraws, because the split half shown and the join order both depend on the
        /// direction.
        /// </summary>
        DirectionEnum RightToLeft
        {
            get
            {
                return _rightToLeft;
            }

            set
            {
                MenuItemRightToLeft.Background = value == DirectionEnum.RightToLeft ? _colorSelected : _colorDefault;
                MenuItemLeftToRight.Background = value == DirectionEnum.LeftToRight ? _colorSelected : _colorDefault;
                ImageButtonDirection.Source = _dicDirectionBmp[value];

                if (_rightToLeft == value)
                {
                    return;
                }

                _rightToLeft = value;
                Paging(PagingEnum.Reload);
            }
        }

        StretchEnum _stretch = StretchEnum.Both;
        StretchEnum Stretch
        {
            get
            {
                return _stretch;
            }

            set
            {
                MenuItemStretchBoth.Background = value == StretchEnum.Both ? _colorSelected : _colorDefault;
                MenuItemStretchHorizontal.Background = value == StretchEnum.Horizontal ? _colorSelected : _colorDefault;
                MenuItemStretchVertical.Background = value == StretchEnum.Vertical ? _colorSelected : _colorDefault;
                ImageButtonStretch.Source = _dicStretchBmp[value];

                if (_stretch == value)
                {
                    return;
                }

                // Only the axis that is not stretched may scroll: Vertical enables the horizontal
                // bar, Horizontal the vertical bar, and Both neither.
                ScrollViewerMain.HorizontalScrollBarVisibility = value == StretchEnum.Vertical ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
                ScrollViewerMain.VerticalScrollBarVisibility = value == StretchEnum.Horizontal ? ScrollBarVisibility.Auto : ScrollBarVisibility.Disabled;
                _stretch = value;
            }
        }

        public MainWindow()
        {
            InitializeComponent();
            Initialize();
        }

        private void ButtonFileOpen_Click(object sender, RoutedEventArgs e)
        {
            ShowContextMenu((Button)sender, System.Windows.Controls.Primitives.PlacementMode.Bottom);
        }

        private void ButtonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonSplitJoin_Click(object sender, RoutedEventArgs e)
        {
            ShowContextMenu((Button)sender, System.Windows.Controls.Primitives.PlacementMode.Top);
        }

        private void ButtonDirection_Click(object sender, RoutedEventArgs e)
        {
            ShowContextMenu((Button)sender, System.Windows.Controls.Primitives.PlacementMode.Top);
        }

        private void ButtonStretch_Click(object sender, RoutedEventArgs e)
        {
            ShowContextMenu((Button)sender, System.Windows.Controls.Primitives.PlacementMode.Top);
        }

        private void MenuItemOpenFileDialog_Click(object sender, RoutedEventArgs e)
        {
            ShowOpenFileDialog();
        }

        private void MenuItemOpenFileLog_Click(object sender, RoutedEventArgs e)
        {
            // The log entry's tooltip carries the full path set in SetOpenFileContextMenu.
            OpenFile((string)((MenuItem)sender).ToolTip);
        }

        private void MenuItemSplitJoin_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            if (item == MenuItemSplitJoinDefault)
            {
                SplitJoin = SplitJoinEnum.Default;
            }
            else if (item == MenuItemSplitJoinSplit)
            {
                SplitJoin = SplitJoinEnum.Split;
            }
            else
            {
                SplitJoin = SplitJoinEnum.Join;
            }
        }

        private void MenuItemDirection_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            if (item == MenuItemRightToLeft)
            {
                RightToLeft = DirectionEnum.RightToLeft;
            }
            else
            {
                RightToLeft = DirectionEnum.LeftToRight;
            }
        }

        private void MenuItemStretch_Click(object sender, RoutedEventArgs e)
        {
            MenuItem item = (MenuItem)sender;
            if (item == MenuItemStretchBoth)
            {
                Stretch = StretchEnum.Both;
            }
            else if (item == MenuItemStretchHorizontal)
            {
                Stretch = StretchEnum.Horizontal;
            }
            else
            {
                Stretch = StretchEnum.Vertical;
            }
        }

        /// <summary>
        /// A click first reveals a hidden toolbar if it lands within _toolbarHeight of the bottom
        /// of the image row (footer) or of the window top (header); any other click hides both
        /// toolbars and turns the page.
        /// </summary>
        private void ScrollViewerMain_MouseUp(object sender, MouseButtonEventArgs e)
        {
            var p = e.GetPosition(this);

            if (RowFooter.Height != new GridLength(_toolbarHeight))
            {
                if (RowImage.ActualHeight - p.Y < _toolbarHeight)
                {
                    RowFooter.Height = new GridLength(_toolbarHeight);
                    return;
                }
            }

            if (RowHeader.Height != new GridLength(_toolbarHeight))
            {
                if (p.Y < _toolbarHeight)
                {
                    RowHeader.Height = new GridLength(_toolbarHeight);
                    return;
                }
            }

            RowFooter.Height = new GridLength(0);
            RowHeader.Height = new GridLength(0);

            bool leftButton = e.ChangedButton == MouseButton.Left;
            bool leftHalf = p.X < ScrollViewerMain.ActualWidth / 2;
            // The three flags are XORed, so flipping any one reverses the direction.
            // Right-to-left, left button, left half gives true^true^true = true, Next; the same
            // click on the right half gives Previous, and the right button swaps both.
            PagingEnum pagingEnum = (RightToLeft == DirectionEnum.RightToLeft ^ leftButton ^ leftHalf)
                                    ? PagingEnum.Next
                                    : PagingEnum.Previous;
            Paging(pagingEnum);
        }

        private void ScrollViewerMain_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Left:
                case Key.Right:
                    // == binds before ^, so in right-to-left mode Left gives true^true = false,
                    // which is Next, and Right gives Previous; left-to-right reverses this.
                    Paging(RightToLeft == DirectionEnum.RightToLeft ^ e.Key == Key.Left ? PagingEnum.Previous : PagingEnum.Next );
                    break;
            }
        }

        private void SliderSeekBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (_seekBarOn == false)
            {
                return;
            }
            // The slider value is a double, so it is rounded to a page, and only a different page
            // triggers a redraw.
            int val = (int)Math.Round(SliderSeekBar.Value);
            if (_currentPageNo != val)
            {
                _currentPageNo = val;
                Paging(PagingEnum.Reload);
            }
        }

        private void ButtonMaximize_Click(object sender, RoutedEventArgs e)
        {
            // The image is chosen by the state before the toggle, so after maximizing the button
            // shows the normal-state image and after restoring it shows the maximize image.
            ImageButtonMaximize.Source = _dicMaximizeBmp[_maximized];
            if (_maximized)
            {
                this.WindowStyle = System.Windows.WindowStyle.SingleBorderWindow;
                this.WindowState = System.Windows.WindowState.Normal;
            }
            else
            {
                this.WindowStyle = System.Windows.WindowStyle.None;
                this.WindowState = System.Windows.WindowState.Maximized;
            }

            _maximized = !_maximized;
        }

        private void ScrollViewerMain_DragEnter(object sender, DragEventArgs e)
        {
            e.Effects = DragDropEffects.All;
        }

        private void ScrollViewerMain_Drop(object sender, DragEventArgs e)
        {
            if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                string[] files = (string[])e.Data.GetData(DataFormats.FileDrop);
                // Only the first dropped path is opened; the loop breaks after it.
                foreach (string f in files)
                {
                    OpenFile(f);
                    break;
                }
            }
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Saves the last position as a file index, not a page number, so it stays valid
            // whatever split/join mode is next used; joined page 1 with _pageShift gives -1, which
            // is saved as its file, 0.
            if (Log.AddIndexToLog(_filePath, Math.Max(PageNoToFileIndex(_currentPageNo), 0)) == false)
            {
                MessageBox.Show("fail to save log file" + "\r\n" + Log.LogFilePath);
            }
        }

        /// <summary>
        /// The property assignments below equal the field defaults, so the setters mostly just
        /// paint highlights and icons and return before any redraw.
        /// </summary>
        private void Initialize()
        {
            Icon = new BitmapImage(new Uri(@"pack://siteoforigin:,,,/Resources/myViewer.ico"));

            SetOpenFileContextMenu();

            MenuItemSplitJoinDefaultImage.Source = _dicSplitJoinBmp[SplitJoinEnum.Default];
            MenuItemSplitJoinSplitImage.Source = _dicSplitJoinBmp[SplitJoinEnum.Split];
            MenuItemSplitJoinJoinImage.Source = _dicSplitJoinBmp[SplitJoinEnum.Join];
            SplitJoin = SplitJoinEnum.Default;

            MenuItemLeftToRightImage.Source = _dicDirectionBmp[DirectionEnum.LeftToRight];
            MenuItemRightToLeftImage.Source = _dicDirectionBmp[DirectionEnum.RightToLeft];
            RightToLeft = DirectionEnum.RightToLeft;

            MenuItemStretchBothImage.Source = _dicStretchBmp[StretchEnum.Both];
            MenuItemStretchHorizontalImage.Source = _dicStretchBmp[StretchEnum.Horizontal];
            MenuItemStretchVerticalImage.Source = _dicStretchBmp[StretchEnum.Vertical];
            Stretch = StretchEnum.Both;

        }

        /// <summary>
        /// Opens the button's own context menu beside it. For Top the placement rectangle is the
        /// button's top edge, so the menu sits above; for Bottom it is moved down by btn.Height, so
        /// the menu sits below the button.
        /// </summary>
        private void ShowContextMenu(Button btn, System.Windows.Controls.Primitives.PlacementMode placementMode)
        {
            ContextMenu c = btn.ContextMenu;

            c.IsEnabled = true;
            c.PlacementTarget = btn;
            c.Placement = placementMode;
            c.IsOpen = true;
            switch (placementMode)
            {
                case System.Windows.Controls.Primitives.PlacementMode.Top:
                    c.PlacementRectangle = new System.Windows.Rect(0, 0, c.ActualWidth, 0);
                    break;

                case System.Windows.Controls.Primitives.PlacementMode.Bottom:
                    c.PlacementRectangle = new System.Windows.Rect(0, btn.Height, c.ActualWidth, 0);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Closes and logs the current file, loads the new one, sorts it, restores a position and
        /// redraws; any failure is shown in a message box instead of propagating.
        /// </summary>
        private void OpenFile(string filePath)
        {
            try
            {
                if (_rootNode != null)
                {
                    // Releases the old root's stream, saves its position as a file index, and
                    // rebuilds the menu so it lists the updated log.
                    _rootNode.CloseStream();
                    if (Log.AddIndexToLog(_filePath, Math.Max(PageNoToFileIndex(_currentPageNo), 0)) == false)
                    {
                        MessageBox.Show("fail to save log file" + "\r\n" + Log.LogFilePath);
                    }
                    SetOpenFileContextMenu();
                }
                _rootNode = null;
                _childNode = new List<ImageNode>();
                SetMaximum();
                switch (ImageNode.GetFileType(filePath))
                {
                    case ImageNode.FileTypeEnum.Rar:
                    case ImageNode.FileTypeEnum.Zip:
                    case ImageNode.FileTypeEnum.Directory:
                        _rootNode = new ImageNode(filePath);
                        _filePath = filePath;
                        break;
                    // A single image opens its whole parent directory; the file itself is located
                    // below to choose the starting page.
                    case ImageNode.FileTypeEnum.Default:
                        _rootNode = new ImageNode(Directory.GetParent(filePath).FullName);
                        _filePath = Directory.GetParent(filePath).FullName;
                        break;
                    default:
                        break;
                }
                _rootNode.GetImageNodeList(_childNode);

                if (_childNode.Count > 1)
                {
                    // 数字幅を合わせて文字列ソート
                    int maxLength = _childNode.Select(node => node.FilePath.Length).Max();
                    // Every digit run is left-padded with zeros to the longest path length, which
                    // no run can exceed, so numbers compare by value: for the paths "p2" and
                    // "p10", maxLength is 3 and the keys "p002" and "p010" put p2 first.
                    _childNode = _childNode
                                    .OrderBy(dat => Regex.Replace(dat.FilePath, @"\d+",
                                        m => m.Value.PadLeft(maxLength, '0')))
                                    .ToList();
                }

                // _pageShift is reset and FileIndexToPageNo may set it again, so SetMaximum runs
                // after it, because the Join maximum depends on it.
                _pageShift = false;

                // When the opened path is itself one of the images, reading starts on it;
                // otherwise it starts at the index read from the log for _filePath. In Join mode
                // FileIndexToPageNo may set _pageShift.
                var arr = _childNode.Where(dat => dat.FilePath == filePath).ToList();
                _currentPageNo = FileIndexToPageNo((arr.Count > 0) ? _childNode.IndexOf(arr[0]) : Log.GetIndexFromLog(_filePath));
                SetMaximum();

                Paging(PagingEnum.Reload);
            }
            catch (Ionic.Zip.BadPasswordException)
            {
                MessageBox.Show("パスワード保護されているファイルは未対応です。");
            }
            catch (Exception e)
            {
                MessageBox.Show("Open Error!\r\n" + e.Message);
            }
        }
        
        /// <summary>
        /// Sets the slider maximum to the page count of the current mode. With 5 files this is 5,
        /// 10 in Split and 3 in Join; 4 files with _pageShift give 5/2 + 5%2 = 3 joined pages (file
        /// 0, files 1-2, file 3).
        /// </summary>
        private void SetMaximum()
        {
            try
            {
                // Cleared before the null check so the finally block restores it on every path,
                // early return included.
                _seekBarOn = false;
                if (_rootNode == null)
                {
                    return;
                }

                switch (SplitJoin)
                {
                    case SplitJoinEnum.Split:
                        SliderSeekBar.Maximum = _childNode.Count * 2;
                        break;

                    case SplitJoinEnum.Join:
                        SliderSeekBar.Maximum = (_childNode.Count + 1) / 2 + (_pageShift ? (_childNode.Count + 1) % 2 : 0);
                        break;

                    default:
                        SliderSeekBar.Maximum = _childNode.Count;
                        break;
                }

            }
            finally
            {
                _seekBarOn = true;
            }
        }

        private void SetWindowTitle()
        {
            // Gives for example "book.zip[3/10]"; for a directory, Name is its last folder name.
            Title = new FileInfo(_filePath).Name + "["+_currentPageNo.ToString()+"/"+((int)SliderSeekBar.Maximum).ToString()+"]";
            LabelTitle.Content = Title;
        }

        enum PagingEnum
        {
            First,
            Previous,
            Next,
            Last,
            Reload
        }

        enum DirectionEnum
        {
            LeftToRight,
            RightToLeft
        }

        enum SplitJoinEnum
        {
            Default,
            Split,
            Join
        }

        enum StretchEnum
        {
            Both,
            Horizontal,
            Vertical
        }

        /// <summary>
        /// First and Last jump to the ends, Previous and Next stop at the ends without redrawing,
        /// and Reload keeps the page and only redraws.
        /// </summary>
        private void Paging(PagingEnum pagingEnum)
        {
            try
            {
                _seekBarOn = false;
                if (_rootNode == null)
                {
                    return;
                }

                switch (pagingEnum)
                {
                    case PagingEnum.First:
                        _currentPageNo = 1;
                        break;

                    case PagingEnum.Previous:
                        if (_currentPageNo <= 1)
                        {
                            return;
                        }
                        _currentPageNo--;
                        break;

                    case PagingEnum.Next:
                        // The Maximum read here must already match the current mode and file,
                        // which is why callers run SetMaximum first.
                        if (_currentPageNo >= SliderSeekBar.Maximum)
                        {
                            return;
                        }
                        _currentPageNo++;
                        break;

                    case PagingEnum.Last:
                        _currentPageNo = (int)SliderSeekBar.Maximum;
                        break;
                }

                // Dims the picture until SetImageSource finishes and restores full opacity.
                DrawingGroupMain.Opacity = 0.3;
                // Set while _seekBarOn is false, so this programmatic change does not re-enter
                // Paging.
                SliderSeekBar.Value = _currentPageNo;
                SetWindowTitle();
                
                // The thread only queues SetImageSource on the UI dispatcher, and IsBackground
                // keeps it from holding the process open.
                Thread th = new Thread(DrawImageMethod);
                th.IsBackground = true; //バックグラウンド
                th.Start();

            }
            finally
            {
                _seekBarOn = true;
            }
        }

        // Declare delegate
        private delegate void DelegateLoad();

        /// <summary>
        /// Runs on the worker thread; DrawingGroupMain belongs to the UI dispatcher, so the draw is
        /// queued there with BeginInvoke rather than done here.
        /// </summary>
        private void DrawImageMethod()
        {
            // 少し待つ
            Thread.Sleep(1);
            // Delegateを作成して実行する(別スレッド)
            DelegateLoad d = new DelegateLoad(SetImageSource);
            DrawingGroupMain.Dispatcher.BeginInvoke(d);
        }

        /// <summary>
        /// Reads _currentPageNo when it runs, not when it was queued, so each queued call draws the
        /// page current at that moment. Opening the DrawingGroup replaces its old content, so an
        /// index with no image leaves a blank picture.
        /// </summary>
        private void SetImageSource()
        {
            if (_rootNode == null)
            {
                return;
            }

            int fileIndex = PageNoToFileIndex(_currentPageNo);
            using (DrawingContext dc = DrawingGroupMain.Open())
            {
                BitmapSource bmpSrc = null;
                // fileIndex is -1 on joined page 1 with _pageShift and may pass the list end, so
                // both bounds are checked.
                if (0 <= fileIndex && fileIndex < _childNode.Count)
                {
                    bmpSrc = _childNode[fileIndex].GetBitmapImage();
                }
                switch (SplitJoin)
                {
                    case SplitJoinEnum.Default:
                        if (bmpSrc != null)
                        {
                            dc.DrawImage(bmpSrc, new Rect(0, 0, bmpSrc.PixelWidth, bmpSrc.PixelHeight));
                        }
                        break;

                    case SplitJoinEnum.Split:
                        if (bmpSrc != null)
                        {
                            CroppedBitmap cp = new CroppedBitmap();
                            cp.BeginInit();

                            cp.Source = bmpSrc;
                            var sr = new Int32Rect(0, 0, cp.Source.PixelWidth, cp.Source.PixelHeight);
                            sr.Width = sr.Width / 2;
                            // Odd pages are the first half of a file. For an 800-pixel-wide file
                            // the width becomes 400; right-to-left shows X 400-800 on page 1 and
                            // 0-400 on page 2, left-to-right the reverse.
                            if ((_currentPageNo % 2) == 0)
                            {
                                if (RightToLeft == DirectionEnum.LeftToRight)
                                {
                                    sr.X = sr.Width;
                                }
                            }
                            else
                            {
                                if (RightToLeft == DirectionEnum.RightToLeft)
                                {
                                    sr.X = sr.Width;
                                }
                            }
                            cp.SourceRect = sr;

                            cp.EndInit();

                            bmpSrc = cp;
                            dc.DrawImage(cp, new Rect(0, 0, cp.PixelWidth, cp.PixelHeight));
                        }
                        break;

                    // The pair is the file at fileIndex and the next one; if either is missing,
                    // the other fills the page alone, as on joined page 1 with _pageShift or a
                    // last page with one file left.
                    case SplitJoinEnum.Join:
                        BitmapSource bmpSrc2 = null;
                        if (fileIndex + 1 < _childNode.Count)
                        {
                            bmpSrc2 = _childNode[fileIndex + 1].GetBitmapImage();
                        }
                        
                        if (bmpSrc == null)
                        {
                            if (bmpSrc2 != null)
                            {
                                dc.DrawImage(bmpSrc2, new Rect(0, 0, bmpSrc2.PixelWidth, bmpSrc2.PixelHeight));
                            }
                        }
                        else if (bmpSrc2 == null)
                        {
                            dc.DrawImage(bmpSrc, new Rect(0, 0, bmpSrc.PixelWidth, bmpSrc.PixelHeight));
                        }
                        else
                        {
                            switch (RightToLeft)
                            {
                                // Right-to-left draws the later file on the left and the earlier
                                // one to its right, offset by the later file's width.
                                case DirectionEnum.RightToLeft:
                                    dc.DrawImage(bmpSrc2, new Rect(0, 0, bmpSrc2.PixelWidth, bmpSrc2.PixelHeight));
                                    dc.DrawImage(bmpSrc, new Rect(bmpSrc2.PixelWidth, 0, bmpSrc.PixelWidth, bmpSrc.PixelHeight));
                                    break;
                                case DirectionEnum.LeftToRight:
                                    dc.DrawImage(bmpSrc, new Rect(0, 0, bmpSrc.PixelWidth, bmpSrc.PixelHeight));
                                    dc.DrawImage(bmpSrc2, new Rect(bmpSrc.PixelWidth, 0, bmpSrc2.PixelWidth, bmpSrc2.PixelHeight));
                                    break;
                                default:
                                    break;
                            }
                        }
                        break;
                }
            }

            DrawingGroupMain.Opacity = 1;
        }

        /// <summary>
        /// Page 4 maps to index 3 in Default, 3/2 = 1 in Split, and 3*2 = 6 in Join without shift
        /// or 5 with it.
        /// </summary>
        private int PageNoToFileIndex(int pageNo)
        {
            int idx = pageNo - 1;
            switch (SplitJoin)
            {
                case SplitJoinEnum.Split:
                    idx /= 2;
                    break;

                case SplitJoinEnum.Join:
                    idx = idx * 2 - (_pageShift ? 1 : 0);
                    break;

                default:
                    break;
            }
            return idx;
        }

        /// <summary>
        /// Inverse of PageNoToFileIndex; in Join it also sets _pageShift so the file starts a pair.
        /// Index 3 gives page 4/2+1 = 3 with shift true, index 2 gives page 2 without, and in Split
        /// index 1 gives page 3, the file's first half.
        /// </summary>
        private int FileIndexToPageNo(int fileIndex)
        {
            int pageNo = fileIndex + 1;

            switch (SplitJoin)
            {
                case SplitJoinEnum.Split:
                    pageNo = pageNo * 2 - 1;
                    break;

                case SplitJoinEnum.Join:
                    _pageShift = pageNo % 2 == 0;
                    pageNo = pageNo / 2 + 1;
                    break;

                default:
                    break;
            }
            return pageNo;
        }

        /// <summary>
        /// Rebuilds the open menu: a fixed "Open File" entry, a separator, then one entry per
        /// logged path, named by file name with the full path in the tooltip. If the log cannot be
        /// loaded, only the first two entries remain after the message.
        /// </summary>
        private void SetOpenFileContextMenu()
        {
            ContextMenu c = ButtonFileOpen.ContextMenu;
            c.Items.Clear();

            // メニュー直下に作る項目です
            MenuItem mi = new MenuItem();
            mi.Click += new RoutedEventHandler(MenuItemOpenFileDialog_Click);
            mi.Header = "Open File";
            c.Items.Add(mi);

            c.Items.Add(new Separator());

            List<LogStruct> logList = Log.LoadLogXml();
            if (logList == null)
            {
                MessageBox.Show("fail to load log file" + "\r\n" + Log.LogFilePath);
            }
            else
            {
                foreach (LogStruct log in logList)
                {
                    if (string.IsNullOrEmpty(log.FilePath) == false)
                    {
                        MenuItem menu = new MenuItem();
                        menu.Header = new FileInfo(log.FilePath).Name;
                        menu.ToolTip = log.FilePath;
                        menu.Click += new RoutedEventHandler(MenuItemOpenFileLog_Click);
                        c.Items.Add(menu);
                    }
                }
            }
        }

        /// <summary>
        /// The dialog's return value is not read; a cancelled dialog leaves FileName empty, which
        /// ends the method.
        /// </summary>
        private void ShowOpenFileDialog()
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.ShowDialog(this);
            if (string.IsNullOrEmpty(openFileDialog.FileName))
            {
                return;
            }

            OpenFile(openFileDialog.FileName);
        }
    }
}
