using System.Runtime.CompilerServices;
using System;
using System.Globalization;

namespace Solvario
{
   /// <summary>
   /// A struct to wrap a string that is C# compatible.
   /// This should be used as temporary struct only
   /// for parameters.
   /// 
   /// On string conversion, it can transform 
   /// an interpolated string into a formatted string.
   /// </summary>
   public readonly struct StringWrapper
   {
      /// <summary>
      /// You are supposed to use it directly, if you are sure that it is a proper
      /// <see cref="System.String">string</see>.
      /// </summary>
      public readonly string String;


      /// <summary>
      /// Null is stored as is; Length and the string conversion then pass null through or throw on
      /// it.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public StringWrapper(string it) { String = it; }


      /// <summary>
      /// Just returns the <see cref="String"/>.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public override string ToString() { return String; }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static implicit operator StringWrapper(string it) { return new StringWrapper(it); }

      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static implicit operator string(StringWrapper it) { return it.String; }

      /// <summary>
      /// An interpolated string is formatted here with the invariant culture, so numbers and dates
      /// do not depend on the thread culture; {1.5} always gives "1.5".
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public static implicit operator StringWrapper(FormattableString it) { return new StringWrapper(it.ToString((IFormatProvider)CultureInfo.InvariantCulture)); }

      /// <summary>
      /// Throws NullReferenceException when the wrapped string is null.
      /// </summary>
      public int Length { [MethodImpl(MethodImplOptions.AggressiveInlining)]
         get { return String.Length; } }
   }
}
