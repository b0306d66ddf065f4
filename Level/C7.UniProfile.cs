/*
 * Holds a simplified "UNI" profile editor for a C7 configuration, plus the naming, list and
 * enable/group base types that configuration objects build on. UniProfileDlg loads a configuration
 * into a UniProfile through UpdateFromCfg and edits it in a Grid. On OK it can first load an
 * embedded template into the configuration, then writes the profile back with ApplyTo. ApplyTo
 * toggles the commands of the "wakeup" program and sets the "tfast", "tgsm" and "bulkCnt" objects.
 * Named keeps each object's name unique, at most 8 characters, within a name dictionary shared by
 * its siblings. Executable adds an enable flag and keeps group membership lists on the root in
 * step.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

using Solvario;

namespace Level
  {
  public partial class C7 : Notifying.WithDirtyFlag, IMassUpdate, IDeserializationCallback, INamed, IC7
    {
    #region UNI PROFILE

    public partial class UniProfile : Notifying
      {
      /// <summary>
      /// Order matters: ApplyTo and UpdateFromCfg compare against P.Motion, so Default, Track and
      /// Fast form the GPS-driven group and Motion and Simple the rest; reordering changes
      /// behaviour.
      /// </summary>
      public enum P
        {
        [Display("Automatic", "Automaticky")]                  Default,
        [Display("Track (Precise)", "Track (precizní)")]       Track,
        [Display("Fast (GPS switching)", "Fast (vypínání GPS)")] Fast,
        [Display("Motion (MCU switching)", "Motion (vypínání MCU)")] Motion,
        [Display("Simple (regular positions)", "Simple (pravidelné pozice)")] Simple,
        }

      [Display("Interval of positions when not in motion [h / h:m]", "Interval pozic mimo pohyb [h / h:m]"),
      Grid(Refresh = "ProfileString")]
      public string Always
        {
        // _bswake encodes the interval: 0 shows as half an hour, 1..127 is whole hours, and a set
        // top bit means the low 7 bits are minutes shown as h:mm, e.g. 0x80|90 = 218 gives "1:30".
        get
          {
          if(_bswake == 0)
            return FltConverter.Convert(0.5F);
          if(_bswake < 128)
            return FltConverter.Convert(_bswake);
          else
            {
            byte min = (byte)(_bswake & 0x7F);
            return String.Format(Lang.Info, "{0}:{1:D2}", min / 60, min % 60);
            }
          }
        set
          {
          // Text without a colon is hours. At or below 0.7 it stores 0 (shown as 0.5), otherwise
          // it is rounded and capped at 24, so "3.4" stores 3. With a colon, hours under 2 store
          // flagged minutes ("1:15" gives 0x80|75 = 203), and larger hours drop the minutes.
          int ix = value.IndexOf(':');
          if(ix < 0)
            {
            float val;
            if(FltConverter.Convert(value, out val) == false)
              throw new FormatException();

            Set("Always", ref _bswake, val <= 0.7F ? (byte)0 : (byte)Math.Round(Math.Min(24F, val)));
            }
          else
            {
            // byte.Parse throws on non-numeric or out-of-range parts, so bad input surfaces as an
            // exception to the grid.
            byte hrs = byte.Parse(value.Substring(0, ix));
            byte min = byte.Parse(value.Substring(ix+1));
            Set("Always", ref _bswake, (byte)(hrs < 2 ? 0x80 | hrs * 60 + min : Math.Min((int)hrs, 24)));
            }
          }
        }

      [Display("Wake-up Offset [h]", "Posunutí probouzení [h]"),
      Grid(Refresh = "ProfileString")]
      public float Start
        {
        // _bsoff counts quarter hours, so the default 40 reads as 10 hours and the setter converts
        // back through FireMath.sb.
        get {return _bsoff * 0.25F;}
        set {Set("BsOff", ref _bsoff, FireMath.sb(value, 4, -12, 24));}
        }

      [Display("Measurement Period [minutes]", "Interval měření [minut]"),
      Grid(Refresh = "ProfileString")]
      public byte Measure
        {
        get {return _measure;}
        set {Set("Measure", ref _measure, value);}
        }

      /// <summary>
      /// Always yields an empty string and is read-only; it carries no profile state and is
      /// excluded from XML.
      /// </summary>
      [XmlNo]
      [Display(" "), Default(""), ReadOnly(true)]
      [Grid(Empty = true)]
      [EditorBrowsable(EditorBrowsableState.Never)]
      public string _OPTS {get {return "";}}

      [Display("Online Mode [online/offline]", "Online režim [online/offline]")]
      public bool Online
        {
        get {return _online;}
        set {Set("Online", ref _online, value);}
        }

      [Display("Rides - REC23 [rides/norides]", "Jízdy - REC23 [rides/norides]"),
      Grid(Ex = true)]
      public bool Rides
        {
        get {return _rides;}
        set {Set("Rides", ref _rides, value);}
        }

      [Display("Timed Send [tmsndon/tmsndoff]", "Časované odesílání [tmsndon/tmsndoff]"),
      Grid(Ex = true, Refresh = "Profile,ProfileString")]
      public bool TmSend
        {
        get {return _tmsend;}
        set {Set("TmSend", ref _tmsend, value);}
        }

      [Display("More GSM (Longer Run) [moreGsm/lessGsm]", "Více GSM (delší běh) [moreGsm/lessGsm]")]
      public bool MoreGsm
        {
        get {return _moreGsm;}
        set {Set("MoreGsm", ref _moreGsm, value);}
        }

      [Display("Standby (Power Saving) [standby/ready]", "Standby (pohotovostní) režim [standby/ready]")]
      public bool Standby
        {
        get {return _standby;}
        set {Set("Standby", ref _standby, value);}
        }

      [Display("Record any wakeup [points/pings]", "Záznam všech probuzení [points/pings]")]
      public bool Points
        {
        get {return _points;}
        set {Set("Points", ref _points, value);}
        }

      [Display("Charge only in motion [carMode/notCar]", "Dobíjet jen za jízdy [carMode/notCar]")]
      public bool CarMode
        {
        get {return _carMode;}
        set {Set("CarMode", ref _carMode, value);}
        }

      [Display("Select profile by power line [double/single]", "Vybírat profil dle napájení [double/single]")]
      public bool DualPro
        {
        get {return _dualPro;}
        set {Set("DualPro", ref _dualPro, value);}
        }

      [Display("Lean Detection [lock/unlock]", "Detekce náklonu [lock/unlock]")]
      public bool LeanDet
        {
        get {return _leanDet;}
        set {Set("LeanDet", ref _leanDet, value);}
        }

      [Display("Debug mode [debug/release]", "Ladící režim [debug/release]")]
      public bool Debug
        {
        get {return _debug;}
        set {Set("Debug", ref _debug, value);}
        }

      /// <summary>
      /// Template to load before applying. UpdateFromCfg leaves UNI15 unless the configuration
      /// already has the complete UNI structure, in which case it becomes NONE and the dialog skips
      /// loading.
      /// </summary>
      Embedded _create = Embedded.UNI15;
      ushort _motion = 3;
      byte _bswake = 12;
      sbyte _bsoff = 40;

      /// <summary>
      /// Requires cfg to hold a Program named "wakeup": a different type fails the cast, and null
      /// fails on the first lookup. Missing commands and timers are skipped one by one.
      /// </summary>
      public void ApplyTo(C7 cfg)
        {
        P p = Profile;

        Program wake = (Program)(cfg["wakeup"]);
        Command snpLst = wake["simple"];
        Command mot = wake["motion"];
        Command track = wake["track"];
        Command fast = wake["fast"];

        cfg.BsWake = Always;
        cfg.BsOff = Start;
        cfg.Measure = Measure;

        // The four mode commands end up with just one of those present enabled: Track or Fast in
        // the GPS group, Motion or Simple otherwise. Default takes the Fast branch here.
        if(p < P.Motion)
          {
          cfg.BsMotNow = true;
          if(snpLst != null) snpLst.Enabled = false;
          if(mot != null) mot.Enabled = false;

          if(p == P.Track)
            {
            if(track != null) track.Enabled = true;
            if(fast != null) fast.Enabled = false;
            }
          else
            {
            if(track != null) track.Enabled = false;
            if(fast != null) fast.Enabled = true;

            Timer tfast = cfg["tfast"] as Timer;
            if(tfast != null)
              tfast.Period = (uint)Motion * 60;
            }
          }
        else
          {
          cfg.BsMotNow = false;
          cfg.BsmSnap = Motion;
          if(track != null) track.Enabled = false;
          if(fast != null) fast.Enabled = false;
          if(mot != null) mot.Enabled = p != P.Simple;
          if(snpLst != null) snpLst.Enabled = p == P.Simple;
          }
        
        Command ccmd = wake["online"];
        if(ccmd != null) ccmd.Enabled = Online;
        ccmd = wake["rides"];
        if(ccmd != null) ccmd.Enabled = Rides;
        ccmd = wake["tmsend"];
        if(ccmd != null) ccmd.Enabled = TmSend;
        ccmd = wake["moreGsm"];
        if(ccmd != null) ccmd.Enabled = MoreGsm;
        ccmd = wake["standby"];
        if(ccmd != null) ccmd.Enabled = Standby;
        ccmd = wake["points"];
        if(ccmd != null) ccmd.Enabled = Points;
        ccmd = wake["carMode"];
        if(ccmd != null) ccmd.Enabled = CarMode;
        ccmd = wake["double"];
        if(ccmd != null) ccmd.Enabled = DualPro;
        // "lock" is an alternative command name, used only when "leanDet" is absent.
        ccmd = wake["leanDet"] ?? wake["lock"];
        if(ccmd != null) ccmd.Enabled = LeanDet;
        ccmd = wake["debug"];
        if(ccmd != null) ccmd.Enabled = Debug;

        ushort gsmMin = Gsm;

        ccmd = wake["bulkSend"];
        // Bulk sending needs a GSM interval longer than a non-zero motion interval. The Motion !=
        // 0 test also guards the division at the Modulo assignment below.
        if(ccmd != null) ccmd.Enabled = p >= P.Motion && gsmMin > Motion && Motion != 0;

        ccmd = wake["sleepGsm"];
        if(ccmd != null) ccmd.Enabled = gsmMin > 0 && p < P.Motion;

        if(gsmMin > 0)
          {
          if(p < P.Motion)
            {
            Timer m15adj = cfg["tgsm"] as Timer;
            if(m15adj != null)
              m15adj.Period = (uint)gsmMin * 60 - 5;
            }
          else if(gsmMin > Motion && Motion != 0)
            {
            CntMon mod15 = cfg["bulkCnt"] as CntMon;
            if(mod15 != null)
              mod15.Modulo = (ushort)(gsmMin / Motion);
            }
          }
        }

      /// <summary>
      /// Resets every field to its default first, so an unrecognised configuration yields a default
      /// profile that will load the UNI15 template. The profile is inferred only when the first
      /// user text starts with "UNI " or "TF UNI " and all expected programs, commands and the
      /// tfast timer exist.
      /// </summary>
      public void UpdateFromCfg(C7 cfg)
        {
        _create = Embedded.UNI15;
        _profile = P.Default;
        _motion = 3;
        _bswake = 24;
        _bsoff = 40;
        // This early return skips the change notification at the end.
        if(cfg == null || cfg.Texts.Count == 0)
          return;
        UserText userText = cfg.Texts[0];
        if(userText.Text.StartsWith("UNI ") || userText.Text.StartsWith("TF UNI "))
          {
          if(cfg["simple"] is Program && cfg["motion"] is Program &&
            cfg["track"] is Program && cfg["fast"] is Program)
            {
            Program wake = cfg["wakeup"] as Program;
            if(wake != null)
              {
              Command snpLst = wake["simple"];
              Command mot = wake["motion"];
              Command track = wake["track"];
              Command fast = wake["fast"];
              Command onlne = wake["online"];
              Timer tfast = cfg["tfast"] as Timer;
              if(snpLst != null && mot != null && track != null && fast != null && onlne != null && tfast != null)
                {
                _create = Embedded.NONE;

                // Values go through the property setters, so BsWake text is parsed again with the
                // same rounding rules as user input.
                Always = cfg.BsWake;
                Start = cfg.BsOff;
                Measure = cfg.Measure;

                // _profile stays Default unless a threshold is met. Track sets Motion to 1, a fast
                // timer of 900 s gives Motion 15 and Fast, 300 s gives 5 and keeps Default. A
                // snapshot under 15 gives Motion. Track and Simple are never assigned here.
                if(track.Enabled)
                  {
                  Motion = 1;
                  }
                else if(fast.Enabled)
                  {
                  Motion = (ushort)Math.Round(tfast.Period / 60.0);
                  if(Motion >= 15)
                    _profile = P.Fast;
                  }
                else
                  {
                  Motion = cfg.BsmSnap;
                  if(Motion < 15)
                    _profile = P.Motion;
                  }

                Online = onlne.Enabled;

                // A missing command reads as off.
                Rides = wake["rides"]?.Enabled == true;
                TmSend = wake["tmsend"]?.Enabled == true;
                MoreGsm = wake["moreGsm"]?.Enabled == true;
                Standby = wake["standby"]?.Enabled == true;
                Points = wake["points"]?.Enabled == true;
                CarMode = wake["carMode"]?.Enabled == true;
                DualPro = wake["double"]?.Enabled == true;
                LeanDet = (wake["leanDet"] ?? wake["lock"])?.Enabled == true;
                Debug = wake["debug"]?.Enabled == true;

                bool bulk, sleep;
                bulk = wake["bulkSend"]?.Enabled == true;
                sleep = wake["sleepGsm"]?.Enabled == true;
                if(bulk || sleep)
                  {
                  Timer tgsm = cfg["tgsm"] as Timer;
                  if(tgsm != null)
                    {
                    // Reverses ApplyTo: in the GPS group the tgsm period is rounded back to
                    // minutes (895 s gives 15), otherwise the interval is Motion times the bulk
                    // counter modulo.
                    if(Profile < P.Motion)
                      {
                      if(sleep)
                        {
                        _tgsm = (ushort)Math.Round(tgsm.Period / 60.0);
                        }
                      }
                    else
                      {
                      if(bulk)
                        {
                        CntMon cmon = cfg["bulkCnt"] as CntMon;
                        if(cmon != null)
                          {
                          _tgsm = (ushort)(Motion * cmon.Modulo);
                          }
                        }
                      }
                    }
                  }
                }
              }
            }
          }
        // An empty property name conventionally tells listeners that every property may have
        // changed.
        OnPropertyChanged("");
        }
      }

    public class UniProfileDlg : FireForm
      {
      C7 Cfg;

      /// <summary>
      /// Called before a template is loaded into an existing configuration; returning false
      /// abandons the apply, though the OK button's DialogResult still closes the dialog.
      /// </summary>
      public event Func<bool> CreateNew;

      UniProfile _profile = new UniProfile();
      public UniProfile Profile {get {return _profile;}}

      /// <summary>
      /// Setting the configuration always reloads the profile, and null resets it to defaults.
      /// </summary>
      public C7 Config
        {
        get {return Cfg;}
        set
          {
          Cfg = value;
          Profile.UpdateFromCfg(value);
          }
        }

      Grid _grid = new Grid();
      public Grid Grid {get {return _grid;}}

      Button _acceptButton = new Button() {Text = "OK", DialogResult = DialogResult.OK};
      public Button AcceptButton {get {return _acceptButton;}}

      Button _cancelButton = new Button() {Text = "Cancel", DialogResult = DialogResult.Cancel};
      public Button CancelButton {get {return _cancelButton;}}

      /// <summary>
      /// The chained constructor runs first, so the handler is attached after the configuration is
      /// loaded.
      /// </summary>
      public UniProfileDlg(C7 config, Func<bool> createNew)
        : this(config)
        {
        CreateNew += createNew;
        }

      public UniProfileDlg(C7 config = null)
        {
        Config = config;

        Text = "UNI PROFILE";
        ClientSize = new System.Drawing.Size(600, 480);
        StartPosition = FormStartPosition.CenterParent;

        Grid.It = Profile;

        if(Lang.Cz)
          {
          CancelButton.Text = "Zruš";
          }
        UI.AddControls(this, Grid, AcceptButton, CancelButton);
        // The public AcceptButton and CancelButton properties hide the Form ones, so base is
        // needed to register Enter and Escape.
        base.AcceptButton = _acceptButton;
        base.CancelButton = _cancelButton;

        AcceptButton.Click +=
          (s,e) =>
            {
            // Commits any edit still open in the grid before the profile is read.
            Grid.AcceptEditor();
            if(Profile.Create != Embedded.NONE)
              {
              if(Config == null)
                {
                // Assigns the field, not Config, so the Config setter does not run UpdateFromCfg
                // and reset the edited profile.
                Cfg = new C7();
                }
              else if(CreateNew?.Invoke() == false)
                {
                return;
                }
              // The template is read first so ApplyTo can then overwrite its settings with the
              // profile values.
              Config.Read(Profile.Create);
              }
            if(Config != null)
              Profile.ApplyTo(Config);
            };
        }

      protected override void OnLayout(LayoutEventArgs layoutEventArgs)
        {
        Size cs = ClientSize;
        Size bs = AcceptButton.GetPreferredSize(Size.Empty);
        // Margins of 8 px. Each button is half the width less three margins: at 600 px wide that
        // is 288, with Accept at x 8 and Cancel at x 304.
        int left = (cs.Width - 24) / 2, y = cs.Height - 8 - bs.Height;
        Grid.SetBounds(8, 8, cs.Width - 16, cs.Height - 24 - bs.Height);
        AcceptButton.SetBounds(8, y, left, bs.Height);
        CancelButton.SetBounds(cs.Width - 8 - left, y, left, bs.Height);
        }
      }

    #endregion

    [Props("Name")]
    public abstract class Named : Obj, ILongNamed
      {
      /// <summary>
      /// An empty name means unnamed and is never registered in a name dictionary.
      /// </summary>
      protected internal string name = "";
      public event EventHandler NameChanged;

      protected abstract string acronym {get;}

      [XmlNo, Browsable(false)]
      public string Acronym
        {
        get {return acronym;}
        }

      /// <summary>
      /// Null when there is no root; the Name setter then stores the name without uniqueness
      /// checks.
      /// </summary>
      protected internal virtual Dictionary<string, Named> nspace
        {
        get {return root?.space;}
        }

      #region NAME

      public enum AddOne
        {
        [Display("Yes", "Ano", "yes")]      Yes,
        [Display("No", "Ne", "no")]         No,
        [Display("Selected", "Vybrané", "sel")] Selected,
        }

      /// <summary>
      /// Rejected only in the root's own name dictionary, compared without regard to case.
      /// </summary>
      public static readonly ICollection<string> InternalKeywords =
        new HashSet<string>(StringComparer.OrdinalIgnoreCase)
          {
          "reset",
          "info",
          "gprs",
          "apn",
          "callr",
          };

      /// <summary>
      /// Anything other than Selected overrides the addOne argument of every GetUniqueName call.
      /// </summary>
      public static AddOne GlobalAddOne = AddOne.Yes;

      public virtual string GetUniqueName<T>(Dictionary<string, T> space)
        where T: Named
        {
        return GetUniqueName<T>(Acronym, space, AddOne.Selected);
        }

      public string GetUniqueName<T>(Dictionary<string, T> space, AddOne addOne)
        where T: Named
        {
        return GetUniqueName<T>(Acronym, space, addOne);
        }

      /// <summary>
      /// With Yes numbering starts at abbr1. Otherwise the bare abbr is taken only if both abbr and
      /// abbr1 are free, then abbr2 onward. A candidate over 8 characters shortens abbr and retries
      /// the same number, e.g. COUNTER10 becomes COUNTE10. After 1023 tries the last candidate is
      /// returned.
      /// </summary>
      public static string GetUniqueName<T>(string abbr, Dictionary<string, T> space, AddOne addOne)
        where T: Named
        {
        if(GlobalAddOne != AddOne.Selected)
          addOne = GlobalAddOne;

        string name = abbr;
        for(int i = 1; i < 1024; i++)
          {
          if(i > 1 || addOne == AddOne.Yes)
            name = abbr + i.ToString();

          if(name.Length > 8)
            {
            abbr = abbr.Remove(abbr.Length - 1);
            name = abbr;
            i--;
            continue;
            }

          if(!space.ContainsKey(name) && (i != 1 || !space.ContainsKey(name + i.ToString())))
            break;
          }
        return name;
        }

      /// <summary>
      /// Null becomes empty. A leading digit gets a '_' prefix, the result is cut to 8 characters,
      /// and any character that is not an ASCII letter, digit or '_' becomes '_'. For example
      /// "1ab-cdefgh" becomes "_1ab_cde". The StringBuilder is created only when a change is
      /// needed.
      /// </summary>
      protected virtual void ConvertName(ref string value)
        {
        if(value == null)
          value = "";
        if(value.Length == 0)
          return;

        StringBuilder conv = null;
        Char chr = value[0];
        if(Char.IsDigit(chr))
          {
          conv = new StringBuilder("_").add(value);
          }

        if((conv != null ? conv.Length : value.Length) > 8)
          {
          if(conv == null)
            conv = new StringBuilder(value);
          conv.Length = 8;
          }

        for(int i = 0, j = conv != null ? conv.Length : value.Length; i < j; i++)
          {
          chr = conv != null ? conv[i] : value[i];
          // The '0'..'z' range excludes non-ASCII letters; IsLetterOrDigit then excludes the
          // punctuation inside that range.
          if(chr < '0' || chr > 'z' || !Char.IsLetterOrDigit(chr) && chr != '_')
            {
            if(conv == null)
              conv = new StringBuilder(value);
            conv[i] = '_';
            }
          }

        if(conv != null)
          value = conv.ToString();
        }

      /// <summary>
      /// Besides STR.IsKeyWord and not matching Logic.Source.GREX, the internal keywords are
      /// refused only when this object's dictionary is the root's.
      /// </summary>
      protected virtual bool VerifyName(string value)
        {
        return STR.IsKeyWord(value) && !Logic.Source.GREX.IsMatch(value)
          && (nspace != root?.space || !InternalKeywords.Contains(value));
        }

      /// <summary>
      /// True only with no lowercase and at least one uppercase letter: "A1" is true, "123" and
      /// null are false.
      /// </summary>
      protected internal static bool IsAllUpper(string value)
        {
        if(value == null)
          return false;
        bool hasUpper = false;
        foreach(char c in value)
          {
          if(char.IsLower(c))
            return false;
          if(!hasUpper && char.IsUpper(c))
            hasUpper = true;
          }
        return hasUpper;
        }

      [XmlA("name")]
      [Display("Name", "Jméno"), TypeConverter(typeof(NameConverter))]
      public virtual string Name
        {
        get {return name;}
        set
          {
          // Captures the requested text before conversion; the rename log compares it with the
          // final name, so "1x" stored as "_1x" is logged.
          string old = value ?? "";
          ConvertName(ref value);
          if(name == value)
            return;
          // An invalid name gets one retry with a '_' prefix and is otherwise ignored without
          // error.
          if(!VerifyName(value))
            {
            value = '_' + value;
            ConvertName(ref value);
            if(!VerifyName(value))
              return;
            }

          Dictionary<string, Named> sp = nspace;
          if(sp == null)
            {
            name = value;
            return;
            }

          if(value.Length == 0)
            {
            // An empty name is allowed only while the root is updating; it is then replaced by a
            // generated unique name.
            if(!root.Update)
              Throw.Arg("Name", "Empty");
            bool wasAllUpper = IsAllUpper(value);
            value = GetUniqueName<Named>(sp);
            if(wasAllUpper)
              value = value.ToUpperInvariant();
            }
          else
            {
            Named occuring;
            // A clash with another object is reported outside an update. If execution continues,
            // the name gets a '_' prefix or a generated name.
            if(sp.TryGetValue(value, out occuring) && occuring != this)
              {
              if(!root.Update)
                {
                Error(name, ErrorCode.Exists,
                  Lang.cz ? "Již existuje '{0}' se jménem '{1}'"
                  : "There already exists '{0}' named '{1}'",
                  occuring.GetDisplayName(),
                  occuring.Name);
                }
              value = '_' + value;
              ConvertName(ref value);
              if(sp.ContainsKey(value))
                value = GetUniqueName<Named>(sp);
              }
            }

          // The old key is removed before the new one is stored, so the dictionary keeps one entry
          // per object.
          if(name.Length > 0)
            sp.Remove(name);
          sp[name = value] = this;

          if(node != null)
            UpdateNode();
          if(value != old)
            root.LogRenamed(old, this);
          OnPropertyChanged("Name");
          NameChanged?.Invoke(this, EventArgs.Empty);
          }
        }

      /// <summary>
      /// Reads an 8-character name and skips the trailing byte. It does not read the OID byte that
      /// WriteHead writes first.
      /// </summary>
      protected System.IO.Stream ReadName(System.IO.Stream s)
        {
        Name = ARR.str(s, 8);
        ARR.b(s);
        return s;
        }

      protected System.IO.Stream WriteHead(System.IO.Stream s, OID oid)
        {
        ARR.b(s, oid);
        ARR.str(s, name, 8);
        ARR.b(s, 0);
        return s;
        }

      #endregion

      #region LONG NAME

      [XmlNo, Browsable(false)]
      public string LongName
        {
        get {return GetLongName();}
        }

      public virtual string GetLongName()
        {
        return Name;
        }

      public override string ToString()
        {
        return GetLongName();
        }

      #endregion

      #region PANEL

      protected internal virtual void UpdateNode()
        {
        if(node == null)
          return;
        node.Text = GetLongName();
        SetNodeIndex();
        }

      protected virtual void SetNodeIndex()
        {
        SetNodeIndex(0);
        }

      /// <summary>
      /// The node must already sit under a parent; its images are the parent's indices plus add.
      /// </summary>
      protected void SetNodeIndex(int add)
        {
        TreeNode pnd = node.Parent;
        node.ImageIndex = pnd.ImageIndex + add;
        node.SelectedImageIndex = pnd.SelectedImageIndex + add;
        }

      #endregion

      public virtual bool IsReadOnly {get {return false;}}

      public virtual bool SupportsTextValue {get {return false;}}

      public virtual string TextValue
        {
        get {throw new NotSupportedException();}
        set {throw new NotSupportedException();}
        }

      /// <summary>
      /// Deleting and moving are offered only to objects held in a list.
      /// </summary>
      public virtual bool CanDelete {get {return list != null;}}

      public virtual bool IsMovable {get {return list != null;}}

      /// <summary>
      /// Moving up needs an index above 0; moving down needs one below the last.
      /// </summary>
      public virtual bool CanMove(bool up)
        {
        int ix = list.IndexOf(this);
        return up ? ix > 0 : ix < list.Count - 1;
        }

      public virtual void Move(bool up)
        {
        if(up)
          list.MoveLeft(this);
        else
          list.MoveRight(this);
        }

      public virtual object Parent
        {
        get {return list;}
        }

      public virtual bool CanAddSibling
        {
        // Allowed unless the parent is a descriptor that refuses inner items.
        get {return (Parent as Solvario.IDescriptor)?.CanAddInner ?? true;}
        }

      public virtual bool CanAddInner
        {
        get {return this is IListSource;}
        }

      /// <summary>
      /// Referencing objects are told first, so they can drop their references before disposal.
      /// </summary>
      public virtual void Delete()
        {
        if(IsReferenced)
          {
          foreach(RefList.Ref rr in GetRefs())
            rr.obj.Deleting(this, rr.prop);
          }
        Dispose();
        }

      protected Named()
        {}
      }

    [Display("Actions", "Akce")]
    [XmlItem(typeof(Program))]
    public class ActList : NList<Program, C7>
      {
      internal ActList(C7 root)
        : base(root)
        {}

      public override void OnDeserialization(object sender)
        {
        base.OnDeserialization(sender);
        // Deserialization fills the list without building its tree, so the node is reset
        // afterwards.
        ResetNode();
        }
      }

    public class CmdList : NList<Command, Program>
      {
      internal CmdList(Program act)
        : base(act)
        {}

      /// <summary>
      /// Commands share their program's dictionary, so command names need to be unique only within
      /// one program.
      /// </summary>
      protected override Dictionary<string, Named> GetSpace()
        {
        return owner.space;
        }

      /// <summary>
      /// Commands get no tree nodes of their own.
      /// </summary>
      public override TreeNode Node
        {
        get {return null;}
        set {}
        }

      protected override void HookItem(Command item)
        {
        // The back-reference is set before the base hook runs, so the base already sees the owning
        // program.
        item.action = owner;
        base.HookItem(item);
        }

      protected override void UnhookItem(Command item)
        {
        item.action = null;
        base.UnhookItem(item);
        }

      protected override void OnItemAdded(Command item, int index)
        {
        // The owning program is notified after the base list has recorded the item.
        base.OnItemAdded(item, index);
        owner.OnCommandAdded(item, index);
        }

      protected override void OnItemDeleted(Command item, int index)
        {
        base.OnItemDeleted(item, index);
        owner.OnCommandDeleted(item, index);
        }
      }

    [Props("Name,Enabled,Group")]
    public abstract class Executable : Named
      {
      /// <summary>
      /// The enable bit means on, but nrunlog and nusracc are inverted: a set bit turns the feature
      /// off.
      /// </summary>
      [Flags]
      protected internal enum XF
        {
        enable  = 1,
        nrunlog = 128,
        nusracc = 64,
        }

      protected internal XF flags = XF.enable;
      /// <summary>
      /// The low 7 bits select a group and 0x7F means none, so the default 255 is ungrouped.
      /// </summary>
      protected byte group = 255;

      [Display("Enabled", "Povoleno")]
      [XmlA("enabled"), Default(true)]
      [Grid(Odd = false)]
      public bool Enabled
        {
        get {return (flags & XF.enable) != 0;}
        set {Set("Enabled", ref flags, value ? flags | XF.enable : flags & ~XF.enable);}
        }

      [Display("Group/Condition", "Skupina/Podmínka")]
      [XmlA("group"), Default((byte)255)]
      [Grid(Odd = false)]
      [TypeConverter(typeof(GroupConverter))]
      public byte Group
        {
        get {return group;}
        set
          {
          if(group == value)
            return;
          // Membership depends only on the low 7 bits: changing 0x05 to 0x85 stores the value
          // without touching the group lists.
          int oldGrp = group & 0x7F;
          int newGrp = value & 0x7F;
          group = value;
          if(root != null && oldGrp != newGrp)
            {
            if(oldGrp < 0x7F)
              root.grps[oldGrp].Remove(this, "Group");
            if(newGrp < 0x7F)
              root.grps[newGrp].Add(this, "Group");
            }
          OnPropertyChanged("Group");
          }
        }

      /// <summary>
      /// Leaves the old root's group list before switching and joins the new root's one after, so a
      /// group never lists an object of another root.
      /// </summary>
      protected override void SetRoot(C7 root)
        {
        if(this.root != null)
          {
          int oldGrp = group & 0x7F;
          if(oldGrp != 0x7F)
            this.root.grps[oldGrp].Remove(this, "Group");
          }
        base.SetRoot(root);
        if(root == null)
          return;
        int newGrp = group & 0x7F;
        if(newGrp == 0x7F)
          return;
        root.grps[newGrp].Add(this, "Group");
        }

      protected Executable()
        {}
      }

    [XmlRoot("action"), Display("Action", "Akce", EnNew = "[New Action]", CzNew = "[Nová akce]",
      EnItem = "command", EnWord = "action",
      CzItem = "příkaz", CzWord = "akce", CzWhat = "akci"),
    Props("Name,Enabled,Group,RunLog,UserAccess,Commands"),
    XmlProps("Name,Enabled,Group,RunLog,UserAccess"),
    XmlItem(0, typeof(SetOutput)),
    XmlItem(1, typeof(EnableGroup)),
    XmlItem(2, typeof(EnableObject), Alt = "enableAction|enableSender|enableBlinker"),
    XmlItem(3, typeof(RunAction), Separe = true),
    XmlItem(4, typeof(RunTimer)),
    XmlItem(5, typeof(Wait)),
    XmlItem(6, typeof(RecLog), Separe = true),
    XmlItem(7, typeof(SendPkt)),
    XmlItem(8, typeof(SendSms)),
    XmlItem(9, typeof(Call), Separe = true),
    XmlItem(10, typeof(Hang)),
    XmlItem(11, typeof(NetOp)),
    XmlItem(12, typeof(EnterSleep), Separe = true),
    XmlItem(13, typeof(SysCmd)),
    XmlItem(14, typeof(LogoutKey)),
    XmlItem(15, typeof(SetDpt), Separe = true),
    XmlItem(16, typeof(CopyAnalog)),
    XmlItem(17, typeof(SetAnalog)),
    XmlItem(18, typeof(AinCompare))]
    public partial class Program : Executable, IListSource
      {
      /// <summary>
      /// Program owns its commands and their name dictionary. Names are compared without case, so
      /// "Led" and "LED" clash.
      /// </summary>
      protected internal readonly CmdList cmds;
      protected internal readonly Dictionary<string, Named> space = new Dictionary<string, Named>(StringComparer.OrdinalIgnoreCase);

      public Program()
        {
        cmds = new CmdList(this);
        }

      [Browsable(false)]
      [XmlNo]
      public override ushort MinimalVersion
        {
        // The program needs whichever is higher, its own version or the highest any command needs.
        get {return Math.Max((ushort)minver, cmds.MinimalVersion);}
        }

      [Display("Run Log", "Loguj běh")]
      [XmlA("runlog"), Default(true)]
      public bool RunLog
        {
        get {return (flags & XF.nrunlog) == 0;}
        // The tree node is refreshed only when Set reports that the flag actually changed.
        set {if(Set("RunLog", ref flags, value ? flags & ~XF.nrunlog : flags | XF.nrunlog)) UpdateNode();}
        }
      }
    }
  }
