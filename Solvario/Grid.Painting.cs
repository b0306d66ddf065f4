/*
 * Paints the grid control and keeps the layout values that painting and hit-testing share. Row
 * height, border spacing and the inner rectangle are cached in fields, with -1 or HitNone marking
 * a stale value. Resize, font change and Refresh reset those caches, and the property getters
 * rebuild them lazily. OnPaint either draws the table itself through PaintTable or hands off to
 * PaintProps, and then draws the outer border over the result. Row rectangles computed from the
 * same caches let single rows be invalidated and the editor be positioned over a row.
 */
using System;
using System.Xml.Serialization;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.ComponentModel;
using System.Windows.Forms;
using System.Windows.Forms.Design;

/////////////////////////////////////////////////////////////////////////////////////////////////

namespace Solvario
{
/////////////////////////////////////////////////////////////////////////////////////////////////

public partial class Grid : Control, ILangAware, IServiceProvider, IWindowsFormsEditorService
{
	/// <summary>
	/// Holds HitNone in both coordinates, the same marker the rectangle helpers below return for a
	/// row that cannot be located.
	/// </summary>
	protected readonly	Point		INVALID_POINT = new Point( HitNone, HitNone );
	protected readonly FireList<Row>	rows = new FireList<Row>();
	protected StyleDef	style = StyleDef.User;
	protected Behave	behave = Behave.User;
	protected float		divider = 0.5f;
	/// <summary>
	/// Stays -1 until fontmath runs; RowHeight, FontDiff and PaintTable recompute it on demand
	/// after Refresh or a font change resets it.
	/// </summary>
	private int			rowHeight = -1;
	/// <summary>
	/// Border spacing in pixels, from 0 to 2, or -1 when it has not been computed yet; see
	/// InnerSpace.
	/// </summary>
	private int			xspace = -1;
	/// <summary>
	/// The cached InnerRect; an X of HitNone means it must be rebuilt from the current size and
	/// borders.
	/// </summary>
	private Rectangle	inner = new Rectangle( HitNone, HitNone, 0, 0 );

	/// <summary>
	/// The header flag is on from construction, and double buffering lets whole-grid invalidations
	/// repaint without flicker.
	/// </summary>
	public	Grid()
	{
		flags = new Flags32( fHeader );
		DoubleBuffered = true;
		BackColor = SystemColors.Window;
	}

	protected override void OnResize( EventArgs e )
	{
		// Forces InnerRect to be rebuilt from the new size.
		inner.X = HitNone;
		Size	sz = Size;
		// A width change moves the column layout and the right border, so everything is repainted.
		// A height-only change only needs the bottom strip where the border was and now is.
		if ( prevSize.Width != sz.Width )
			Invalidate();
		else {
			int	sp = InnerSpace;
			Rectangle	r;
			// When growing from 100 to 120 with 2 px borders, the strip runs from y=98 with a
			// height of 22, covering the old bottom border and the new area. When shrinking, only
			// the last sp pixels are repainted, where the border now sits.
			if ( prevSize.Height < sz.Height )
				r = new Rectangle( 0, prevSize.Height - sp, sz.Width, sz.Height - prevSize.Height + sp );
			else
				r = new Rectangle( 0, sz.Height - sp, sz.Width, sp );
			Invalidate( r, false );
		}
		prevSize = sz;
		// Records whether the selection was visible before the layout changed, so it is scrolled
		// back into view only in that case.
		bool	onvis = ! flags[fSelNotVis];
		UpdateScrollBar();
		LayScrollBar();
		LayEditor();
		if ( onvis )
			EnsureVisible( selected );
		// GetRowRect returns a zero-height rectangle for rows outside the visible window, so this
		// records whether the selection is now scrolled off.
		flags[fSelNotVis] = GetRowRect( selected ).Height == 0;
		base.OnResize( e );
	}

	protected override void OnFontChanged( EventArgs e )
	{
		// Changing the font changes row height and editor placement, so both caches are dropped
		// and are rebuilt when next read.
		rowHeight = -1;
		inner.X = HitNone;
		LayEditor();
		base.OnFontChanged( e );
	}

	public override void Refresh()
	{
		// While a value is being set, the refresh is only recorded in fRefresh and left for later.
		if ( InSetValue ) {
			flags[fRefresh] = true;
			return;
		}
		// fRepaint makes RefreshRow return early, so rows that Colorize touches do not each
		// invalidate themselves; base.Refresh below repaints everything at once.
		flags[fRepaint] = true;

		rowHeight = -1;
		xspace = -1;
		inner.X = HitNone;
		LayScrollBar();
		UpdateScrollBar();
		LayEditor();
		if ( root != null )
			Colorize( false );
		flags[fRepaint] = false;
		base.Refresh();
	}

#region Focus Handling
	protected override void OnHandleCreated( EventArgs e )
	{
		// Lays out the scroll bar and editor as soon as a window handle exists.
		Refresh();
		base.OnHandleCreated( e );
	}

	protected override void OnGotFocus( EventArgs e )
	{
		// Focus is passed on to a visible in-place editor unless the editor is in the middle of
		// being hidden.
		if ( EditorVisible && ! _hidingEditor )
			editor.Focus();
		base.OnGotFocus( e );
	}
#endregion

#region Styling/Behaving
	[Category("Appearance"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Display("Visual Style", "Vizuální styl"), GridAttribute( Ex = true )]
	public StyleDef	Style {
		// A style that this grid does not own, such as the shared StyleDef.User default, is
		// wrapped in a StyleDef owned by this grid the first time it is read. Changes made through
		// the property therefore stay local.
		get {
			if ( style.Owner != this )
				style = new StyleDef( this, style );
			return style;
		}
		set {
			// Values that are identical, null, or already owned by some grid are ignored. An owned
			// style only has its Source switched, so the grid keeps its own instance.
			if ( style == value || value == null || value.Owner != null )
				return;
			if ( style.Owner == this )
				style.Source = value;
			else
				style = value;
			Refresh();
		}
	}

	[Category("Behavior"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content), Display("Chování", "Chování"), GridAttribute( Ex = true )]
	public Behave	Behavior {
		// Follows the same ownership rule as Style, but setting it does not trigger a Refresh.
		get {
			if ( behave.Owner != this )
				behave = new Behave( this, behave );
			return behave;
		}
		set {
			if ( behave == value || value == null || value.Owner != null )
				return;
			if ( behave.Owner == this )
				behave.Source = value;
			else
				behave = value;
		}
	}

	[ Display( "Divider", "Rozdělovač" ) ]
	public float Divider {
		get {
			return divider;
		}
		set {
			// Values above 1 are pixel positions and are stored negated; values from 0 to 1 are
			// fractions of the width. Setting 150 stores -150.
			if ( value > 1.0f )
				value = -value;
			if ( divider == value )
				return;
			divider = value;
			LayEditor();
			Invalidate();
		}
	}
	protected int DivPos {
		get {
			// A stored -150 gives 150 px. A fraction of 0.4 on a 300 px control gives 120 px.
			return divider <= 0.0f ? -(int)divider : (int)(Width * divider);
		}
	}
	[ Display( "Show Header", "Zobraz hlavičku" ) ]
	public bool ShowHeader {
		get
		{
			return flags[fHeader];
		}
		set
		{
			if ( flags[fHeader] != value ) {
				flags[fHeader] = value;
				RefreshRows();
			}
		}
	}
	[ Display( "Basic Mode", "Základní zobrazení" ) ]
	public bool BasicMode {
		get
		{
			return flags[fBasicMode];
		}
		set
		{
			if ( flags[fBasicMode] != value ) {
				flags[fBasicMode] = value;
				RefreshRows();
			}
		}
	}

	[ Display( "Read-Only", "Pouze pro čtení" ) ]
	public bool ReadOnly {
		get
		{
			return flags[fReadOnly];
		}
		set
		{
			if ( flags[fReadOnly] != value ) {
				flags[fReadOnly] = value;
				// Turning read-only on while editing either hides the editor or refreshes it in
				// place, depending on Behavior.LessEditors.
				if ( value && EditorVisible ) {
					if ( behave.LessEditors )
						EditorVisible = false;
					else
						UpdateEditor( false );
				}
			}
		}
	}
#endregion

	/// <summary>
	/// Calls to this overload are removed at compile time unless DEBUG_GRID is defined, and their
	/// arguments are not evaluated either.
	/// </summary>
	[ Conditional("DEBUG_GRID") ]
	internal void dbg( string fmt, params object[] arg )
	{
		STR.IsEmptyOrNull( Name );
	}

	[ Conditional("DEBUG_GRID") ]
	internal void dbg( string msg )
	{
		STR.IsEmptyOrNull( Name );
	}

	/// <summary>
	/// Heights are rounded up to whole pixels. For example, label 13.2 gives 14 and value 15.1
	/// gives 16. The row takes the taller of label and value (the header height is not included)
	/// plus ExtraSpacing, and one more pixel when grid lines are drawn. With ExtraSpacing 2 and a
	/// line colour set, that makes 19, and fntDiff becomes -2.
	/// </summary>
	private void fontmath( float lh, float vh, float hh )
	{
		int	l = (int)Math.Ceiling( lh ), v = (int)Math.Ceiling( vh ), h = (int)Math.Ceiling( hh );
		fntDiff = l - v;
		hfntDiff = l - h;
		rowHeight = Math.Max( l, v ) + style.ExtraSpacing;
		if ( style.LineColor != Color.Transparent )
			rowHeight++;
	}

	protected virtual void PaintTable( PaintEventArgs pe )
	{
		Graphics g = pe.Graphics;
		if ( cols == null || root == null )
			return;
		FireList<Row>	rows = Rows;
		if ( rows == null || rows.Count == 0 )
			return;
		Rectangle	rect = pe.ClipRectangle;
		Font	lfont = LabelFont, vfont = ValueFont, hfont = HeaderFont, selfont = SelectionFont;
		float	lh = lfont.GetHeight( g ), vh = vfont.GetHeight( g ), hh = hfont.GetHeight( g );
		// Recomputes the row height with the paint Graphics, so row metrics follow the device
		// actually being drawn on.
		fontmath( lh, vh, hh );
		Color	linec = style.LineColor;
		// rowh is the drawable cell height: one pixel less than the row, and one less again when a
		// grid line takes up the bottom pixel.
		int		rowh = rowHeight - 1;
		if ( linec != Color.Transparent )
			rowh--;
		Border	outborder = style.OuterBorder, inborder = style.InnerBorder;
		Color	outcol = style.OuterColor, incol = style.InnerColor;
		int		sp = xspace;
		// Computes the same border spacing as InnerSpace when the cache is empty.
		if ( sp < 0 ) {
			sp = 0;
			if ( outborder != Border.None && outcol != Color.Transparent )
				sp++;
			if ( inborder != Border.None && incol != Color.Transparent )
				sp++;
			xspace = sp;
		}
		// Only rows that cross the clip rectangle are painted. With sp 2, rowHeight 19, clip
		// 40..80 and ScrollValue 5, row = 5 + 38/19 = 7 and end = 5 + 77/19 + 1 = 10, which is
		// exclusive.
		int		numrows = rows.Count, prevpos = ScrollValue, row = prevpos + Math.Max( 0, rect.Top - sp ) / rowHeight,
				end = prevpos + ( rect.Bottom - sp - 1 ) / rowHeight + 1;
		if ( end > numrows )
			end = numrows;
		if ( row >= end )
			return;
		TextRenderingHint	lblhint = style.FontHint, valhint = style.ValueHint, hdrhint = style.HeaderHint,
							selhint = style.SelectHint;
		Color	defcolor = ForeColor, forecolor = style.ForeOdd, backcol = style.BackEven, backodd = style.BackOdd,
				lfcol = style.LabelFore, lfodd = style.OddLabelFore, lbcol = style.LabelBack, lbodd = style.OddLabelBack,
				hbcol = style.HeaderBack, hfcol = style.HeaderFore;
		int		lgrad = style.LabelGrad, lgradex = style.LabelGradEx, hgrad = style.HeaderGrad, cgrad = style.ComboGrad;
		int		width = Width - ScrollBarWidth;
		// Gives the gradient bounds for the label, header and selection brushes, moved down one
		// pixel for each visible border.
		Rectangle	blockrc = new Rectangle( 0, -1, width, rowHeight );
		if ( outborder != Border.None && outcol != Color.Transparent )
			blockrc.Y++;
		if ( inborder != Border.None && incol != Color.Transparent )
			blockrc.Y++;
		// A Transparent style colour means the colour is not set. Fore colours then fall back to
		// ForeColor, and background brushes stay null so the cell is not filled.
		Color	oddColor = forecolor == Color.Transparent ? defcolor : forecolor;
		Brush	backbr = backcol == Color.Transparent ? null : new SolidBrush( backcol ), 
				backoddbr = backodd == Color.Transparent ? null : new SolidBrush( backodd );
		Color	lfColor = lfcol == Color.Transparent ? defcolor : lfcol, lfOddColor = lfodd == Color.Transparent ? defcolor : lfodd;
		Brush	lbrush = lbcol == Color.Transparent ? null : CreateBrush( lbcol, lgrad, blockrc, StyleInherit.LblBack ),
				lbrushodd = lbodd == Color.Transparent ? null : CreateBrush( lbodd, lgrad, blockrc, StyleInherit.LblOddBack );
		// The def* variables hold the colours used for Extra cells. They start equal to the plain
		// ones and are replaced only when ExMode supplies alternatives. An odd alternative left
		// Transparent reuses the even alternative.
		Brush	defbackbr = backbr;
		Color	defforecolor = defcolor;
		Brush	defbackoddbr = backoddbr;
		Color	defoddcolor = oddColor;
		Brush	deflbrushbr = lbrush;
		Color	deflfcolor = lfColor;
		Brush	deflbrushoddbr = lbrushodd;
		Color	deflfoddcolor = lfOddColor;
		if ( style.ExMode != StyleExMode.Off ) {
			Color	backalt = style.BackEx, forealt = style.ForeEx, backoddalt = style.BackExOdd,
					foreoddalt = style.ForeExOdd;
			if ( backalt != Color.Transparent ) {
				defbackbr = new SolidBrush( backalt );
				defbackoddbr = backoddalt == Color.Transparent ? defbackbr : new SolidBrush( backoddalt );
			}
			if ( forealt != Color.Transparent ) {
				defforecolor = forealt;
				defoddcolor = foreoddalt == Color.Transparent ? defforecolor : foreoddalt;
			}
			backalt = style.LabelBackEx; forealt = style.LabelForeEx; backoddalt = style.OddLabelBackEx; 
			foreoddalt = style.OddLabelForeEx;
			if ( backalt != Color.Transparent ) {
				deflbrushbr = CreateBrush( backalt, lgradex, blockrc, StyleInherit.LblBackEx );
				deflbrushoddbr = backoddalt == Color.Transparent ? deflbrushbr 
												 : CreateBrush( backoddalt, lgradex, blockrc, StyleInherit.LblOddBackEx );
			}
			if ( forealt != Color.Transparent ) {
				deflfcolor = forealt;
				deflfoddcolor = foreoddalt == Color.Transparent ? deflfcolor : foreoddalt;
			}
		}
		Brush	hfbrush = hbcol == Color.Transparent ? null : CreateBrush( hbcol, hgrad, blockrc, StyleInherit.HdrBack );
		Color	hfColor = hfcol == Color.Transparent ? defcolor : hfcol;
		int	left = sp, lastIdx = cols.Count - 1;
		// The first visible slot, row == ScrollValue, is painted as the column header, and the
		// loop then continues with the next row.
		if ( row == prevpos ) {	// header
			if ( hfbrush != null )
				g.FillRectangle( hfbrush, sp, sp, width - sp * 2, rowh + 1 );
			g.TextRenderingHint = hdrhint;
			for ( int i = 0; i < cols.Count; ) {
				int	w, span;
				ColumnHeader col = cols[i];
				// The last column stretches to the right edge. A span merges the following
				// columns' widths, or runs to the edge when it reaches the last column. For
				// example, widths 80, 60 and 100 with span 2 at column 0 give 140, and i jumps by
				// 2.
				if ( col.Index == lastIdx )
					w = width - left;
				else
					w = col.Width;
				span = col.Span;
				if ( span > 1 ) {
					if ( i + span > lastIdx )
						w = width - left;
					else
						for ( int j = i + 1; j < i + span; j++ )
							w += cols[j].Width;
				}
				DrawString( g, col.Label, hfont, hfColor, new Rectangle( left, sp + 1, w, rowh ), null, false, col.Align );
				i += span;
				left += w;
			}
			row++;
		}

		Pen	linepen = null;
		if ( linec != Color.Transparent )
			linepen = new Pen( linec );
		// Starts one row above the first row to paint, because the loop adds rowHeight before
		// drawing. rowend is then the top of each row's slot.
		int	rowend = sp + ( row - prevpos - 1 ) * rowHeight;
		int	seldiv = -1, hilight = -1;
		bool	hilmaster = false;
		// Selection is highlighted only while no editor covers it. A selected cell sets its parent
		// row and column index. A selected top-level row has hilmaster set, which highlights every
		// cell of that row.
		if ( ! EditorVisible && selected != null && selected.Parent != null ) {
			hilight = selected.index;
			seldiv = selected.Parent.index;
			if ( selected.Parent == root ) {
				seldiv = hilight;
				hilight = -1;
				hilmaster = true;
			}
		}
		BrushCache	extbrushes = null;
		for ( ; row < end; row++ ) {
			Row r;
			rowend += rowHeight;
			Color	forecol = defcolor, lblfore;
			Brush	rowbackbr = backbr, lblbrush;
			Color	eforecol = defforecolor, elblfore = deflfcolor;
			Brush	ebackbr, elbrush;
			r = rows[row];
			lblfore = lfColor;
			lblbrush = lbrush;
			ebackbr = defbackbr ?? rowbackbr;
			elbrush = deflbrushbr ?? lblbrush;
			// Odd rows switch to the odd colour set. A row's own ForeColor and BackColor then
			// override both, and BackColor brushes come from a lazily created BrushCache that is
			// shared for this pass.
			if ( r.flags[fIsOdd] ) {
				forecol = oddColor;
				if ( backoddbr != null )
					rowbackbr = backoddbr;
				lblfore = lfOddColor;
				if ( lbrushodd != null )
					lblbrush = lbrushodd;
				eforecol = defoddcolor;
				ebackbr = defbackoddbr ?? rowbackbr;
				elblfore = deflfoddcolor;
				elbrush = deflbrushoddbr ?? lblbrush;
			}
			if ( r.ForeColor != Color.Transparent )
				forecol = r.ForeColor;
			if ( r.BackColor != Color.Transparent ) {
				if ( extbrushes == null )
					extbrushes = new BrushCache();
				rowbackbr = extbrushes[r.BackColor];
			}
			// The grid line is drawn just above this row's slot; cells start one pixel lower at
			// rowend + 1.
			if ( linepen != null )
				g.DrawLine( linepen, sp, rowend - 1, width - sp * 2, rowend - 1 );
			left = sp;
			foreach ( ColumnHeader hdr in cols ) {
				int	idx = hdr.Index, w;
				if ( idx == lastIdx )
					w = width - left;
				else
					w = hdr.Width;
				Rectangle	cell = new Rectangle( left, rowend + 1, w, rowh );
				Row	item = r[idx];
				// Extra set on the column, the row or the cell selects the ExMode colours for that
				// cell.
				bool	isExt = hdr.Extra || r.Extra || item.Extra;
				// A highlighted cell is fully painted here and skips the normal drawing, but only
				// when SelBack is set. Without it, the cell falls through to the normal branches.
				if ( row == seldiv && ( hilmaster || hdr.Index == hilight ) ) {
					Color	selback = style.SelBack;
					if ( selback != Color.Transparent ) {
						using ( Brush brush = CreateBrush( selback, style.SelGrad, blockrc, StyleInherit.SelBack ) )
							g.FillRectangle( brush, cell.X, cell.Y - 1, cell.Width, cell.Height + 1 );
						g.TextRenderingHint = hdr.Header || hdr.AsLabel ? lblhint : valhint;
						selback = style.SelFore;
						if ( selback != Color.Transparent )
							DrawString( g, item.Text, style.Selected, selback, cell, item, hdr.Header || hdr.AsLabel, hdr.Align );
						else
							DrawString( g, item.Text, style.Selected,
											hdr.Header ? hfColor : hdr.AsLabel ? ( hdr.Extra ? elblfore : lblfore )
														: ( hdr.Extra ? eforecol : forecol ), cell, item,
											hdr.Header || hdr.AsLabel, hdr.Align );
						left += w;
						continue;
					}
				}
				// The order of checks is header, then label, then value. Header cells use the
				// label font with the header colours.
				if ( hdr.Header || r.Header || item.Header ) {
					if ( hfbrush != null )
						g.FillRectangle( hfbrush, cell.X, cell.Y - 1, cell.Width, cell.Height + 1 );
					g.TextRenderingHint = lblhint;
					DrawString( g, item.Text, lfont, hfColor, cell, item, true, hdr.Align );
				}
				else if ( hdr.AsLabel || r.AsLabel || item.AsLabel ) {
					Brush bkbr = isExt ? elbrush : lblbrush;
					if ( bkbr != null )
						g.FillRectangle( bkbr, cell.X, cell.Y - 1, cell.Width, cell.Height + 1 );
					g.TextRenderingHint = lblhint;
					DrawString( g, item.Text, lfont,
									item.ForeColor != Color.Transparent ? item.ForeColor : ( isExt ? elblfore : lblfore ),
									cell, item, true, hdr.Align );
				}
				else {
					// A cell's own BackColor wins. Otherwise Extra cells use the ExMode brush, and
					// other cells ask their column, passing the row's odd flag and default brush.
					Brush bkbr = item.BackColor == Color.Transparent ? isExt ? ebackbr : hdr.GetBackBrush( r.flags[fIsOdd], rowbackbr )
													: ( extbrushes ?? (extbrushes = new BrushCache()) )[item.BackColor];
					if ( bkbr != null )
						g.FillRectangle( bkbr, cell.X, cell.Y - 1, cell.Width, cell.Height + 1 );
					g.TextRenderingHint = valhint;
					DrawString( g, item.Text, vfont,
									item.ForeColor != Color.Transparent ? item.ForeColor :
											( isExt ? eforecol : hdr.GetForeColor( r.flags[fIsOdd], forecol ) ),
									cell, item, false, hdr.Align );
				}
				left += w;
			}
		}

		// Closes the last painted row with a line at its bottom edge.
		rowend += rowHeight;
		if ( linepen != null )
			g.DrawLine( linepen, sp, rowend - 1, width - sp * 2, rowend - 1 );

		Color	midcol;
		midcol = style.MiddleLine;
		Pen	midpen = null;
		if ( midcol != Color.Transparent )
			midpen = new Pen( midcol );
		if ( midpen != null ) {
			// Vertical separators are drawn at the right edge of every column except the last.
			// Inside a span, the line starts below the header row so it does not cut a merged
			// header. With span 2 over columns 0 and 1, the line after column 0 starts at sp +
			// rowh, and the line after column 1 runs full height.
			left = sp - 1;
			int	span = 0;
			foreach ( ColumnHeader hdr in cols ) {
				if ( hdr.Index == lastIdx )
					break;
				left += hdr.Width;
				if ( span == 0 )
					span = hdr.Span;
				g.DrawLine( midpen, left, span > 1 ? sp + rowh : sp, left, rowend - 1 );
				span--;
			}
		}

		// Brushes and pens created above are released here; the identity checks skip ExMode
		// variables that refer to another brush.
		if ( extbrushes != null )
			extbrushes.Dispose();
		foreach ( ColumnHeader hdr in cols )
			hdr.ClearBrushCache();
		if ( hfbrush != null )
			hfbrush.Dispose();
		if ( lbrush != null )
			lbrush.Dispose();
		if ( lbrushodd != null )
			lbrushodd.Dispose();
		if ( deflbrushbr != lbrush && deflbrushbr != null )
			deflbrushbr.Dispose();
		if ( deflbrushoddbr != deflbrushbr && deflbrushoddbr != null )
			deflbrushoddbr.Dispose();
		if ( defbackbr != backbr && defbackbr != null )
			defbackbr.Dispose();
		if ( defbackoddbr != defbackbr && defbackoddbr != null )
			defbackoddbr.Dispose();
		if ( backoddbr != null )
			backoddbr.Dispose();
		if ( backbr != null )
			backbr.Dispose();
		if ( linepen != null )
			linepen.Dispose();
		if ( midpen != null )
			midpen.Dispose();
	}

	[ Browsable(false) ]
	public int RowHeight {
		// Outside painting, fontmath uses Font.GetHeight() without a Graphics, based on the screen
		// resolution.
		get {
			if ( rowHeight < 0 )
				fontmath( LabelFont.GetHeight(), ValueFont.GetHeight(), HeaderFont.GetHeight() );
			return rowHeight;
		}
	}

	[ Browsable(false) ]
	public int FontDiff {
		get {
			if ( rowHeight < 0 )
				fontmath( LabelFont.GetHeight(), ValueFont.GetHeight(), HeaderFont.GetHeight() );
			return fntDiff;
		}
	}

	[ Browsable(false) ]
	public int ItemsCount {
		get {
			return Rows.Count;
		}
	}

	[ Browsable(false) ]
	protected virtual int LinesCount {
		get {
			return Rows.Count;
		}
	}

	[ Browsable(false) ]
	public int ItemsVisible {
		get {
			// Counts a partly visible last row. With a 100 px height, sp 2 and rowHeight 19, this
			// gives (96 + 18) / 19 = 6.
			int	h = Height - ( InnerSpace << 1 );
			if ( h <= 0 )
				return 0;
			int	r = RowHeight;
			return ( h + r - 1 ) / r;
		}
	}

	public void RefreshRow( Row item )
	{
		// Skipped during Refresh, which repaints everything anyway, and while rows are not valid.
		// Off-screen rows are ignored, and the editor is updated when the selection is the row
		// that changed.
		if ( flags[fRepaint] || ! RowsValid )
			return;
		Rectangle rc = GetRowRect( item );
		if ( rc.Width <= 0 || rc.Height <= 0 )
			return;
		Invalidate( rc, false );
		if ( item == selected && editor != null )
			UpdateEditor( false );
	}

	public Rectangle GetRowRect( Row row )
	{
		if ( row != null && row.Grid == this ) {
			if ( TableMode )
				return GetTableRowRect( row );
			// Only rows inside the scroll window get a rectangle. Reading ItemsVisible also fills
			// the rowHeight cache before it is used below. For example, with InnerRect.Y 2,
			// rowHeight 19, index 7 and scroll 5, the top is 40.
			int	i = row.index, j = ScrollValue;
			if ( i >= j && i < j + ItemsVisible ) {
				Rectangle	rc = InnerRect;
				return new Rectangle( rc.X, rc.Y + ( i - j ) * rowHeight, rc.Width, rowHeight );
			}
		}
		return new Rectangle( HitNone, HitNone, 0, 0 );
	}

	public Rectangle GetValueRect( Row row )
	{
		if ( row != null && row.Grid == this ) {
			int	i = row.index, j = ScrollValue;
			if ( i >= j && i < j + ItemsVisible ) {
				Rectangle	rc = InnerRect;
				int			x = DivPos;
				// The value part starts 2 px right of the divider and ends at the inner right
				// edge.
				return new Rectangle( x + 2, rc.Y + ( i - j ) * rowHeight, rc.Width + rc.X - x - 2, rowHeight );
			}
		}
		return new Rectangle( HitNone, HitNone, 0, 0 );
	}

	/// <summary>
	/// Same as GetRowRect but without the visibility check. Rows above the scroll position get a
	/// negative Y, and rows below it fall past the bottom.
	/// </summary>
	protected Rectangle RowRectInternal( Row row )
	{
		if ( row != null && row.Grid == this ) {
			if ( TableMode )
				return GetTableRowRect( row );
			int	i = row.index, j = ScrollValue;
			Rectangle	rc = InnerRect;
			return new Rectangle( rc.X, rc.Y + ( i - j ) * rowHeight, rc.Width, rowHeight );
		}
		return new Rectangle( HitNone, HitNone, 0, 0 );
	}

	protected bool IsOdd( Row item ) { return item.flags[fIsOdd]; }

	[ Browsable(false) ]
	public virtual int InnerSpace {
		get {
			if ( xspace < 0 ) {
				xspace = 0;
				// Each border adds one pixel only when its style is not None and its colour is not
				// Transparent.
				if ( style.OuterBorder != Border.None && style.OuterColor != Color.Transparent )
					xspace++;
				if ( style.InnerBorder != Border.None && style.InnerColor != Color.Transparent )
					xspace++;
			}
			return xspace;
		}
	}

	[ Browsable(false) ]
	public Rectangle InnerRect {
		get {
			// Rebuilt only after a reset. It is the client area minus the border on every side and
			// the scroll bar on the right: 300×200 with sp 2 and a 17 px bar gives (2, 2, 279,
			// 196).
			if ( inner.X == HitNone ) {
				int	space = InnerSpace;
				int	scroww = ScrollBarWidth, sp2 = space << 1;
				inner.X = inner.Y = space;
				inner.Width = Width - scroww - sp2;
				inner.Height = Height - sp2;
			}
			return inner;
		}
	}

	protected override void OnPaint( PaintEventArgs pe )
	{
		// The painters change TextRenderingHint per cell, so the hint and graphics state are
		// restored before the border is drawn on top of the content.
		GraphicsState	gs = pe.Graphics.Save();
		TextRenderingHint	hint = pe.Graphics.TextRenderingHint;
		if ( TableMode )
			PaintTable( pe );
		else
			PaintProps( pe );
		// Restore state and draw borders
		pe.Graphics.TextRenderingHint = hint;
		pe.Graphics.Restore( gs );
		Draw.RoundRect( pe.Graphics, ClientRectangle, style.OuterBorder, style.OuterColor, style.InnerBorder, style.InnerColor, 0f );
		base.OnPaint( pe );
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////

}
