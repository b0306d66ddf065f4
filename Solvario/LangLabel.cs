/*
 * A label that stores an English and a Czech text and shows the one picked by Lang.cz.
 * OnLangChanged reapplies that choice, and each language setter refreshes the display only when
 * its language is active.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

using DEF=System.ComponentModel.DefaultValueAttribute;

#pragma warning disable 1591

namespace Solvario {
public class LangLabel: Label, ILangAware {
  string enText,czText;
  public LangLabel(string en, string cz): this(en, cz, ContentAlignment.MiddleLeft) {}
  public LangLabel(string en, string cz, ContentAlignment align): base() {
    enText=en;
    czText=cz;
    base.Text=Lang.cz ? cz : en;
    TextAlign=align;
  }
  public LangLabel(): base() {
    TextAlign=ContentAlignment.MiddleLeft;
  }
  public bool LangRecursiveNotify { get { return false; } }
  public void OnLangChanged(Object sender, EventArgs e) {
    base.Text=Lang.cz ? czText : enText;
  }
  [Browsable(false),DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
  public override string Text {
    get { return base.Text; }
    // Both languages get the same value, so a later language switch keeps showing it.
    set { base.Text=czText=enText=value; }
  }
  [DEF("")]
  public string CzText {
    get { return czText; }
    set {
      if (value==czText) return;
      czText=value;
      if (Lang.cz) base.Text=czText;
    }
  }
  [DEF("")]
  public string EnText {
    get { return enText; }
    set {
      if (value==enText) return;
      enText=value;
      if (!Lang.cz) base.Text=enText;
    }
  }
}
}
#pragma warning restore 1591
