using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Solvario
{
   /// <summary>
   /// A class to cache a single instance of a <see cref="StringBuilder">string buider</see>
   /// for a quick single text constructions.
   /// 
   /// The workbench for our text production.
   /// Upon disposing, string builder is returned to the cache.
   /// </summary>
   public class StringBuilderCache
   {
      /// <summary>
      /// The string builder.
      /// </summary>
      StringBuilder Builder;


      /// <summary>
      /// Gets the guard.
      /// </summary>
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      public Guard Get() { return new Guard(this); }


      /// <summary>
      /// A scope for the Batch.
      /// 
      /// OBS: Only in few cases it should be valuable otherwise
      /// the append-function chaining is quite convenient.
      /// 
      /// OBS2: The ref the the shared StringBuilder is safe only
      /// until the last chained append operation.
      /// After that, the batch should not be touch anymore,
      /// nor should we extract the shared StringBuilder for future use.
      /// 
      /// The guard provides a set of useful (chainable)
      /// functions for our convenience.
      /// </summary>
      public struct Guard : IDisposable
      {
         /// <summary>
         /// Kept so Dispose knows which cache gets the builder back.
         /// </summary>
         public StringBuilderCache cache;
         // shadow - do not access directly!!
         public StringBuilder builder;

         // the constructor - reserves the string builder to be exclusively owned
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public Guard(StringBuilderCache cache)
         {
            this.cache = cache;
            // Takes the cached builder and leaves null, so two guards never share one builder; a
            // second guard alive at the same time gets a fresh one.
            builder = Interlocked.Exchange(ref cache.Builder, null);
            if (builder == null) builder = new StringBuilder();
         }


         #region IDisposable members

         /// <summary>
         /// Executes in one thread only.
         /// Probably it will leak one builder when racing at boot but it will
         /// not crash.
         /// </summary>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public void Dispose()
         {
            // Clears the text before returning the builder, so the next Get starts empty; the
            // capacity stays for reuse.
            builder.Length = 0;
            // Overwrites the slot; if another builder was parked there, that one is dropped for
            // the collector, which is the leak the summary mentions.
            Interlocked.Exchange(ref cache.Builder, builder);
            // Calling Dispose twice throws on the null builder; a copy of this struct made before
            // Dispose still points at the pooled builder.
            builder = null;
         }
         #endregion

         #region Generic Part

         /// <summary>
         /// Read the text before Dispose, since Dispose clears the builder.
         /// </summary>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public override string ToString() { return builder.ToString(); }

         /// <summary>
         /// Appends the specified string.
         /// </summary>
         /// <param name="s">The string.</param>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public Guard Append(string s) { builder.Append(s); return this; }
         public Guard Append(char c) { builder.Append(c); return this; }

         /// <summary>
         /// Appends the specified string if we are not at the beginning.
         /// </summary>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public Guard IfNotEmpty(string s) { if(builder.Length > 0) builder.Append(s); return this; }

         /// <summary>
         /// Appends in invariant format.
         /// </summary>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public Guard Invariant(StringWrapper format, params object[] args) { builder.AppendFormat(CultureInfo.InvariantCulture, format, args); return this; }

         /// <summary>
         /// Uses the format and arguments separately so the invariant culture applies to each
         /// argument.
         /// </summary>
         [MethodImpl(MethodImplOptions.AggressiveInlining)]
         public Guard Invariant(System.FormattableString msg) { builder.AppendFormat(CultureInfo.InvariantCulture, msg.Format, msg.GetArguments()); return this; }
         #endregion
      }


   }

}
