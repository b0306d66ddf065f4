/*
 * Extension methods that run each delegate in an invocation list. They either marshal a call to
 * the target's thread through ISynchronizeInvoke when the target requires it, or collect handler
 * exceptions instead of stopping at the first one.
 */
namespace Solvario
{
	using System;
	using System.ComponentModel;
	using System.Diagnostics.CodeAnalysis;
	using System.Runtime.CompilerServices;

	[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "Ignored")]
	public static class InvokeUtils
	{
		public static void Invoke(this EventHandlerList list, object key, object sender, EventArgs args)
		{
			var handler = list[key];
			if (handler != null) handler.DynamicInvoke(sender, args);
		}

		public static void SyncInvoke(this Delegate d, params object[] a)
		{
			if (d == null) return;
			// An exception from one handler stops the loop, so later handlers do not run.
			foreach (var e in d.GetInvocationList())
			{
				var isi = e.Target as ISynchronizeInvoke;
				if (isi != null && isi.InvokeRequired)
					isi.Invoke(e, a);
				else
					e.DynamicInvoke(a);
			}
		}

		public static Exception[] CatchInvoke(this Delegate d, params object[] a)
		{
			if (d == null) return null;
			FireList<Exception> r = null;
			// DynamicInvoke wraps handler exceptions in TargetInvocationException, so those
			// wrappers are what gets collected. A null delegate gives null, and no failures give
			// an empty array.
			foreach (var e in d.GetInvocationList())
				try
				{
					e.DynamicInvoke(a);
				}
				catch (Exception x)
				{
					if (r == null) r = new FireList<Exception>();
					r.Add(x);
				}
			return r != null ? r.ToArray() : TYPE<Exception>.EmptyArray;
		}

		public static Exception[] SafeInvoke(this Delegate d, params object[] a)
		{
			if (d == null) return null;
			FireList<Exception> r = null;
			foreach (var e in d.GetInvocationList())
				try
				{
					// BeginInvoke does not wait for the handler, so exceptions it throws on the
					// target thread are not collected here.
					var isi = e.Target as ISynchronizeInvoke;
					if (isi != null && isi.InvokeRequired)
						isi.BeginInvoke(e, a);
					else
						e.DynamicInvoke(a);
				}
				catch (Exception x)
				{
					if (r == null) r = new FireList<Exception>();
					r.Add(x);
				}
			return r != null ? r.ToArray() : TYPE<Exception>.EmptyArray;
		}

		public static void TestedInvoke(this Delegate d, params object[] a)
		{
			d.SyncInvoke(a);
		}
	}
}
