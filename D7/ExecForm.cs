using System;
using System.Drawing;
using System.Windows.Forms;
using Solvario;

namespace Level
{
  partial class D7
  {
    /// <summary>The rest of ExecForm: the hosted view and the frameless window dragged by it.</summary>
    public partial class ExecForm
    {
      /// <summary>The hosted page view.</summary>
      protected ExecView view;
      /// <summary>Screen position of the last drag step; int.MinValue when no drag is armed.</summary>
      protected Point pt = new Point(int.MinValue, int.MinValue);

      /// <summary>
      /// Hosts the view in a frameless black window of DefSize: Exit and Back on the main page close
      /// it, and dragging the view moves it.
      /// </summary>
      public ExecForm(ExecView view)
      {
        SuspendLayout();
        FormBorderStyle = FormBorderStyle.None;
        StartPosition = FormStartPosition.CenterScreen;
        BackColor = Color.Black;
        ClientSize = DefSize;
        Text = TYPE.GetDisplayName(typeof(D7));
        // Sized before it is added, so no layout reaches a derived form's handlers before its
        // constructor has run.
        view.SetBounds(0, 0, DefSize.Width, DefSize.Height);
        Controls.Add(this.view = view);
        view.Exit += Exit;
        view.Main += Exit;
        view.MouseDown += ViewMouseDown;
        view.MouseMove += ViewMouseMove;
        view.MouseUp += ViewMouseUp;
        ResumeLayout(false);
      }

      /// <summary>
      /// Runs the configuration from the given page (null: its main page), online with the unit
      /// when one is given, else in design mode.
      /// </summary>
      public ExecForm(D7 cfg, Page def, OnlineReceiver unit) : this(new ExecView())
      {
        view.SetReceiver(unit);
        view.Configuration = cfg;
        if (def != null) view.GoTo(def, false);
      }
    }
  }
}
