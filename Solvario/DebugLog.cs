using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Solvario
{
	/// <summary>
	/// Debug log.
	/// </summary>
	[DesignerCategory("Code")]
	public class DebugLog : FireMemo, IDebugLog
	{
		protected bool dark;
		protected readonly Queue queue;
		public string LineFormat = DefaultLineFormat;
		private bool logapnd;
		/// <summary>
		/// 1 &lt;&lt; 10 is 1024 lines, and 1 &lt;&lt; 17 is 131072 characters of text.
		/// </summary>
		private int maxLines = 1 << 10; // 1K lines.
		private int maxBytes = 1 << 17; // 128kb of text.
		protected readonly List<KeyValuePair<Color, string>> processList = new List<KeyValuePair<Color, string>>();
		private string path = "";

		private void init()
		{
			ReadOnly = true;
			BackColor = (dark = WinApi.IsDarkTheme) ? Color.Black : Color.FromArgb(0xF0, 0xF0, 0xF0);
		}

		/// <summary>
		/// Construct
		/// </summary>

		public DebugLog()
		{
			init();
			queue = new Queue(this);
		}

		public DebugLog(string name)
		{
			init();
			Name = name;
			queue = new Queue(this);
		}

		/// <summary>
		/// Constructs log using the given queue.
		/// </summary>

		protected DebugLog(Queue queue)
		{
			init();
			this.queue = queue;
		}

		/// <summary>
		/// Pushes string into print queue for asynchronous printing. <see cref="Print"/>.
		/// </summary>
		/// <param name="color">Text color</param>
		/// <param name="str">Text</param>

		public void Push(Color color, string str)
		{
			queue.Push(new KeyValuePair<Color, string>(color, str));
		}

		/// <summary>
		/// Pushes formatted string into print queue for asynchronous printing. <see cref="Print"/>.
		/// </summary>

		public void Push(Color color, string fmt, params object[] args)
		{
			if (args.Length != 0)
				fmt = STR.Invariant(fmt, args);
			queue.Push(new KeyValuePair<Color, string>(color, fmt));
		}

		public void Push(int kind, string str)
		{
			queue.Push(new KeyValuePair<Color, string>(GetColor(kind), str));
		}

		public void Push(int kind, string fmt, params object[] args)
		{
			if (args.Length != 0)
				fmt = STR.Invariant(fmt, args);
			queue.Push(new KeyValuePair<Color, string>(GetColor(kind), fmt));
		}

		public void Push(DateTime time, Color color, string str)
		{
			queue.Push(new KeyValuePair<Color, string>(color, STR.Invariant(LineFormat, time, str)));
		}

		public void Push(DateTime time, Color color, string fmt, params object[] args)
		{
			if (args.Length != 0)
				fmt = STR.Invariant(fmt, args);
			queue.Push(new KeyValuePair<Color, string>(color, STR.Invariant(LineFormat, time, fmt)));
		}

		public void Push(DateTime time, int kind, string str)
		{
			queue.Push(new KeyValuePair<Color, string>(GetColor(kind), STR.Invariant(LineFormat, time, str)));
		}

		public void Push(DateTime time, int kind, string fmt, params object[] args)
		{
			if (args.Length != 0)
				fmt = STR.Invariant(fmt, args);
			queue.Push(new KeyValuePair<Color, string>(GetColor(kind), STR.Invariant(LineFormat, time, fmt)));
		}

		/// <summary>
		/// Pushes a message into print queue for asynchronous printing.
		/// </summary>
		/// <param name="who">Ordering object for output stream, typically – this.</param>
		/// <param name="kind">Message kind, may affect text color. For presentation, see <see cref="GetColor"/>.</param>
		/// <param name="fmt">Platform independent formatting string.</param>
		/// <param name="args">Message arguments.</param>

		public virtual void Print(object who, int kind, StringWrapper fmt, params object[] args)
		{
			if (args.Length != 0)
				fmt = STR.Invariant(fmt.String, args);
			queue.Push(new KeyValuePair<Color, string>(GetColor(kind), STR.Invariant(LineFormat, DateTime.Now, fmt)));
		}

		public void Print(object who, int kind, FormattableString fmt)
		{
			Print(who, kind, fmt.Format, fmt.GetArguments());
		}

		/// <summary>
		/// Gets color to specified kind of message.
		/// </summary>
		/// <param name="kind">Message kind. fireApi defines kinds: -1 – error, 0 – sys/def, 1 – info.</param>
		/// <returns>One of pastel colors for almost white background {240, 240, 240}.</returns>

		public virtual Color GetColor(int kind)
		{
			return KindToColor(kind);
		}

		/// <summary>
		/// Gets color corresponding to specified kind of message.
		/// </summary>
		/// <param name="kind">Message kind. fireApi defines kinds: -1 – error, 0 – sys/def, 1 – info.</param>
		/// <returns>One of pastel colors for almost white background {240, 240, 240}.</returns>

		public static Color KindToColor(int kind)
		{
			switch (kind)
			{
				case 0: return Color.Black;
				case -1: return Color.Red;
				case 1: return Color.Blue;
				default: return kind < 0 ? Color.Pink : Color.Green;
			}
		}

		/// <summary>
		/// Appends text with specified color.
		/// </summary>
		/// <param name="color">Text color.</param>
		/// <param name="txt">Text</param>

		public void AppendText(Color color, string txt)
		{
			BeginUpdate();
			CheckLines();
			SelectionStart = TextLength;
			// On a dark background, black text would be invisible, so it is drawn light gray
			// instead.
			SelectionColor = dark && color == Color.Black ? Color.LightGray : color;
			base.AppendText(txt);
			EndUpdate(true);
		}

		/// <summary>
		/// Appends formatted text with specified color.
		/// </summary>
		/// <param name="color">Text color.</param>
		/// <param name="fmt">String Format</param>
		/// <param name="args">Format Arguments</param>

		public void AppendText(Color color, string fmt, params object[] args)
		{
			AppendText(color, STR.Invariant(fmt, args));
		}

		/// <summary>
		/// Appends line of text with specified color.
		/// </summary>
		/// <param name="color">Text color.</param>
		/// <param name="txt">Text</param>

		public void AppendLine(Color color, string txt)
		{
			AppendText(color, txt + "\r\n");
		}

		/// <summary>
		/// Appends line of text with specified color.
		/// </summary>
		/// <param name="color">Text color.</param>
		/// <param name="txt">Text</param>
		/// <param name="args">Format Arguments</param>

		public void AppendLine(Color color, string txt, params object[] args)
		{
			AppendText(color, txt + "\r\n", args);
		}

		/// <summary>
		/// Appends line of text.
		/// </summary>

		public void AppendLine()
		{
			base.AppendText("\r\n");
		}

		/// <summary>
		/// Appends line of text.
		/// </summary>
		/// <param name="txt">Text</param>

		public void AppendLine(string txt)
		{
			base.AppendText(txt + "\r\n");
		}

		/// <summary>
		/// Appends line of formatted text.
		/// </summary>
		/// <param name="txt">Text</param>
		/// <param name="args">Format Arguments</param>

		public void AppendLine(string txt, params object[] args)
		{
			base.AppendText(STR.Invariant(txt + "\r\n", args));
		}

		/// <summary>
		/// Readonly flag.
		/// </summary>

		[DefaultValue(true)]
		public bool ReadOnly
		{
			get { return base.ReadOnly; }
			set { base.ReadOnly = value; }
		}

		/// <summary>
		/// Maximum text lines. Kind of a discret ring.
		/// </summary>

		[DefaultValue(1024)]
		public int MaxLines
		{
			get { return maxLines; }
			set
			{
				if (maxLines == value)
					return;
				maxLines = value;
				CheckLines();
			}
		}

		/// <summary>
		/// Maximum text bytes. Kind of a limit.
		/// </summary>

		[DefaultValue(131072)]
		public int MaxBytes
		{
			get { return maxBytes; }
			set
			{
				if (maxBytes == value)
					return;
				maxBytes = value;
				CheckLines();
			}
		}

		/// <summary>
		/// Checks whether the text size is within given limits (<see cref="MaxLines"/>, <see cref="MaxBytes"/>)
		/// </summary>

		public void CheckLines()
		{
			int bytes = TextLength;
			int lines = GetLineFromCharIndex(bytes);
			if (bytes <= maxBytes && lines <= maxLines)
				return;
			// When either limit is exceeded, the oldest quarter of the lines is removed. Example:
			// 1100 lines cuts the first 275. The variable lines then holds the number of lines
			// removed.
			int last = GetFirstCharIndexFromLine(lines >>= 2);
			BeginUpdate();
			Select(0, last);
			// The removed block is replaced by a single null character rather than by an empty
			// string.
			SelectedText = "\0";
			SelectionStart = TextLength;
			// The saved selection lines are moved up by the number of removed lines and clamped at
			// 0. A negative value means no saved selection and is left as it is.
			if (_susp.sel.StartLine >= 0)
				_susp.sel.StartLine = Math.Max(0, _susp.sel.StartLine - lines);
			if (_susp.sel.EndLine >= 0)
				_susp.sel.EndLine = Math.Max(0, _susp.sel.EndLine - lines);
			EndUpdate(true);
		}

		/// <summary>
		/// Clears log.
		/// </summary>

		public void Clear()
		{
			lock (queue)
			{
				processList.Clear();
				// Off the UI thread, a null text entry is queued as a clear marker. ProcessQueue
				// then empties the box in order with the pending messages.
				if (!IsHandleCreated || !InvokeRequired)
					ClearBox();
				else
					processList.Add(new KeyValuePair<Color, string>(Color.Empty, default));
			}
		}

		protected void ClearBox()
		{
			base.Clear();
		}

		protected virtual void ProcessQueue()
		{
			for (;;)
			{
				lock (queue)
				{
					int count = processList.Count;
					if (count == 0)
						break;
					// At most 30 messages are taken per pass, and fewer for small MaxLines, so
					// each UI update stays short. Example: MaxLines 100 gives 10.
					int maxpack = Math.Max(1, Math.Min(30, MaxLines / 10));

					// Before the handle exists, everything is processed at once, because no later
					// UI callback would come.
					if (count > maxpack)
						if (IsHandleCreated)
							count = maxpack;

					stringBuilder.Length = 0;
					Color lastColor = Color.Transparent;

					BeginUpdate();
					for (int i = 0; i < count; i++)
					{
						var pair = processList[i];

						if (pair.Value == null)
						{
							stringBuilder.Length = 0;
							lastColor = Color.Transparent;
							ClearBox();
							continue;
						}
						else if (lastColor != pair.Key)
						{
							// Neighbouring messages of the same color are joined into one append.
							// The builder is flushed only when the color changes.
							if (i > 0)
							{
								AppendText(lastColor, stringBuilder.ToString());
								stringBuilder.Length = 0;
							}

							lastColor = pair.Key;
						}

						stringBuilder.Append(pair.Value);
					}
					AppendText(lastColor, stringBuilder.ToString());
					stringBuilder.Length = 0;
					EndUpdate(true);

					// The lock is held for the whole pass, so the background thread cannot add
					// messages while the processed range is being removed.
					if (processList.Count == count)
					{
						processList.Clear();
						break;
					}

					processList.RemoveRange(0, count);
				}
			}
		}

		/// <summary>
		/// OnHandleCreated external method.
		/// </summary>
		/// <param name="e">Event arguments.</param>

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated(e);
			if (queue == null)
				return;
			ProcessQueue();
		}

		[DefaultValue(false)]
		public bool LogAppend
		{
			get { return logapnd; }
			set { logapnd = value; }
		}

		[DefaultValue("")]
		public string LogPath
		{
			get { return path; }
			set
			{
				if (path == value)
					return;
				path = value;
				lock (queue)
				{
					if (value.IsEmptyOrNull())
					{
						queue.writer?.Close();
						queue.writer = null;
						queue.preWrite = null;
					}
					else
					{
						// Pending messages are shown first, so that the current Text written into
						// the new file contains them.
						ProcessQueue();
						var fs = new FileStream(
							value, logapnd ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write);
						// In append mode the file is opened without truncation, and writing starts
						// at its end.
						if (logapnd)
							fs.Seek(0, SeekOrigin.End);
						queue.writer = new StreamWriter(fs);
						// The existing box text is written into the file once, ahead of the next
						// batch of messages.
						queue.preWrite = Text;
						if (queue.preWrite.Length == 0)
							queue.preWrite = null;
					}
				}
			}
		}

		/// <summary>
		/// Default line format.
		/// </summary>

		public static string DefaultLineFormat = "{0:HH:mm:ss.ff}: {1}\n";
		/// <summary>
		/// Alternative line format.
		/// </summary>

		public static string LineFormatWithDay = "{0:dd.MM. HH:mm:ss}: {1}\n";

		protected static readonly StringBuilder stringBuilder = new StringBuilder();

		protected class Queue : BlockingQueue<KeyValuePair<Color, string>>.AutoDispose
		{
			public readonly WeakRef<DebugLog> master;
			public Thread thread;
			public StreamWriter writer;
			public string preWrite;

			protected internal Queue(DebugLog master)
			{
				// Only a weak reference to the log is kept, so the queue thread does not keep a
				// discarded log alive. The thread ends once the target is collected.
				this.master = new WeakRef<DebugLog>(master);
				string name = master.Name;

				// The thread is a background thread, so it does not keep the process alive after
				// the forms close.
				thread = new Thread(Core) { IsBackground = true };

				name = name.IsEmptyOrNull() ? $"DebugLog.QueueThread.{thread.ManagedThreadId}" : $"{name}.DebugLog.QueueThread";
				thread.Name = name;
				thread.Start();
			}

			protected virtual void Core()
			{
				try
				{
					List<KeyValuePair<Color, string>> list = new List<KeyValuePair<Color, string>>();
					var m = master.Target;
					if (m == null)
						return;
					Action action = m.ProcessQueue;

					while (!IsDisposed)
					{
						// The thread sleeps between pops, so messages are gathered into batches of
						// about 100 ms or more.
						Thread.Sleep(100);
						Pop(1000, list);
						if (IsDisposed)
							return;
						m = master.Target;
						if (m == null)
							return;
						int c = list.Count;
						if (c > 0 || preWrite != null)
						{
							string pre;
							StreamWriter wr;
							// The lock is the same as the log's queue lock, so the hand-off into
							// processList and the writer swap cannot interleave with Clear or
							// LogPath.
							lock (this)
							{
								if (c > 0)
									m.processList.AddRange(list);
								wr = writer;
								pre = preWrite;
								// preWrite is cleared under the lock, so the earlier box text is
								// written to the file only once.
								preWrite = null;
							}

							if (wr != null)
							{
								try
								{
									if (pre != null)
										wr.Write(pre);
									foreach (var l in list)
										wr.Write(l.Value);
									wr.Flush();
								}
								catch { }
							}

							// Display is posted to the UI thread only when the handle exists.
							// Otherwise OnHandleCreated drains processList later.
							if (c > 0 && m.IsHandleCreated)
								m.BeginInvoke(action);
							list.Clear();
						}

						// The strong reference is dropped before the next wait, so the log can
						// still be collected.
						m = null;
					}
				}
				catch
				{
					return;
				}
			}
		}
	}
}
