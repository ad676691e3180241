/*
 * Draws a 60×60 white square holding a 50×50 swatch of the colour passed to the constructor. The
 * swatch is offset by 5 from the left and top, leaving a 5-unit white frame on every side.
 * SubColor returns that fixed colour.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PririRio {
    public class ColorCanvas : Canvas {
        readonly Color COLOR_BACK = Colors.White;
        const int W_THIS = 60;
        const int H_THIS = 60;

        Canvas _subcvs;
        Color _subcolor;

        public ColorCanvas(Color vcolor) {
            this.Width = W_THIS;
            this.Height = H_THIS;
            this.Background = new SolidColorBrush(COLOR_BACK);
            _subcolor = vcolor;
            _subcvs = new Canvas();
            _subcvs.Width = 50;
            _subcvs.Height = 50;
            _subcvs.Background = new SolidColorBrush(_subcolor);
            _subcvs.Margin = new System.Windows.Thickness(5, 5, 0, 0);
            this.Children.Add(_subcvs);
        }
        public Color SubColor { get { return _subcolor; } }
    }
}
