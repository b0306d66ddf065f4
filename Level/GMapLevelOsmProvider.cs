/*
 * Supplies one shared tile provider, built on the OpenStreetMap provider base, that downloads each
 * tile over HTTP from a fixed URL template. The static constructor assigns the template before it
 * creates the single instance, so the instance never sees an unset template. The provider reports
 * itself as its only overlay.
 */
using System;
using GMap.NET;
using GMap.NET.MapProviders;

namespace Level
{
   public class GMapLevelOsmProvider: OpenStreetMapProviderBase
   {
      public  static readonly GMapLevelOsmProvider Instance;

      private GMapProvider[]  overlays;
      private static readonly string  UrlFormat;
      private readonly Guid  id   = new Guid("EE42BDFC-FF18-4F48-B54D-20690FF6527C");
      private readonly string name = "LevelOsm";

      static GMapLevelOsmProvider()
       {UrlFormat = "https://osm.tilehost.example/tiles/osmbright/{0}/{1}/{2}.png";
        Instance     = new GMapLevelOsmProvider();
       }

      private GMapLevelOsmProvider()
       {
       }

      public override Guid Id
                            {get{return id;}}
      public override string Name
                              {get{return name;}}
      /// <summary>
      /// The array is built on first read and cached; its single element is this provider.
      /// </summary>
      public override GMapProvider[] Overlays
                   {get{if (overlays == null)
                           overlays = new GMapProvider[]{this};
                        return overlays;
                        }
                   }
      public  override PureImage GetTileImage(GPoint pos, int zoom)
                          {
                            string url = MakeTileImageUrl(pos, zoom, string.Empty);
                            return GetTileImageUsingHttp(url);
                          }
      /// <summary>
      /// The placeholders take zoom, X and Y in that order, so zoom 13 at tile (4500, 2800) ends
      /// the path in 13/4500/2800.png; the language argument is not used.
      /// </summary>
      private string  MakeTileImageUrl(GPoint pos, int zoom, string language)
                 => string.Format(UrlFormat, zoom, pos.X, pos.Y);
   }
}
