/*
 * Keeps static state for the display culture and the helpers that depend on it. A change made
 * through Info, Curr or cz goes to setCulture. When needed, setCulture runs doSetCulture on the
 * first open form's thread. doSetCulture refreshes the cached czsk and knownCulture flags, sets
 * the thread cultures, raises Changed and walks every open form so ILangAware controls get
 * OnLangChanged. A nesting counter driven by Serializing makes Info and the parsing helpers use
 * XxInfo. The p-prefixed extensions parse numbers and may read a single comma as the decimal
 * point.
 */
using System;
using System.Windows.Forms;

#nullable enable

namespace Solvario
{
	using System.Globalization;
	using System.Text;

	/// <summary>Internationalization services.</summary>
	public static class Lang
	{
		/// <summary>
		/// LCIDs used by Curr; CZ, EN, DE and XX map to the preconfigured CultureInfo fields below.
		/// </summary>
		public const int XX = 0x7F;
		public const int CZ = 0x0405;
		public const int SK = 0x041B;
		public const int EN = 0x0409;
		public const int DE = 0x0407;

		public const NumberStyles DefaultNumberStyle = NumberStyles.Float;

		/// <summary>
		/// Captured once when the type initializes, so later changes to the thread's UI culture are
		/// not reflected here. Info falls back to this value when assigned null.
		/// </summary>
		public static readonly CultureInfo UiInfo = CultureInfo.CurrentUICulture;
		/// <summary>
		/// Created with user overrides off and not read-only, which lets the static constructor
		/// change their group separators.
		/// </summary>
		public static readonly CultureInfo XxInfo = new(XX, false);
		public static readonly CultureInfo CzInfo = new(CZ, false);
		public static readonly CultureInfo EnInfo = new(EN, false);
		public static readonly CultureInfo DeInfo = new(DE, false);

		/// <summary>
		/// The chosen culture, read directly by Curr and through Info when not serializing.
		/// </summary>
		private static CultureInfo info = UiInfo;
		private static bool czsk;
		private static bool knownCulture;
		private static int serializing;

		public static CultureInfo Info
		{
			// While any serialization is active, every caller sees XxInfo regardless of the chosen
			// culture.
			get => serializing > 0 ? XxInfo : info;
			set
			{
				// Null resets to the captured UI culture. Assigning the same instance does
				// nothing, but an equal culture in another instance still triggers a full change.
				if (value == null)
					value = UiInfo;
				if (ReferenceEquals(info, value))
					return;
				setCulture(value);
			}
		}

		/// <summary>
		/// Static field initializers run before this body, so the culture fields already exist.
		/// Space group separators keep a grouped number such as 1,234 from being turned into 1.234
		/// by pnumstr when the text is parsed back.
		/// </summary>
		static Lang()
		{
			XxInfo.NumberFormat.NumberGroupSeparator = " ";
			XxInfo.NumberFormat.CurrencyGroupSeparator = " ";
			XxInfo.NumberFormat.PercentGroupSeparator = " ";

			EnInfo.NumberFormat.NumberGroupSeparator = " ";
			EnInfo.NumberFormat.CurrencyGroupSeparator = " ";
			EnInfo.NumberFormat.PercentGroupSeparator = " ";
			int lcid = (info = UiInfo).LCID;
			czsk = (lcid == CZ) || (lcid == SK);
			// knownCulture holds when the group separator contains neither '.' nor ',' and the
			// decimal separator contains one of them. A culture with '.' grouping and ',' decimals
			// fails the rule, so parsing falls back to that culture's own rules.
			knownCulture = !STR.ContainsAny(info.NumberFormat.NumberGroupSeparator, '.', ',') &&
							STR.ContainsAny(info.NumberFormat.NumberDecimalSeparator, '.', ',');
		}

		public static int Curr
		{
			// Compares and reports LCIDs only, not culture instances.
			get => info.LCID;
			set
			{
				if (Curr != value)
				{
					CultureInfo info;
					switch (value)
					{
						// Unlisted LCIDs, SK included, build a new CultureInfo, which throws for
						// an LCID the system does not support. Listed ones reuse the preconfigured
						// instances, so their separator changes apply.
						default: info = new CultureInfo(value); break;
						case CZ: info = CzInfo; break;
						case EN: info = EnInfo; break;
						case DE: info = DeInfo; break;
						case XX: info = XxInfo; break;
					}
					setCulture(info);
				}
			}
		}

		/// <summary>Use only in single-user presentation-only situations.</summary>
		public static bool cz
		{
			// Returns false while serializing, even when the chosen culture is Czech or Slovak.
			get => czsk && serializing == 0;
			set
			{
				if (value)
					Info = CzInfo;
				else
				{
					// Clearing switches to EnInfo only when the current culture is Czech or
					// Slovak; any other culture is kept.
					if (czsk)
						Info = EnInfo;
				}
			}
		}

		[Obsolete("Use static property cz.")]
		public static bool CzUi
		{
			// Unlike cz, this getter ignores the serializing counter.
			get => czsk;
			set => cz = value;
		}

		[Obsolete("Use static property cz.")]
		public static bool Cz
		{
			get => cz;
			set => cz = value;
		}

		/// <summary>
		/// With a culture, checks its LCID; with null, reports the current state the way cz does.
		/// </summary>
		public static bool IsCzSk(CultureInfo? culture)
		{
			if (culture is not null)
				return culture.LCID is CZ or SK;
			return czsk && serializing == 0;
		}

		/// <summary>
		/// Null means the current state, which is true while serializing.
		/// </summary>
		public static bool IsInv(CultureInfo? culture)
		{
			if (culture is not null)
				return culture.LCID == XX;
			return serializing > 0;
		}

		/// <summary>
		/// Applies the same rule as knownCulture. A format passing it lets input be normalized by
		/// pnumstr and parsed with XxInfo.
		/// </summary>
		public static bool GoodNumberFormat(NumberFormatInfo info)
		{
			return !STR.ContainsAny(info.NumberGroupSeparator, '.', ',') &&
					STR.ContainsAny(info.NumberDecimalSeparator, '.', ',');
		}

		public static bool GoodNumberFormat(CultureInfo? info)
		{
			// Null checks Info, which is XxInfo while serializing.
			return GoodNumberFormat((info ?? Info).NumberFormat);
		}


		public static event EventHandler? Changed;

		private static void setCulture(CultureInfo info)
		{
			try
			{
				// With no open form the indexer throws, and the empty catch falls through to a
				// direct call. When the first form belongs to another thread, the change runs
				// there through Invoke, so that thread's cultures are the ones set.
				Form f = Application.OpenForms[0]!;
				if ((f is not null) && f.InvokeRequired)
				{
					f.Invoke(new Action<CultureInfo>(doSetCulture), info);
					return;
				}
			}
			catch { }
			doSetCulture(info);
		}

		private static void doSetCulture(CultureInfo info)
		{
			// The cached flags are updated before the event is raised, so Changed handlers and
			// notified controls already see the new culture.
			czsk = IsCzSk(Lang.info = info);
			knownCulture = GoodNumberFormat(info);
			var t = System.Threading.Thread.CurrentThread;
			// Only the current thread's cultures change; other threads keep theirs.
			t.CurrentCulture = info;
			t.CurrentUICulture = info;
			PropsAttribute.ClearPropDescs();
			InvokeUtils.SafeInvoke(Changed, typeof(Lang), EventArgs.Empty);
			// Every open form tree is walked after the event has been raised.
			foreach (Form f in Application.OpenForms)
				notify(f);
		}

		/// <summary>
		/// Exceptions from OnLangChanged are swallowed, so one control cannot stop the rest of the
		/// walk.
		/// </summary>
		private static void call(ILangAware? face)
		{
			if (face is null)
				return;
			if (face is not null)
			{
				try { face.OnLangChanged(typeof(Lang), EventArgs.Empty); }
				catch { }
			}
		}

		/// <summary>
		/// Children are visited before the control itself, and only when it is not ILangAware or
		/// asks for recursion through LangRecursiveNotify. Tool strip items and a form's
		/// MainMenuStrip are walked the same way.
		/// </summary>
		public static void notify(Control? ctl)
		{
			if (ctl is null)
				return;

			var face = ctl as ILangAware;
			if ((face is null) || face.LangRecursiveNotify)
			{
				foreach (Control c in ctl.Controls)
					notify(c);
				if (ctl is ToolStrip strip)
				{
					foreach (ToolStripItem item in strip.Items)
						notify(item);
				}
				if (ctl is Form form)
					notify(form.MainMenuStrip);
			}

			call(face);
		}

		/// <summary>
		/// Drop-down items are visited before the item itself, under the same LangRecursiveNotify
		/// rule.
		/// </summary>
		public static void notify(ToolStripItem? ctl)
		{
			if (ctl is null)
				return;

			var face = ctl as ILangAware;
			if ((face is null) || face.LangRecursiveNotify)
			{
				if (ctl is ToolStripDropDownItem ddi)
				{
					foreach (ToolStripItem item in ddi.DropDownItems)
						notify(item);
				}
			}

			call(face);
		}


		/// <summary>
		/// Acts as a nesting counter. Two true assignments need two false ones before Info and
		/// parsing return to the chosen culture. Assigning false with the counter at zero goes to
		/// Throw.State.
		/// </summary>
		public static bool Serializing
		{
			get => serializing > 0;
			set
			{
				if (value)
					serializing++;
				else
				{
					if (serializing > 0)
						serializing--;
					else
						Throw.State();
				}
			}
		}

		///<summary>Prepare string for parsing.</summary>
		public static string pnumstr(this string str)
		{
			// Counts dots and commas to decide whether a lone comma is the decimal point.
			int npt = 0, ncm = 0;
			foreach (char ch in str)
			{
				if (ch == '.') npt++;
				if (ch == ',') ncm++;
			}
			// Only text with exactly one comma and no dot is rewritten. "3,5" becomes "3.5", while
			// "1,234.5" and "1,2,3" are returned unchanged.
			if ((ncm != 1) || (npt != 0)) return str;
			return str.Replace(',', '.');
		}

		///<summary>Parse s float using invariant format.</summary>
		public static float pfloat(this string str)
		{
			// When not serializing and the culture fails the knownCulture rule, the text is parsed
			// with the thread culture and no comma rewriting. Otherwise it is normalized and
			// parsed with XxInfo.
			if ((serializing <= 0) && !knownCulture)
				return float.Parse(str);
			return float.Parse(pnumstr(str), XxInfo);
		}

		///<summary>Parse s float using invariant format.</summary>
		public static float pfloat(this string str, float mul)
			=> pfloat(str) * mul;

		///<summary>Parse s double using invariant format.</summary>
		public static double pdouble(this string str)
		{
			if ((serializing <= 0) && !knownCulture)
				return double.Parse(str);
			return double.Parse(pnumstr(str), XxInfo);
		}

		///<summary>Parse s double using invariant format.</summary>
		public static double pdouble(this string str, double mul)
			=> pdouble(str) * mul;






		///<summary>Parse s float using invariant format.</summary>
		public static bool pfloat(this string str, out float result)
		{
			// Takes the same branch as pfloat, but failure returns false instead of throwing.
			if ((serializing <= 0) && !knownCulture)
				return float.TryParse(str, out result);
			return float.TryParse(pnumstr(str), System.Globalization.NumberStyles.Float, XxInfo, out result);
		}

		///<summary>Parse s float using invariant format.</summary>
		public static bool pfloat(this string str, float mul, out float result)
		{
			// On failure the result is left unscaled and false is returned.
			if (!pfloat(str, out result))
				return false;
			result *= mul;
			return true;
		}

		///<summary>Parse s double using invariant format.</summary>
		public static bool pdouble(this string str, out double result)
		{
			if ((serializing <= 0) && !knownCulture)
				return double.TryParse(str, out result);
			return double.TryParse(pnumstr(str), System.Globalization.NumberStyles.Float, XxInfo, out result);
		}

		///<summary>Parse s double using invariant format.</summary>
		public static bool pdouble(this string str, double mul, out double result)
		{
			if (!pdouble(str, out result))
				return false;
			result *= mul;
			return true;
		}







		///<summary>Parse s float using invariant format.</summary>
		public static float pfloat(this string str, CultureInfo? info)
		{
			// Works like pfloat(string) but tests the given culture instead of the cached flag;
			// null tests Info.
			if ((serializing <= 0) && !GoodNumberFormat(info))
				return float.Parse(str);
			return float.Parse(pnumstr(str), XxInfo);
		}

		///<summary>Parse s float using invariant format.</summary>
		public static float pfloat(this string str, float mul, CultureInfo? info)
			=> pfloat(str, info) * mul;

		///<summary>Parse s double using invariant format.</summary>
		public static double pdouble(this string str, CultureInfo? info)
		{
			if ((serializing <= 0) && !GoodNumberFormat(info))
				return double.Parse(str);
			return double.Parse(pnumstr(str), XxInfo);
		}

		///<summary>Parse s double using invariant format.</summary>
		public static double pdouble(this string str, double mul, CultureInfo? info)
			=> pdouble(str, info) * mul;






		///<summary>Parse s float using invariant format.</summary>
		public static bool pfloat(this string str, CultureInfo? info, out float result)
		{
			if ((serializing <= 0) && !GoodNumberFormat(info))
				return float.TryParse(str, out result);
			return float.TryParse(pnumstr(str), System.Globalization.NumberStyles.Float, XxInfo, out result);
		}

		///<summary>Parse s float using invariant format.</summary>
		public static bool pfloat(this string str, float mul, CultureInfo? info, out float result)
		{
			if (!pfloat(str, info, out result))
				return false;
			result *= mul;
			return true;
		}

		///<summary>Parse s double using invariant format.</summary>
		public static bool pdouble(this string str, CultureInfo? info, out double result)
		{
			if ((serializing <= 0) && !GoodNumberFormat(info))
				return double.TryParse(str, out result);
			return double.TryParse(pnumstr(str), System.Globalization.NumberStyles.Float, XxInfo, out result);
		}

		///<summary>Parse s double using invariant format.</summary>
		public static bool pdouble(this string str, double mul, CultureInfo? info, out double result)
		{
			if (!pdouble(str, info, out result))
				return false;
			result *= mul;
			return true;
		}


		///<summary>Format using the current language format.</summary>
		public static string lfmt(this string str, params object[] a) => string.Format(Info, str, a);

		///<summary>Add text using the current language format.</summary>
		public static StringBuilder ladd(this StringBuilder sb, string fmt, params object[] a) => sb.AppendFormat(Info, fmt, a);



		///<summary>Format using the current language format.</summary>
		public static string Lfmt(this string str, params object[] a) => string.Format(Info, str, a);

		///<summary>Add text using the current language format.</summary>
		public static StringBuilder Ladd(this StringBuilder sb, string fmt, params object[] a) => sb.AppendFormat(Info, fmt, a);
	}
}
