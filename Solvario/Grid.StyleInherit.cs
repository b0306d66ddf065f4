/*
 * Declares a 64-bit flags enum nested in the partial Grid class. Each named member besides None
 * and All holds one distinct bit. None is zero and All sets every bit, so members can be combined
 * and tested as a mask.
 */
using System;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace Solvario
{
	public partial class Grid : Control, ILangAware, IServiceProvider, IWindowsFormsEditorService
	{
		// styling
		[Flags]
		public enum StyleInherit : ulong
		{
			None           = 0,
			/// <summary>
			/// Bits 0 to 31 fit a uint literal. 1u &lt;&lt; 31 is 0x80000000 and widens to ulong
			/// unchanged.
			/// </summary>
			ExpandImage    = 1u << 0,
			CollapseImage  = 1u << 1,
			Font           = 1u << 2,
			ValueFont      = 1u << 3,
			HeaderFont     = 1u << 4,
			Selected       = 1u << 5,
			FontHint       = 1u << 6,
			ValueHint      = 1u << 7,
			HeaderHint     = 1u << 8,
			SelectHint     = 1u << 9,
			Indentation    = 1u << 10,
			ExtraSpacing   = 1u << 11,
			FirstAsEven    = 1u << 12,
			ForceOddEven   = 1u << 13,
			PreserveOddEven= 1u << 14,

			BackColor      = 1u << 15,
			BackEven       = 1u << 16,
			ForeColor      = 1u << 17,
			BackOdd        = 1u << 18,
			ForeOdd        = 1u << 19,
			SelBack        = 1u << 20,
			SelFore        = 1u << 21,
			SelValBack     = 1u << 22,
			SelValFore     = 1u << 23,
			SelPBack       = 1u << 24,
			SelPFore       = 1u << 25,
			SelPValBack    = 1u << 26,
			SelPValFore    = 1u << 27,
			SelGrad        = 1u << 28,
			LblBack        = 1u << 29,
			LblFore        = 1u << 30,
			LblOddBack     = 1u << 31,
			/// <summary>
			/// From bit 32 on, the literal must be ulong. A shift of a uint uses only the low five
			/// bits of the count, so 1u &lt;&lt; 32 would give 1 and collide with ExpandImage.
			/// </summary>
			LblOddFore     = 1uL << 32,
			LblGrad        = 1uL << 33,
			ExMode         = 1uL << 34,

			BackEx         = 1uL << 35,
			ForeEx         = 1uL << 36,
			BackExOdd      = 1uL << 37,
			ForeExOdd      = 1uL << 38,
			LblBackEx      = 1uL << 39,
			LblForeEx      = 1uL << 40,
			LblOddBackEx   = 1uL << 41,
			LblOddForeEx   = 1uL << 42,
			LblGradEx      = 1uL << 43,
			HdrBack        = 1uL << 44,
			HdrFore        = 1uL << 45,
			HdrGrad        = 1uL << 46,
			ComboGrad      = 1uL << 47,
			ListBack       = 1uL << 48,
			ListFore       = 1uL << 49,

			LeftColor      = 1uL << 50,
			LeftOdd        = 1uL << 51,
			LineColor      = 1uL << 52,
			LeftLine       = 1uL << 53,
			LineIndented   = 1uL << 54,
			MiddleLine     = 1uL << 55,

			NavLineColor   = 1uL << 56,
			NavLineWidth   = 1uL << 57,
			OuterBorder    = 1uL << 58,
			OuterColor     = 1uL << 59,
			InnerBorder    = 1uL << 60,
			InnerColor     = 1uL << 61,

			AddEmpty       = 1uL << 62,
			OddForSel      = 1uL << 63,

			/// <summary>
			/// The complement of zero, so all 64 bits are set, including bit 63 for OddForSel.
			/// </summary>
			All = ~None,
		}
	}
}
