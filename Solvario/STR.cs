/*
 * Collects string and StringBuilder extension methods: invariant-culture formatting, chainable
 * builder appends, case changes, character-class tests, splitting, quoting and escaping,
 * line-break normalization and UTF-8 truncation. Most transforming methods scan first and return
 * the input instance unchanged when nothing needs altering. They create a StringBuilder only at
 * the first character that changes and copy the untouched prefix into it. Unescape, Escape and
 * Escape4Rtf also accept a caller's StringBuilder, which they clear before use. The split helpers
 * take their separator sets from the public static char arrays at the end of the class.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace Solvario
{
   /// <summary>
   /// The string tools.
   /// </summary>
   public static class STR
   {
      #region Get long message

      /// <summary>
      /// Walks the InnerException chain from the outermost exception inward. Each level writes
      /// "[TypeName] message", then its stack trace and a blank line. A null exception gives an
      /// empty string.
      /// </summary>
      public static string GetLongMessage( this Exception ex )
      {
         var sb = new StringBuilder();
         for( ; ex != null; ex = ex.InnerException ) {
            sb.AppendFormat( "[{0}] {1}", ex.GetType().Name, ex.Message ).AppendLine();
            sb.AppendLine( ex.StackTrace ).AppendLine();
         }
         return sb.ToString();
      }
      #endregion
      #region IsNullOrEmpty alias

      /// <summary>
      /// Returns true if the specified string is null or empty.
      /// In other words,
      /// Same as string.IsNullOrEmpty.
      /// </summary>
      /// <param name="str">The string.</param>
      /// <returns>True if null or empty.</returns>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static bool IsNullOrEmpty(this string str)
      { return string.IsNullOrEmpty( str ); }

      #endregion
      #region IsEmptyOrNull alias

      /// <summary>
      /// Returns true if the specified string is null or empty.
      /// In other words, 
      /// Same as string.IsNullOrEmpty.
      /// </summary>
      /// <param name="str">The string.</param>
      /// <returns>True if null or empty.</returns>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static bool IsEmptyOrNull(this string str)
      { return string.IsNullOrEmpty( str ); }

      #endregion
      #region Unify string.Format with InvariantCulture

      /// <summary>
      /// Formats "this" string invariantly - just a shorthand for string.Format.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static string Invariant(this string str, params object[] a)
      { return string.Format( CultureInfo.InvariantCulture, str, a ); }

      /// <summary>
      /// The concise string converter for IFormattable.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static string ToInvariantString( this IFormattable it )
      { return it.ToString( null, CultureInfo.InvariantCulture ); }

      /// <summary>
      /// The concise string converter for IFormattable.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static string ToInvariantString( this IFormattable it, string format )
      { return it.ToString( format, CultureInfo.InvariantCulture ); }




      #endregion
      #region StringBuilder - lower case short string builder tools

      /// <summary>
      /// Formats with the invariant culture, so numbers and dates come out the same on every
      /// machine locale.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder @add( this StringBuilder sb, string fmt, params object[] a )
      { return sb.AppendFormat( CultureInfo.InvariantCulture, fmt, a ); }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder @add( this StringBuilder sb, string @add )
      { return sb.Append( @add ); }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder @add( this StringBuilder sb, char @add )
      { return sb.Append( @add ); }

      /// <summary>
      /// Add: a format with arguments as add, a lone string or char as it is, five strings one after another.
      /// </summary>
      public static StringBuilder Add( this StringBuilder sb, string fmt, params object[] a )
      { return a.Length == 0 ? sb.Append( fmt ) : sb.add( fmt, a ); }

      public static StringBuilder Add( this StringBuilder sb, char @add )
      { return sb.Append( @add ); }

      /// <summary>
      /// Appends the five strings in order, returning the same builder for chaining.
      /// </summary>
      public static StringBuilder Add( this StringBuilder sb, string s0, string s1, string s2, string s3, string s4 )
      { return sb.Append( s0 ).Append( s1 ).Append( s2 ).Append( s3 ).Append( s4 ); }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder ln( this StringBuilder sb )
      { return sb.AppendLine(); }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder ln( this StringBuilder sb, string @add )
      { return sb.Append( @add ).AppendLine(); }

      /// <summary>
      /// Invariant-culture format followed by a line break.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder ln( this StringBuilder sb, string fmt, params object[] a )
      { return sb.AppendFormat( CultureInfo.InvariantCulture, fmt, a ).AppendLine(); }

      /// <summary>
      /// Appends only when cond is true; the builder is returned either way so the chain continues.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder cond( this StringBuilder sb, bool cond, string @add )
      { if( cond ) sb.Append( @add ); return sb; }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder cond( this StringBuilder sb, bool cond, string fmt, params object[] a )
      { if( cond ) sb.AppendFormat( CultureInfo.InvariantCulture, fmt, a ); return sb; }

      /// <summary>
      /// Adds a space only when the builder already has text, so a first item gets no leading
      /// space.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder cs( this StringBuilder sb )
      { if( sb.Length > 0 ) sb.Append( ' ' ); return sb; }

      /// <summary>
      /// Same rule as cs: an empty builder with space("a") then space("b") yields "a b".
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder space( this StringBuilder sb )
      { if( sb.Length > 0 ) sb.Append( ' ' ); return sb; }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder space( this StringBuilder sb, string @add )
      { if( sb.Length > 0 ) sb.Append( ' ' ); return sb.Append( @add ); }

      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder space( this StringBuilder sb, string fmt, params object[] a )
      { if( sb.Length > 0 ) sb.Append( ' ' );return sb.AppendFormat( CultureInfo.InvariantCulture, fmt, a ); }


      /// <summary>
      /// Starts a new line only when something is already written, so the output never begins with
      /// a line break.
      /// </summary>
      [MethodImpl( MethodImplOptions.AggressiveInlining )]
      public static StringBuilder cln( this StringBuilder sb )
      { if( sb.Length > 0 ) sb.AppendLine(); return sb; }

      #endregion
      #region Lower case

      /// <summary>
      /// Lowers the string case
      /// </summary>
      public static string ToLower(this string str, TextLower lower)
      {
         // An enum value outside the five handled cases reaches the default and throws
         // ArgumentOutOfRangeException.
         switch( lower )
         {
            case TextLower.None:
               return str;
            case TextLower.First:
               // An empty string throws here, because char.IsUpper(str, 0) needs an index 0.
               if( char.IsUpper( str, 0 ) ) {
                  StringBuilder sb = new StringBuilder( str );
                  sb[0] = char.ToLower( str[0] );
                  return sb.ToString();
               }
               else return str;
            case TextLower.All:
               // Lowers with the current culture's rules, not the invariant ones.
               return str.ToLower();
            case TextLower.Dashed:
               // Returns the same instance when there are no capitals. Each capital becomes
               // "-" plus lower case, and one at position 0 gets no dash: "myHTTPValue" ->
               // "my-h-t-t-p-value", "Foo" -> "foo".
               for( int i = 0; i < str.Length; i++ ) {
                  if( char.IsUpper( str[i] ) ) {
                     StringBuilder sb = new StringBuilder();
                     sb.Append( str, 0, i ).Append( i > 0 ? "-" : "" ).Append( char.ToLower( str[i] ) );
                     // Steps past the capital already written, so the inner loop starts on the
                     // next character.
                     i++;
                     for( ; i < str.Length; i++ ) {
                        if( !char.IsUpper( str, i ) ) sb.Append( str[i] );
                        else sb.Append( '-' ).Append( char.ToLower( str[i] ) );
                     }
                     return sb.ToString();
                  }
               }
               return str;
            case TextLower.TwistFirst:
               {
                  StringBuilder sb = new StringBuilder( str );
                  // Flips the case of the first character: "abc" gives "Abc" and "Abc" gives
                  // "abc". A character with no case is left as it is, and an empty string throws.
                  sb[0] = char.IsUpper( str, 0 ) ? char.ToLower( str[0] ) : char.ToUpper( str[0] );
                  return sb.ToString();
               }
            default:
               throw new ArgumentOutOfRangeException( "lower" );
         }
      }

      #endregion
      #region Remove all white space characters

      /// <summary>
      /// Returns the same instance when there is no white space. At the first white-space character
      /// it copies the prefix and then keeps only non-white characters, so "a b\tc" gives "abc".
      /// Uses char.IsWhiteSpace, a wider set than WhiteChars.
      /// </summary>
      public static string RemoveWhite( this string str )
      {
         for( int i = 0; i < str.Length; i++ ) {
            if( Char.IsWhiteSpace( str[i] ) ) {
               StringBuilder sb = new StringBuilder();
               sb.Append( str, 0, i );
               i++;
               for( ; i < str.Length; i++ ) {
                  if( !Char.IsWhiteSpace( str, i ) ) sb.Append( str[i] );
               }
               return sb.ToString();
            }
         }
         return str;
      }
      #endregion

      #region First digits

      /// <summary>
      /// Returns the digits at the beginning of the string.
      /// </summary>
      /// <param name="str">The string.</param>
      public static string FirstDigits( this string str )
      {
         // Cuts at the first non-digit: "123abc" gives "123", "abc" gives "", and an all-digit
         // string comes back as the same instance. char.IsDigit also accepts non-ASCII decimal
         // digits.
         for( int i = 0; i < str.Length; i++ ) if( !char.IsDigit( str[i] ) ) return str.Substring( 0, i );
         return str;
      }
      #endregion

      #region IsAllAscii etc

      /// <summary>
      /// Null and empty strings count as all-ASCII, like every IsAll test below.
      /// </summary>
      public static bool IsAllAscii(this string s)
      {
         if( s == null ) return true;

         foreach( var ch in s ) if( ch > 127 ) return false;
         return true;
      }

      public static bool IsAllUpper(this string s)
      {
         if( s == null ) return true;
         // Digits, spaces and punctuation are not upper case, so "ABC1" returns false.
         foreach( var ch in s ) if( !char.IsUpper( ch ) ) return false;
         return true;
      }

      public static bool IsAllUpperAscii(this string s)
      {
         if( s == null ) return true;
         foreach( var ch in s ) if( ch < 'A' || ch > 'Z' ) return false;
         return true;
      }

      public static bool IsAllAlphaNum(this string s)
      {
         if( s == null ) return true;
         foreach( var ch in s ) if( !char.IsLetterOrDigit( ch ) ) return false;
         return true;
      }

      public static bool IsAllDigit(this string s)
      {
         if( s == null ) return true;
         foreach( var ch in s ) if( !char.IsDigit( ch ) ) return false;
         return true;
      }

      public static bool IsAllHex(this string s)
      {
         if( s == null ) return true;
         // && binds tighter than ||, so a character fails when it is below '0', between '9' and
         // 'A', between 'F' and 'a', or above 'f'. 'G' fails through the third test.
         foreach( var ch in s ) if( ch < '0' || ch > '9' && ch < 'A' || ch > 'F' && ch < 'a' || ch > 'f' ) return false;
         return true;
      }

      public static bool IsAllAsciiAlphaNum(this string s)
      {
         if( s == null ) return true;
         // The 0x7f limit keeps non-ASCII letters out, which char.IsLetterOrDigit alone would
         // accept.
         foreach( var ch in s )
            if( ch > 0x7f || !char.IsLetterOrDigit( ch ) )
               return false;
         return true;
      }

      public static bool IsKeyWord(this string s)
      {
         // Unlike the IsAll tests, null and empty give false here. Together with the loop, it
         // accepts a string that starts with an ASCII letter or underscore and continues with
         // ASCII letters, digits or underscores: "_a1" passes, "1a" fails.
         if( s == null || s.Length == 0 || s[0] > 'z' || s[0] < 'A' ) return false;
         foreach( char c in s ) if( c < '0' || c > 'z' || !char.IsLetterOrDigit( c ) && c != '_' ) return false;
         return true;
      }
      #endregion
      #region Starts with variants

      public static bool StartsWithOIC( this string what, string with )
      { return what.StartsWith( with, StringComparison.OrdinalIgnoreCase ); }

      public static bool EqualsOIC( this string what, string to )
      { return what.Equals( to, StringComparison.OrdinalIgnoreCase ); }

      /// <summary>
      /// The length test runs first, so "abc".StartsWithOIC(2, "CD") returns false without taking
      /// the Substring. "abcdef".StartsWithOIC(2, "CD") returns true.
      /// </summary>
      public static bool StartsWithOIC( this string what, int from, string with )
      { return what.Length >= from + with.Length && StartsWithOIC( what.Substring( from ), with ); }

      /// <summary>
      /// Unlike the OIC variant, this match is case-sensitive and uses string.StartsWith(string),
      /// which compares with the current culture.
      /// </summary>
      public static bool StartsWith( this string what, int from, string with )
      { return what.Length >= from + with.Length && what.Substring( from ).StartsWith( with ); }
      #endregion
      #region str.ContainsAny(...)

      /// <summary>
      /// True if contains any character in the given parameters.
      /// </summary>
      public static bool ContainsAny(this string s, params char[] chars)
      {
         // Any null or empty input gives false. Otherwise each character of s is checked against
         // each listed character.
         if( s == null || s.Length == 0 || chars == null || chars.Length == 0 ) return false;
         foreach( var ch in s )
            foreach( var chh in chars )
               if( ch == chh )
                  return true;
         return false;
      }
      #endregion
      #region JoinNonEmpty(sep, strings)

      /// <summary>
      /// This is a string extension as well even though it
      /// is always invoked as string.FunctionName( sep, strings ) i.e.
      /// with the separator as "this" argument.
      /// </summary>
      public static string JoinNonEmpty(this string sep, params string[] e)
      {
         // Null and empty items are skipped, and the separator goes only between kept items: ",
         // ".JoinNonEmpty("a", null, "", "b") gives "a, b".
         if( e == null || e.Length == 0 ) return "";
         var sb = new StringBuilder();
         foreach( var s in e ) {
            if( s == null || s.Length == 0 ) continue;
            if( sb.Length > 0 ) sb.Append( sep );
            sb.Append( s );
         }
         return sb.ToString();
      }
      #endregion
      #region Split white

      public static string[] SplitByWhite( this string s )
      {
         // Empty entries are removed, so runs of white space act as one separator: "a  b" gives
         // ["a", "b"].
         return s.Split( WhiteChars, StringSplitOptions.RemoveEmptyEntries );
      }

      /// <summary>
      /// At most count pieces are produced, and the last one keeps the rest of the string.
      /// </summary>
      public static string[] SplitByWhite( this string s, int count )
      { return s.Split( WhiteChars, count, StringSplitOptions.RemoveEmptyEntries ); }

      public static string[] SplitList( this string s )
      {
         // Spaces, tabs, line breaks, commas, semicolons and pipes all separate: "a, b;c" gives
         // ["a", "b", "c"].
         return s.Split( ListSeparators, StringSplitOptions.RemoveEmptyEntries );
      }

      public static string[] SplitList( this string s, int count )
      { return s.Split( ListSeparators, count, StringSplitOptions.RemoveEmptyEntries ); }

      public static string[] SplitLines( this string s )
      {
         // Blank lines are dropped, so "a\r\n\r\nb" gives ["a", "b"].
         return s.Split( LineSeparators, StringSplitOptions.RemoveEmptyEntries );
      }

      public static string[] SplitLines( this string s, int count )
      { return s.Split( LineSeparators, count, StringSplitOptions.RemoveEmptyEntries ); }

      /// <summary>
      /// Empty entries are kept here, so "a||b" gives ["a", "", "b"].
      /// </summary>
      public static string[] SplitPipes( this string s )
      { return s.Split( PipesSeparator ); }

      public static string[] SplitPipes( this string s, int count )
      { return s.Split( PipesSeparator, count ); }

      public static string[] SplitPipes( this string s, int count, StringSplitOptions opts )
      { return s.Split( PipesSeparator, count, opts ); }

      public static string[] SplitPipes( this string s, StringSplitOptions opts )
      { return s.Split( PipesSeparator, opts ); }
      #endregion
      #region Multiply Strings

      /// <summary>
      /// Functional multiplication for strings.
      /// </summary>
      public static string mpy(this string s, int i)
      {
         // A count of 1, 0 or below returns s unchanged rather than an empty string. Larger counts
         // append s once per decrement: "ab".mpy(3) gives "ababab".
         if( i <= 1 ) return s;
         if( i == 2 ) return string.Concat( s, s );
         var sb = new StringBuilder();
         while( --i >= 0 ) sb.Append( s );
         return sb.ToString();
      }
      #endregion
      #region Unquote, unescape

      /// <summary>
      /// Remove quotation mark if quoted.
      /// </summary>
      /// <param name="s">Quoted string.</param>
      /// <returns>Unquoted string.</returns>
      public static string Unquote(this string s)
      {
         // quoted string consits of 1-n chars + two quote signs and we're interested in chars inside the quotes
         if( s != null && s.Length > 2 ) if( ( s[0] == '"' || s[0] == '\'' ) && s[s.Length - 1] == s[0] ) return s.Substring( 1, s.Length - 2 ).Unescape();
         // Text of two characters or fewer, or text whose first and last characters are not the
         // same quote, comes back as it is. Otherwise the inner text goes through Unescape.
         return s;
      }

      public static string Unescape(this string s)
      { return Unescape( s, null ); }

      /// <summary>
      /// Builds lazily: characters are copied only once the builder holds text. The builder is
      /// created at the first backslash that has a following character, and the prefix before that
      /// backslash is copied in. Text with no escapes therefore returns the same instance.
      /// </summary>
      public static string Unescape(this string s, StringBuilder sb)
      {
         // A builder passed in is cleared, so any text the caller had in it is lost.
         if( sb != null ) sb.Length = 0;
         if( s.Length == 0 ) return s;
         for( var i = 0; i < s.Length; ++i ) {
            // A lone backslash at the very end is not copied.
            if( s[i] != '\\' ) { if( sb != null && sb.Length > 0 ) sb.Append( s[i] ); }
            else if( i + 1 < s.Length ) {
               if( sb == null ) sb = new StringBuilder();
               if( sb.Length == 0 ) sb.Append( s, 0, i ); // We have to copy prefix
               var ch = s[++i];
               switch( ch )
               {
                  case 'n':
                     sb.Append( '\n' );
                     continue;
                  case 'r':
                     sb.Append( '\r' );
                     continue;
                  // \s has no special meaning; like any unlisted escape it falls through and
                  // appends the letter itself, so "\s" gives "s" and "\\" gives "\".
                  case 's':
                     break;
                  case 't':
                     sb.Append( '\t' );
                     continue;
                  case 'u':
                     // incomplete escape ends the scan
                     if( i + 4 >= s.Length ) { i = s.Length; continue; }
                     // Maps one hex digit to its value: 'A' (0x41) plus 9 is 0x4A, which masks to
                     // 0xA. 'a' gives 0xA the same way, and '7' (0x37) masks to 7. The characters
                     // are not checked to be hex digits.
                     uint ch1 = s[++i]; if( ch1 >= 0x40 ) ch1 += 9; ch1 &= 0xf;
                     uint ch2 = s[++i]; if( ch2 >= 0x40 ) ch2 += 9; ch2 &= 0xf;
                     uint ch3 = s[++i]; if( ch3 >= 0x40 ) ch3 += 9; ch3 &= 0xf;
                     uint ch4 = s[++i]; if( ch4 >= 0x40 ) ch4 += 9; ch4 &= 0xf;
                     ch = (char)( ch4 | ch3 << 4 | ch2 << 8 | ch1 << 12 );
                     sb.Append( ch );
                     continue;
               }
               sb.Append( ch );
            }
         }
         // An empty builder means nothing was escaped, so the original instance is returned.
         return sb != null && sb.Length > 0 ? sb.ToString() : s;
      }


      #endregion
      #region Escape for current language or for RTF

      /// <summary>
      /// With quote 0, both double and single quotes are escaped with a backslash.
      /// </summary>
      public static string Escape(this string s)
      { return Escape( s, (char)0, null ); }

      public static string Escape(this string s, char quote)
      { return Escape( s, quote, null ); }

      /// <summary>
      /// The quote mode decides which quotes change. With '\'' only single quotes are escaped, and
      /// with '"' only double quotes. 'n' escapes neither, and 'x' doubles double quotes and leaves
      /// single quotes alone. Backslash, CR, LF and tab are always escaped. It builds lazily, as in
      /// Unescape.
      /// </summary>
      public static string Escape(this string s, char quote, StringBuilder sb)
      {
         if( sb != null ) sb.Length = 0;
         if( s.Length == 0 ) return s;
         for( int i = 0; i < s.Length; i++ ) {
            switch( s[i] ) {
               case '\\':
                  if( sb == null ) sb = new StringBuilder();
                  if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                  sb.Append( "\\\\" );
                  break;
               case '"':
                  if( quote == '\'' || quote == 'n' ) {
                     // not escaped, just copy
                     if( sb != null && sb.Length > 0 ) sb.Append( s[i] );
                  }
                  else {
                     if( sb == null ) sb = new StringBuilder();
                     if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                     // With 'x', say "hi" becomes say ""hi"".
                     sb.Append( quote == 'x' ? "\"\"" : "\\\"" );
                  }
                  break;
               case '\'':
                  if( quote != '"' && quote != 'n' && quote != 'x' ) {
                     if( sb == null ) sb = new StringBuilder();
                     if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                     sb.Append( "\\'" );
                  }
                  // just copy
                  else if( sb != null && sb.Length > 0 ) sb.Append( s[i] );
                  break;
               case '\r':
                  if( sb == null ) sb = new StringBuilder();
                  if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                  sb.Append( "\\r" );
                  break;
               case '\n':
                  if( sb == null ) sb = new StringBuilder();
                  if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                  sb.Append( "\\n" );
                  break;
               case '\t':
                  if( sb == null ) sb = new StringBuilder();
                  if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                  sb.Append( "\\t" );
                  break;
               default:
                  if( sb != null && sb.Length > 0 ) sb.Append( s[i] );
                  break;
            }
         }
         return sb != null && sb.Length > 0 ? sb.ToString() : s;
      }

      public static string Escape4Rtf(this string s)
      { return Escape4Rtf( s, null ); }

      /// <summary>
      /// Characters below 0x80 other than CR and LF are copied as they are. The builder is created
      /// lazily, as in Escape.
      /// </summary>
      public static string Escape4Rtf(this string s, StringBuilder sb)
      {
         if( sb != null ) sb.Length = 0;
         if( s.Length == 0 ) return s;
         bool inNewLine = false;
         for( int i = 0; i < s.Length; i++ ) {
            char ch = s[i];
            if( ch < 0x80 ) switch( ch )
               {
                  case '\n':
                     if( sb == null ) sb = new StringBuilder();
                     if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                     if( !inNewLine ) {
                        sb.Append( "\\par\n" );
                     }
                     inNewLine = false; break;
                  case '\r':
                     if( sb == null ) sb = new StringBuilder();
                     if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
                     // The flag makes the LF of a CRLF pair emit nothing, so CRLF yields one \par.
                     // A lone LF still yields one.
                     inNewLine = true;
                     sb.Append( "\\par\n" );
                     break;
                  default:
                     if( sb != null && sb.Length > 0 ) sb.Append( ch );
                     break;
               } else {
               if( sb == null ) sb = new StringBuilder();
               if( sb.Length == 0 ) sb.Append( s, 0, i );  // We have to copy prefix
               sb.Append( "\\u" + Convert.ToUInt32( ch ).ToString( CultureInfo.InvariantCulture ) + "?" );
            }
         }
         return sb != null && sb.Length > 0 ? sb.ToString() : s;
      }
      #endregion

      #region String manip

      /// <summary>
      /// The two-character breaks come first in the alternation, so "\r\n" and "\n\r" each count as
      /// one break, while "\n\n" counts as two.
      /// </summary>
      static System.Text.RegularExpressions.Regex normLns
         = new System.Text.RegularExpressions.Regex( @"\r\n|\n\r|\n|\r" );

      public static string NormalizeLines( this string s )
      {
         // Every break becomes CRLF: "a\nb\rc" gives "a\r\nb\r\nc".
         return normLns.Replace( s, "\r\n" );
      }
      #endregion

      #region UTF8 Limit

      public static string LimitUtf8ByteCount( this string s, int n )
      {
         // A string that already fits comes back as the same instance.
         if( System.Text.Encoding.UTF8.GetByteCount( s ) <= n )
            return s;

         byte[] z = System.Text.Encoding.UTF8.GetBytes( s );
         // The byte count exceeds n here, so z[n] is the first byte past the limit. If it is a
         // continuation byte (10xxxxxx), n walks back to that character's lead byte, so the cut
         // keeps only whole characters. "aé" is 61 C3 A9, and n = 2 ends at 1, giving "a".
         if( n > 0 && ( z[n] & 192 ) == 128 ) do {
         }
            while( --n > 0 && ( z[n] & 192 ) == 128 );
         // n = 0 gives an empty string, and a negative n makes GetString throw.
         return System.Text.Encoding.UTF8.GetString( z, 0, n );
      }

      #endregion

      #region module data
      public static char[] Numbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' };
      public static char[] HexNumbers = new char[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F', 'a', 'b', 'c', 'd', 'e', 'f' };
      /// <summary>
      /// Only these four characters count here, unlike char.IsWhiteSpace in RemoveWhite.
      /// </summary>
      public static char[] WhiteChars = new char[] { ' ', '\t', '\r', '\n' };
      /// <summary>
      /// Adds comma, semicolon and pipe to the white-space characters for SplitList.
      /// </summary>
      public static char[] ListSeparators = new char[] { ' ', '\t', '\r', '\n', ',', ';', '|' };
      /// <summary>
      /// CR and LF each split on their own; a CRLF pair leaves an empty piece, which the split
      /// removes.
      /// </summary>
      public static char[] LineSeparators = new char[] { '\r', '\n' };
      public static char[] PipesSeparator = new char[] { '|' };
      #endregion
   }
}
