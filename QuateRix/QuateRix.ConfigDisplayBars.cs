using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Xml;

using Solvario;
using Level;

public partial class QuateRix
: FireForm, ILangAware
#if !STD
, IMessageFilter
#endif
{
///////////////////////////////////////////////////////////////////////////

private partial class ConfigBar
: CfgBar<C7>
{
protected internal Strip.Button btWrite2 = new Strip.Button(SyncImg) { Enabled = false };
protected internal Strip.MenuItem miWrite2 = new Strip.MenuItem(SyncImg, "Write With Copying", "Zapiš s kopírováním");


public ConfigBar()
: base(new C7(), "Xml")
{
    DefaultExt = "gc7";
    label.Image = Images.Param.ToBitmap();
    label.Width = 77;

    btRead.Image = UploadImg;
    miRead.Image = UploadImg;
    btWrite.Image = DownloadImg;
    miWrite.Image = DownloadImg;
    btNew.Image = NewImg;
    btOpen.Image = OpenImg;
    btAsNew.Image = AsNewImg;
    btSave.Image = SaveImg;
    btSaveAs.Image = SaveAsImg;

    miWrite.CzText = "Zapiš bez kopírování";
    miWrite.EnText = "Write Without Copying";

    miRead.EnTip = btRead.EnTip = "Read configuration from first connected unit.";
    miRead.CzTip = btRead.CzTip = "Vyčti konfiguraci z první připojené jednotky.";
    miWrite.EnTip = btWrite.EnTip = "Write configuration to the unit (or units) as is (overwriting everything).\r\nHold SHIFT to write configuration with preserving/copying adresses/keys (DALLAS/nRF).";
    miWrite.CzTip = btWrite.CzTip = "Zapiš konfiguraci do jednotky (nebo jednotek) jak je (přepíše vše).\r\nPřidržením klávesy SHIFT zapíšete konfiguraci se zachovíním/kopírováním adres/klíčů (DALLAS/nRF).";
    miWrite2.EnTip = btWrite2.EnTip = "Write configuration to connected unit (or units) whithout changing device adresses.";
    miWrite2.CzTip = btWrite2.CzTip = "Zapiš konfiguraci do připojené jednotky (či jednotek) beze změn adres zařízení.";
    miNew.EnTip = btNew.EnTip = "Create new configuration.";
    miNew.CzTip = btNew.CzTip = "Vytvoř novou konfiguraci.";
    miOpen.EnTip = btOpen.EnTip = "Open file with configuration.";
    miOpen.CzTip = btOpen.CzTip = "Otevři soubor s konfigurací.";
    miAsNew.EnTip = btAsNew.EnTip = "Forget path to file with configuration.";
    miAsNew.CzTip = btAsNew.CzTip = "Zapomeň cestu k souboru s konfigurací.";
    miSave.EnTip = btSave.EnTip = "Save changed configuration to file.";
    miSave.CzTip = btSave.CzTip = "Ulož změněnou konfiguraci do souboru.";
    miSaveAs.EnTip = btSaveAs.EnTip = "Save configuration to selected file.";
    miSaveAs.CzTip = btSaveAs.CzTip = "Ulož konfiguraci do vybraného souboru.";

    Items.Insert(3, btWrite2);
    btWrite2.Click += OnWriteClick;

    OnLangChanged(this, EventArgs.Empty);

    it.EditRenamed += EditRenamed;
}

protected override void CreateFileContextMenu()
{
    base.CreateFileContextMenu();
    ctxmnu.Items.Insert(2, miWrite2);
    miWrite2.Click += OnWriteClick;
    miNew.Image = NewImg;
    miOpen.Image = OpenImg;
    miAsNew.Image = AsNewImg;
    miSave.Image = SaveImg;
    miSaveAs.Image = SaveAsImg;
}

protected override void OnMenuOpening(object sender, CancelEventArgs e)
{
    miWrite2.Enabled = btWrite.Enabled;
    base.OnMenuOpening(sender, e);
}

internal override void EnableWrite(object s, object a)
{
    if (!btWrite.Enabled && s == Scheduler.It)
    {
	EVTBAR.push(-2, Lang.cz ? "Zápis konfigurace trval příliš dlouho" : "Writing of configuration was too long");
    }
    base.EnableWrite(s, a);
    btWrite2.Enabled = btWrite.Enabled;
}

internal override void EnableRead(object s, object a)
{
    if (btRead.Enabled) return;
    base.EnableRead(s, a);
    btWrite2.Enabled = CONNECTED;
    if (s == Scheduler.It)
    {
	EVTBAR.push(-2, Lang.cz ? "Vyčtení konfigurace trvalo příliš dlouho" : "Reading of configuration was too long");
    }
}

internal override void linksClosed()
{
    base.linksClosed();
    btWrite2.Enabled = false;
}

internal override void linksOpened()
{
    base.linksOpened();
    btWrite2.Enabled = true;
}

public override void OnLangChanged(object sender, EventArgs e)
{
    label.Text = Lang.cz?
        "Konfig.:":
        "Config.:";
    Filter = Lang.cz?
        "GC07x konfigurace - binární (*.gc7)|*.gc7"+
	"|GC07x konfigurace - XML (*.xc7)|*.xc7":
        "GC07x Configuration - Binary (*.gc7)|*.gc7"+
	"|GC07x Configuration - XML (*.xc7)|*.xc7";
    OpenFilter = Lang.cz?
        "GC07x konfigurace (*.gc7;*.xc7)|*.gc7;*.xc7":
        "GC07x Configuration (*.gc7;*.xc7)|*.gc7;*.xc7";
    base.OnLangChanged(sender, e);
}

protected override void Save(string path)
{
    if (!path.EndsWith(".xc7") && !path.EndsWith(".xml"))
        it.Write(path);
    else
    using (FileStream fo = new FileStream(path, FileMode.Create, FileAccess.Write))
    {
	XmlWriterSettings s = new XmlWriterSettings
	{
	    Indent = true,
	};
	using (XmlWriter w = XmlWriter.Create(fo, s))
	{
	    Lang.Serializing = true;
	    try
	    {
		w.WriteStartDocument();
		w.WriteStartElement("level-config7");
		ValueSource.Push(it);
		EditStack.Push(it);
		XmlPropsAttribute.Write(w, it);
	    }
	    finally
	    {
		Lang.Serializing = false;
		w.Close();
    	        ValueSource.Pop();
		EditStack.Pop();
	    }
	}
    }
    if (notes != null)
    {
	string npath = Path.ChangeExtension(path, ".txt");
	File.WriteAllText(npath, savedNotes = notes, UTF8);
    }
}

protected void BeginParse()
{
    HIST.Freeze = true;
    TCFG.BeginUpdate();
    if (TACT != TCFG)
    {
	TACT.BeginUpdate();
    }
    Lang.Serializing = true;
    ValueSource.Push(it);
    EditStack.Push(it);
    it.Recover = true;
}

protected void EndParse()
{
    it.Recover = false;
    ValueSource.Pop();
    EditStack.Pop();
    Lang.Serializing = false;
    TCFG.EndUpdate();
    if (TACT != TCFG)
    {
        nActs.Expand();
	TACT.EndUpdate();
    }
    HIST.RefreshNodes();
    HIST.Freeze = false;
    TreeBase.CUR.doselect(true);
    foreach (Grid.Row row in PROPS.Root)
    {
        row.RefreshValue();
    }
    PROPS.Invalidate();
}

protected override void Load(string path)
{
    bool ok = false;
    byte[] data = null;
    string notes = null;
    Exception err = null;
    try
    {
	Thread th = new Thread(delegate()
	{
	    try
	    {
		data = File.ReadAllBytes(path);
	        string npath = Path.ChangeExtension(path, ".txt");
	        notes = File.Exists(npath)?
		    Solvario.STR.NormalizeLines(File.ReadAllText(npath, UTF8)):
		    null;
	    }
	    catch (Exception e)
	    {
		err = e;
	    }
	});
	th.Start();
	if (!th.Join(250))
	{
	    EVTBAR.push(2, (Lang.cz ? "Načítám " : "Reading ") + path);
	    EVTBAR.Refresh();
	    IDE.Enabled = false;
	    try
	    {
		do
		{
		    Application.DoEvents();
		}
		while (!th.Join(100));
	    }
	    finally
	    {
		IDE.Enabled = true;
	    }
	}
	if (data != null && err == null)
	{
	    BeginParse();
	    try
	    {
		using (MemoryStream s = new MemoryStream(data))
		if (!path.EndsWith(".xc7") && !path.EndsWith(".xml"))
		{
		    it.Read(s);
		}
		else
		{
		    using (XmlReader xr = XmlReader.Create(s))
		    {
			it.Read(xr);
		    }
		}
		this.savedNotes = this.notes = notes;
		ok = true;
	    }
	    finally
	    {
		EndParse();
	    }
	}
    }
    catch (Exception e)
    {
	err = e;
	DLOG.Print(this, -1, "Error during parsing: "+e.GetLongMessage());
    }
    if (!ok)
    {
	EVTBAR.push(-1, err == null?
	    Lang.cz?	    "Nepodařilo se načíst soubor":
		    "The file could not be loaded":
	    (Lang.Cz?	    "Nepodařilo se načíst soubor: ":
		    "The file could not be loaded: ") +
	    err.Message);
	if (err != null) throw err;
    }
    else
    {
	if (ParseErrors())
	{
	    EVTBAR.push(-2, Lang.cz?
		    "Chyba při čtení/parsování konfigurace":
		    "Configuration Load/Parse Error");
	}
	else if (it.LoadedMinVer > IdeMajor*100+IdeMinor)
	{
	    EVTBAR.push(-2, Lang.cz?
		    "Konfigurace byla vytvořena novější verzí IDE!":
		    "Configuration was created by newer version of IDE!");
	}
	else
	{
	    EVTBAR.push(0, Lang.cz?
		    "Konfigurace načtena":
		    "Configuration loaded");
	}
    }
}

protected bool ParseErrors()
{
    if (it.ErrorList != null ||
        it.Renamed != null && (BASIC || UISTT.WarnOnRename))
    {
        StringBuilder sb = new StringBuilder();
        if (it.ErrorList != null)
        {
            sb.Append(Lang.cz?
                "Nalezeny chyby konfigurace:":
                "Errors in configuration found:");
            sb.AppendLine().AppendLine();
            foreach (C7.ErrorInfo e in it.ErrorList)
            {
                if (e.Name != null)
                    sb.AppendFormat("{0}: {1}", e.Name, e.Message).AppendLine();
                else
                    sb.AppendLine(e.Message);
            }
        }
        if (it.Renamed != null && (BASIC || UISTT.WarnOnRename))
        {
            if (sb.Length > 0)
            {
                sb.AppendLine().AppendLine()
                    .AppendLine();
            }
            sb.Append(Lang.cz?
                "Následující objekty byly přejmenovány:":
                "Following objects had to be renamed:");
            sb.AppendLine().AppendLine();
            foreach (KeyValuePair<string, C7.Named> p in it.Renamed)
            {
                sb.Append(
                        STR.IsNullOrEmpty(p.Key)?
                        (Lang.cz?
                         "[beze jména]":
                         "[w/o name]"):p.Key)
                    .Append("  -->  ").Append(p.Value.Name)
                    .Append("      (").Append(TYPE.GetDisplayName(p.Value)).Append(")")
                    .AppendLine();
            }
        }
        MessageBox.Show(
                IDE,
                sb.ToString(),
                it.ErrorList != null?
                Lang.cz?
                "QuateRix: Chyba parsování":
                "QuateRix: Parse Error":
                Lang.cz?
                "QuateRix: Přejmenování objektů":
                "QuateRix: Object(s) Renamed",
                MessageBoxButtons.OK,
                it.ErrorList != null?
                MessageBoxIcon.Error:
                MessageBoxIcon.Warning);
        return it.ErrorList != null;
    }
    return false;
}

protected override void Clear()
{
    HIST.Freeze = true;
    TreeBase.CUR.doselect(true);
    it.Clear();
    HIST.Freeze = false;
}

public override bool CheckSaved()
{
    if (!it.IsDirty && notes == savedNotes) return true;
    return base.CheckSaved();
}

protected override void NotDirty()
{
    it.IsDirty = false;
    base.NotDirty();
}

protected override DialogResult AskToSave()
{
    return MessageBox.Show(this,
	    path.Length > 0?
	    (Lang.cz?
	         "Chcete uložit konfiguraci?\r\nCesta: ":
	         "Do you want to save configuration?\r\nPath: ")+path:
	    Lang.cz?
	         "Chcete uložit konfiguraci?":
	         "Do you want to save configuration?",
	    Lang.cz?
	         "QuateRix: Konfigurace změněna":
		 "QuateRix: Configuration Changed",
	    MessageBoxButtons.YesNoCancel,
	    MessageBoxIcon.Question);
}

internal override void ReadFinished(object unit, Packet rx)
{
    base.ReadFinished(unit, rx);
    bool ok = false;
    if (rx != null && rx.Payload is CfgRead)
    {
	BeginParse();
	try
	{
	    Pair<Stream, Stream> cfg = (Pair<Stream, Stream>)rx.tag;
	    it.Read(cfg.a, cfg.b);
	    it.IsDirty = false;
	    ok = true;
	}
	catch (Exception e)
	{
	    DLOG.Print(it, -1, "Configuration Read/Parse Error: {0}", e.GetLongMessage());
	}
	finally
	{
	    EndParse();
	}
    }
    if (!ok)
    {
	EVTBAR.push(-1, Lang.cz?
		"Chyby nebo úpravy konfigurace při/po čtení/parsování":
		"Configuration Load/Parse Errors, Warnings or Repairs");
    }
    else if (ParseErrors())
    {
	EVTBAR.push(-2, Lang.cz?
		"Chyba při čtení/parsování konfigurace":
		"Configuration Load/Parse Error");
    }
    else
    {
	EVTBAR.push(1, Lang.cz?
		"Konfigurace načtena":
		"Configuration loaded");
    }
}

private void EditRenamed(string name, C7.Named obj)
{
    EVTBAR.push(-2, Lang.cz?
	    "Jméno upraveno (vstup: '{0}', výsledek: '{1}')":
	    "Name changed (input: '{0}', result: '{1}')",
	    name,
	    obj.Name);
}

internal override EventHandler GetReadHandler(Unit unit)
{
    unit.cfgToken = token;
    unit.rdsmall = (Control.ModifierKeys & (Keys.Shift | Keys.Control)) != 0;
    miWrite2.Enabled = btWrite2.Enabled = false;
    return new EventHandler(unit.cfgr);
}

internal override EventHandler GetWriteHandler(Unit unit)
{
    CfgFile c = new CfgFile(cfgRaw);
    EventHandler eh;
    lock (unit.cfgLock)
    {
	unit.cfgFile = c;
	unit.cfgToken = token;
	unit.cfgMinFw = minfw;
	unit.asnew = nocopy && !(Control.ModifierKeys == Keys.Shift);
	unit.wrsmall = (Control.ModifierKeys & Keys.Control) != 0;
	unit.cfgLikeInit = false;
	eh = new EventHandler(unit.cfgw);
	unit.cfgHandler = eh;
    }
    return eh;
}

internal override bool PrepareRead(object sender, EventArgs e)
{
    token = EVTBAR.push(2, Lang.cz?
	    "Načítám konfiguraci...":
	    "Reading configuration...");
    return true;
}

static internal Encoding UTF8 = new UTF8Encoding();

static internal Image NewImg = Images.NewCfg.ToBitmap();
static internal Image OpenImg = Images.OpenCfg.ToBitmap();
static internal Image AsNewImg = Images.CfgAsNew.ToBitmap();
static internal Image SaveImg = Images.SaveCfg.ToBitmap();
static internal Image SaveAsImg = Images.SaveCfgAs.ToBitmap();
static internal Image UploadImg = Images.UploadCfg.ToBitmap();
static internal Image DownloadImg = Images.DownloadCfg.ToBitmap();
static internal Image SyncImg = Images.SyncCfg.ToBitmap();

internal override bool PrepareWrite(object sender, EventArgs e)
{
    bool wapn = C7BAR.it.Apn == "";
    bool wact = C7BAR.it.Actions.Count == 0;
    if (wapn | wact)
    {
	bool i = true;
	foreach (Unit u in UNITS)
	{
	    if (u.MultiSkip) continue;
	    if (!u.local)
	    {
		i = false;
		break;
	    }
	    if (u.MultiLast) break;
	}
	if (!i)
	{
	    DialogResult r = MessageBox.Show(this,
		    wapn?
		    wact?
		    Lang.cz?
		    "Vážně chcete zapsat konfiguraci bez APN a akcí?":
		    "Do you really want to write configuration with no APN and no action?":
		    Lang.cz?
		    "Vážně chcete zapsat konfiguraci bez APN?":
		    "Do you really want to write configuration with no APN?":
		    Lang.cz?
		    "Vážně chcete zapsat konfiguraci bez akcí?":
		    "Do you really want to write configuration with no action?",
		    Lang.cz?
		    "QuateRix: Potvrzení zápisu":
		    "QuateRix: Write Confirmation",
		    MessageBoxButtons.YesNo,
		    MessageBoxIcon.Question);
	    if (r != DialogResult.Yes)
	    {
		return false;
	    }
	}
    }
    using (MemoryStream m = new MemoryStream())
    {
	try
	{
	    C7BAR.it.Write(m);
	    cfgRaw = m.ToArray();
	    minfw = CFG.GetMinimalVersion();
	}
	catch (Exception ex)
	{
	    EVTBAR.push(-1, Lang.cz?
		    "Chyba sestavení konfigurace":
		    "Configuration compilation error");
	    DLOG.Print(this, -1, "Configuration compilation error: "+ex.GetLongMessage());
	    btWrite.BackColor = Color.Red;
	    btWrite.ForeColor = Color.White;
	    return false;
	}
	token = EVTBAR.push(2, Lang.cz?
		"Zapisuji konfiguraci...":
		"Writing configuration...");
	nocopy = sender == btWrite || sender == miWrite;
	btWrite2.Enabled = false;
	return true;
    }
}

}
///////////////////////////////////////////////////////////////////////////

private partial class DisplayBar
: CfgBar<D7>
{
bool loading;
int token;
byte[] dispRaw;

internal void fini()
{
    STT.DisplayMru = GetMruList();
}

public DisplayBar()
: base(new D7(), null)
{
    DefaultExt = "dc7";
    label.Image = Images.Display.ToBitmap();
    BackColor = Draw.Darker(SystemColors.Control, 10);

    miRead.EnTip = btRead.EnTip = "Read display configuration from first connected unit.";
    miRead.CzTip = btRead.CzTip = "Vyčti konfiguraci zobrazení z první připojené jednotky.";
    miWrite.EnTip = btWrite.EnTip = "Write display configuration to all connected units.";
    miWrite.CzTip = btWrite.CzTip = "Zapiš konfiguraci zobrazení do všech připojených jednotek.";
    miNew.EnTip = btNew.EnTip = "Create new display configuration.";
    miNew.CzTip = btNew.CzTip = "Vytvoř novou konfiguraci zobrazení.";
    miOpen.EnTip = btOpen.EnTip = "Open file with display configuration.";
    miOpen.CzTip = btOpen.CzTip = "Otevři soubor s konfigurací zobrazení.";
    miAsNew.EnTip = btAsNew.EnTip = "Forget path to file with display configuration.";
    miAsNew.CzTip = btAsNew.CzTip = "Zapomeň cestu k souboru s konfigurací zobrazení.";
    miSave.EnTip = btSave.EnTip = "Save changed display configuration to file.";
    miSave.CzTip = btSave.CzTip = "Ulož změněnou konfiguraci zobrazení do souboru.";
    miSaveAs.EnTip = btSaveAs.EnTip = "Save display configuration to selected file.";
    miSaveAs.CzTip = btSaveAs.CzTip = "Ulož konfiguraci zobrazení do vybraného souboru.";

    it.Pages.Node = node;
    it.PropertyChanged += propchg;

    OnLangChanged(this, EventArgs.Empty);
}

private void propchg(object sender, PropertyChangedEventArgs e)
{
    if (loading) return;
    MEMO.ReadOnly = true;
    MEMO.Font = Strip.MonoFont;
    MEMO.Rtf = Xml2Rtf(it.ToXml());
}

public override void OnLangChanged(object sender, EventArgs e)
{
    node.Text = TYPE.GetDisplayName(typeof(D7));
    label.Text = Lang.cz?
        "Zobrazení:":
        "Display:";
    Filter = Lang.cz?
        "GC07x Konfigurace zobrazení - XML (*.dx7)|*.dx7"+
        "|GC07x Konfigurace zobrazení - komprimovaná (*.dz7)|*.dz7":
        "GC07x Display Configuration - XML (*.dx7)|*.dx7"+
        "|GC07x Display Configuration - compressed (*.dz7)|*.dz7";
    OpenFilter = Lang.cz?
        "GC07x Konfigurace zobrazení (*.dx7;*.dz7)|*.dx7;*.dz7":
        "GC07x Display Configuration (*.dx7;*.dz7)|*.dx7;*.dz7";
    base.OnLangChanged(sender, e);
}

protected override void Save(string path)
{
    using (FileStream fo = new FileStream(path, FileMode.Create, FileAccess.Write))
    if (!path.EndsWith(".dx7") && !path.EndsWith(".xml"))
    {
	using (DeflateStream fz = new DeflateStream(fo, CompressionMode.Compress))
	{
	    XmlWriterSettings s = new XmlWriterSettings
	    {
		Indent = false,
		OmitXmlDeclaration = true,
	    };
	    using (XmlWriter w = XmlWriter.Create(fz, s))
	    {
		w.WriteStartDocument();
		w.WriteStartElement("level-display7");
		ValueSource.Push(it);
		XmlPropsAttribute.Write(w, it);
		w.Close();
		ValueSource.Pop();
	    }
	}
    }
    else
    {
	XmlWriterSettings s = new XmlWriterSettings
	{
	    Indent = true,
	};
	using (XmlWriter w = XmlWriter.Create(fo, s))
	{
	    w.WriteStartDocument();
	    w.WriteStartElement("level-display7");
	    ValueSource.Push(it);
	    XmlPropsAttribute.Write(w, it);
	    w.Close();
	    ValueSource.Pop();
	}
    }
}

protected override void Load(string path)
{
    loading = true;
    try
    {
	using (FileStream fi = new FileStream(path, FileMode.Open, FileAccess.Read))
	if (!path.EndsWith(".dx7") && !path.EndsWith(".xml"))
	using (DeflateStream fz = new DeflateStream(fi, CompressionMode.Decompress))
	using (XmlReader xr = XmlReader.Create(fz))
	{
	    it.Clear();
	    XmlPropsAttribute.Read(xr, it);
	}
	else
	using (XmlReader xr = XmlReader.Create(fi))
	{
	    it.Clear();
	    XmlPropsAttribute.Read(xr, it);
	}
    }
    finally
    {
	loading = false;
    }
    TreeBase.CUR.doselect(true);
}

protected override void Clear()
{
    it.Clear();
    TreeBase.CUR.doselect(true);
}

public override bool CheckSaved()
{
    IDE.AcceptEditor();
    if (!it.IsDirty) return true;
    return base.CheckSaved();
}

protected override void NotDirty()
{
    it.IsDirty = false;
    base.NotDirty();
}

protected override DialogResult AskToSave()
{
    return MessageBox.Show(this,
	    path.Length > 0?
	    (Lang.cz?
	         "Chcete uložit konfiguraci zobrazení?\r\nCesta: ":
	         "Do you want to save display configuration?\r\nPath: ")+path:
	    Lang.cz?
	         "Chcete uložit konfiguraci zobrazení?":
	         "Do you want to save display configuration?",
	    Lang.cz?
	         "QuateRix: Konf. zobrazení změněna":
		 "QuateRix: Disp. Cfg. Changed",
	    MessageBoxButtons.YesNoCancel,
	    MessageBoxIcon.Question);
}

internal override void ReadFinished(object unit, Packet rx)
{
    base.ReadFinished(unit, rx);
    bool ok = false;
    if (rx != null && rx.Payload is XfRead)
    {
	try
	{
	    it.LoadDeflated((Stream)rx.tag);
	    it.IsDirty = false;
	    ok = true;
	    EVTBAR.push(1, Lang.cz?
		    "Konfigurace zobrazení načtena":
		    "Display Configuration loaded");
	}
	catch (Exception e)
	{
	    DLOG.Print(it, -1, "Display Configuration Read/Parse Error: {0}", e.GetLongMessage());
	}
    }
    if (!ok)
    {
	EVTBAR.push(-1, Lang.cz?
		"Chyba při čtení/parsování konfigurace zobrazení":
		"Dislay Configuration Load/Parse Error");
    }
}

internal override void EnableWrite(object s, object a)
{
    if (!btWrite.Enabled && s == Scheduler.It)
    {
	EVTBAR.push(-2, Lang.cz?
		"Zápis konfigurace zobrazení trval příliš dlouho":
		"Writing of display configuration was too long");
    }
    base.EnableWrite(s, a);
}

internal override void EnableRead(object s, object a)
{
    if (btRead.Enabled) return;
    base.EnableRead(s, a);
    if (s == Scheduler.It)
    {
	EVTBAR.push(-2, Lang.cz?
		"Vyčtení konfigurace zobrazení trvalo příliš dlouho":
		"Reading of display configuration was too long");
    }
}

internal override EventHandler GetReadHandler(Unit unit)
{
    return new EventHandler(unit.xfr);
}

internal override bool PrepareRead(object sender, EventArgs e)
{
    token = EVTBAR.push(2, Lang.cz?
	    "Načítám konfiguraci zobrazení...":
	    "Reading display configuration...");
    return true;
}

}

}
