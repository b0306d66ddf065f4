/*
 * Adds a long run of style properties to the nested style class, mixed with three read-only string
 * entries marked as headers. Each property has a private backing field and its own inheritance
 * flag. The getter asks Inherits whether the flag is set, and if so returns the same-named
 * property of Source instead of the field. The setter first clears the flag and then passes the
 * value to Set under the property's own name. The private ShouldSerialize and Reset methods follow
 * the System.ComponentModel naming convention, so a designer writes out only overridden values and
 * resetting turns inheritance back on.
 */
using System.ComponentModel;
using System.Drawing;

namespace Solvario {
	public partial class Grid {
		public partial class StyleDef: Style<Grid.StyleDef, Grid> {
			/// <summary>
			/// The label gradient is a plain int, and this setter checks no range, so any value is
			/// passed straight to Set.
			/// </summary>
			[XmlA( "lblGrad" )]
			[Display( "Label Gradient", "Gradient popisku" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
			public int LabelGrad {
				// While the LblGrad flag is set, lblGrad is ignored and Source.LabelGrad is
				// returned, so the value follows Source until this style is given its own.
				get { return  Inherits( StyleInherit.LblGrad ) ? Source.LabelGrad : lblGrad; }
				set {
					// The flag is cleared before the store so the getter reads lblGrad from then
					// on; without this line a set value would be written but stay hidden behind
					// Source.
					Inherits( StyleInherit.LblGrad, false );
					Set( "LabelGrad", ref lblGrad, value );
				}
			}

			/// <summary>
			/// Found by name through the ShouldSerialize convention; it returns true only once the
			/// property has been overridden, so inherited values are not written out by the
			/// designer.
			/// </summary>
			private bool ShouldSerializeLabelGrad() {
				return  !Inherits( StyleInherit.LblGrad );
			}

			/// <summary>
			/// This only turns inheritance back on: lblGrad keeps its last value, but the getter no
			/// longer reads it, and the next set overwrites it.
			/// </summary>
			private void ResetLabelGrad() {
				Inherits( StyleInherit.LblGrad, true );
			}

			/// <summary>
			/// A read-only entry that holds no data of its own; it carries Header = true in its
			/// Grid attribute and is hidden from code completion and from designer serialization,
			/// so only its Display text matters.
			/// </summary>
			[Display( "Selection Settings", "Nastavení výběru" )]
			[XmlNo]
			[Default( "" )]
			[ReadOnly( true )]
			[EditorBrowsable( EditorBrowsableState.Never )]
			[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
			[Grid( Header = true )]
			public string _SEL {
				// The result is constant and has no backing field or flag, so this entry never
				// differs between styles and never takes anything from Source.
				get { return ""; }
			}

			[XmlA( "selBack" )]
			[Display( "Selection Back", "Pozadí výběru" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color SelBack {
				// Worked case: if Source.SelBack is Red and nothing was set, this returns Red;
				// after SelBack = Blue the SelBack flag is cleared and it returns Blue whatever
				// Source holds.
				get { return  Inherits( StyleInherit.SelBack ) ? Source.SelBack : selBack; }
				set {
					Inherits( StyleInherit.SelBack, false );
					Set( "SelBack", ref selBack, value );
				}
			}

			/// <summary>
			/// Continuing the case above: this is false while Red is inherited and true once Blue
			/// has been set.
			/// </summary>
			private bool ShouldSerializeSelBack() {
				return  !Inherits( StyleInherit.SelBack );
			}

			/// <summary>
			/// Continuing: after this call the getter returns Source's Red again and
			/// ShouldSerializeSelBack turns false, while selBack still holds Blue unread.
			/// </summary>
			private void ResetSelBack() {
				Inherits( StyleInherit.SelBack, true );
			}

			[XmlA( "selFore" )]
			[Display( "Selection Fore", "Text výběru" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color SelFore {
				get { return  Inherits( StyleInherit.SelFore ) ? Source.SelFore : selFore; }
				set {
					Inherits( StyleInherit.SelFore, false );
					Set( "SelFore", ref selFore, value );
				}
			}

			private bool ShouldSerializeSelFore() {
				return  !Inherits( StyleInherit.SelFore );
			}

			private void ResetSelFore() {
				Inherits( StyleInherit.SelFore, true );
			}

			[XmlA( "selBack2" )]
			[Display( "Selection Value Back", "Pozadí hodnoty výběru" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color SelValBack {
				// Backing field names do not always match property names: SelValBack stores into
				// selBack2, which matches its XmlA key rather than the property, so check that the
				// getter and setter agree when renaming either.
				get { return  Inherits( StyleInherit.SelValBack ) ? Source.SelValBack : selBack2; }
				set {
					Inherits( StyleInherit.SelValBack, false );
					// The string passed to Set is the property name, not the field or XML key, and
					// every setter in this class follows that. The literal is not checked by the
					// compiler, so it must be changed by hand with a rename.
					Set( "SelValBack", ref selBack2, value );
				}
			}

			private bool ShouldSerializeSelValBack() {
				return  !Inherits( StyleInherit.SelValBack );
			}

			private void ResetSelValBack() {
				Inherits( StyleInherit.SelValBack, true );
			}

			[XmlA( "selFore2" )]
			[Display( "Selection Value Fore", "Text hodnoty výběru" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color SelValFore {
				get { return  Inherits( StyleInherit.SelValFore ) ? Source.SelValFore : selFore2; }
				set {
					Inherits( StyleInherit.SelValFore, false );
					Set( "SelValFore", ref selFore2, value );
				}
			}

			private bool ShouldSerializeSelValFore() {
				return  !Inherits( StyleInherit.SelValFore );
			}

			private void ResetSelValFore() {
				Inherits( StyleInherit.SelValFore, true );
			}

			[XmlA( "pseBack" )]
			[Display( "Selection Parent's Back", "Pozadí nadřazeného výběru" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color SelPBack {
				// The parent-selection group stores into the pse fields, and each of its four
				// properties has its own flag, so they can be inherited or overridden one by one.
				get { return  Inherits( StyleInherit.SelPBack ) ? Source.SelPBack : pseBack; }
				set {
					Inherits( StyleInherit.SelPBack, false );
					Set( "SelPBack", ref pseBack, value );
				}
			}

			private bool ShouldSerializeSelPBack() {
				return  !Inherits( StyleInherit.SelPBack );
			}

			private void ResetSelPBack() {
				Inherits( StyleInherit.SelPBack, true );
			}

			[XmlA( "pseFore" )]
			[Display( "Selection Parent's Fore", "Text nadřazeného výběru" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color SelPFore {
				get { return  Inherits( StyleInherit.SelPFore ) ? Source.SelPFore : pseFore; }
				set {
					Inherits( StyleInherit.SelPFore, false );
					Set( "SelPFore", ref pseFore, value );
				}
			}

			private bool ShouldSerializeSelPFore() {
				return  !Inherits( StyleInherit.SelPFore );
			}

			private void ResetSelPFore() {
				Inherits( StyleInherit.SelPFore, true );
			}

			[XmlA( "pseBack2" )]
			[Display( "Selection Parent's Value Back", "Pozadí hodnoty nadřazeného výběru" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color SelPValBack {
				get { return  Inherits( StyleInherit.SelPValBack ) ? Source.SelPValBack : pseBack2; }
				set {
					Inherits( StyleInherit.SelPValBack, false );
					Set( "SelPValBack", ref pseBack2, value );
				}
			}

			private bool ShouldSerializeSelPValBack() {
				return  !Inherits( StyleInherit.SelPValBack );
			}

			private void ResetSelPValBack() {
				Inherits( StyleInherit.SelPValBack, true );
			}

			[XmlA( "pseFore2" )]
			[Display( "Selection Parent's Value Fore", "Text hodnoty nadřazeného výběru" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color SelPValFore {
				get { return  Inherits( StyleInherit.SelPValFore ) ? Source.SelPValFore : pseFore2; }
				set {
					Inherits( StyleInherit.SelPValFore, false );
					Set( "SelPValFore", ref pseFore2, value );
				}
			}

			private bool ShouldSerializeSelPValFore() {
				return  !Inherits( StyleInherit.SelPValFore );
			}

			private void ResetSelPValFore() {
				Inherits( StyleInherit.SelPValFore, true );
			}

			[XmlA( "selGrad" )]
			[Display( "Selection Gradient", "Gradient výběru" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public int SelGrad {
				// SelGrad, like the other gradient properties here, is a plain int passed through
				// unchanged from Source or from selGrad.
				get { return  Inherits( StyleInherit.SelGrad ) ? Source.SelGrad : selGrad; }
				set {
					Inherits( StyleInherit.SelGrad, false );
					Set( "SelGrad", ref selGrad, value );
				}
			}

			private bool ShouldSerializeSelGrad() {
				return  !Inherits( StyleInherit.SelGrad );
			}

			private void ResetSelGrad() {
				Inherits( StyleInherit.SelGrad, true );
			}

			/// <summary>
			/// Second header entry: like _SEL, it returns a constant and holds no state.
			/// </summary>
			[Display( "Extra Color Settings", "Nastavení extra barvy (zvýrazněné)" )]
			[XmlNo]
			[Default( "" )]
			[ReadOnly( true )]
			[EditorBrowsable( EditorBrowsableState.Never )]
			[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
			[Grid( Header = true )]
			public string _EX {
				get { return ""; }
			}

			[XmlA( "extra" )]
			[Display( "Extra Color Mode", "Režim extra barvy" )]
            [Grid( Ex = true, Refresh = "Inherit,Specialize" )]
            public Grid.StyleExMode ExMode {
				// ExMode inherits like the colours do: while its flag is set, the mode comes from
				// Source. This means the mode and the extra colours below can each be inherited or
				// overridden separately.
				get { return  Inherits( StyleInherit.ExMode ) ? Source.ExMode : ex; }
				set {
					Inherits( StyleInherit.ExMode, false );
					Set( "ExMode", ref ex, value );
				}
			}

			private bool ShouldSerializeExMode() {
				return  !Inherits( StyleInherit.ExMode );
			}

			private void ResetExMode() {
				Inherits( StyleInherit.ExMode, true );
			}

			[XmlA( "exback" )]
			[Display( "Extra Back", "Extra pozadí" )]
            [Grid( Ex = true, Refresh = "Inherit,Specialize" )]
            public Color BackEx {
				// BackEx is kept in backX and BackExOdd in backY; the X and Y suffixes here and in
				// the label group pair a plain value with its Odd counterpart.
				get { return  Inherits( StyleInherit.BackEx ) ? Source.BackEx : backX; }
				set {
					Inherits( StyleInherit.BackEx, false );
					Set( "BackEx", ref backX, value );
				}
			}

			private bool ShouldSerializeBackEx() {
				return  !Inherits( StyleInherit.BackEx );
			}

			private void ResetBackEx() {
				Inherits( StyleInherit.BackEx, true );
			}

			[XmlA( "exfore" )]
			[Display( "Extra Fore", "Extra text" )]
			[Grid( Ex = true, Odd = false, Refresh = "Inherit,Specialize" )]
			public Color ForeEx {
				get { return  Inherits( StyleInherit.ForeEx ) ? Source.ForeEx : foreX; }
				set {
					Inherits( StyleInherit.ForeEx, false );
					Set( "ForeEx", ref foreX, value );
				}
			}

			private bool ShouldSerializeForeEx() {
				return  !Inherits( StyleInherit.ForeEx );
			}

			private void ResetForeEx() {
				Inherits( StyleInherit.ForeEx, true );
			}

			[XmlA( "x2back" )]
			[Display( "Extra Odd Back", "Extra pozadí lichých" )]
			[Grid( Ex = true, Refresh = "Inherit,Specialize" )]
			public Color BackExOdd {
				get { return  Inherits( StyleInherit.BackExOdd ) ? Source.BackExOdd : backY; }
				set {
					Inherits( StyleInherit.BackExOdd, false );
					Set( "BackExOdd", ref backY, value );
				}
			}

			private bool ShouldSerializeBackExOdd() {
				return  !Inherits( StyleInherit.BackExOdd );
			}

			private void ResetBackExOdd() {
				Inherits( StyleInherit.BackExOdd, true );
			}

			[XmlA( "x2fore" )]
			[Display( "Extra Odd Fore", "Extra text lichých" )]
			[Grid( Ex = true, Odd = false, Refresh = "Inherit,Specialize" )]
			public Color ForeExOdd {
				// ForeExOdd keeps its value in foreY and, like its siblings, has its own flag,
				// ForeExOdd.
				get { return  Inherits( StyleInherit.ForeExOdd ) ? Source.ForeExOdd : foreY; }
				set {
					Inherits( StyleInherit.ForeExOdd, false );
					Set( "ForeExOdd", ref foreY, value );
				}
			}

			private bool ShouldSerializeForeExOdd() {
				return  !Inherits( StyleInherit.ForeExOdd );
			}

			private void ResetForeExOdd() {
				Inherits( StyleInherit.ForeExOdd, true );
			}

			[XmlA( "xlBack" )]
			[Display( "Extra Label Back", "Extra pozadí popisku" )]
			[Grid( Ex = true, Refresh = "Inherit,Specialize" )]
			public Color LabelBackEx {
				// Some flag names are shortened, such as LblBackEx for LabelBackEx. The getter,
				// setter, ShouldSerialize and Reset of one property must all name the same flag,
				// or a set value would stay hidden or a reset would restore the wrong property.
				get { return  Inherits( StyleInherit.LblBackEx ) ? Source.LabelBackEx : lblBackX; }
				set {
					Inherits( StyleInherit.LblBackEx, false );
					Set( "LabelBackEx", ref lblBackX, value );
				}
			}

			private bool ShouldSerializeLabelBackEx() {
				return  !Inherits( StyleInherit.LblBackEx );
			}

			private void ResetLabelBackEx() {
				Inherits( StyleInherit.LblBackEx, true );
			}

			[XmlA( "xlFore" )]
			[Display( "Extra Label Fore", "Extra text popisku" )]
			[Grid( Ex = true, Odd = false, Refresh = "Inherit,Specialize" )]
			public Color LabelForeEx {
				get { return  Inherits( StyleInherit.LblForeEx ) ? Source.LabelForeEx : lblForeX; }
				set {
					Inherits( StyleInherit.LblForeEx, false );
					Set( "LabelForeEx", ref lblForeX, value );
				}
			}

			private bool ShouldSerializeLabelForeEx() {
				return  !Inherits( StyleInherit.LblForeEx );
			}

			private void ResetLabelForeEx() {
				Inherits( StyleInherit.LblForeEx, true );
			}

			[XmlA( "xlBack2" )]
			[Display( "Extra Odd Label Back", "Extra pozadí lichého popisku" )]
			[Grid( Ex = true, Refresh = "Inherit,Specialize" )]
			public Color OddLabelBackEx {
				// OddLabelBackEx pairs the LblOddBackEx flag with the lblBackY field; the three
				// names differ in word order and spelling, so keep them together when editing.
				get { return  Inherits( StyleInherit.LblOddBackEx ) ? Source.OddLabelBackEx : lblBackY; }
				set {
					Inherits( StyleInherit.LblOddBackEx, false );
					Set( "OddLabelBackEx", ref lblBackY, value );
				}
			}

			private bool ShouldSerializeOddLabelBackEx() {
				return  !Inherits( StyleInherit.LblOddBackEx );
			}

			private void ResetOddLabelBackEx() {
				Inherits( StyleInherit.LblOddBackEx, true );
			}

			[XmlA( "xlFore2" )]
			[Display( "Extra Odd Label Fore", "Extra text lichého popisku" )]
			[Grid( Ex = true, Odd = false, Refresh = "Inherit,Specialize" )]
			public Color OddLabelForeEx {
				get { return  Inherits( StyleInherit.LblOddForeEx ) ? Source.OddLabelForeEx : lblForeY; }
				set {
					Inherits( StyleInherit.LblOddForeEx, false );
					Set( "OddLabelForeEx", ref lblForeY, value );
				}
			}

			private bool ShouldSerializeOddLabelForeEx() {
				return  !Inherits( StyleInherit.LblOddForeEx );
			}

			private void ResetOddLabelForeEx() {
				Inherits( StyleInherit.LblOddForeEx, true );
			}

			[XmlA( "lblGradEx" )]
			[Display( "Extra Label Gradient", "Extra gradient popisku" )]
            [Grid( Ex = true, Odd = false, Refresh = "Inherit,Specialize" )]
            public int LabelGradEx {
				// LabelGradEx has a flag separate from LblGrad, so the extra label gradient can be
				// overridden while the plain label gradient still inherits, or the other way
				// round.
				get { return  Inherits( StyleInherit.LblGradEx ) ? Source.LabelGradEx : lblGradEx; }
				set {
					Inherits( StyleInherit.LblGradEx, false );
					Set( "LabelGradEx", ref lblGradEx, value );
				}
			}

			private bool ShouldSerializeLabelGradEx() {
				return  !Inherits( StyleInherit.LblGradEx );
			}

			private void ResetLabelGradEx() {
				Inherits( StyleInherit.LblGradEx, true );
			}

			/// <summary>
			/// Third header entry; like _SEL and _EX, it returns a constant and holds no state.
			/// </summary>
			[Display( "Other Settings", "Ostatní nastavení" )]
			[XmlNo]
			[Default( "" )]
			[ReadOnly( true )]
			[EditorBrowsable( EditorBrowsableState.Never )]
			[DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
			[Grid( Header = true )]
			public string _OTHER {
				get { return ""; }
			}

			[XmlA( "hdrBack" )]
			[Display( "Header Back", "Pozadí nadpisu" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color HeaderBack {
				// HeaderBack reads hdrBack only after a set; until then it mirrors
				// Source.HeaderBack.
				get { return  Inherits( StyleInherit.HdrBack ) ? Source.HeaderBack : hdrBack; }
				set {
					Inherits( StyleInherit.HdrBack, false );
					Set( "HeaderBack", ref hdrBack, value );
				}
			}

			private bool ShouldSerializeHeaderBack() {
				return  !Inherits( StyleInherit.HdrBack );
			}

			private void ResetHeaderBack() {
				Inherits( StyleInherit.HdrBack, true );
			}

			[XmlA( "hdrFore" )]
			[Display( "Header Fore", "Text nadpisu" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color HeaderFore {
				get { return  Inherits( StyleInherit.HdrFore ) ? Source.HeaderFore : hdrFore; }
				set {
					Inherits( StyleInherit.HdrFore, false );
					Set( "HeaderFore", ref hdrFore, value );
				}
			}

			private bool ShouldSerializeHeaderFore() {
				return  !Inherits( StyleInherit.HdrFore );
			}

			private void ResetHeaderFore() {
				Inherits( StyleInherit.HdrFore, true );
			}

			[XmlA( "hdrGrad" )]
			[Display( "Header Gradient", "Gradient nadpisu" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public int HeaderGrad {
				get { return  Inherits( StyleInherit.HdrGrad ) ? Source.HeaderGrad : hdrGrad; }
				set {
					Inherits( StyleInherit.HdrGrad, false );
					Set( "HeaderGrad", ref hdrGrad, value );
				}
			}

			private bool ShouldSerializeHeaderGrad() {
				// Written without the extra space seen in the other ShouldSerialize methods, but
				// it behaves the same: true only when HdrGrad is not inherited.
				return !Inherits( StyleInherit.HdrGrad );
			}

			private void ResetHeaderGrad() {
				Inherits( StyleInherit.HdrGrad, true );
			}

			[XmlA( "cmbGrad" )]
			[Display( "Combo Value Gradient", "Gradient výčtového typu" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public int ComboGrad {
				// ComboGrad has no Odd = false in its Grid attribute, unlike HeaderGrad and
				// SelGrad, but its inheritance logic is the same.
				get { return  Inherits( StyleInherit.ComboGrad ) ? Source.ComboGrad : cmbGrad; }
				set {
					Inherits( StyleInherit.ComboGrad, false );
					Set( "ComboGrad", ref cmbGrad, value );
				}
			}

			private bool ShouldSerializeComboGrad() {
				return  !Inherits( StyleInherit.ComboGrad );
			}

			private void ResetComboGrad() {
				Inherits( StyleInherit.ComboGrad, true );
			}

			[XmlA( "listBack" )]
			[Display( "Drop Down List Back", "Pozadí vyskakovacího seznamu" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color ListBack {
				// ListBack and ListFore store into boxBack and boxFore, so search for those field
				// names when tracing where the list colours are kept.
				get { return  Inherits( StyleInherit.ListBack ) ? Source.ListBack : boxBack; }
				set {
					Inherits( StyleInherit.ListBack, false );
					Set( "ListBack", ref boxBack, value );
				}
			}

			private bool ShouldSerializeListBack() {
				return  !Inherits( StyleInherit.ListBack );
			}

			private void ResetListBack() {
				Inherits( StyleInherit.ListBack, true );
			}

			[XmlA( "listFore" )]
			[Display( "Drop Down List Fore", "Text vyskakovacího seznamu" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color ListFore {
				get { return  Inherits( StyleInherit.ListFore ) ? Source.ListFore : boxFore; }
				set {
					Inherits( StyleInherit.ListFore, false );
					Set( "ListFore", ref boxFore, value );
				}
			}

			private bool ShouldSerializeListFore() {
				return  !Inherits( StyleInherit.ListFore );
			}

			private void ResetListFore() {
				Inherits( StyleInherit.ListFore, true );
			}

			[XmlA( "left" )]
			[Display( "Left Column Color", "Barva levého pruhu" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color LeftColor {
				// LeftColor and LeftOdd use the fields left and left2 with separate flags, so the
				// odd variant can inherit while the plain one is overridden.
				get { return  Inherits( StyleInherit.LeftColor ) ? Source.LeftColor : left; }
				set {
					Inherits( StyleInherit.LeftColor, false );
					Set( "LeftColor", ref left, value );
				}
			}

			private bool ShouldSerializeLeftColor() {
				return  !Inherits( StyleInherit.LeftColor );
			}

			private void ResetLeftColor() {
				Inherits( StyleInherit.LeftColor, true );
			}

			[XmlA( "left2" )]
			[Display( "Left Odd Column Color", "Barva lichého levého pruhu" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color LeftOdd {
				get { return  Inherits( StyleInherit.LeftOdd ) ? Source.LeftOdd : left2; }
				set {
					Inherits( StyleInherit.LeftOdd, false );
					Set( "LeftOdd", ref left2, value );
				}
			}

			private bool ShouldSerializeLeftOdd() {
				return  !Inherits( StyleInherit.LeftOdd );
			}

			private void ResetLeftOdd() {
				Inherits( StyleInherit.LeftOdd, true );
			}

			[XmlA( "line" )]
			[Display( "Horizontal Line Color", "Barva horizontálních čar" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Color LineColor {
				// LineColor stores into line, while the vertical line colour below uses line2
				// under the name LeftLine, so line and line2 belong to different properties.
				get { return  Inherits( StyleInherit.LineColor ) ? Source.LineColor : line; }
				set {
					Inherits( StyleInherit.LineColor, false );
					Set( "LineColor", ref line, value );
				}
			}

			private bool ShouldSerializeLineColor() {
				return  !Inherits( StyleInherit.LineColor );
			}

			private void ResetLineColor() {
				Inherits( StyleInherit.LineColor, true );
			}

			[XmlA( "lni" )]
			[Display( "Indent Lines", "Odsadit čáry" )]
			[Grid( Odd = false, Refresh = "Inherit,Specialize" )]
			public bool LineIndented {
				// For a bool, inheriting and an explicit false are different states: setting false
				// clears the flag and stops following Source, even when Source is true.
				get { return  Inherits( StyleInherit.LineIndented ) ? Source.LineIndented : lineIndented; }
				set {
					Inherits( StyleInherit.LineIndented, false );
					Set( "LineIndented", ref lineIndented, value );
				}
			}

			private bool ShouldSerializeLineIndented() {
				return  !Inherits( StyleInherit.LineIndented );
			}

			private void ResetLineIndented() {
				Inherits( StyleInherit.LineIndented, true );
			}

			[XmlA( "line2" )]
			[Display( "Vertical Line Color", "Barva vertikálních čar" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color LeftLine {
				// Shown as the vertical line colour but named LeftLine, with the flag LeftLine and
				// the field line2.
				get { return  Inherits( StyleInherit.LeftLine ) ? Source.LeftLine : line2; }
				set {
					Inherits( StyleInherit.LeftLine, false );
					Set( "LeftLine", ref line2, value );
				}
			}

			private bool ShouldSerializeLeftLine() {
				return  !Inherits( StyleInherit.LeftLine );
			}

			private void ResetLeftLine() {
				Inherits( StyleInherit.LeftLine, true );
			}

			[XmlA( "mline" )]
			[Display( "Middle Line Color", "Barva prostřední čary" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color MiddleLine {
				// MiddleLine reads mline once it has been overridden, and Source.MiddleLine
				// otherwise.
				get { return  Inherits( StyleInherit.MiddleLine ) ? Source.MiddleLine : mline; }
				set {
					Inherits( StyleInherit.MiddleLine, false );
					Set( "MiddleLine", ref mline, value );
				}
			}

			private bool ShouldSerializeMiddleLine() {
				return  !Inherits( StyleInherit.MiddleLine );
			}

			private void ResetMiddleLine() {
				Inherits( StyleInherit.MiddleLine, true );
			}

			[XmlA( "nline" )]
			[Display( "Navigation Line Color", "Barva navigační čáry" )]
            [Grid( Odd = false, Refresh = "Inherit,Specialize" )]
            public Color NavLineColor {
				get { return  Inherits( StyleInherit.NavLineColor ) ? Source.NavLineColor : nline; }
				set {
					Inherits( StyleInherit.NavLineColor, false );
					Set( "NavLineColor", ref nline, value );
				}
			}

			private bool ShouldSerializeNavLineColor() {
				return  !Inherits( StyleInherit.NavLineColor );
			}

			private void ResetNavLineColor() {
				Inherits( StyleInherit.NavLineColor, true );
			}

			[XmlA( "nwidth" )]
			[Display( "Navigation Line Width", "Šířka navigační čáry" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public int NavLineWidth {
				// This setter checks no bounds, so a zero or negative width reaches Set unchanged;
				// while the property inherits, whatever Source.NavLineWidth holds is returned.
				get { return  Inherits( StyleInherit.NavLineWidth ) ? Source.NavLineWidth : nwidth; }
				set {
					Inherits( StyleInherit.NavLineWidth, false );
					Set( "NavLineWidth", ref nwidth, value );
				}
			}

			private bool ShouldSerializeNavLineWidth() {
				// Same rule as the others despite the missing space: serialize only when
				// NavLineWidth has been overridden.
				return !Inherits( StyleInherit.NavLineWidth );
			}

			private void ResetNavLineWidth() {
				Inherits( StyleInherit.NavLineWidth, true );
			}

			[XmlA( "oborder" )]
			[Display( "Outer Border", "Vnější okraj" )]
            [Grid( Refresh = "Inherit,Specialize" )]
            public Border OuterBorder {
				// The Border is returned from bOuter or from Source.OuterBorder with no conversion
				// in between.
				get { return  Inherits( StyleInherit.OuterBorder ) ? Source.OuterBorder : bOuter; }
				set {
					Inherits( StyleInherit.OuterBorder, false );
					Set( "OuterBorder", ref bOuter, value );
				}
			}

			/// <summary>
			/// Last of the ShouldSerialize and Reset pairs. As with every pair in this class, the
			/// flag alone decides, not a comparison of bOuter with Source.OuterBorder.
			/// </summary>
			private bool ShouldSerializeOuterBorder() {
				return  !Inherits( StyleInherit.OuterBorder );
			}

			/// <summary>
			/// This resets inheritance only; bOuter is not cleared and simply goes unread until the
			/// next set.
			/// </summary>
			private void ResetOuterBorder() {
				Inherits( StyleInherit.OuterBorder, true );
			}
		}
	}
}
