/*
 * Declares the abstract base for all rows, adding a layout choice and a label-to-item split ratio
 * whose setters route through Set with the property name, alongside XML, grid and display
 * attributes.
 */
using Solvario;
using System;
using System.Drawing;
using System.Drawing.Design;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using M = System.Math;

namespace Level
{
  partial class D7
  {
    #region row

    /// <summary>Base class for all rows.</summary>
    [Props("Label,Icon,Comment,Visible,Condition,ColSpan,Height,Style,Layout,Split")]
    [XmlProps("Label,CzechLabel,EnglishLabel,Icon,Comment,Visible,Condition,ColSpan,Height,Style,Layout,Split")]
    public abstract partial class RowBase : Obj
    {
      #region properties
      /// <summary>
      /// Backing field for Layout; change it through the property so Set receives the "Layout"
      /// name.
      /// </summary>
      protected L layout;
      /// <summary>Gets or sets int lay out.</summary>
      [XmlA("layout"), DefaultAttribute(L.Default), GridAttribute(Odd = false), Display("Layout", "Rozmístění")]
      public L Layout { get { return this.layout; } set { Set("Layout", ref layout, value); } }

      /// <summary>
      /// Starts at 0.5f to match its DefaultAttribute, so a new row already holds the declared
      /// default split.
      /// </summary>
      protected float split = 0.5f;
      /// <summary>Gets or sets splitting ratio.</summary>
      [XmlA("split"), DefaultAttribute(0.5f), Display("Split", "Rozděl"), GridAttribute(Odd = false),
      Help("Label/Item (editor, button, etc.) width ratio in wide/landscape layout.", "Poměr šířky mezi popiskem a vlastním prvkem (editorem, tlačítkem) při zobrazení na šířku.")]
      public float Split { get { return this.split; } set { Set("Split", ref split, value); } }
      #endregion
    } // RowBase
    #endregion
  }
}
