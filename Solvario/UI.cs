using System;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
namespace Solvario
{


	public static class UI
	{
		public static void ResumeAndPerformLayout(this Control c)
		{
			c.ResumeLayout(false);
			c.PerformLayout();
		}

		public static void SuspendLayout(this Control p, params Control[] controls)
		{
			p.SuspendLayout();
			foreach (Control c in controls)
				c.SuspendLayout();
		}
		public static void ResumeLayout(this Control p, params Control[] controls)
		{
			p.ResumeLayout(true);
			foreach (Control c in controls)
				c.ResumeLayout(true);
		}
		public static void ResumeAndPerformLayout(this Control p, params Control[] controls)
		{
			p.ResumeLayout(false);
			p.PerformLayout();
			foreach (Control c in controls)
			{
				c.ResumeLayout(false);
				c.PerformLayout();
			}
		}
		public static Control[] AddControls(this Control parent, params Control[] controls)
		{
			parent.Controls.AddRange(controls);
			return controls;
		}
		public static C AddControl<C>(this Control parent, C control) where C : Control
		{
			parent.Controls.Add(control);
			return control;
		}
		public static C AddControlAfter<C>(this Control parent, C control, Control after) where C : Control
		{
			parent.Controls.AddAfter(control, after);
			return control;
		}
		public static C AddControlBefore<C>(this Control parent, C control, Control before) where C : Control
		{
			parent.Controls.AddBefore(control, before);
			return control;
		}
		public static C[] AddControls<C>(this Control parent, C[] controls) where C : Control
		{
			var pc = parent.Controls;
			// Layout is suspended so that adding many controls triggers only one layout pass at
			// the end.
			parent.SuspendLayout();
			foreach (C n in controls)
			{
				Control i = n;
				pc.Add(i);
			}
			parent.ResumeLayout();
			return controls;
		}
		public static ToolStripItem[] AddItems(this ToolStrip parent, params ToolStripItem[] items)
		{
			parent.Items.AddRange(items);
			return items;
		}
		public static T AddItem<T>(this ToolStrip parent, T item) where T : ToolStripItem
		{
			parent.Items.Add(item);
			return item;
		}
		public static T AddItemAfter<T>(this ToolStrip parent, T item, ToolStripItem after) where T : ToolStripItem
		{
			parent.Items.AddAfter(item, after);
			return item;
		}
		public static T AddItemBefore<T>(this ToolStrip parent, T item, ToolStripItem before) where T : ToolStripItem
		{
			parent.Items.AddBefore(item, before);
			return item;
		}
		public static C AddTopControl<C>(this ToolStripContainer parent, C control) where C : Control
		{
			parent.TopToolStripPanel.Controls.Add(control);
			return control;
		}
		public static Control[] AddTopControls(this ToolStripContainer parent, params Control[] controls)
		{
			parent.TopToolStripPanel.Controls.AddRange(controls);
			return controls;
		}
		public static C AddContentControl<C>(this ToolStripContainer parent, C control) where C : Control
		{
			parent.ContentPanel.Controls.Add(control);
			return control;
		}
		public static Control[] AddContentControls(this ToolStripContainer parent, params Control[] controls)
		{
			parent.ContentPanel.Controls.AddRange(controls);
			return controls;
		}

		public static void SetOrientationAndDistance(this SplitContainer split, Orientation o, int dist)
		{
			using (var sp = new LayoutSuspender(split))
			{
				int p1 = split.Panel1MinSize, p2 = split.Panel2MinSize;
				// The splitter may never go past this limit, so Panel2 keeps at least its minimum
				// size. Example: height 300, splitter 4, Panel2MinSize 50 gives 246.
				int maxdist = (o == Orientation.Vertical ? split.Width : split.Height) - split.SplitterWidth - p2;
				// The minimums are cleared, and the distance set to 0, before the orientation
				// changes. Otherwise a swapped width or height could break the old minimums and
				// make the setter throw.
				split.Panel1MinSize = 0;
				split.Panel2MinSize = 0;
				split.SplitterDistance = 0;
				split.Orientation = o;
				// Requests between p1 and maxdist are used as given, and larger ones are cut to
				// maxdist. Smaller ones are raised to p1 if that fits, otherwise the midpoint is
				// used. Example: p1 100, maxdist 80 gives 90.
				split.SplitterDistance =
					  dist >= p1 ? dist <= maxdist ? dist :
					  maxdist : p1 <= maxdist ? p1 :
					  (p1 + maxdist) / 2;
				// The minimums are restored only after the final distance is in place, so the new
				// distance is checked against them.
				split.Panel1MinSize = p1;
				split.Panel2MinSize = p2;
			}
		}

		//----------------------------------------

		/// <summary>Sets the normál and the „selected” images to same icon.</summary>
		/// <param name="node">Target <see cref="TreeNode"/></param>
		/// <param name="i">ImageIndex val.</param>

		public static void SetImageIndex(this TreeNode node, int i)
		{
			node.ImageIndex = i;
			node.SelectedImageIndex = i;
		}

		/// <summary>Sets the normál and the „selected” images to different icons.</summary>
		/// <param name="node">Target <see cref="TreeNode"/></param>
		/// <param name="i">Normál image index</param>
		/// <param name="sel">Selected image index</param>

		public static void SetImageIndex(this TreeNode node, int i, int sel)
		{
			node.ImageIndex = i;
			node.SelectedImageIndex = sel;
		}

		/// <summary>
		/// Message box caption for <see cref="DomainUnhandledException(object, UnhandledExceptionEventArgs)"/> method.
		/// </summary>

		public static string DomainUnhandledExceptionCaption = "UNHANDLED EXCEPTION";
		/// <summary>
		/// Hook target for <see cref="AppDomain.UnhandledException"/>: shows the message in a <see cref="MessageBox"/>.
		/// Uses <see cref="DomainUnhandledExceptionCaption"/> as caption.
		/// </summary>

		public static void DomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			Exception t = e.ExceptionObject as Exception;
			// A thrown object that is not an Exception falls back to its ToString, or to "null".
			MessageBox.Show(t == null ? e.ExceptionObject == null ? "null" : e.ExceptionObject.ToString() : t.GetLongMessage(),
					DomainUnhandledExceptionCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>
		/// Message box caption for <see cref="ApplicationThreadException(object,ThreadExceptionEventArgs)"/> method.
		/// </summary>

		public static string ApplicationThreadExceptionCaption = "APP THREAD EXCEPTION";

		/// <summary>
		/// Hook target for <see cref="Application.ThreadException"/>: shows the message in a <see cref="MessageBox"/>.
		/// Uses <see cref="ApplicationThreadExceptionCaption"/> as caption.
		/// </summary>

		public static void ApplicationThreadException(object sender, ThreadExceptionEventArgs e)
		{
			MessageBox.Show(e.Exception.GetLongMessage(), ApplicationThreadExceptionCaption, MessageBoxButtons.OK, MessageBoxIcon.Hand);
		}

		/// <summary>>
		/// Method to hook exception handlers for thread and domain unhandled exceptions.
		/// You should call this method primarily because runtime will terminate the
		/// application in a strange way otherwise.
		///
		/// </summary>

		public static void HookExceptions()
		{
			AppDomain.CurrentDomain.UnhandledException += DomainUnhandledException;
			Application.ThreadException += ApplicationThreadException;
		}

		/// <summary>
		/// Init with exception handler hooks for Windows Forms application.
		///
		/// Internal steps:
		/// <ul>
		/// <li><see cref="HookExceptions"/></li>
		/// <li><see cref="Application.EnableVisualStyles"/></li>
		/// <li><see cref="Application.SetCompatibleTextRenderingDefault"/></li>
		/// </ul>
		/// </summary>

		public static void Init(bool compatibleTextRendering = false)
		{
			HookExceptions();
			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(compatibleTextRendering);
		}


		/// <summary>
		/// Runs main form and terminates other forms on close.
		/// </summary>
		/// <param name="main">Target main form.</param>

		public static void Run(Form main)
		{
			Application.Run(main);
			// The second full collection also frees objects whose finalizers ran during the first
			// pass.
			GC.Collect(GC.MaxGeneration);
			GC.Collect(GC.MaxGeneration);
		}

		/// <summary>
		/// Runs forms until all of them are closed.
		/// </summary>

		public static void Run(params Form[] forms)
		{
			foreach (var f in forms)
			{
				// Every form shares one closed handler, and the message loop ends only when no
				// form is left open.
				f.FormClosed += FormClosed;
				f.Show();
			}

			Application.Run();
			GC.Collect(GC.MaxGeneration);
		}

		private static void FormClosed(object sender, FormClosedEventArgs e)
		{
			// Because the loop is started without a form, it only ends when this handler calls
			// Exit.
			if (Application.OpenForms.Count == 0)
				Application.Exit();
		}
		/// <summary>
		/// Runs main form and returns.
		/// </summary>
		/// <param name="ctx">Target application context.</param>

		public static void Run(ApplicationContext ctx)
		{
			Application.Run(ctx);
			GC.Collect(GC.MaxGeneration);
		}

		/// <summary>
		/// Runs application message queue.
		/// </summary>

		public static void Run()
		{
			Application.Run();
			GC.Collect(GC.MaxGeneration);
		}

		/// <summary>
		/// Sets control double buffering.
		/// </summary>
		/// <param name="c">Target <see cref="Control"/></param>

		public static void SetDoubleBuffered(this Control c)
		{
			// DoubleBuffered is protected, so it is set through reflection. This works for any
			// control without subclassing.
			typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(c, true, null);
		}

		/// <summary>
		/// Sets control double buffering if app wasn't run from remote console (RDP connection etc).
		/// </summary>
		/// <param name="c">Target <see cref="Control"/></param>

		public static void SetDoubleBuffered2(this Control c)
		{
			// Over a remote session, double buffering is skipped, since a redrawn buffer there
			// would be sent across the connection.
			if (!SystemInformation.TerminalServerSession)
				SetDoubleBuffered(c);
		}


		/// <summary>
		/// Gets working area from current monitor.
		/// </summary>
		/// <param name="ctl">Target control.</param>

		public static Rectangle GetWorkingArea(this Control ctl)
		{
			return Screen.GetWorkingArea(ctl);
		}



		/// <summary>
		/// Tests size.
		/// </summary>
		/// <param name="sz">Target size.</param>
		/// <param name="w">Width.</param>
		/// <param name="h">Height.</param>
		/// <returns>TRUE if widths and heights are not less than target values.</returns>

		public static bool AtLeast(this Size sz, int w, int h)
		{
			return sz.Width >= w && sz.Height >= h;
		}

		/// <summary>
		/// Tests visible area of the control.
		/// </summary>
		/// <param name="ctl">Target control.</param>
		/// <returns>TRUE if visible area has same or greater square than 2400 (40x60)</returns>

		public static bool TestVisibleArea(this Control ctl)
		{
			return TestVisibleArea(ctl, 2400); // 40x60
		}

		/// <summary>
		/// Tests visible area of the rectangle.
		/// </summary>
		/// <param name="rc">Target rectangle.</param>
		/// <returns>TRUE if visible area has same or greater square than 2400 (40x60)</returns>

		public static bool TestVisibleArea(this Rectangle rc)
		{
			return TestVisibleArea(rc, 2400); // 40x60
		}

		/// <summary>
		/// Tests visible area of the control.
		/// </summary>
		/// <param name="ctl">Target control.</param>
		/// <param name="square">Required square type size</param>
		/// <returns>TRUE if visible area has same or greater square than target type size.</returns>

		public static bool TestVisibleArea(this Control ctl, int square)
		{
			return TestVisibleArea(ctl.Bounds, square);
		}

		/// <summary>
		/// Tests visible area of the rectangle.
		/// </summary>
		/// <param name="rc">Target rectangle.</param>
		/// <param name="square">Required square type size</param>
		/// <returns>TRUE if visible area has same or greater square than target type size.</returns>

		public static bool TestVisibleArea(this Rectangle rc, int square)
		{
			// The areas of every screen are added up, so a rectangle split across two monitors can
			// pass even when no single monitor shows enough of it.
			foreach (var wa in Screen.AllScreens)
			{
				Rectangle r = wa.WorkingArea;
				r.Intersect(rc);
				// Empty intersections are skipped so that a zero or negative size never adds to
				// the visible area.
				if (r.Width > 0 && r.Height > 0)
					square -= r.Width * r.Height;
			}

			// The area reaches zero once enough is visible. Example: 2400 required, with 1500 and
			// 1000 visible on two screens, leaves -100, so the result is true.
			return square <= 0;
		}


		/// <summary>
		/// Gets first visible node of the tree view.
		/// </summary>
		/// <param name="view">Target <see cref="TreeView"/>.</param>
		/// <returns>First visible <see cref="TreeNode"/> if exist, null opposite</returns>

		public static TreeNode FirstVisibleNode(this TreeView view)
		{
			return FirstVisibleNode(view.Nodes);
		}

		/// <summary>
		/// Gets first visible child node of the tree view node.
		/// </summary>
		/// <param name="node">Target <see cref="TreeNode"/>.</param>
		/// <returns>First visible <see cref="TreeNode"/> if exist, null opposite</returns>

		public static TreeNode FirstVisibleNode(this TreeNode node)
		{
			return FirstVisibleNode(node.Nodes);
		}

		/// <summary>
		/// Gets first visible node of the tree view collection.
		/// </summary>
		/// <param name="nodes">Target <see cref="TreeNodeCollection"/>.</param>
		/// <returns>First visible <see cref="TreeNode"/> if exist, null opposite</returns>

		public static TreeNode FirstVisibleNode(this TreeNodeCollection nodes)
		{
			foreach (TreeNode n in nodes)
			{
				if (n.IsVisible)
					return n;
				if (n.IsExpanded)
				{
					var c = FirstVisibleNode(n.Nodes);
					if (c != null)
						return c;
				}
			}
			return null;
		}

		/// <summary>
		/// Gets last visible node of the tree view.
		/// </summary>
		/// <param name="view">Target <see cref="TreeView"/>.</param>
		/// <returns>Last visible <see cref="TreeNode"/> if exist, null opposite</returns>

		public static TreeNode LastVisibleNode(this TreeView view)
		{
			return LastVisibleNode(view.Nodes);
		}

		/// <summary>
		/// Gets last visible child node of the tree view node.
		/// </summary>
		/// <param name="node">Target <see cref="TreeNode"/>.</param>
		/// <returns>Lastt visible <see cref="TreeNode"/> if exist, null opposite</returns>

		public static TreeNode LastVisibleNode(this TreeNode node)
		{
			return LastVisibleNode(node.Nodes);
		}

		public static TreeNode LastVisibleNode(this TreeNodeCollection nodes)
		{
			TreeNode last = null;
			for (; ; )
			{
				TreeNode found = null;
				// Each level is scanned from the end to find the last visible node among the
				// siblings.
				for (int i = nodes.Count - 1; i >= 0; i--)
				{
					var n = nodes[i];
					if (n.IsVisible)
					{
						found = n;
						break;
					}
				}
				if (found == null)
					break;
				last = found;
				nodes = found.Nodes;
				// The descent stops at a collapsed or leaf node, because its children are not
				// shown below it.
				if (nodes.Count == 0 || !found.IsExpanded)
					return found;
			}
			return last;
		}

	}
}
