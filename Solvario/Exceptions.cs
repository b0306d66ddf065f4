/*
 * Centralizes exception raising: most static helpers in Throw create and throw one exception, so a
 * caller needs a single call instead of a throw statement. AlreadyExistsException and the
 * bad-state helper pick Czech or English text from Lang.cz. The Win32 helpers build an IOException
 * from an error code. Its message is the caller's text joined with the system text that
 * AppendWin32Message gets from FormatMessage, and its HResult is the error code with the sign bit
 * set.
 */
using System;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace Solvario
{
   /// <summary>
   /// AlreadyExists - this is the variation with a default message
   /// It probably is not neccessary but it conforms to
   /// the CA guidelines.
   /// </summary>
   public class AlreadyExistsException : ArgumentException
   {
      /// <summary>
      /// Uses the language-selected text as the message and sets no parameter name.
      /// </summary>
      public AlreadyExistsException()
         : base(Lang.cz ? "Již existuje" : "Already exists")
      { }

      /// <summary>
      /// The name is passed to ArgumentException as the parameter name, so it appears alongside the
      /// language-selected message.
      /// </summary>
      public AlreadyExistsException(string name)
         : base(Lang.cz ? "Již existuje" : "Already exists", name)
      { }
   }

   /// <summary>
   /// Some useful throwing functions so it's not a reason to create an object
   /// Just calling a function saves a few bytes.
   /// </summary>
   public static class Throw
   {
      /// <summary>
      /// Throws nothing itself; it calls Thread.Abort on the calling thread.
      /// </summary>
      public static void Abort() {
         Thread.CurrentThread.Abort();
      }

      public static void Arg(string what)
      { throw new ArgumentException( what ); }

      public static void Arg(string name, string what)
      { throw new ArgumentException(what, name); }

      public static void Null(string name)
      { throw new ArgumentNullException(name); }

      public static void Range(string name)
      { throw new ArgumentOutOfRangeException(name); }

      public static void Exists()
      { throw new AlreadyExistsException(); }

      public static void Exists(string name)
      { throw new AlreadyExistsException(name); }

      public static void Recursion()
      { throw new ArgumentException("Recursion"); }

      public static void State()
      {
         // Lang.cz is read at the moment of the throw, so the message follows the current language
         // setting.
         throw new InvalidOperationException(Lang.cz ? "Chybná operace pro daný stav" : "Bad operation in current state");
      }

      public static void Disposed(string name)
      {
         throw new ObjectDisposedException(name);
      }

      public static void InvOp(string msg)
      {
         throw new InvalidOperationException(msg);
      }

      public static void Unsup()
      {
         throw new NotSupportedException();
      }

      public static void Unsup(string msg)
      {
         throw new NotSupportedException(msg);
      }

      public static void EndOfStream()
      {
         throw new EndOfStreamException();
      }

      public static void IO(string msg)
      {
         throw new IOException(msg);
      }

      public static void IO(string fmt, params object[] args)
      {
         throw new IOException(STR.Invariant(fmt, args));
      }

      public static void Lock(string msg)
      {
         throw new SynchronizationLockException(msg);
      }

      public static void IO(int err, string msg)
      {
         // Or-ing with int.MinValue sets the top bit, so the HResult is negative; error 5 becomes
         // 0x80000005. The message text comes from AppendWin32Message.
         throw new IOException(AppendWin32Message(msg, err), err | int.MinValue);
      }

      public static void IO(int err, string fmt, params object[] args)
      {
         IO(err, STR.Invariant(fmt, args));
      }

      public static void WinIO(string msg)
      {
         // Reads the thread's last Win32 error, so call it right after the failing native call,
         // before another call can replace the stored error.
         IO(Marshal.GetLastWin32Error(), msg);
      }

      public static void WinIO(string fmt, params object[] args)
      {
         // The message is formatted first; the last error is read afterwards, inside
         // WinIO(string).
         WinIO(STR.Invariant(fmt, args));
      }


      /// <summary>
      /// Appends Win32 Error Message
      /// </summary>
      public static string AppendWin32Message(string msg, int err)
      {
         // Holds 0x200 characters, and that capacity is the size passed to FormatMessage. If
         // FormatMessage returns 0 or yields two characters or fewer, the code is shown in hex
         // instead: msg "open" with err 0x20 gives "open [Win32: 20]".
         StringBuilder sb = new StringBuilder(0x200);
         // FROM_SYSTEM | IGNORE_INSERTS | ARGUMENT_ARRAY
         if(WinApi.FormatMessage(0x3200,
            new HandleRef(null, IntPtr.Zero), err, 0, sb,
            sb.Capacity, IntPtr.Zero) == 0 || sb.Length <= 2) return STR.Invariant("{0} [Win32: {1:X}]", msg, err);
         // Remove Trailing CR, LF
         if(sb[sb.Length - 1] == '\n') sb.Remove(sb.Length - 1, 1);
         // LF is checked before CR, so a trailing CRLF pair is fully removed.
         if(sb[sb.Length - 1] == '\r') sb.Remove(sb.Length - 1, 1);

         // With a null or empty msg the bare system text is returned; otherwise the result reads
         // "msg [Win32: system text]".
         if(msg != null && msg.Length > 0) {
            sb.Insert(0, " [Win32: ");
            sb.Insert(0, msg);
            sb.Append(']');
         }
         return sb.ToString();
      }
   }
}
