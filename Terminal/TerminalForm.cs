/*
 * Hosts two Terminal controls in a split window, links them to each other and to their halves of
 * the shared static MainSettings, and restores the single or dual layout from the Dual setting. On
 * close it stops both terminals, copies their state and the current layout back into the settings,
 * and saves the file only when the dirty flag is set.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Solvario;

namespace Level {
    [DesignerCategory("Code")]
    public class TerminalForm : Solvario.FireForm
    {
        protected override void OnFormClosed(FormClosedEventArgs e) {
            main.stop();
            second.stop();
            main.writeToSettings();
            second.writeToSettings();
            // The layout is read back from the split panels: both visible gives yes, a collapsed
            // second panel gives no, and a collapsed first panel gives second.
            MainSettings.YesNoSecond yns = MainSettings.YesNoSecond.yes;
            if(split.Panel2Collapsed) {
                yns = MainSettings.YesNoSecond.no;
            } else if(split.Panel1Collapsed) {
                yns = MainSettings.YesNoSecond.second;
            }
            settings.Dual = yns;
            // Dual is assigned before this check, so a layout change has already gone through Set
            // when IsDirty is read.
            if(((Notifying.WithDirtyFlag)settings).IsDirty) {
                settings.XmlSerialize();
            }
            base.OnFormClosed(e);
        }
        readonly SplitContainer split = new SplitContainer {
            Dock = DockStyle.Fill,
            Size = new Size(900, 700),
            SplitterDistance = 448
        };
        readonly Terminal main = new Terminal {
            Dock = DockStyle.Fill
        }, second = new Terminal {
            Dock = DockStyle.Fill
        };
        public TerminalForm() {
            main.split = split;
            second.split = split;
            // Each terminal gets references to the main and second terminals, the other terminal,
            // the split and the form, with main and second in the same slots for both.
            main.main = main;
            second.main = main;
            main.second = second;
            second.second = second;
            main.other = second;
            second.other = main;
            main.form = this;
            second.form = this;
            main.settings = settings.Main;
            second.settings = settings.Second;
            var cs = new Control[] { split, main, second };
            UI.SuspendLayout(this, cs);
            // The global stream options are applied before the terminals read their own settings.
            Solvario.ComStream.UseAsync = !settings.Sync;
            Solvario.ComStream.Implementation = settings.ComImpl;
            main.updateFromSettings();
            second.updateFromSettings();
            if(settings.Dual == MainSettings.YesNoSecond.no) {
                split.Panel2Collapsed = true;
            } else if(settings.Dual == MainSettings.YesNoSecond.second) {
                split.Panel1Collapsed = true;
            } else {
                main.btDual.Text = "Single";
                second.btDual.Text = "Single";
            }
            split.Panel1.AddControl(main);
            split.Panel2.AddControl(second);
            this.AddControl(split);
            ClientSize = new Size(900, 700);
            Text = VerStr;
            UI.ResumeAndPerformLayout(this, cs);
        }
        /// <summary>
        /// The static initializer loads the settings before any form is constructed, so the
        /// constructor can read them.
        /// </summary>
        internal static MainSettings settings = MainSettings.XmlDeserialize();
        public static string VerStr = "Level Terminal 6.15";
        [STAThread]
        static void Main() {
            UI.Init(false);
            UI.Run(new TerminalForm());
        }
    }
}
