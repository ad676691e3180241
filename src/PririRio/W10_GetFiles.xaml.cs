/*
 * Lets the user pick a folder, lists its JPG and BMP files, and previews the first selected file.
 * On confirmation it returns the full paths of the selected files through LstFiles with
 * DialogResult true. The chosen folder is saved to the user settings, where the folder browser
 * starts next time, and to CC.W10_FOLDER, from which a newly loaded window refills its list.
 * Whenever the code changes the list or the selection itself, it first clears _eventLbxFiles so
 * lbxFiles_SelectionChanged ignores the events, then sets it back. Items hold names relative to
 * tblFolder.Text, so a full path is the folder text plus the item content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;

using System.Windows.Forms; // For FolderBrowserDialog

namespace PririRio {
    /// <summary>
    /// W10_GetFiles.xaml の相互作用ロジック
    /// </summary>
    public partial class W10_GetFiles : Window {
        /// <summary>
        /// While false, lbxFiles_SelectionChanged returns at once, so bulk changes don't load a
        /// preview for each changed item.
        /// </summary>
        bool _eventLbxFiles = true;
        /// <summary>
        /// Filled only by btnShowImage_Click and emptied there when any selected file is missing. A
        /// caller therefore gets either every selected path or none.
        /// </summary>
        List<string> _lstFiles = new List<string>();
        public List<string> LstFiles { get { return _lstFiles; } }    
        //-----------------------------------------
        // event handlers
        //-----------------------------------------
        public W10_GetFiles() {
            InitializeComponent();
        }
        private void btnBack_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }

        /// <summary>
        /// Empty folder text makes FillLbxFiles empty the list and set both counts to zero.
        /// </summary>
        private void btnClearFolder_Click(object sender, RoutedEventArgs e) {
            this.tblFolder.Text = string.Empty;
            _eventLbxFiles = false;
            FillLbxFiles();
            _eventLbxFiles = true;
        }

        private void btnDisSelect_Click(object sender, RoutedEventArgs e) {
            DisSelectLbxFiles();
        }

        private void btnFolder_Click(object sender, RoutedEventArgs e) {
            FolderBrowserDialog fbd = new FolderBrowserDialog();
            // Starts from the saved folder, or from C:\ when that folder is gone, for example
            // after it was deleted.
            string selectPath = Properties.Settings.Default.W10FolderPath;
            if (!Directory.Exists(selectPath))
                selectPath = CC.DEF_FLD;
            fbd.SelectedPath = selectPath;
            fbd.ShowNewFolderButton = false;
            fbd.Description = "フォルダーを選択してください。";
            if (fbd.ShowDialog() == System.Windows.Forms.DialogResult.OK) {
                // Both sides are upper-cased, so picking the same folder again with different
                // letter case keeps the list and its current selection.
                string oldpath = tblFolder.Text.ToUpper();
                string newpath = CC.DirAdjusted(fbd.SelectedPath);
                tblFolder.Text = newpath;
                Properties.Settings.Default.W10FolderPath = newpath;
                Properties.Settings.Default.Save();
                CC.W10_FOLDER = newpath;
                this.btnDisSelect.IsEnabled = true;
                this.btnSelectAll.IsEnabled = true;
                if (oldpath != newpath.ToUpper()) {
                    _eventLbxFiles = false;
                    FillLbxFiles();
                    _eventLbxFiles = true;
                    cvsSource.Children.Clear();
                }
            }
        }
        private void btnSelectAll_Click(object sender, RoutedEventArgs e) {
            // The wait cursor is drawn by DoEvents.Go before the loop below blocks the UI thread.
            this.Cursor = System.Windows.Input.Cursors.Wait;
            DoEvents.Go();
            _eventLbxFiles = false;
            for (int k = 0; k < lbxFiles.Items.Count; k++) {
                ListBoxItem lbi = (ListBoxItem)lbxFiles.Items[k];
                // Each item is checked on disk. Every missing file stays unselected and shows its
                // own message, so three missing files give three message boxes.
                if (File.Exists(tblFolder.Text + lbi.Content.ToString())) {
                    lbi.IsSelected = true;
                }
                else {
                    lbi.IsSelected = false;
                    CC.ShowMsg(@"[" + lbi.Content.ToString() + @"]は存在しません。", CC.EXC);
                }
            }
            lbxFiles.UpdateLayout();
            lbxFiles.Focus();
            _eventLbxFiles = true;
            // Selection events were suppressed during the loop, so the count, the button and the
            // preview of the first selected item are updated once here.
            int count = lbxFiles.SelectedItems.Count;
            if (0 < count) {
                string path = tblFolder.Text + ((ListBoxItem)lbxFiles.SelectedItems[0]).Content.ToString ();
                PutImage2CvsSource(path);
                this.btnShowImage.IsEnabled = true;
            }
            else {
                this.btnShowImage.IsEnabled = false;
                cvsSource.Children.Clear();
            }
            tblCountSelected.Text = count.ToString();
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private void btnShowImage_Click(object sender, RoutedEventArgs e) {
            if (lbxFiles.SelectedItems.Count == 0) {
                CC.ShowMsg("画像ファイルを選択してください。", CC.EXC);
                return;
            }
            string path;
            foreach (ListBoxItem lbi in lbxFiles.SelectedItems) {
                path = tblFolder.Text + lbi.Content.ToString();
                if (!File.Exists(path)) {
                    CC.ShowMsg(@"[" + lbi.Content.ToString() + @"]は存在しません。", CC.EXC);
                    // Discards the paths already collected and keeps the window open, so the user
                    // can change the selection and try again.
                    _lstFiles.Clear();
                    return;
                }
                _lstFiles.Add(path);
            }
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            this.DialogResult = true;
        }

       private void lbxFiles_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (!_eventLbxFiles) {
                return;
            }
            // Runs for selection changes made by the user; it keeps the count, the show button and
            // the preview in step with the selection.
            tblCountSelected.Text = lbxFiles.SelectedItems.Count.ToString();
            string path;
            if (0 < lbxFiles.SelectedItems.Count) {
                this.btnShowImage.IsEnabled = true;
                path = tblFolder.Text + ((System.Windows.Controls.ListBoxItem)lbxFiles.SelectedItems[0]).Content.ToString();
                PutImage2CvsSource(path);
            }
            else {
                this.btnShowImage.IsEnabled = false;
                cvsSource.Children.Clear();
            }
        }
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            InitializeWindow();
        }
        //-----------------------------------------
        // void subs or functions
        //-----------------------------------------
        private void DisSelectLbxFiles() {
            // Clears every item with events suppressed, then resets the button, preview and count
            // once instead of per item.
            _eventLbxFiles = false;
            for (int k = 0; k < lbxFiles.Items.Count; k++) {
                ListBoxItem lbi = (ListBoxItem)lbxFiles.Items[k];
                lbi.IsSelected = false;
            }
            this.btnShowImage.IsEnabled = false;
            this.cvsSource.Children.Clear();
            this.tblCountSelected.Text = "0";
            _eventLbxFiles = true;
        }

        /// <summary>
        /// Resets the list, the selected count and the preview before reading the folder, so empty
        /// folder text leaves everything at zero.
        /// </summary>
        private void FillLbxFiles() {
            lbxFiles.Items.Clear();
            tblCountSelected.Text = "0";
            cvsSource.Children.Clear();
            string fld = tblFolder.Text;
            if (fld.Length == 0) {
                tblCountAll.Text = "0";
                return;
            }
            // GetFiles lists only the top level of the folder. The extension is compared without
            // its dot and in upper case, so "a.jpg" and "B.BMP" match, while ".jpeg" or ".png"
            // files are skipped.
            foreach (string fl in Directory.GetFiles(fld)) {
                string ext = Path.GetExtension(fl).TrimStart('.').ToUpper();
                if (ext == "JPG" || ext == "BMP") {   // JPEG or BMP
                    ListBoxItem lbi = new ListBoxItem();
                    // Cuts the folder prefix, turning "C:\Pics\a.jpg" into "a.jpg". This relies on
                    // GetFiles returning paths that begin with the folder text passed in.
                    lbi.Content = fl.Substring(fld.Length);
                    lbxFiles.Items.Add(lbi);
                }
            }
            this.tblCountAll.Text = lbxFiles.Items.Count.ToString();
        }

            /// <summary>
            /// Runs on Loaded, when the named controls exist. It starts with every button disabled
            /// and enables the select buttons only when the remembered folder still exists.
            /// </summary>
            private void InitializeWindow() {
            this.grdMain.Background = CC.BRS_BG_MAIN;
            this.gcol0.Background = CC.BRS_BORDER;
            this.gcol2.Background = CC.BRS_BORDER;
            this.grow0.Background = CC.BRS_BORDER;
            this.grow3.Background = CC.BRS_BORDER;
            this.tblCountSelected.Text = "0";
            this.pageTitle.FontFamily = CC.FNTFAM;
            this.btnShowImage.IsEnabled = false;
            btnDisSelect.IsEnabled = false;
            btnSelectAll.IsEnabled = false;
            // フォルダ有効ならボタンIsEnabled = true;
            if (CC.W10_FOLDER.Length > 0 && Directory.Exists(CC.W10_FOLDER)) {
                this.tblFolder.Text = CC.W10_FOLDER;
                _eventLbxFiles = false;
                FillLbxFiles();
                _eventLbxFiles = true;
                btnDisSelect.IsEnabled = true;
                btnSelectAll.IsEnabled = true;
            }
            else {
                this.tblCountAll.Text = "0";
            }
        }
        /// <summary>
        /// A missing file shows a message and clears the whole selection through DisSelectLbxFiles,
        /// which also suppresses the selection events that clearing causes.
        /// </summary>
        private void PutImage2CvsSource(string path) { 
            cvsSource.Children.Clear();
            if (!File.Exists(path)) {
                string fname = Path.GetFileName(path);
                CC.ShowMsg("[" + fname + "]は存在しません。", CC.EXC);
                DisSelectLbxFiles();
                return;
            }
            //-----------------------------------------------
            var img = new Image();
            try {
                // ReadAllBytes has closed the file before decoding starts, so the preview does not
                // hold the file open.
                byte[] imgBytes = File.ReadAllBytes(path);
                using (var stream = new MemoryStream(imgBytes)) {
                    // WriteableBitmap copies the decoded pixels, so the image stays usable after
                    // the stream is closed on the next line.
                    var bitmap = new WriteableBitmap(BitmapFrame.Create(stream));
                    stream.Close();
                    img.Width = cvsSource.Width;
                    img.Height = cvsSource.Height;
                    // Uniform fits the image inside the canvas size and keeps its aspect ratio: a
                    // 400×200 image in a 300×300 canvas is drawn at 300×150.
                    img.Stretch = System.Windows.Media.Stretch.Uniform;
                    img.Source = bitmap;
                    cvsSource.Children.Add(img);
                    img = null;
                }
            }
            catch (Exception) {
                // A file that is locked or is no image leaves the preview empty.
            }
        }


    }
}
