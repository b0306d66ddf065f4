namespace Solvario;



using static System.Math;
using static System.Drawing.Color;
using static System.Windows.Forms.TextFormatFlags;
using static System.Drawing.StringTrimming;
using static System.Drawing.StringFormatFlags;
using static System.Drawing.Drawing2D.SmoothingMode;
using static System.Drawing.Drawing2D.LinearGradientMode;
using static System.Drawing.Drawing2D.CombineMode;
using static System.Drawing.StringAlignment;
using DI = System.Drawing.Imaging;
using GP = System.Drawing.Drawing2D.GraphicsPath;
using LB = System.Drawing.Drawing2D.LinearGradientBrush;
using WF = System.Windows.Forms;
using Drawing = System.Drawing;


public static class Draw
{
    /// <summary>Reduce radius value to func right drawing a round rectangle</summary>
    /// <param name="g">Graphics to check is the smoothing on or not</param>
    /// <param name="r">radius to reduce</param>
    /// <returns>fixed radius</returns> 
    public static float ReduceRadius( Drawing.Graphics g, float r )
    {
        // Without anti-aliasing the radius is cut by 2.25 px, otherwise by 1.25 px. The result is
        // clamped at 0, so a radius of 2 with no smoothing gives 0.
        return Max( 0, ( g.SmoothingMode == Drawing.Drawing2D.SmoothingMode.Default || g.SmoothingMode == Drawing.Drawing2D.SmoothingMode.None ) ? r - 2.25f : r - 1.25f );
    }

    /// <summary>
    /// Reduce radius value and the rectangle to func right drawing a round rectangle
    /// </summary>
    /// <param name="g">Graphics to check is the smoothing on or not</param>
    /// <param name="r">radius to reduce</param>
    /// <param name="rc">rectangle to shrink of 1 px</param>
    /// <returns>fixed radius</returns> 
    public static float ReduceRadius( Drawing.Graphics g, float r, ref Drawing.Rectangle rc )
    {
        // This shrinks the rectangle by one pixel on every side, so the inner border sits just
        // inside the outer one.
        rc.Inflate(-1, -1);
        return ReduceRadius( g, r);
    }

    /// <summary>Convert Rectangle to RectangleF</summary>
    /// <param name="rc"></param>
    /// <returns></returns>
    public static Drawing.RectangleF ToF( this Drawing.Rectangle rc )
    {
        return new Drawing.RectangleF( rc.Left, rc.Top, rc.Width, rc.Height );
    }

    /// <summary>Inflate the border to fill the 2px uncovered bottom and right line</summary>
    /// <remarks>To calculate this the Draw.mX/mY/mW/mH fileds are used so it can be changed if needed</remarks>
    /// <param name="rc"></param>
    /// <returns></returns>
    public static Drawing.RectangleF ToM( this Drawing.Rectangle rc )
    {
        return new Drawing.RectangleF( rc.Left - mX, rc.Top - mY, rc.Width - mW, rc.Height - mH );
    }

    /// <summary>Check if the graphic object have smoothing</summary>
    /// <param name="g"></param>
    /// <returns></returns>
    public static bool Smooth( this Drawing.Graphics g )
    {
        var m = g.SmoothingMode;
        return m == AntiAlias || m == HighQuality;
    }

    /// <summary>Set the smoothing/antialias mode</summary>
    /// <param name="g">Graphic to affect</param>
    /// <param name="value">On / Off</param>
    /// <returns></returns>
    public static Drawing.Graphics Smooth( this Drawing.Graphics g, bool value )
    {
        g.SmoothingMode = value ? AntiAlias : Drawing.Drawing2D.SmoothingMode.None;
        return g;
    }

    /// <summary>Get a darker color like ControlPaint.Dark</summary>
    /// <param name="c">ARGB color</param>
    /// <param name="percOfDarkDark">darker percent</param>
    /// <returns>Darkeded color</returns>
    public static Drawing.Color Dark( this Drawing.Color c, float percOfDarkDark )
    {
        return WF.ControlPaint.Dark( c, percOfDarkDark );
    }

    /// <summary>Get a lighter color like ControlPaint.Light</summary>
    /// <param name="c">ARGB color</param>
    /// <param name="percOfLightLight">lighter percent</param>
    /// <returns>Lighteded color</returns>
    public static Drawing.Color Light( this Drawing.Color c, float percOfLightLight )
    {
        return WF.ControlPaint.Light( c, percOfLightLight );
    }

    /// <summary>Get a darker color like ControlPaint.Dark</summary>
    /// <param name="c">ARGB color</param>
    /// <returns>Darkeded color</returns>
    public static Drawing.Color Dark( this Drawing.Color c )
    {
        return WF.ControlPaint.Dark( c );
    }

    /// <summary>Get a lighter color like ControlPaint.Light</summary>
    /// <param name="c">ARGB color</param>
    /// <returns>Lighteded color</returns>
    public static Drawing.Color Light( this Drawing.Color c )
    {
        return WF.ControlPaint.Light( c );
    }

    /// <summary>Get a darker color like ControlPaint.DarkDark</summary>
    /// <param name="c">ARGB color</param>
    /// <returns>Super Darkeded color</returns>
    public static Drawing.Color Darker( this Drawing.Color c )
    {
        return WF.ControlPaint.DarkDark( c );
    }

    /// <summary>Get a lighter color like ControlPaint.LightLigth</summary>
    /// <param name="c">ARGB color</param>
    /// <returns>Super ligthted color</returns>
    public static Drawing.Color Lighter( this Drawing.Color c )
    {
        return WF.ControlPaint.LightLight( c );
    }

    /// <summary>Get a darker color like ControlPaint.DarkDark</summary>
    /// <param name="c">ARGB color</param>
    /// <param name="percent">lighter percent 0-100</param>
    /// <returns>Darkeded color</returns>
    public static Drawing.Color Darker( this Drawing.Color c, int percent )
    {
        // percent scales each channel toward 0. With 30, each channel is kept at 70%, so R = 200
        // becomes 140. Values of 100 or more give black, negatives lighten, and alpha is kept.
        if( percent == 0 )
            return c;
        if( percent < 0 )
            return c.Lighter( -percent );
        percent = 100 - percent;
        if( percent <= 0 )
            return Black;
        return Drawing.Color.FromArgb( c.A, c.R * percent / 100, c.G * percent / 100, c.B * percent / 100 );
    }

    /// <summary>Get a lighter color like ControlPaint.LightLigth</summary>
    /// <param name="c">ARGB color</param>
    /// <param name="percent">lighter percent 0-100</param>
    /// <returns>Super ligthted color</returns>
    public static Drawing.Color Lighter( this Drawing.Color c, int percent )
    {
        if( percent == 0 )
            return c;
        if( percent < 0 )
            return c.Darker( -percent );
        // This blends toward 255. With 40 and R = 100, (100*60 + 255*40)/100 = 162. Values of 100
        // or more give white, negatives darken, and alpha is kept.
        int light = 255 * percent;
        percent = 100 - percent;
        if( percent <= 0 )
            return White;
        return Drawing.Color.FromArgb(
            c.A,
            Min( 255, ( c.R * percent + light ) / 100 ),
            Min( 255, ( c.G * percent + light ) / 100 ),
            Min( 255, ( c.B * percent + light ) / 100 )
        );
    }

    /// <summary>Get a brush with a solid color</summary>
    /// <param name="c">ARGB color</param>
    /// <returns>Solid color brush</returns>
    public static Drawing.SolidBrush ToBrush( this Drawing.Color c )
    {
        return new Drawing.SolidBrush( c );
    }

    /// <summary>Get a brush with a gradient of color</summary>
    /// <param name="from">ARGB color</param>
    /// <param name="to">ARGB color</param>
    /// <param name="rc">Area size</param>
    /// <returns>Gradient color brush</returns> 
    public static LB ToBrush( this Drawing.Color from, Drawing.Color to, Drawing.Rectangle rc )
    {
        return new LB( rc, from, to, Vertical );
    }

    /// <summary>Get a brush with a gradient of color</summary>
    /// <param name="from">ARGB color</param>
    /// <param name="to">ARGB color</param>
    /// <param name="rc">Area size</param>
    /// <param name="mode">LinearGradientMode collor span</param>
    /// <returns>Gradient color brush</returns> 
    public static LB ToBrush( this Drawing.Color from, Drawing.Color to, Drawing.Rectangle rc, Drawing.Drawing2D.LinearGradientMode mode )
    {
        return new LB( rc, from, to, mode );
    }

    // lighter color positions
    readonly static float[] blendPositions = new[] { 0f, 0.5f, 1f };

    /// <summary>Allow to create ligther and/or gradient shades of color</summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>Negative value (1-100) and (100-200) means will start with the lighter version</item>
    /// <item>Maximun value allowed for lighten is 200</item>
    /// <item>Maximun value allowed for darken is 400</item>
    /// </list>
    /// </remarks>
    /// <param name="c">ARGB color</param>
    /// <param name="grad">gradient color level</param>
    /// <param name="rc">rect to work with</param>
    /// <returns>A new color brush to use</returns>
    public static Drawing.Brush ToBrush( this Drawing.Color c, int grad, Drawing.Rectangle rc )
    {
        return ToBrush( c, grad, rc, Drawing.Drawing2D.LinearGradientMode.Vertical );
    }

    /// <summary>Allow to create ligther and/or gradient shades of color</summary>
    /// <remarks>
    /// <list type="bullet">
    /// <item>0 = Color defaul</item>
    /// <item>1-100 = Dark Color from c.Dark(0) to c.Dark(100)</item>
    /// <item>100-200 = Dark Color span with position 0.5 on c.Dark(grad)</item>
    /// <item>200-300 = Ligth Color from c.Light(0) to c.Light(100)</item>
    /// <item>300-400 = Ligth Color span with position 0.5 on c.Ligth(grad)</item>
    /// <item>NOTE: negative values means will start with the value darker or ligther, not normal</item>
    /// </list>
    /// </remarks>
    /// <param name="c">ARGB color</param>
    /// <param name="grad">gradient color level</param>
    /// <param name="rc">rect to work with</param>
    /// <param name="mode">accept nevative and positive gradient color for LinearGradientMode.Vertival and the otherside</param>
    /// <returns>A new color brush to use</returns>
    public static Drawing.Brush ToBrush( this Drawing.Color c, int grad, Drawing.Rectangle rc, Drawing.Drawing2D.LinearGradientMode mode )
    {
        // grad 0 gives a solid brush. A magnitude above 400 also falls back to solid. The sign is
        // kept in grad, so negative values reverse the direction of each gradient.
        if( grad == 0 )
        {
            return new Drawing.SolidBrush( c );
        }

        int gn = grad;
        int m = 1;
        if( grad < 0 )
        {
            gn = -grad;
            m = -1;
        }

        if( gn <= 100 )
        {
            //From Normal to Dark (0)->(-100) or in reverse...
            return new LB( rc, c.Lighter( grad ), c.Darker( grad ), mode ); //grad or -grad
        }
        else if( gn <= 200 )
        {
            //From Dark to Dark and Back to Normal →Normal->Dark↓Dark→Normal
            grad -= m * 100; //grad =  Abs(grad) - 100
            Drawing.Color a = c.Lighter( grad );
            Drawing.Color b = c.Darker( grad );
            var brush = new LB( rc, a, b, mode );
            Drawing.Drawing2D.ColorBlend cb = new Drawing.Drawing2D.ColorBlend( );
            // The three stops put the base colour c in the middle, at position 0.5, between the
            // two shaded ends.
            cb.Positions = blendPositions;
            cb.Colors = new[] { a, c, b };
            brush.InterpolationColors = cb;
            return brush;
        }
        else if( gn <= 300 )
        {
            //From Normal to Light (0)->(100) or in reverse...
            float p = ( grad - m * 200 ) * 0.01f;
            return new LB( rc, c.Light( p ), c.Dark( p ), mode ); // p or -p
        }
        else if( gn <= 400 )
        {
            //From Ligth to Ligth and Back to Normal →Normal->Ligth↑Ligth→Normal
            float p = ( grad - m * 300 ) * 0.01f;
            Drawing.Color a = c.Light( p );
            Drawing.Color b = c.Dark( p );
            var brush = new LB( rc, a, b, mode );
            Drawing.Drawing2D.ColorBlend cb = new Drawing.Drawing2D.ColorBlend( );
            cb.Positions = blendPositions;
            cb.Colors = new[] { a, c, b };
            brush.InterpolationColors = cb;
            return brush;
        }
        // unknow return solid
        return new Drawing.SolidBrush( c );
    }

    #region DrawRoundRect(g, b, c, rc, r)

    /// <summary>Draw a board of a round rectangle</summary>
    /// <param name="g"></param>
    /// <param name="rc">rectange to create the border</param>
    /// <param name="b">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="c">Color of the border</param>
    /// <param name="r">radius of the round corners</param>
    /// <returns></returns>
    public static Drawing.Graphics RoundRect( this Drawing.Graphics g,  Drawing.Rectangle rc, Border b, Drawing.Color c, float r )
    {
        // Transparent, zero-width or zero-height borders draw nothing. The couple border kinds
        // (BoldLt and later) and None fall through to default and draw nothing.
        if( c != Transparent && rc.Width > 0 && rc.Height > 0 )
        {
            switch( b )
            {
                case Border.Solid:
                    return g.DrawRoundRect( c, rc, r );
                case Border.Raised:
                    // The shadow edge is drawn second with a 1.5 px pen, so it covers where the
                    // two halves meet.
                    return g.DrawRoundTopLeft( c.Light( ), rc, r ).DrawRoundBottomRight( c.Dark( ), rc, r, 1.5f );
                case Border.Sunken:
                    return g.DrawRoundBottomRight( c.Light( ), rc, r ).DrawRoundTopLeft( c.Dark( ), rc, r, 1.5f );
                case Border.RaisedEx:
                    return g.DrawRoundTopLeft( c.Lighter( ), rc, r ).DrawRoundBottomRight( c.Darker( ), rc, r, 1.5f );
                case Border.SunkenEx:
                    return g.DrawRoundBottomRight( c.Lighter( ), rc, r ).DrawRoundTopLeft( c.Darker( ), rc, r, 1.5f );
                case Border.RaisedLt:
                    return g.DrawRoundTopLeft( c.Light( 0.3f ), rc, r ).DrawRoundBottomRight( c.Dark( 0.3f ), rc, r, 1.5f );
                case Border.SunkenLt:
                    return g.DrawRoundBottomRight( c.Light( 0.3f ), rc, r ).DrawRoundTopLeft( c.Dark( 0.3f ), rc, r, 1.5f );
                case Border.RaisedTn:
                    return g.DrawRoundTopLeft( c.Light( 0.1f ), rc, r ).DrawRoundBottomRight( c.Dark( 0.1f ), rc, r, 1.5f );
                case Border.SunkenTn:
                    return g.DrawRoundBottomRight( c.Light( 0.1f ), rc, r ).DrawRoundTopLeft( c.Dark( 0.1f ), rc, r, 1.5f );
                default:
                    break;
            }
        }
        return g;
    }

    /// <summary>Draw a board of a round rectangle</summary>
    /// <param name="g"></param>
    /// <param name="rc">rectange to create the border</param>
    /// <param name="ob">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="oc">Color of the border</param>
    /// <param name="ib">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="ic">Color of the border</param>
    /// <param name="r">radius of the round corners</param>
    /// <returns></returns>
    public static Drawing.Graphics RoundRect( this Drawing.Graphics g, Drawing.Rectangle rc, Border ob, Drawing.Color oc, Border ib, Drawing.Color ic, float r )
    {
        if( ob != Border.None )
        {
            g.RoundRect( rc, ob, oc, r );
            // The inner border is drawn only after the outer one has taken the outermost ring. If
            // the outer border is None, the inner border uses the full rectangle and radius.
            r = ReduceRadius( g, r, ref rc );
        }
        return g.RoundRect( rc, ib, ic, r );
    }

    /// <summary>Draw a board of a round rectangle</summary>
    /// <param name="g"></param>
    /// <param name="rc">rectange to create the border</param>
    /// <param name="b">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="c">Color of the border</param>
    /// <param name="r">radius of the round corners</param>
    /// <param name="bg">Background/filling color (if not Transparent)</param>
    /// <returns></returns>
    public static Drawing.Graphics RoundRect( this Drawing.Graphics g, Drawing.Rectangle rc, Border b, Drawing.Color c, float r, Drawing.Color bg )
    {
        if( bg != Transparent )
            using( var br = new Drawing.SolidBrush( bg ) )
                g.FillRoundRect( br, rc, r );
        return g.RoundRect( rc, b, c, r );
    }

    /// <summary>Draw a board of a round rectangle with a color filling</summary>
    /// <param name="g"></param>
    /// <param name="rc">rectange to create the border</param>
    /// <param name="ob">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="oc">Color of the border</param>
    /// <param name="ib">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="ic">Color of the border</param>
    /// <param name="r">radius of the round corners</param>
    /// <param name="bg">Background/filling color (if not Transparent)</param>
    /// <returns></returns>
    public static Drawing.Graphics RoundRect( this Drawing.Graphics g, Drawing.Rectangle rc, Border ob, Drawing.Color oc, Border ib, Drawing.Color ic, float r, Drawing.Color bg )
    {
        if( bg != Transparent )
            using( var br = new Drawing.SolidBrush( bg ) )
                g.FillRoundRect( br, rc, r );
        return g.RoundRect( rc, ob, oc, ib, ic, r );
    }

    /// <summary>Draw a board of a round rectangle with a color filling</summary>
    /// <param name="g"></param>
    /// <param name="rc">rectange to create the border</param>
    /// <param name="ob">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="oc">Color of the border</param>
    /// <param name="ib">Any Boder type including raise and sunken but ignoring Couple borders</param>
    /// <param name="ic">Color of the border</param>
    /// <param name="r">radius of the round corners</param>
    /// <param name="bg">Background/filling color (if not Transparent)</param>
    /// <returns></returns>
    public static Drawing.Graphics RoundRect( this Drawing.Graphics g, Drawing.Rectangle rc, Border ob, Drawing.Color oc, Border ib, Drawing.Color ic, float r, Drawing.Color bg, int grad, int gradex )
    {
        if( bg != Transparent )
            g.FillRoundRect( bg, rc, r, grad, gradex );
        return g.RoundRect( rc, ob, oc, ib, ic, r );
    }

    public static Drawing.Graphics FillRoundRect( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a )
    {
        if( r.Width <= 0 || r.Height <= 0 ) return g;
        // Without smoothing, GDI+ fills end one pixel short of the right and bottom edges of a
        // drawn outline. Growing the rectangle by one closes that gap.
        if( !g.Smooth( ) )
        {
            r.Width++;
            r.Height++;
        }
        gp.Reset( );
        gp.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
        using( var br = new Drawing.SolidBrush( c ) )
            g.FillPath( br, gp );
        return g;
    }

    public static Drawing.Graphics FillRoundRect( this Drawing.Graphics g, Drawing.Brush b, Drawing.Rectangle r, float a )
    {
        if( r.Width <= 0 || r.Height <= 0 ) return g;
        if( !g.Smooth( ) )
        {
            r.Width++;
            r.Height++;
        }
        gp.Reset( );
        gp.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
        g.FillPath( b, gp );
        return g;
    }

    public static Drawing.Graphics FillRoundRect( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a, int grad, int gradex )
    {
        // Zero size
        if( r.Width <= 0 || r.Height <= 0 ) return g;
        // No gradient return fill
        if( grad == 0 && gradex == 0 ) return g.FillRoundRect( c, r, a );
        // Smoothing
        if( !g.Smooth( ) )
        {
            r.Width++;
            r.Height++;
        }
        // Build the round rect path
        gp.Reset( );
        gp.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
        var oldclip = g.Clip;

        // Upper part
        if( !g.Smooth( ) ) r.Height--;
        // The top band gets the lower half of an odd height and the bottom band the upper half. A
        // height of 11 splits into 5 and 6.
        var rctop = new Drawing.Rectangle( r.X, r.Y, r.Width, r.Height >> 1 );
        // A negative gradex selects the diagonal style, in which the lower band runs in reverse
        // order. A negative grad flips gradex so both ends shade the same way.
        var diag = gradex < 0;
        if( diag ) gradex = -gradex;
        if( grad < 0 ) gradex = -gradex;
        g.SetClip( rctop, Intersect );
        // The brush rectangle is grown past the clip band so the gradient ends do not show a seam
        // at the band edge.
        rctop.Inflate( 1, 1 ); // Make a 2 px down overlap to make magic
        using( var brt = new Drawing.Drawing2D.LinearGradientBrush( rctop, c.Lighter( grad ), c.Lighter( gradex ), Drawing.Drawing2D.LinearGradientMode.Vertical ) )
            g.FillPath( brt, gp );
        // The clip is restored after each band. Otherwise the lower band would be intersected with
        // the upper one and draw nothing.
        g.Clip = oldclip;

        // Lower part
        var rcbot = new Drawing.Rectangle( r.X, r.Y + (r.Height >> 1), r.Width, ( r.Height + 1 ) >> 1 );
        g.SetClip( rcbot, Intersect );
        rcbot.Inflate( 1, 1 ); // Make a 2 px down overlap to make magic
        using( var brb = new Drawing.Drawing2D.LinearGradientBrush( rcbot, c.Darker( diag ? grad : gradex ), c.Darker( diag ? gradex : grad ), Drawing.Drawing2D.LinearGradientMode.Vertical ) )
            g.FillPath( brb, gp );
        // Reset clip
        g.Clip = oldclip;
        return g;
    }

    public static Drawing.Graphics DrawRoundRect( this Drawing.Graphics g, Drawing.Pen p, Drawing.Rectangle r, float a )
    {
        gp.Reset( );
        gp.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
        g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundRect( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a )
    {
        gp.Reset( );
        gp.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
        using( Drawing.Pen p = new Drawing.Pen( c ) )
            g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundRect( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a, float t )
    {
        gp.Reset( );
        gp.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
        using( Drawing.Pen p = new Drawing.Pen( c, t ) )
            g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundTopLeft( this Drawing.Graphics g, Drawing.Pen p, Drawing.Rectangle r, float a )
    {
        gp.Reset( );
        gp.RoundTopLeft( r.Left, r.Top, r.Width, r.Height, a );
        g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundTopLeft( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a )
    {
        gp.Reset( );
        gp.RoundTopLeft( r.Left, r.Top, r.Width, r.Height, a );
        using( Drawing.Pen p = new Drawing.Pen( c ) )
            g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundTopLeft( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a, float t )
    {
        gp.Reset( );
        gp.RoundTopLeft( r.Left, r.Top, r.Width, r.Height, a );
        using( Drawing.Pen p = new Drawing.Pen( c, t ) )
            g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundBottomRight( this Drawing.Graphics g, Drawing.Pen p, Drawing.Rectangle r, float a )
    {
        gp.Reset( );
        gp.RoundBottomRight( r.Left, r.Top, r.Width, r.Height, a );
        g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundBottomRight( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a )
    {
        gp.Reset( );
        gp.RoundBottomRight( r.Left, r.Top, r.Width, r.Height, a );
        using( Drawing.Pen p = new Drawing.Pen( c ) )
            g.DrawPath( p, gp );
        return g;
    }

    public static Drawing.Graphics DrawRoundBottomRight( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle r, float a, float t )
    {
        gp.Reset( );
        gp.RoundBottomRight( r.Left, r.Top, r.Width, r.Height, a );
        using( Drawing.Pen p = new Drawing.Pen( c, t ) )
            g.DrawPath( p, gp );
        return g;
    }

    public static GP RoundTopLeft( this GP o, Drawing.Rectangle r, float a )
    {
        return o.RoundTopLeft( r.Left, r.Top, r.Width, r.Height, a );
    }

    public static GP RoundBottomRight( this GP o, Drawing.Rectangle r, float a )
    {
        return o.RoundBottomRight( r.Left, r.Top, r.Width, r.Height, a );
    }

    public static GP RoundRect( this GP o, Drawing.Rectangle r, float a )
    {
        return o.RoundRect( r.Left, r.Top, r.Width, r.Height, a );
    }

    public static GP RoundTopLeft( this GP o, int x, int y, int w, int h, float r )
    {
        if( w <= 0 || h <= 0 ) return o;
        // Every int-based path is nudged by mX, mY, mW and mH before it is built. With the
        // defaults, a 10x10 rectangle at 0,0 becomes about (-0.02, -0.01, 9, 9.01), which keeps
        // the stroke inside the pixel grid. Empty or negative sizes add nothing to the path.
        return o.RoundTopLeft( x - Draw.mX, y - Draw.mY, w - Draw.mW, h - Draw.mH, r );
    }

    public static GP RoundBottomRight( this GP o, int x, int y, int w, int h, float r )
    {
        if( w <= 0 || h <= 0 ) return o;
        return o.RoundBottomRight( x - Draw.mX, y - Draw.mY, w - Draw.mW, h - Draw.mH, r );
    }

    public static GP RoundRect( this GP o, int x, int y, int w, int h, float r )
    {
        if( w <= 0 || h <= 0 ) return o;
        return o.RoundRect( x - Draw.mX, y - Draw.mY, w - Draw.mW, h - Draw.mH, r );
    }

    public static GP RoundTopLeft( this GP o, float x, float y, float w, float h, float r )
    {
        float d = w;
        if( h < w ) d = h;
        // r becomes a diameter here and is capped at the shorter side. A large radius therefore
        // gives a half-circle end and never crossing arcs.
        r *= 2;
        if( r > d ) r = d;
        w += x; h += y;
        if( r >= 3 )
        {
            // Arcs of 3 px or more are drawn only as far as the diagonal of each corner, so this
            // path covers the top and left edges only. The two Asin offsets trim the arc ends so
            // this path and RoundBottomRight meet without overlap. mR and mD are divided by the
            // diameter, which is always at least 3 here, so the Asin argument stays within range
            // for the default values.
            float fr = (float)( Asin( mR / r ) * 180 / PI );
            float fd = (float)( Asin( mD / r ) * 180 / PI );
            // The bottom-left arc starts at 135 + fd degrees and sweeps the rest of the way to
            // 180. With r = 10 and mD = 2, fd is about 11.5 degrees, so the sweep is about 33.5
            // degrees.
            o.AddArc( x, h - r, r, r, 135 + fd, 45 - fd );
            o.AddArc( x, y, r, r, 180, 90 );
            // The top-right arc runs from -90 degrees up to -45 + fr. With r = 10 and mR = 0.5, fr
            // is about 2.9 degrees, so it ends just past the diagonal.
            o.AddArc( w - r, y, r, r, -90, 45 + fr );
        }
        else
        {
            // Under 3 px the corners are squared off with straight lines. r goes back from a
            // diameter to a radius so the corner insets stay small.
            r *= 0.5f;
            // A path about one pixel tall gets no vertical stroke, and its horizontal line then
            // spans the full width.
            if( ( h - y ) > 1.5f )
                o.AddLine( x, h - 1, x, y + r );
            else
                r = 0;
            o.AddLine( x + r, y, w - r, y );

        }
        return o;
    }

    public static GP RoundBottomRight( this GP o, float x, float y, float w, float h, float r )
    {
        float d = w;
        if( h < w ) d = h;
        r *= 2;
        if( r > d ) r = d;
        w += x; h += y;
        if( r >= 3 )
        {
            float fr = (float)( Asin( mR / r ) * 180 / PI );
            float fd = (float)( Asin( mD / r ) * 180 / PI );
            // This mirrors RoundTopLeft. It covers the right and bottom edges from the upper-right
            // diagonal down to the lower-left diagonal, using the same fd and fr offsets.
            o.AddArc( w - r, y, r, r, -45 + fd, 45 - fd );
            o.AddArc( w - r, h - r, r, r, 0, 90 );
            o.AddArc( x, h - r, r, r, 90, 45 + fr );
        }
        else
        {
            r *= 0.5f;
            if( ( h - y ) > 1.5f )
                o.AddLine( w, y + 1, w, h - r );
            else
                r = 0;
            o.AddLine( w - r, h, x + r, h );

        }
        return o;
    }

    public static GP RoundRect( this GP o, float x, float y, float w, float h, float r )
    {
        float d = w;
        if( h < w ) d = h;
        r *= 2;
        if( r > d ) r = d;
        w += x; h += y;
        // The closed outline needs a diameter of only 2 before arcs are used, while the half
        // outlines need 3.
        if( r >= 2 )
        {
            o.AddArc( x, y, r, r, 180, 90 );
            o.AddArc( w - r, y, r, r, -90, 90 );
            o.AddArc( w - r, h - r, r, r, 0, 90 );
            o.AddArc( x, h - r, r, r, 90, 90 );
        }
        else
        {
            r *= 0.5f;
            o.AddLine( x, h - r, x, y + r );
            o.AddLine( x + r, y, w - r, y );
            o.AddLine( w, y + r, w, h - r );
            o.AddLine( w - r, h, x + r, h );

        }
        // The figure is closed so FillPath and DrawPath both treat it as a single shape.
        o.CloseFigure( );
        return o;
    }
    #endregion DrawRoundRect

    #region text drawing helper

    /// <summary>
    /// These formats are shared static objects, so callers must not change them.
    /// </summary>
    public readonly static Drawing.StringFormat sfCenter =
                new Drawing.StringFormat { Alignment = Center, LineAlignment = Center };

    public readonly static Drawing.StringFormat sfLeft =
                new Drawing.StringFormat { Alignment = Near, LineAlignment = Center };

    public readonly static Drawing.StringFormat sfRight =
                new Drawing.StringFormat { Alignment = Far, LineAlignment = Center };

    public readonly static Drawing.StringFormat sfEllipsis =
                new Drawing.StringFormat( LineLimit ) { Alignment = Near, LineAlignment = Center, Trimming = EllipsisCharacter };

    public readonly static Drawing.StringFormat sfCenterElli =
                new Drawing.StringFormat( LineLimit ) { Alignment = Center, LineAlignment = Center, Trimming = EllipsisCharacter };

    public readonly static Drawing.StringFormat sfRightElli =
                new Drawing.StringFormat { Alignment = Far, LineAlignment = Center, Trimming = EllipsisCharacter };

    #endregion

    #region DrawString

    // Method to draw with color a string... centered vertically
    public static Drawing.Graphics DrawString( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Color c, Drawing.RectangleF rc  )
    {
        using( var b = new Drawing.SolidBrush( c ) )
            g.DrawString( text, font, b, rc, sfCenter );
        return g;
    }
    
    // Method to draw with color a string
    public static Drawing.Graphics DrawString( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Color c, Drawing.RectangleF rc, Drawing.StringFormat sf )
    {
        using( var b = new Drawing.SolidBrush( c ) )
            g.DrawString( text, font, b, rc, sf );
        return g;
    }

    // Method to draw with color a string via interop by using TextRenderer.DrawText direct way
    public static G DrawText<G>( this G g, string text, Drawing.Font font, Drawing.Color c, int x, int y ) where G : Drawing.IDeviceContext
    {
        WF.TextRenderer.DrawText( g, text, font, new Drawing.Point( x, y ), c );
        return g;
    }

    // Method to draw with color a string via interop by using TextRenderer.DrawText direct way
    public static G DrawText<G>( this G g, string text, Drawing.Font font, Drawing.Color c, Drawing.Point pt ) where G : Drawing.IDeviceContext
    {
        WF.TextRenderer.DrawText( g, text, font, pt, c );
        return g;
    }

    // Method to draw with color a string via interop by using TextRenderer.DrawText direct way
    public static G DrawText<G>( this G g, string text, Drawing.Font font, Drawing.Color c, Drawing.Rectangle rc ) where G : Drawing.IDeviceContext
    {
        WF.TextRenderer.DrawText( g, text, font, rc, c );
        return g;
    }

    // Method to draw on check state
    public static Drawing.Graphics Blur( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Color c, Drawing.RectangleF rc )
    {
        // The brush is disposed only after the returned call has finished drawing.
        using( var b = new Drawing.SolidBrush( c ) )
            return g.Blur( text, font, b, rc, sfCenter );
    }

    public static Drawing.Graphics Blur( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Color c, Drawing.RectangleF rc, Drawing.StringFormat sf )
    {
        using( var b = new Drawing.SolidBrush( c ) )
            return g.Blur( text, font, b, rc, sf );
    }

    public static Drawing.Graphics Blur( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Brush br, Drawing.RectangleF rc )
    {
        return g.Blur( text, font, br, rc, sfCenter );
    }

    public static Drawing.Graphics Blur( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Brush br, Drawing.RectangleF rc, Drawing.StringFormat sf )
    {
        // The text is drawn four times, shifted left, right, up and down by one pixel, to give a
        // soft halo. rc is a copy, so the last step only tidies the local value.
        rc.X--;
        g.DrawString( text, font, br, rc, sf );
        rc.X += 2;
        g.DrawString( text, font, br, rc, sf );
        rc.Y--; rc.X--;
        g.DrawString( text, font, br, rc, sf );
        rc.Y += 2;
        g.DrawString( text, font, br, rc, sf );
        rc.Y--;
        return g;
    }

    // Method to draw on check state display interop way
    public static Drawing.Graphics Blur( this Drawing.Graphics g, string text, Drawing.Font font, Drawing.Color c, Drawing.Rectangle rc, WF.TextFormatFlags xf )
    {
        // This is the same one-pixel halo as above, using GDI text. It is drawn left, right, up
        // and down.
        rc.X--;
        WF.TextRenderer.DrawText( g, text, font, rc, c, xf );
        rc.X += 2;
        WF.TextRenderer.DrawText( g, text, font, rc, c, xf );
        rc.Y--; rc.X--;
        WF.TextRenderer.DrawText( g, text, font, rc, c, xf );
        rc.Y += 2;
        WF.TextRenderer.DrawText( g, text, font, rc, c, xf );
        rc.Y--;
        return g;
    }

    #endregion

    internal static readonly GP gp = new GP( );
    internal static readonly Drawing.Drawing2D.Matrix IdentityMatrix = new Drawing.Drawing2D.Matrix( );

    // Constantes para corrección del Path
    public static float mX = 0.02f, mY = 0.01f;// corregir X y Y <mas es menos>
    /// <summary>
    /// These are public and mutable, so changing them shifts every rounded shape this class draws.
    /// </summary>
    public static float mW = 1.00f, mH = 0.99f;// corregir width and heigth <cualquier num>
    public static float mR = 0.5f, mD = 2;     // radio diag

    #region GDI Helpers
    public static void FillRectangle( this Drawing.Graphics g, Drawing.Color c, Drawing.Rectangle rect )
    {
        using var bru = new Drawing.SolidBrush( c );
        g.FillRectangle( bru, rect );
    }

    public static void FillRectangle( this Drawing.Graphics g, Drawing.Color c, Drawing.RectangleF rect )
    {
        using var bru = new Drawing.SolidBrush( c );
        g.FillRectangle( bru, rect );
    }

    public static void FillRectangle( this Drawing.Graphics g, Drawing.Color c, float x, float y, float width, float height )
    {
        using var bru = new Drawing.SolidBrush( c );
        g.FillRectangle( bru, x, y, width, height );
    }

    public static void FillRectangle( this Drawing.Graphics g, Drawing.Color c, int x, int y, int width, int height )
    {
        using var bru = new Drawing.SolidBrush( c );
        g.FillRectangle( bru, x, y, width, height );
    }
    #endregion

}

/// <summary>
/// Only the values up to SunkenTn are drawn by RoundRect. The couple values are ignored there.
/// Each Display attribute gives an English name, a Czech name and the XX key; the order of
/// members sets their byte values, so new members go at the end.
/// </summary>
[System.ComponentModel.TypeConverter( typeof( FireEnum ) )]
public enum Border : byte
{
    [Display( "None", "Žádný", XX = "none" )]
    None = 0,
    [Display( "Solid", "Plný", XX = "solid" )]
    Solid = 1,      // Line using Color.Main
    [Display( "Raised", "Zvýšený", XX = "raised" )]
    Raised,         // Raise Border based on Color.Main
    [Display( "Sunken", "Propadlý", XX = "sunken" )]
    Sunken,         // Sunken Border based on Color.Main
    [Display( "Extra Raised", "Extra zvýšený", XX = "raisedex" )]
    RaisedEx,       // Extreme raise Border based on Color.Main
    [Display( "Extra Sunken", "Extra propadlý", XX = "sunkenex" )]
    SunkenEx,       // Extreme Sunken Border based on Color.Main
    [Display( "Little Raised", "Truchu zvýšený", XX = "raisedlt" )]
    RaisedLt,       // Light raise Border based on Color.Main
    [Display( "Little Sunken", "Trochu propadlý", XX = "sunkenlt" )]
    SunkenLt,       // Light Sunken Border based on Color.Main
    [Display( "Tiny Raised", "Malinko zvýšený", XX = "raisedtn" )]
    RaisedTn,       // Tenue raise Border based on Color.Main
    [Display( "Tiny Sunken", "Malinko propadlý", XX = "sunkentn" )]
    SunkenTn,       // Tenue Sunken Border based on Color.Main
    // Couples
    BoldLt,         // Bold Light border based on Color.Main
    BoldDk,         // Bold Dark  border based on Color.Main
    BoldLtDk,       // Bold Light and Dark border based on Color.Main
    BoldDkLt,       // Bold Dark and Light border based on Color.Main
    DarkLt,         // Dark and Light border based on Color.Main
    LtDark,         // Light and Drak border based on Color.Main
    DarkLight,      // Raise sunken Dark Light border
    LightDark,      // Raise sunken Light Dark border
    HighLow,        // Raise sunken Light Dark border
    LowHigh,        // Raise sunken Dark Light border
    Debossed,       // Same as SunkenLt
    Embossed        // Same as RaisedLt
};
