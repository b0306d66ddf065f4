// Stand-in for the GMap.NET map control (not served by any registry here).
// GMapControl paints a plain background (no tiles are fetched) and draws the markers of its
// visible overlays at their positions, projected with Web Mercator from Position and Zoom.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GMap.NET.MapProviders;

namespace GMap.NET.WindowsForms
{
   [DesignerCategory("Code")]
   public class GMapControl: Control
   {
      private GMapProvider provider = GMapProviders.EmptyProvider;
      private PointLatLng position;
      private double zoom;
      private int minZoom, maxZoom = 17;

      public GMapControl()
       {DoubleBuffered = true;
        BackColor = Color.FromArgb(0xE5, 0xE3, 0xDF);
        Overlays = new ObservableCollection<GMapOverlay>();
        Overlays.CollectionChanged += (s, e) => Invalidate();
       }
      public GMaps Manager => GMaps.Instance;
      public ObservableCollection<GMapOverlay> Overlays {get;}
      public MouseButtons DragButton {get; set;} = MouseButtons.Right;
      public GMapProvider MapProvider
       {get => provider;
        set {provider = value ?? GMapProviders.EmptyProvider; Invalidate();}
       }
      public PointLatLng Position
       {get => position;
        set {position = value; Invalidate();}
       }
      public int MinZoom {get => minZoom; set {minZoom = value; Zoom = zoom;}}
      public int MaxZoom {get => maxZoom; set {maxZoom = value; Zoom = zoom;}}
      /// <summary>Kept within MinZoom..MaxZoom.</summary>
      public double Zoom
       {get => zoom;
        set {zoom = Math.Max(minZoom, Math.Min(maxZoom, value)); Invalidate();}
       }

      /// <summary>Web Mercator pixel of a point at the current zoom (256 px tiles).</summary>
      private PointF ToPixel(PointLatLng p)
       {double size = 256 * Math.Pow(2, zoom);
        double lat = Math.Max(-85.05112878, Math.Min(85.05112878, p.Lat)) * Math.PI / 180;
        double x = (p.Lng + 180) / 360 * size;
        double y = (1 - Math.Log(Math.Tan(lat) + 1 / Math.Cos(lat)) / Math.PI) / 2 * size;
        return new PointF((float)x, (float)y);
       }
      /// <summary>Control coordinates of a point; Position sits in the middle of the control.</summary>
      public Point FromLatLngToLocal(PointLatLng p)
       {PointF px = ToPixel(p), c = ToPixel(position);
        return new Point((int)Math.Round(px.X - c.X + Width / 2.0), (int)Math.Round(px.Y - c.Y + Height / 2.0));
       }

      protected override void OnPaint(PaintEventArgs e)
       {base.OnPaint(e);
        foreach (var o in Overlays)
           if (o.IsVisibile)
              foreach (var m in o.Markers)
                 if (m.IsVisible)
                   {m.LocalPosition = FromLatLngToLocal(m.Position);
                    m.OnRender(e.Graphics);
                   }
       }
   }

   public class GMapOverlay
   {
      public GMapControl Control {get;}
      public string Id {get;}
      public bool IsVisibile {get; set;} = true;
      public ObservableCollection<GMapMarker> Markers {get;} = new ObservableCollection<GMapMarker>();
      public GMapOverlay(GMapControl control, string id)
       {Control = control; Id = id;
        Markers.CollectionChanged += (s, e) =>
         {if (e.NewItems != null) foreach (GMapMarker m in e.NewItems) m.Overlay = this;
          Control?.Invalidate();
         };
       }
   }

   public abstract class GMapMarker
   {
      private PointLatLng position;
      public GMapOverlay Overlay {get; internal set;}
      public bool IsVisible {get; set;} = true;
      /// <summary>Where the control last placed the marker, in control coordinates.</summary>
      public Point LocalPosition {get; set;}
      public PointLatLng Position
       {get => position;
        set {position = value; Overlay?.Control?.Invalidate();}
       }
      protected GMapMarker(PointLatLng pos) {position = pos;}
      public abstract void OnRender(Graphics g);
   }
}

namespace GMap.NET.WindowsForms.Markers
{
   /// <summary>A red cross centred on its position.</summary>
   public class GMapMarkerCross: GMapMarker
   {
      public Pen Pen = new Pen(Color.Red, 2);
      public GMapMarkerCross(PointLatLng p): base(p) {}
      public override void OnRender(Graphics g)
       {var p = LocalPosition;
        g.DrawLine(Pen, p.X - 5, p.Y, p.X + 5, p.Y);
        g.DrawLine(Pen, p.X, p.Y - 5, p.X, p.Y + 5);
       }
   }
}

namespace GMap.NET.WindowsForms.ToolTips
{
   // QuateRix only imports this namespace (no tooltip is used), so it holds just the type name.
   public class GMapToolTip {}
}
