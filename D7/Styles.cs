/*
 * Holds the look shared by the views: fonts, colours, button styles and sizes derived from the
 * font. The first instance, Default, builds everything from fixed values. Each later instance
 * copies Default's fields so it can be changed without touching the defaults.
 */
using System;
using System.Drawing;

using Solvario;

namespace Level {
    partial class D7 {
        public class Styles
        {
            public bool Design, Mobile;

            Font _font, _bold;

            /// <summary>
            /// While this initializer runs, Default is still null, so this first instance takes the
            /// constructor's else branch.
            /// </summary>
            public static Styles Default = new Styles();

            public Font DefFont
            {
                get { return _font;; }
                // Setting the font derives the bold font and all sizes from the measured character
                // size. PAD = 2 + AH / 2, BH = AH + 8 and LN = BH + PAD. For example, AH = 18
                // gives PAD 11, BH 26 and LN 37.
                set { _bold = new Font(_font = value, FontStyle.Bold); Metrics = FireForm.MeasureFont(DefFont); AW = Metrics.Width; AH = Metrics.Height; PAD = 2 + (AH >> 1); LN = (BH = AH + 8) + PAD; }
            }

            public Font BoldFont { get { return _bold; } }


            public Color
                LblFore = Color.FromArgb(224, 224, 224),
                LblBack = Color.FromArgb(0, 64, 96),
                LblActive = Color.White,

                BoxFore = Color.Black,
                BoxBack = Color.FromArgb(192, 240, 255),
                BoxBack2 = Color.FromArgb(160, 208, 240),
                BoxBorder = Color.FromArgb(32, 64, 120),
                BoxActive = Color.FromArgb(64, 96, 255),

                SepTop = Color.Black,
                SepMiddle = Color.FromArgb(196, 0, 104, 157),
                SepBottom = Color.Gray;

            public Size Metrics;

            public ButtonStyle Button = new ButtonStyle();

            /// <summary>
            /// Character width and height, padding, button height and line height, all derived in
            /// the DefFont setter.
            /// </summary>
            public int AW, AH, PAD, BH, LN;

            public ButtonStyle
                RoundButton;

            public Styles()
            {
                // Later instances copy each value from Default instead of rebuilding it. The
                // button style fields are assigned, not rebuilt.
                if (Default != null)
                {
                    Design = Default.Design;
                    Mobile = Default.Mobile;
                    _font = Default._font;
                    _bold = Default._bold;
                    LblFore = Default.LblFore;
                    LblBack = Default.LblBack;
                    LblActive = Default.LblActive;
                    BoxFore = Default.BoxFore;
                    BoxBack = Default.BoxBack;
                    BoxBack2 = Default.BoxBack2;
                    BoxBorder = Default.BoxBorder;
                    BoxActive = Default.BoxActive;
                    SepTop = Default.SepTop;
                    SepMiddle = Default.SepMiddle;
                    Metrics = Default.Metrics;
                    Button = Default.Button;
                    RoundButton = Default.RoundButton;
                    AW = Default.AW;
                    AH = Default.AH;
                    PAD = Default.PAD;
                    BH = Default.BH;
                    LN = Default.LN;
                }
                else
                {
                    // Assigning DefFont here also fills in Metrics, AW, AH, PAD, BH and LN.
                    DefFont = new Font("Arial", 16);
                    var ind = Color.FromArgb(0, 104, 157);

                    Button.Render = ButtonRender.Smooth;
                    Button.ForeColor = BoxBack;
                    Button.FillColor = Color.FromArgb(0xC4, ind);
                    Button.BlurColor = Color.FromArgb(0, 80, 127);
                    Button.BlurAlpha = 0x5A;
                    Button.Hover.ForeColor = Color.FromArgb(200, 253, 255);
                    Button.Hover.FillColor = Color.FromArgb(0, 120, 176);
                    Button.FillGradient = 25;
                    Button.FillSplit = 0;

                    Button.OuterSpace = 1;
                    Button.OuterRadius = 4;
                    Button.OuterColor = ind;
                    Button.MiddleColor = ind;
                    Button.InnerColor = ind;
                    Button.OuterBorder = Border.RaisedTn;
                    Button.MiddleBorder = Border.Raised;
                    Button.InnerBorder = Border.RaisedTn;
                    Button.LabelColor = LblFore;

                    var bhover = Button.Hover;
                    // The hover state takes its unset values from the normal button. Press builds
                    // on hover in turn, and focus reuses hover.
                    bhover.Source = Button;
                    bhover.ForeColor = Color.White;
                    bhover.OuterSpace = 0;
                    bhover.OuterRadius = 6;
                    bhover.MiddleBorder = Border.Raised;
                    bhover.OuterBorder = Border.RaisedLt;
                    bhover.LabelColor = LblActive;

                    var bpress = Button.Press;
                    bpress.Source = bhover;
                    bpress.OuterBorder = Border.RaisedEx;
                    bpress.MiddleBorder = Border.RaisedEx;
                    bpress.TextOffset = new Point(1, 1);
                    bpress.LabelColor = LblActive;
                    bpress.FillGradient = -30;
                    bpress.FillSplit = 0;

                    Button.Focus.Source = bhover;
                    Button.Disabled.Source = Button;
                    Button.Disabled.ForeColor = Color.Black;
                    Button.Disabled.InnerBorder = Border.RaisedLt;
                    Button.Disabled.FillGradient = 15;
                    Button.Disabled.FillColor = Color.FromArgb(0x78, ind);

                    // A copy of Button whose radius is infinite in every state, which gives fully
                    // rounded ends.
                    RoundButton = new ButtonStyle("", Button);
                    RoundButton.OuterRadius = RoundButton.Hover.OuterRadius = RoundButton.Press.OuterRadius = RoundButton.Focus.OuterRadius = RoundButton.Disabled.OuterRadius = Single.PositiveInfinity;
                }
            }
        }
    }
}
