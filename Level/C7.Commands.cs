/*
 * Defines the command records of an action and the EnMode values they use. The commands set an
 * output or output group to a level, enable a group, enable an object, or run or jump to an
 * action; RunTimer's fields and period checks are here too. Targets are held in Ref objects owned
 * by the command. Each editable target property has a hidden string twin that carries the target's
 * name as an XML attribute. Every record has a fixed size: Prepare advances the image offset by
 * it, Write emits the head, the code byte and the fields, and Read takes back only the fields, in
 * the same order.
 */
using System;
using System.ComponentModel;
using System.IO;
using Solvario;

namespace Level {
  public partial class C7 {
    /// <summary>What an enabling command does with its target.</summary>
    [TypeConverter(typeof(FireEnum))]
    public enum EnMode : byte {
      /// <summary>
      /// The explicit numbers are the mode bytes that EnableGroup and EnableObject write into their
      /// records and cast back on Read, so renumbering them changes what stored records mean.
      /// </summary>
      [Display("Disable", "Zakázat", "off")] Disable = 0,
      [Display("Enable", "Povolit", "on")] Enable = 1,
      [Display("Toggle", "Přepnout", "toggle")] Toggle = 2,
    }

    /// <summary>Sets an output (or every output of a group) to a level. Record: head, code, output, level (15 bytes).</summary>
    [Display("Set Output", "Nastav výstup", EnWord = "command", CzWord = "příkaz"), System.Xml.Serialization.XmlRoot("setOutput")]
    public class SetOutput : Command {
      protected readonly RefOutput output;
      protected InOut.LVL level = InOut.LVL.Hi;
      protected override string acronym => "out";
      [XmlNo, Browsable(false)] public override CMD Code { get => CMD.SetOut; set { } }
      public SetOutput() { output = new RefOutput(this, "Output", false); }

      [Display("Output", "Výstup"), RefOutput.Direct(false), XmlNo, Default(null), Grid(Refresh = "OutputGroup")]
      public InOut Output { get => output; set => output.Set(value); }
      [XmlA("output"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string OutputName { get => output.Name; set => output.Name = value; }
      /// <summary>
      /// 255 stands for no group: Params then shows the output's name, any other value shows the
      /// formatted group, and the grid refreshes Output when this changes.
      /// </summary>
      [Display("Output To Group", "Výstup do skupiny"), XmlA("outgrp"), Default((byte)255), TypeConverter(typeof(GroupConverter)), Grid(Refresh = "Output", Odd = false), GroupOutputWarning]
      public byte OutputGroup { get => output.Group; set => output.Group = value; }
      [Display("Level", "Úroveň"), XmlA("level"), Default(InOut.LVL.Hi)]
      public InOut.LVL Level { get => level; set => Set("Level", ref level, value); }

      /// <summary>
      /// Detach runs while root still points at the old configuration, and Attach only after
      /// base.SetRoot has stored the new one; a null root only detaches.
      /// </summary>
      protected override void SetRoot(C7 root) { if (this.root != null) output.Detach(); base.SetRoot(root); if (root != null) output.Attach(); }
      [XmlNo, Browsable(false)] public override string Params => STR.Invariant("{0} = {1}", output.Group != 255 ? C7.Group.Format(output.Group) : output.Name, FireEnum.Convert(level));
      public override void Read(Stream s) { output.Read(s); level = (InOut.LVL)s.b(); }
      /// <summary>
      /// The fixed record size from the summary; it is the same whether an output or a group is
      /// set.
      /// </summary>
      public override void Prepare(ref int off) { off += 15; }
      public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.SetOut); output.Write(s); s.b((byte)level); }
      public override Obj GetTarget() => output;
    }

    /// <summary>Enables, disables or toggles a group. Record: head, code, group, mode (15 bytes).</summary>
    [Display("Group Enabling", "Povolení skupiny", EnWord = "command", CzWord = "příkaz"), System.Xml.Serialization.XmlRoot("enableGroup")]
    public class EnableGroup : Command {
      protected byte target = 0;
      protected EnMode mode = EnMode.Enable;
      protected override string acronym => "engrp";
      [XmlNo, Browsable(false)] public override CMD Code { get => CMD.EnableGroup; set { } }

      [Display("Group", "Skupina"), XmlA("target"), Default((byte)0), TypeConverter(typeof(GroupConverter))]
      public byte Target {
        get => target;
        set {
          // Only 7 bits are kept and 127 folds to 0, so 200 becomes 72 and 255 becomes 0; the
          // stored value always lies in 0..126.
          value &= 127; if (value == 127) value = 0;
          if (target == value) return;
          // The registration moves from the old group's list to the new one before target is
          // overwritten, as Remove needs the old index; with no root nothing is registered.
          if (root != null) { root.grps[target].Remove(this, "Target"); root.grps[value].Add(this, "Target"); }
          target = value; OnPropertyChanged("Target");
        }
      }
      [Display("Mode", "Režim"), XmlA("mode"), Default(EnMode.Enable)]
      public EnMode Mode { get => mode; set => Set("Mode", ref mode, value); }

      /// <summary>
      /// Keeps the group lists of the owning configuration in step: the command is removed from the
      /// old root's list under the current target and added to the new root's list under the same
      /// target.
      /// </summary>
      protected override void SetRoot(C7 root) { if (this.root != null) this.root.grps[target].Remove(this, "Target"); base.SetRoot(root); if (root != null) root.grps[target].Add(this, "Target"); }
      [XmlNo, Browsable(false)] public override string Params => STR.Invariant("{0} {1}", C7.Group.Format(target), FireEnum.Convert(mode));
      /// <summary>
      /// Target goes through its setter, so a loaded byte is masked and registered like an edit,
      /// while mode is stored directly.
      /// </summary>
      public override void Read(Stream s) { Target = s.b(); mode = (EnMode)s.b(); }
      public override void Prepare(ref int off) { off += 15; }
      public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.EnableGroup); s.b(target).b((byte)mode); }
    }

    /// <summary>Enables, disables or toggles an object: an action, one command of an action, a sender or a blinker. Record: head, code, target, mode (16 bytes).</summary>
    [Display("Object Enabling", "Povolení objektu", EnWord = "command", CzWord = "příkaz"), System.Xml.Serialization.XmlRoot("enableObject")]
    public class EnableObject : Command {
      protected readonly Ref<Named> obj;
      protected EnMode mode = EnMode.Enable;
      protected override string acronym => "ena";
      [XmlNo, Browsable(false)] public override CMD Code { get => CMD.EnableObject; set { } }
      public EnableObject() { obj = new Ref<Named>(this, "Target"); }

      /// <summary>
      /// The target itself when it is an action, otherwise the action owning the targeted command;
      /// assigning the action it already yields changes nothing, so a chosen command stays
      /// targeted.
      /// </summary>
      [Display("Action", "Akce"), XmlNo, Default((Program)null), Grid(Refresh = "*")]
      public Program Action { get => obj.Obj as Program ?? (obj.Obj as Command)?.action; set { if (value != Action) obj.Set(value); } }
      /// <summary>
      /// Assigning null retargets to the current Action, so clearing the command keeps its action
      /// as the target.
      /// </summary>
      [Display("Command", "Příkaz"), XmlNo, Default(null), Grid(Refresh = "*")]
      public Command Command { get => obj.Obj as Command; set => obj.Set((Named)value ?? Action); }
      [Display("Object", "Objekt"), XmlNo, Default(null), Browsable(false)]
      public Named Target { get => obj; set => obj.Set(value); }
      [XmlA("target"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string TargetName { get => obj.Name; set => obj.Name = value; }
      [Display("Mode", "Režim"), XmlA("mode"), Default(EnMode.Enable)]
      public EnMode Mode { get => mode; set => Set("Mode", ref mode, value); }

      [XmlNo, Browsable(false)] public override string Params => STR.Invariant("{0} {1}", obj.Name, FireEnum.Convert(mode));
      public override void Read(Stream s) { obj.Read(s); mode = (EnMode)s.b(); }
      public override void Prepare(ref int off) { off += 16; }
      public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.EnableObject); obj.Write(s); s.b((byte)mode); }
      public override Obj GetTarget() => obj;
    }

    /// <summary>Runs an action as a subroutine, or jumps to it (or to one of its commands). Record: head, code, action, command, jump (18 bytes).</summary>
    [Display("Run Action / Jump", "Spusť akci / skok", EnWord = "command", CzWord = "příkaz"), System.Xml.Serialization.XmlRoot("runAction")]
    public class RunAction : Command {
      protected readonly Ref<Program> act;
      protected readonly Ref<Command> cmd;
      protected bool jump;
      protected override string acronym => "run";
      [XmlNo, Browsable(false)] public override CMD Code { get => CMD.RunAction; set { } }
      public RunAction() { act = new Ref<Program>(this, "Action"); cmd = new Ref<Command>(this, "Command"); }

      [Display("Action", "Akce"), XmlNo, Default((Program)null), Grid(Refresh = "Command")]
      public Program Action { get => act; set { if (act.Set(value)) cmd.Set(null); } }
      [XmlA("action"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string ActionName { get => act.Name; set => act.Name = value; }
      [Display("Command (jump target)", "Příkaz (cíl skoku)"), XmlNo, Default(null)]
      public Command Command { get => cmd; set => cmd.Set(value); }
      [XmlA("command"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string CommandName { get => cmd.Name; set => cmd.Name = value; }
      [Display("Jump (do not return)", "Skok (bez návratu)"), XmlA("jump"), Default(false)]
      public bool Jump { get => jump; set => Set("Jump", ref jump, value); }

      /// <summary>
      /// Shows the command's name when one is set, else the action's, with "jump " in front for a
      /// jump, e.g. "jump Start".
      /// </summary>
      [XmlNo, Browsable(false)] public override string Params => STR.Invariant(jump ? "jump {0}" : "{0}", cmd.IsEmpty ? act.Name : cmd.Name);
      public override void Read(Stream s) { act.Read(s); cmd.Read(s); jump = s.b() != 0; }
      public override void Prepare(ref int off) { off += 18; }
      public override void Write(Stream s) { WriteHead(s); ARR.b(s, CMD.RunAction); act.Write(s); cmd.Write(s); s.b(jump); }
      public override Obj GetTarget() => act;
    }

    public partial class RunTimer {
      protected readonly Ref<Timer> timer;
      protected double period;
      protected CMD code = CMD.RunTimer;
      protected override string acronym => "runtmr";
      public RunTimer() { timer = new Ref<Timer>(this, "Timer"); }
      public RunTimer(CMD code) : this() { this.code = code; }

      /// <summary>The code follows the mode of the timer: big timers take a 32-bit period in seconds, precise ones hundredths.</summary>
      [XmlNo, Browsable(false)]
      public override CMD Code {
        // With no timer the stored code is returned; otherwise the timer's mode decides and the
        // stored code is ignored, so a code set here only matters while no timer is assigned.
        get { var t = timer.obj; return t == null ? code : t.Mode == Timer.MODE.Big ? CMD.RunBigTimer : t.Mode == Timer.MODE.Precise ? CMD.RunPrecTmr : CMD.RunTimer; }
        set { code = value; }
      }
      [Display("Timer", "Časovač"), XmlNo, Default((Timer)null), Grid(Refresh = "Period")]
      public Timer Timer { get => timer; set { if (timer.Set(value)) Check(); } }
      [XmlA("timer"), Default(""), Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
      public string TimerName { get => timer.Name; set => timer.Name = value; }
      [Display("Period [s] (0 = timer's own)", "Interval [s] (0 = vlastní časovače)"), XmlA("period"), Default(0d)]
      public double Period { get => period; set { if (Set("Period", ref period, value)) Check(); } }

      /// <summary>Clamps and rounds the period to the range and resolution of the timer's mode.</summary>
      protected void Check() {
        // pp keeps the entered value to tell whether anything was adjusted. For example, 700.127 s
        // becomes 655.35 for a precise timer, 12.34 becomes 12.3 for a normal one, 2.6 becomes 3
        // for a big one, and -5 becomes 0 for any.
        double pp = period; CMD c = Code;
        if (period < 0) period = 0;
        else if (c == CMD.RunBigTimer) { if (period > 300000000) period = 300000000; period = Math.Round(period); }
        else if (c == CMD.RunPrecTmr) { if (period > 655.35) period = 655.35; period = Math.Round(period, 2); }
        else { if (period > 6553.5) period = 6553.5; period = Math.Round(period, 1); }
        if (period != pp) OnPropertyChanged("Period");
      }
      public override Obj GetTarget() => timer;
    }
  }
}
