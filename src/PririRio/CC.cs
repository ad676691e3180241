/*
 * Holds the application-wide constants, shared brushes and colours, and static helpers for message
 * boxes, folder paths and colour names. The colour helpers map between the seven CLR_ names and
 * the matching WPF colours, and both fall back to black. So GetColorString(GetColor(name)) gives
 * back the name for any of the seven and "Black" for anything else. The static fields at the end
 * are mutable state shared between windows. W10_FOLDER is written when the user picks a folder in
 * W10_GetFiles and read when that window loads.
 */
using System.Windows;
using System.Windows.Forms;
using System.Windows.Media;
using MessageBox = System.Windows.MessageBox;

namespace PririRio {

    public class CC {
        public const MessageBoxResult MRSLT_CANCEL = MessageBoxResult.Cancel;
        public const MessageBoxResult MRSLT_OK = MessageBoxResult.OK;
        /// <summary>
        /// Starting folder for the folder browser when the folder saved in the settings no longer
        /// exists.
        /// </summary>
        public const string DEF_FLD = @"C:\";
        /// <summary>
        /// ShowMsg shows the exclamation icon only for this mode; any other mode string, INF
        /// included, gets the asterisk icon.
        /// </summary>
        public const string EXC = "EXC";
        public const string INF = "INF";
        /// <summary>
        /// Caption of every message box shown through MsgCanceled and ShowMsg.
        /// </summary>
        public const string MSG_TTL = "MyViewer";
        public const DialogResult RSLT_OK = DialogResult.OK;

        private const MessageBoxButton BTN_OK = MessageBoxButton.OK;
        private const MessageBoxButton BTN_OKCANCEL = MessageBoxButton.OKCancel;
        private const MessageBoxImage ICON_EXC = MessageBoxImage.Exclamation;
        private const MessageBoxImage ICON_INF = MessageBoxImage.Asterisk;
        private const MessageBoxImage ICON_QTN = MessageBoxImage.Question;

        /// <summary>
        /// Paints the frame rows and columns of the file-picking window.
        /// </summary>
        public static readonly Brush BRS_BORDER = new SolidColorBrush(Colors.Goldenrod);
        public static readonly Brush BRS_BG_HIDE = new SolidColorBrush(Colors.Gray);
        public static readonly string NL = System.Environment.NewLine;

        /// <summary>
        /// Holds exactly the seven colours that GetColor and GetColorString translate, so every
        /// entry has a name that maps back to the same colour.
        /// </summary>
        public static readonly Color[] COLOR_ARRAY = {
                    Colors.Navy,
                    Colors.Red,
                    Colors.Green,
                    Colors.Maroon,
                    Colors.Brown,
                    Colors.Purple,
                    Colors.Black
        };

        public const int GAP_SEP = 8;
        public const int HT_SML = 130;  // ボタン等部品の高さ一般
        public static readonly FontFamily FNTFAM = new FontFamily("Segoe UI");
        public const int WD_SML1 = 188;                                     // ボタン等部品の幅大
        public const int WD_SML2 = 90;                                      // ボタン等部品の幅小
        public const int WIN_TOP = 2;                                       // テキストWindowの表示位置
        public const string CLR_BLK = "Black";
        public const string CLR_BRN = "Brown";
        public const string CLR_GRN = "Green";
        public const string CLR_MRN = "Maroon";
        public const string CLR_NVY = "Navy";
        public const string CLR_PPL = "Purple";
        public const string CLR_RED = "Red";

        //-----------------------------------------
        // public static voids
        //-----------------------------------------
        public static bool MsgCanceled(string msg) {
            // Returns true only for a Cancel answer, so callers treat true as the signal to stop.
            if (MessageBox.Show(msg, MSG_TTL, MessageBoxButton.OKCancel, MessageBoxImage.Question) == MessageBoxResult.Cancel)
                return true;
            else
                return false;
        }
        /// <summary>
        /// defCancel picks the default button: true makes Cancel the default, so a quick Enter
        /// cancels; false makes OK the default.
        /// </summary>
        public static bool MsgCanceled(string msg, bool defCancel) {
            if (defCancel) {
                if (MessageBox.Show(msg, MSG_TTL, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.Cancel) == MessageBoxResult.Cancel)
                    return true;
                else
                    return false;
            }
            else {
                if (MessageBox.Show(msg, MSG_TTL, MessageBoxButton.OKCancel, MessageBoxImage.Question, MessageBoxResult.OK) == MessageBoxResult.Cancel)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Appends a backslash only when it is missing, so "C:\Pics" becomes "C:\Pics\" and
        /// "C:\Pics\" stays as it is. Callers then build full paths by joining the folder and a
        /// file name.
        /// </summary>
        public static string DirAdjusted(string vdir) {
            string tmp = vdir;
            if (!tmp.EndsWith(@"\"))
                tmp += @"\";
            return tmp;
        }
        public static void ShowMsg(string vmsg, string vmode) {
            if (vmode == CC.EXC)
                MessageBox.Show(vmsg, MSG_TTL, BTN_OK, ICON_EXC);
            else
                MessageBox.Show(vmsg, MSG_TTL, BTN_OK, ICON_INF);
        }
        /// <summary>
        /// The switch compares case-sensitively, so "black" or "navy" in lower case, like any
        /// unknown name, falls back to Black.
        /// </summary>
        public static Color GetColor(string vcolorName) {
            switch (vcolorName) {
                case CLR_BLK:
                    return Colors.Black;
                case CLR_BRN:
                    return Colors.Brown;
                case CLR_GRN:
                    return Colors.Green;
                case CLR_MRN:
                    return Colors.Maroon;
                case CLR_NVY:
                    return Colors.Navy;
                case CLR_PPL:
                    return Colors.Purple;
                case CLR_RED:
                    return Colors.Red;
                default:
                    return Colors.Black;
            }
        }
        /// <summary>
        /// Compares colour values; any colour outside the seven, for example Colors.Blue, gives
        /// "Black".
        /// </summary>
        public static string GetColorString(Color vcolor) {
            if (vcolor == Colors.Black)
                return CLR_BLK;
            else if (vcolor == Colors.Brown)
                return CLR_BRN;
            else if (vcolor == Colors.Green)
                return CLR_GRN;
            else if (vcolor == Colors.Maroon)
                return CLR_MRN;
            else if (vcolor == Colors.Navy)
                return CLR_NVY;
            else if (vcolor == Colors.Purple)
                return CLR_PPL;
            else if (vcolor == Colors.Red)
                return CLR_RED;
            else
                return CLR_BLK;
        }
        //-----------------------------------------
        // vars
        //-----------------------------------------
        public static int SCR_HOR;
        public static int SCR_VER;
        /// <summary>
        /// Has no initializer, so it stays null until something assigns it; W10_GetFiles uses it as
        /// its main grid background.
        /// </summary>
        public static SolidColorBrush BRS_BG_MAIN;
        /// <summary>
        /// Starts empty, so InitializeWindow leaves the list empty until a folder has been picked.
        /// After a pick it holds that folder with a trailing backslash.
        /// </summary>
        public static string W10_FOLDER = string.Empty;
    }
}
