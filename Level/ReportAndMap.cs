/*
 * Places a report tree view in the first panel of a split container and a map, created only on
 * demand, in the second. Setting MapProvider to null or the empty provider hides the map and
 * collapses the second panel; any other provider creates the map if needed, shows it and applies
 * the provider. Once the map exists, selecting a tree node whose tag is a record with a valid
 * position centers the map there and moves a single cross marker to it. Most other members pass
 * straight through to the embedded view.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Solvario;
using GMap.NET;
using GMap.NET.WindowsForms;
using GMap.NET.WindowsForms.Markers;
using GMap.NET.MapProviders;

namespace Level
{
   public class ReportAndMap: FireSplit
   {
      protected GMapControl  map;
      protected GMapOverlay  over;
      protected GMapMarker   mark;
      protected ReportView  view = new ReportView(){ Font = FireForm.MonoFont };

      public    ReportAndMap(): base(true, 0.6)
       {
         Dock = DockStyle.Fill;
         // The second panel starts collapsed because no map exists until a non-empty provider is
         // set.
         Panel2Collapsed = true;
         UI.AddControl(Panel1, view);
         // Tag points back to this container from the view.
         view.Tag = this;
       }
      public    void  CancelTileCaching()
                       {map?.Manager?.CancelTileCaching();}
      public virtual GMapProvider  MapProvider
                         {get{
                                if (map != null)
                                   return map.MapProvider;
                                return GMapProviders.EmptyProvider;
                                }
                          // Providers are compared by Id, not by reference; if no map was ever
                          // created, setting none does nothing.
                          set{if (value==null  ||  value.Id==GMapProviders.EmptyProvider.Id)
                                 { if (map != null)
                                     {map.MapProvider = GMapProviders.EmptyProvider;
                                      map.Visible     = false;
                                      Panel2Collapsed = true;
                                     }
                                 }
                               else
                                 { if (map == null)
                                      CreateMapControl();
                                   map.Visible     = true;
                                   Panel2Collapsed = false;
                                   // CreateMapControl assigns GMapProviders.OpenStreetMap first,
                                   // and this line then replaces it with the requested provider.
                                   map.MapProvider = value;
                                 }
                              }
                         }
  /* --------------------------------------
      MAP HANDLING
  -------------------------------------- */
      public  bool    JoinNodes
                       {get{return view.JoinNodes;}
                        set{view.JoinNodes = value;}
                       }
      public  uint    LoadLimit
                       {get{return view.LoadLimit;}
                        set{view.LoadLimit = value;}
                       }
      /// <summary>
      /// Subscriptions are stored on the view's own NewBuffer event; this container keeps no
      /// handler list of its own.
      /// </summary>
      public  event Action<Level.ReportView, Level.ReportView.Buffer, TreeNode>  NewBuffer
                     {  add{view.NewBuffer += value;}
                      remove{view.NewBuffer -= value;}
                     }
      public  uint    DeviceId
                       {get{return view.DeviceId;}
                        set{view.DeviceId = value;}
                       }
      /// <summary>
      /// The map starts at zoom 13 within a 1 to 18 range and drags with the left button. The
      /// selection handler is attached here, and the setter calls this method only while map is
      /// null, so the handler is added once and selection tracking starts only after the first map
      /// is created.
      /// </summary>
      protected virtual void  CreateMapControl()
       {map = new GMapControl()
              {Dock         = DockStyle.Fill,
               MapProvider  = GMapProviders.OpenStreetMap,
               Position     = new GMap.NET.PointLatLng(50.4210, 16.1680),
               MinZoom      = 1,
               MaxZoom      = 18,
               Zoom         = 13,
               DragButton   = MouseButtons.Left
              };
        UI.AddControl(Panel2, map);
        Panel2Collapsed = false;
        view.AfterSelect += afterSelect;
       }

      private  void  afterSelect(object sender, TreeViewEventArgs e)
       {if (Panel2Collapsed  ||  map==null)
           return;
        TreeNode n = view.SelectedNode;
        if (n == null)
           return;
        if (n.Tag is not Record rec)
           return;
        if (rec is not Record.IPos r  ||  !r.ValidPosition)
           return;
        map.Position = new GMap.NET.PointLatLng(r.Latitude, r.Longitude);
        // The overlay and the marker are created on the first positioned selection and then
        // reused; every later selection only moves the marker.
        if (over == null)
          {over = new GMapOverlay(map, "marks");
           map.Overlays.Add(over);
          }
        if (mark == null)
          {mark = new GMapMarkerCross(map.Position);
           over.Markers.Add(mark);
          }
        mark.Position = map.Position;
       }

      /// <summary>
      /// The change flag is passed by reference through to the view's RefreshNode, so any change
      /// the view makes to it reaches the caller.
      /// </summary>
      protected  void  RefreshNode(Level.ReportView.Buffer log, ref bool change, bool all=false)
                     {view.RefreshNode(log, ref change, all);}
      public     TreeNodeCollection  Nodes
                       {get{return view.Nodes;}}
      public     TreeNode  SelectedNode
                       {get{return view.SelectedNode;}
                        set{view.SelectedNode = value;}
                       }
      public     void  BeginUpdate() {view.BeginUpdate();}
      public     void  EndUpdate()   {view.EndUpdate();}
      public     void  Clear()       {view.Clear();}

      /// <summary>
      /// Adds a public RefreshNode that forwards to the base class version; the view field is
      /// declared with this nested type, so this container can call it.
      /// </summary>
      public class ReportView: Level.ReportView
       {
         public  void  RefreshNode(Level.ReportView.Buffer log, ref bool change, bool all=false)
                        {base.RefreshNode(log, ref change, all);}
       }
   }
}
