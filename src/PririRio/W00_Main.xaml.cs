/*
 * Shows a set of image files, chosen through a W10_GetFiles dialog, as a scrolling grid of
 * thumbnails and, once a thumbnail is clicked, as a horizontal strip of screen-fit images. The
 * open handler fills _lstData and builds the PCanvasSmall tiles column by column. The PCanvasLarge
 * strip is built only on the first thumbnail click, and ClearPhotoCanvas discards it along with
 * the tiles. One slider and the Previous/Next buttons drive whichever view _view names, and each
 * move calls SetSmallImage or SetLargeImage so that only images near the visible range hold
 * decoded bitmaps. InitializeWindow must run first, since it sets the screen size in CC and the
 * row and column counts that the layout code divides or compares by.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using PririRio.Properties;

namespace PririRio
{
   public partial class W00_Main : Window
   {
      #region 変数等

      //==> 定数
      private enum View { Large, Small }
      /// <summary>
      /// Margins in pixels: the plain values frame the thumbnail canvas, and the _L values frame
      /// the large strip and bound the width of its images.
      /// </summary>
      private const int MARGIN_BOTTOM   = 10;
      private const int MARGIN_LEFT     = 50;
      private const int MARGIN_LEFT_L   = 8;
      private const int MARGIN_RIGHT    = 50;
      private const int MARGIN_RIGHT_L  = 8;
      private const int MARGIN_TOP      = 10;
      /// <summary>
      /// A slot is the 188-pixel landscape tile width plus 8, and a row is the 130-pixel tile
      /// height plus 8, so neighbouring tiles are 8 pixels apart.
      /// </summary>
      private const int SPC_H_SML       = 196; // 小画像の横の間隔(ピクセル数0)
      private const int SPC_V_SML       = 138; // 小画像の縦の間隔(ピクセル数0)
      private const string AP_NAME      = "MyViewer";
      /// <summary>
      /// Title shown when no files are loaded: AP_NAME followed by the executing assembly's
      /// version.
      /// </summary>
      private readonly string TITLE_DEF = AP_NAME + "  Ver." + Assembly.GetExecutingAssembly().GetName().Version.ToString();

      //==> プライベート変数
      private Color _colorCanvas;       // 背景色
      /// <summary>
      /// Colour swatches in CC.COLOR_ARRAY order; ColorCanvasMouseDown walks them to move the red
      /// highlight.
      /// </summary>
      private ColorCanvas[] _ccvs;      // 背景色
      /// <summary>
      /// Number of thumbnail columns that fit the screen width, set by InitializeWindow; it bounds
      /// the slider range and how far past _posSml the tiles stay loaded.
      /// </summary>
      private int _countCol;            // 小画像の列数
      private List<string> _lstData = new List<string>(); // 画像ファイルパスのリスト
      private PCanvasLarge[] _pcLrg;    // フォトキャンバス(大)
      private PCanvasSmall[] _pcSml;    // フォトキャンバス(小)
      /// <summary>
      /// Selects which scroll view, slider range and position field the Previous, Next and slider
      /// handlers act on.
      /// </summary>
      private View _view = View.Small;  // 現在のビュー
      /// <summary>
      /// Index of the leftmost large image; it also indexes _pcLrg, so it must stay below that
      /// array's length.
      /// </summary>
      private int _posLrg;              // 大画像の位置
      /// <summary>
      /// Index of the leftmost visible thumbnail column, compared with each tile's Position.
      /// </summary>
      private int _posSml;              // 小画像の位置
      /// <summary>
      /// Highest column index any tile got in CreatePCanvasSmall; it only grows through Math.Max,
      /// so it has to be reset to 0 before each build.
      /// </summary>
      private int _posMaxSml;           // 小画像の最大位置
      /// <summary>
      /// Thumbnails per column, set by InitializeWindow; slot w maps to column w / _prow and row w
      /// % _prow, so it must be positive before tiles are built.
      /// </summary>
      private int _prow;                // 小画像の表示行数
      private int _sliderLargeMaxValue; // スライダの最大値(大)
      private int _sliderSmallMaxValue; // スライダの最大値(小)
      /// <summary>
      /// Thumbnail slider value saved when switching to the large view, so a click on a large image
      /// restores the grid position.
      /// </summary>
      private int _sliderSmallValue;    // スライダの現在値(小)

      //==> 大画像 or 小画像
      private bool _createLrg;          // CreatePCanvasLarge実行済みのフラグ

      #endregion

      public W00_Main ()
      {
         InitializeComponent();
      }

      #region メソッド群（イベントハンドラ）

      // 「全消去」ボタン：左クリック
      private void btnClearImage_Click (object sender, RoutedEventArgs e)
      {
         ClearPhotoCanvas();
         pageTitle.Text = TITLE_DEF;
      }

      // 「閉じる」ボタン：左クリック
      private void btnExit_Click (object sender, RoutedEventArgs e)
      {
         App.Current.Shutdown();
      }

      // 「最小化」ボタン：左クリック
      private void btnMinimize_Click (object sender, RoutedEventArgs e)
      {
         this.WindowState = WindowState.Minimized;
      }

      // 「Ｎｅｘｔ」ボタン：左クリック
      private void btnNext_Click (object sender, RoutedEventArgs e)
      {
         if (this._view == View.Small)
         {
            // Allows a step while _posSml is below _sliderSmallMaxValue (_posMaxSml - _countCol +
            // 2); e.g. with _posMaxSml 9 and _countCol 7 the test passes up to 3, so the last step
            // lands on 4.
            if (this._posSml <= this._posMaxSml - this._countCol + 1)
            {
               this._posSml++;
               // Each column is SPC_H_SML pixels wide, so column 4 scrolls to offset 784.
               this.svwSmall.ScrollToHorizontalOffset(SPC_H_SML * this._posSml);
               this.SetSmallImage();
               this.slider1.Value = this._posSml;
            }
         }
         else
         {
            // In the large view the slider's Maximum holds _sliderLargeMaxValue, so Next stops at
            // the last position GetSliderLargeMaxValue allows.
            if (this._posLrg < (int) this.slider1.Maximum)
            {
               this._posLrg++;
               //計測値 8
               this.svwLarge.ScrollToHorizontalOffset(this._pcLrg[this._posLrg].Position - MARGIN_LEFT_L);
               this.SetLargeImage();
               this.slider1.Value = this._posLrg;
            }
         }
      }

      // 「開く」ボタン：左クリック
      private void btnOpenFile_Click (object sender, RoutedEventArgs e)
      {
         var p = new W10_GetFiles();
         // The grid takes the hide brush while the dialog is open and gets the main brush back
         // afterwards, whatever the result.
         this.grdMain.Background = CC.BRS_BG_HIDE;

         var result = p.ShowDialog();
         // ShowDialog returns a nullable bool, so a false or null result leaves the current images
         // in place.
         if (result == true)
         {
            this._lstData.Clear();
            this._lstData = p.LstFiles;
            this.pageTitle.Text = "画像ファイル読み出し中...";
            this.Cursor = System.Windows.Input.Cursors.Wait;

            // 画像のクリア
            this.ClearPhotoCanvas();
            DoEvents.Go();

            // 画像の作成
            this._posMaxSml = 0;
            // Creates one tile per file and sets the slider's Maximum; _posMaxSml must already be
            // 0 because the build only raises it.
            this.CreatePCanvasSmall();
            this._posSml = 0;
            this.slider1.Value = 0;
            // Decodes bitmaps only for the first columns; the other tiles keep their grey
            // background until scrolled near.
            this.SetSmallImage();
            this.cvsAppBar.Visibility = System.Windows.Visibility.Collapsed;
            this.ShowTblPosition();

            // カーソルの設定
            this.pageTitle.Text = AP_NAME;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
         }

         p = null;
         this.grdMain.Background = CC.BRS_BG_MAIN;
      }

      // 「Ｐｒｅｖｉｏｕｓ」ボタン：左クリック
      private void btnPrevious_Click (object sender, RoutedEventArgs e)
      {
         if (this._view == View.Small)
         {
            if (0 < this._posSml)
            {
               this._posSml--;
               this.svwSmall.ScrollToHorizontalOffset(SPC_H_SML * this._posSml);
               this.SetSmallImage();
               this.slider1.Value = this._posSml;
            }
         }
         else
         {
            if (0 < this._posLrg)
            {
               this._posLrg--;
               //計測値 8
               this.svwLarge.ScrollToHorizontalOffset(this._pcLrg[this._posLrg].Position - MARGIN_LEFT_L);
               this.SetLargeImage();
               this.slider1.Value = this._posLrg;
            }
         }
      }

      // カラーキャンバス：左クリック
      private void ColorCanvas_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
      {
         this.ColorCanvasMouseDown((ColorCanvas) sender);
      }

      // アプリケーションバー：右クリック
      private void cvsAppBar_MouseRightButtonDown (object sender, MouseButtonEventArgs e)
      {
         this.cvsAppBar.Visibility = System.Windows.Visibility.Collapsed;
      }

      // PCanvasLarge：左クリック
      private void PcvsLarge_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
      {
         // Maximum is restored before the saved value because the slider coerces Value into its
         // current range, and the large range can be smaller.
         this.ChangeViewer(true);
         this.slider1.Maximum = this._sliderSmallMaxValue;
         this.slider1.Value = this._sliderSmallValue;
         this.ShowTblPosition();
         this.tblFName.Text = String.Empty;
      }

      // PCanvasSmall：左クリック
      private void PcvsSmall_MouseLeftButtonDown (object sender, MouseButtonEventArgs e)
      {
         this.ChangeViewer(false);
         // The strip is built once per loaded set; ClearPhotoCanvas resets the flag so the next
         // set gets a new strip.
         if (!this._createLrg)
         {
            this.CreatePCanvasLarge();
         }
         // Tiles and large images are created from the same list index, so a tile's Id is also its
         // index into _pcLrg.
         this._posLrg = ((PCanvasSmall) sender).Id;
         this.svwLarge.ScrollToHorizontalOffset(this._pcLrg[this._posLrg].Position - MARGIN_LEFT_L); //計測値 8
         // SetLargeImage may lower _posLrg to _sliderLargeMaxValue, so a click on one of the last
         // tiles opens at the strip's last scroll position.
         this.SetLargeImage();
         // The thumbnail position is read before Maximum changes, since a smaller Maximum would
         // coerce the value first.
         this._sliderSmallValue = (int) this.slider1.Value;
         this.slider1.Maximum = this._sliderLargeMaxValue;
         this.slider1.Value = this._posLrg;
         this.cvsAppBar.Visibility = System.Windows.Visibility.Collapsed;
         this.ShowTblPosition();
      }

      // スライダ：マウスの左ボタンを離した
      private void slider1_PreviewMouseLeftButtonUp (object sender, MouseButtonEventArgs e)
      {
         // Drag positions are fractional; flooring gives the whole column or image index that the
         // scroll offset and loaded range are computed from.
         slider1.Value = Math.Floor(slider1.Value);
         if (this._view == View.Small)
         {
            this._posSml = (int) this.slider1.Value;
            this.svwSmall.ScrollToHorizontalOffset(SPC_H_SML * this._posSml);
            this.SetSmallImage();
         }
         else
         {
            this._posLrg = (int) this.slider1.Value;
            //計測値 8
            this.svwLarge.ScrollToHorizontalOffset(this._pcLrg[this._posLrg].Position - MARGIN_LEFT_L);
            this.SetLargeImage();
         }
      }

      // スライダ：値が変更された
      private void slider1_ValueChanged (object sender, RoutedPropertyChangedEventArgs<double> e)
      {
         this.ShowTblPosition();
      }

      // スクロールビュー(小)：右クリック
      private void svwSmall_MouseRightButtonDown (object sender, MouseButtonEventArgs e)
      {
         // Toggles only between Collapsed and Visible; any other visibility is left unchanged.
         if (this.cvsAppBar.Visibility == System.Windows.Visibility.Collapsed)
         {
            this.cvsAppBar.Visibility = System.Windows.Visibility.Visible;
         }
         else if (this.cvsAppBar.Visibility == System.Windows.Visibility.Visible)
         {
            this.cvsAppBar.Visibility = System.Windows.Visibility.Collapsed;
         }
      }

      // ウィンドウ：クローズ時
      private void Window_Closing (object sender, CancelEventArgs e)
      {
         this.ClearPhotoCanvas();
      }

      // ウィンドウ：ロード時
      private void Window_Loaded (object sender, RoutedEventArgs e)
      {
         this.InitializeWindow();
      }

      #endregion

      #region メソッド群（ユーザメソッド）

      // OSのバージョン(Windows 7 または Windows 8)のチェック : True :OK False:NG(その他)
      private bool IsWin78 ()
      {
         // Accepts any version reported as 6.1 or higher; e.g. 5.1 and 6.0 give false, while 6.1,
         // 6.2 and any major version above 6 give true.
         bool ret = true;
         OperatingSystem os = Environment.OSVersion;
         int major = os.Version.Major;
         int minor = os.Version.Minor;

         if (major < 6) // Win2000以下
         {
            ret = false;
         }
         else if (major == 6 && minor == 0) // WinVista
         {
            ret = false;
         }

         return ret;
      }

      // スライダの最大値(大)を求める
      private int GetSliderLargeMaxValue ()
      {
         // Returns 0 when the whole strip fits the screen; otherwise it returns the first index of
         // the longest run of trailing images that fits, which is the highest useful _posLrg.
         int count = this._lstData.Count;
         int max = count - 1;
         bool flagScroll = false;
         double w = 0;
         // The first pass only decides whether the images plus 8 pixels on each side are wider
         // than the screen, and it stops at the first overflow.
         for (int i = 0; i < count; i++)
         {
            w += this._pcLrg[i].Width;
            if (CC.SCR_HOR < w + MARGIN_RIGHT_L + MARGIN_LEFT_L) //計測値 8 8
            {
               flagScroll = true;
               break;
            }
         }

         if (flagScroll)
         {
            // The second pass walks back from the last image, adding each width plus a gap; on a
            // 1000-pixel screen with widths 600, 600, 300, 300 the sums are 308, 616, then 1224,
            // which overflows at i = 3, so max = 4 - 3 + 1 = 2.
            w = this._pcLrg[count - 1].Width + MARGIN_RIGHT_L;
            for (int i = 2; i <= count; i++)
            {
               w += this._pcLrg[count - i].Width + MARGIN_RIGHT_L;
               if (CC.SCR_HOR < w + MARGIN_RIGHT_L + MARGIN_LEFT_L)
               {
                  max = count - i + 1;
                  break;
               }
            }
         }
         else
         {
            // Every image fits, so 0 is the only position; this is also the result with no files,
            // since the first loop then never runs.
            max = 0;
         }

         return max;
      }

      // ビューを切り換える
      private void ChangeViewer (bool toSmall)
      {
         if (toSmall)
         {
            this._view = View.Small;
            this.svwSmall.Visibility = System.Windows.Visibility.Visible;
            this.svwLarge.Visibility = System.Windows.Visibility.Collapsed;
         }
         else
         {
            this._view = View.Large;
            this.svwSmall.Visibility = System.Windows.Visibility.Collapsed;
            this.svwLarge.Visibility = System.Windows.Visibility.Visible;
         }
      }

      // 写真キャンバス(大/小)をクリアする
      private void ClearPhotoCanvas ()
      {
         // Large canvases hold no open stream, so they are only detached, while each thumbnail
         // tile also gets Close to release the stream it opened in its constructor.
         if (this._pcLrg != null && 0 < this._pcLrg.Length)
         {
            for (int i = 0; i < this._pcLrg.Length; i++)
            {
               this.cvsLarge.Children.Remove(this._pcLrg[i]);
            }

            // A null array is what SetLargeImage, SetSmallImage and ShowTblPosition test for an
            // empty view.
            this._pcLrg = null;
            this.svwLarge.ScrollToLeftEnd();
         }

         if (this._pcSml != null && 0 < this._pcSml.Length)
         {
            for (int i = 0; i < this._pcSml.Length; i++)
            {
               this.cvsSmall.Children.Remove(this._pcSml[i]);
               this._pcSml[i].Close();
            }
            this._pcSml = null;
            this.svwSmall.ScrollToLeftEnd();
         }

         // With the flag false, the next thumbnail click builds a new strip for the new file list.
         this._createLrg = false;
         // Resetting the value may fire slider1_ValueChanged, which writes position text; the next
         // line blanks that text again.
         this.slider1.Value = 0;
         this.tblPosition.Text = String.Empty;
      }

      // カラーキャンバスをクリックした時の処理
      private void ColorCanvasMouseDown (ColorCanvas ccvs)
      {
         // 背景色の変更
         CC.BRS_BG_MAIN = new SolidColorBrush(ccvs.SubColor);
         this.grdMain.Background = CC.BRS_BG_MAIN;
         // Stored as the string from CC.GetColorString and saved at once; on the next start
         // InitializeWindow turns it back with CC.GetColor.
         Settings.Default.ColorBg = CC.GetColorString(ccvs.SubColor);
         Settings.Default.Save();

         // カラーキャンバスの枠
         ccvs.Background = new SolidColorBrush(Colors.Red);
         // Every swatch except the clicked one is set to white, so only the clicked one stays red.
         for (int i = 0; i < this._ccvs.Length; i++)
         {
            try
            {
               if (this._ccvs[i] != ccvs)
               {
                  this._ccvs[i].Background = new SolidColorBrush(Colors.White);
               }
            }
            catch
            {
            }
         }
      }

      // フォトキャンバス(大)を作る
      private void CreatePCanvasLarge ()
      {
         // w is the running left edge, starting at the left margin; each image's Position records
         // it for scrolling and for the visible-range test in SetLargeImage.
         int w = MARGIN_LEFT_L;
         this._pcLrg = new PCanvasLarge[this._lstData.Count];
         for (int i = 0; i < this._lstData.Count; i++)
         {
            this._pcLrg[i] = new PCanvasLarge(i, this._lstData[i]);
            this._pcLrg[i].SetValue(Canvas.LeftProperty, (double) w);
            this._pcLrg[i].SetValue(Canvas.TopProperty, (double) MARGIN_TOP);
            this._pcLrg[i].Position = w;
            this._pcLrg[i].MouseLeftButtonDown += new MouseButtonEventHandler(this.PcvsLarge_MouseLeftButtonDown);
            this.cvsLarge.Children.Add(this._pcLrg[i]);
            // The next edge is this width plus an 8-pixel gap; e.g. widths 1904 and 500 give left
            // edges 8 and 1920.
            w += (int) this._pcLrg[i].Width + MARGIN_RIGHT_L;
         }

         double width = MARGIN_LEFT_L + w + MARGIN_RIGHT_L;
         // The canvas is never narrower than its scroll view, so a short strip still fills the
         // view.
         this.cvsLarge.Width = this.svwLarge.Width < width ? width : this.svwLarge.Width;

         // スライダの最大値
         this._sliderLargeMaxValue = this.GetSliderLargeMaxValue();

         // このメソッドを作った印
         this._createLrg = true;
      }

      // フォトキャンバス(小)を作る
      private void CreatePCanvasSmall ()
      {
         // w counts slots, filling each column top to bottom before moving right; a landscape tile
         // takes a whole slot, and two portrait tiles share one, with flagE true while a slot
         // holds a single portrait.
         int w = 0;
         bool flagE = false;
         this._pcSml = new PCanvasSmall[this._lstData.Count];
         for (int i = 0; i < this._lstData.Count; i++)
         {
            this._pcSml[i] = new PCanvasSmall(i, this._lstData[i]);
            // The second portrait joins the half-filled slot 98 pixels to the right, which is its
            // 90-pixel neighbour plus the 8-pixel gap.
            if (flagE && this._pcSml[i].Port)
            {
               this._pcSml[i].SetValue(Canvas.LeftProperty, (double) ((w / this._prow * SPC_H_SML) + 98 + MARGIN_LEFT));
               this._pcSml[i].SetValue(Canvas.TopProperty, (double) ((w % this._prow * SPC_V_SML) + MARGIN_TOP));
            }
            else
            {
               // A tile that cannot join the half-filled slot first moves past it, leaving that
               // slot's right half empty.
               if (flagE)
               {
                  w += 1;
               }
               this._pcSml[i].SetValue(Canvas.LeftProperty, (double) ((w / this._prow * SPC_H_SML) + MARGIN_LEFT));
               this._pcSml[i].SetValue(Canvas.TopProperty, (double) ((w % this._prow * SPC_V_SML) + MARGIN_TOP));
            }
            // Position is the column index, which SetSmallImage compares with _posSml.
            this._pcSml[i].Position = w / this._prow;
            this._pcSml[i].MouseLeftButtonDown += new MouseButtonEventHandler(this.PcvsSmall_MouseLeftButtonDown);
            this._posMaxSml = Math.Max(this._posMaxSml, w / this._prow);
            this.cvsSmall.Children.Add(this._pcSml[i]);
            // Trace: portrait, portrait, landscape take slots 0, 0 (shifted right) and 1, while
            // portrait, landscape take slots 0 and 1 with slot 0 half empty; a final portrait
            // closes its slot, so w ends as the number of slots used.
            if (this._pcSml[i].Port)
            {
               if (i == this._lstData.Count - 1)
               {
                  w += 1;
               }
               else
               {
                  if (flagE)
                  {
                     w += 1;
                  }
                  flagE = !flagE;
               }
            }
            else
            {
               // A tile whose size could not be read keeps Port false and is laid out like a
               // landscape tile.
               w += 1;
               flagE = false;
            }
         }

         // Canvasの横幅
         double width = MARGIN_LEFT + (((w - 1) / this._prow + 1) * SPC_H_SML) + MARGIN_RIGHT;
         // The width covers the columns used; e.g. w 12 with _prow 5 gives (11 / 5 + 1) = 3
         // columns, so 50 + 588 + 50 = 688 pixels.
         this.cvsSmall.Width = this.svwSmall.Width < width ? width : this.svwSmall.Width;

         // スライダの最大値
         this._sliderSmallMaxValue = this._posMaxSml - this._countCol + 2;
         // Derived as _posMaxSml - _countCol + 2, e.g. 9 and 7 give 4; with fewer columns than the
         // screen holds it can be zero or negative, which ShowTblPosition shows as a total of 1.
         this.slider1.Maximum = this._sliderSmallMaxValue;
      }

      // ウィンドウの設定
      private void InitializeWindow ()
      {
         // Runs on Loaded, and sets everything the layout code later reads from CC.SCR_HOR,
         // CC.SCR_VER, _countCol and _prow.
         this._colorCanvas = CC.GetColor(Settings.Default.ColorBg);
         CC.BRS_BG_MAIN = new SolidColorBrush(this._colorCanvas);
         this.grdMain.Background = CC.BRS_BG_MAIN;
         this.tblPosition.Text = String.Empty;
         this.tblFName.Text = String.Empty;

         // On a rejected version the navigation controls are hidden, and the method returns before
         // the screen size, row and column counts and swatches are set.
         if (!this.IsWin78())
         {
            this.cvsAppBar.Visibility = System.Windows.Visibility.Collapsed;
            this.btnNext.Visibility = System.Windows.Visibility.Collapsed;
            this.btnPrevious.Visibility = System.Windows.Visibility.Collapsed;
            this.btnMinimize.Visibility = System.Windows.Visibility.Collapsed;
            this.slider1.Visibility = System.Windows.Visibility.Collapsed;
            this.pageTitle.Text = "使用するＯＳが不適切です。";
            CC.ShowMsg("Windows 7 または 8 を使用してください。", CC.EXC);
            return;
         }

         this.pageTitle.Text = TITLE_DEF;
         // PCanvasLarge reads CC.SCR_HOR and CC.SCR_VER for its maximum size, so these must be set
         // before any large canvas is created.
         System.Drawing.Rectangle rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
         CC.SCR_HOR = rect.Width;
         CC.SCR_VER = rect.Height;

         this.svwSmall.Width = CC.SCR_HOR;
         this.svwSmall.Height = CC.SCR_VER - 80;
         this.stcPnl1.Width = CC.SCR_HOR;
         // The slider fills the width left between the Previous and Next buttons.
         this.slider1.Width = CC.SCR_HOR - this.btnPrevious.Width - this.btnNext.Width;
         this.cvsSmall.Height = this.svwSmall.ActualHeight;

         this.svwLarge.Width = CC.SCR_HOR;
         this.svwLarge.Height = CC.SCR_VER - 80;
         // The counts computed next work out, for a 1920 by 1080 screen, to (1920 - 100 + 8) / 196
         // + 1 = 10 columns and (1080 - 132) / 138 = 6 rows.
         this.cvsLarge.Height = this.svwLarge.ActualHeight;

         // 画像の利用可能な列数
         this._countCol = (CC.SCR_HOR - MARGIN_LEFT - MARGIN_RIGHT + 8) / SPC_H_SML + 1;

         // 画像の表示可能な行数
         this._prow = (CC.SCR_VER - (80 + 32 + MARGIN_BOTTOM + MARGIN_TOP)) / SPC_V_SML;

         // 背景色用のカラーキャンバスを貼る
         this.PutColorCanvas();
      }

      // カラーキャンバスを貼る
      private void PutColorCanvas ()
      {
         // Swatches sit in one row at left 20 + (width + 10) * i and top 13, so with a 30-pixel
         // swatch the third is at 100; the one matching the loaded colour starts red.
         this._ccvs = new ColorCanvas[CC.COLOR_ARRAY.Length];
         for (int i = 0; i < CC.COLOR_ARRAY.Length; i++)
         {
            this._ccvs[i] = new ColorCanvas(CC.COLOR_ARRAY[i]);
            if (CC.COLOR_ARRAY[i] == this._colorCanvas)
            {
               this._ccvs[i].Background = new SolidColorBrush(Colors.Red);
            }
            this._ccvs[i].SetValue(Canvas.LeftProperty, 20 + ((this._ccvs[i].Width + 10) * i));
            this._ccvs[i].SetValue(Canvas.TopProperty, (double) 13);
            this._ccvs[i].MouseLeftButtonDown += new MouseButtonEventHandler(this.ColorCanvas_MouseLeftButtonDown);
            this.cvsColor.Children.Add(this._ccvs[i]);
         }
      }

      // フォトキャンバス(大)の画像のセット
      private void SetLargeImage ()
      {
         // With no strip built, the position resets to 0 so the next build starts at the first
         // image.
         if (this._pcLrg == null || this._pcLrg.Length == 0)
         {
            this._posLrg = 0;
            return;
         }

         // Clamps to the last position GetSliderLargeMaxValue allows.
         if (this._sliderLargeMaxValue < this._posLrg)
         {
            this._posLrg = this._sliderLargeMaxValue;
         }

         // The image before _posLrg stays loaded, so stepping back one finds it already Filled and
         // needs no AddImage.
         int first = 0;
         if (0 < this._posLrg)
         {
            first = this._posLrg - 1;
         }

         for (int i = 0; i < this._pcLrg.Length; i++)
         {
            // Id equals the array index, so this empties every image left of first.
            if (this._pcLrg[i].Id < first)
            {
               if (this._pcLrg[i].Filled)
               {
                  this._pcLrg[i].RemoveImage();
               }
            }
            else if (this._pcLrg[i].Position - this._pcLrg[first].Position - this._pcLrg[first].Width < CC.SCR_HOR)
            {
               // An image is loaded when its left edge is less than a screen width past the right
               // edge of image first; e.g. first at 8 and 1904 wide on a 1920 screen keeps edges
               // below 3832.
               if (!this._pcLrg[i].Filled)
               {
                  this._pcLrg[i].AddImage();
               }
            }
            else
            {
               if (this._pcLrg[i].Filled)
               {
                  this._pcLrg[i].RemoveImage();
               }
            }
         }
      }

      // フォトキャンバス(小)の画像のセット
      private void SetSmallImage ()
      {
         if (this._pcSml == null || this._pcSml.Length == 0)
         {
            this._posSml = 0;
            return;
         }

         int first = 0;
         if (0 < this._posSml)
         {
            first = this._posSml - 1;
         }


         for (int i = 0; i < this._pcSml.Length; i++)
         {
            // A tile stays loaded when its column is between one before _posSml and _countCol past
            // it; e.g. _posSml 3 and _countCol 10 keep columns 2 to 13.
            if (this._pcSml[i].Position < first || this._posSml + this._countCol < this._pcSml[i].Position)
            {
               if (this._pcSml[i].Filled)
               {
                  this._pcSml[i].RemoveImage();
               }
            }
            else
            {
               if (!this._pcSml[i].Filled)
               {
                  this._pcSml[i].AddImage();
               }
            }
         }
         //ガベージコレクションを実行
         GC.Collect();
      }

      // ファイル位置の情報
      private void ShowTblPosition ()
      {
         if (this._view == View.Small)
         {
            // A negative thumbnail maximum, which occurs when every column fits, is shown as 0, so
            // the total reads 1.
            int max = this._sliderSmallMaxValue < 0 ? 0 : this._sliderSmallMaxValue;
            this.tblPosition.Text = (Math.Floor(this.slider1.Value) + 1).ToString() + " / " + (max + 1).ToString();
         }
         else
         {
            // In the large view the slider value is the image index, which also selects the file
            // name shown.
            int index = (int) Math.Floor(this.slider1.Value);
            this.tblPosition.Text = (index + 1).ToString() + " / " + (this._sliderLargeMaxValue + 1).ToString();
            if (this._pcLrg != null)
            {
               tblFName.Text = this._pcLrg[index].FName;
            }
         }
      }

      #endregion

      #region private Class

      // フォトキャンバス（大）
      private class PCanvasLarge : Canvas
      {
         #region 変数等

         private bool _filled;
         private Image _image;
         private int _id;
         private int _position;
         private string _fname = String.Empty;
         private string _path = String.Empty;
         /// <summary>
         /// The largest size an image gets is the screen width less both 8-pixel margins and the
         /// screen height less the same 132 pixels used for _prow; both are read at construction.
         /// </summary>
         private readonly double MAX_WIDTH = CC.SCR_HOR - MARGIN_LEFT_L - MARGIN_RIGHT_L;
         private readonly double MAX_HEIGHT = CC.SCR_VER -  (80 + 32 + MARGIN_TOP + MARGIN_BOTTOM);
         #endregion

         /// <summary>
         /// InitializeClass sizes the canvas from the file's pixel size, so the strip can be laid
         /// out before any bitmap is decoded.
         /// </summary>
         public PCanvasLarge (int id, string filepath)
         {
            this._id = id;
            this._path = filepath;
            this._fname = Path.GetFileName(filepath);
            this.InitializeClass();
         }

         public bool Filled
         {
            get { return this._filled; }
         }

         public int Id
         {
            get { return this._id; }
         }

         public int Position
         {
            get { return this._position; }
            set { this._position = value; }
         }

         public string FName
         {
            get { return this._fname; }
         }

         // 画像の追加
         public void AddImage ()
         {
            // A missing file leaves Filled false, so SetLargeImage tries again whenever the image
            // is in range.
            if (!File.Exists(this._path)) return;

            BitmapImage image = new BitmapImage();
            try
            {
               using (var strm = new FileStream(this._path, FileMode.Open, FileAccess.Read))
               {
                  image.BeginInit();
                  // OnLoad decodes the whole file during EndInit, so the bitmap stays usable after
                  // the using block closes the stream.
                  image.CacheOption = BitmapCacheOption.OnLoad;
                  image.StreamSource = strm;
                  image.EndInit();
                  strm.Close();
               }
            }
            catch (Exception)
            {
               // A file that cannot be read as an image stays empty, like a missing one.
               return;
            }

            this._image = new Image();
            // The canvas was sized in proportion to the image, so Fill keeps its aspect ratio.
            this._image.Width = this.Width;
            this._image.Height = this.Height;
            this._image.Stretch = Stretch.Fill;
            this._image.Source = image;
            this.Children.Add(this._image);
            image = null;
            this._filled = true;
         }

         // 画像の削除
         public void RemoveImage ()
         {
            if (!File.Exists(this._path)) return;

            this.Children.Remove(this._image);
            this._image = null;
            this._filled = false;
         }

         // クラスを初期化する
         private void InitializeClass ()
         {
            // FromStream is asked not to validate image data, and only Width and Height are read
            // from it.
            int iw = 0, ih = 0;
            try
            {
               using (FileStream fs = File.OpenRead(this._path))
               using (var img = System.Drawing.Image.FromStream(fs, false, false))
               {
                  iw = img.Width;
                  ih = img.Height;
               }
            }
            catch (Exception)
            {
               // A missing or unreadable file keeps a zero size, so the strip skips it as the
               // thumbnails do.
            }

            // The scale is the larger overflow and never below 1, so images shrink but never grow;
            // e.g. 3808 by 1000 with MAX_WIDTH 1904 gets scale 2 and becomes 1904 by 500, and a
            // zero size gives scale 1.
            double mw = iw / this.MAX_WIDTH;
            double mh = ih / this.MAX_HEIGHT;
            double scale = Math.Max(mw, mh);
            if (mw < 1 && mh < 1)
            {
               scale = 1;
            }
            this.Width = Math.Floor(iw / scale);
            this.Height = Math.Floor(ih / scale);
            this.Background = new SolidColorBrush(Colors.LightGray);
         }
      }

      // フォトキャンバス（小）
      private class PCanvasSmall : Canvas
      {
         #region 変数等

         /// <summary>
         /// Tiles are 130 high, with 188 for landscape and square images and 90 for portrait, so
         /// two portraits plus the 8-pixel gap fill one landscape width.
         /// </summary>
         private const int HEIGHT = 130;
         private const int WD_LD = 188;
         private const int WD_PT = 90;
         private bool _filled;
         private bool _port;
         /// <summary>
         /// Stays open from InitializeClass until Close, which ClearPhotoCanvas calls on each tile.
         /// </summary>
         private FileStream _fs;
         private Image _image;
         private int _id;
         private int _position;
         private string _path = String.Empty;

         #endregion

         public PCanvasSmall (int id, string filepath)
         {
            this._id = id;
            this._path = filepath;
            this.InitializeClass();
         }

         public bool Filled
         {
            get { return this._filled; }
         }

         public bool Port
         {
            get { return this._port; }
         }

         public int Id
         {
            get { return this._id; }
         }

         public int Position
         {
            get { return this._position; }
            set { this._position = value; }
         }

         // 画像の追加
         public void AddImage ()
         {
            if (!File.Exists(this._path)) return;

            BitmapImage image = new BitmapImage();
            try
            {
               using (var strm = new FileStream(this._path, FileMode.Open, FileAccess.Read))
               {
                  image.BeginInit();
                  image.CacheOption = BitmapCacheOption.OnLoad;
                  image.StreamSource = strm;
                  image.EndInit();
                  strm.Close();
               }
            }
            catch (Exception)
            {
               // A file that cannot be read as an image stays empty, like a missing one.
               return;
            }

            this._image = new Image();
            // Tile sizes are fixed, so Fill stretches the image to 188 or 90 by 130 whatever its
            // proportions.
            this._image.Width = this.Width;
            this._image.Height = this.Height;
            this._image.Stretch = Stretch.Fill;
            this._image.Source = image;
            this.Children.Add(this._image);
            image = null;
            this._filled = true;
         }

         // クローズする
         public void Close ()
         {
            this._fs?.Close();
         }

         // 画像の削除
         public void RemoveImage ()
         {
            // Unlike PCanvasLarge.RemoveImage there is no file check, so the tile always ends up
            // empty here.
            this.Children.Remove(this._image);
            this._image = null;
            this._filled = false;
         }

         // クラスを初期化する
         private void InitializeClass ()
         {
            // A missing file leaves Port false and the size unset, and the tile then takes a full
            // slot in the layout.
            if (!File.Exists(this._path)) return;

            int w, h;
            try
            {
               // Opened with FileShare.Read, so AddImage can open the same file for reading while
               // this stream is still held.
               this._fs = new FileStream(this._path, FileMode.Open, FileAccess.Read, FileShare.Read);

               using (var img = System.Drawing.Image.FromStream(this._fs, false, false))
               {
                  w = img.Width;
                  h = img.Height;
               }
            }
            catch (Exception)
            {
               // A file that cannot be read as an image stays an empty tile like a missing one;
               // Close still closes the stream when it was opened.
               return;
            }
            this.Height = HEIGHT;
            // Square images count as landscape; only a height greater than the width sets Port,
            // which CreatePCanvasSmall uses to pair tiles.
            if (h <= w)
            {
               this.Width = WD_LD;
            }
            else
            {
               this.Width = WD_PT;
               this._port = true;
            }
            this.Background = new SolidColorBrush(Colors.LightGray);
         }
      }

      #endregion
   }
}
