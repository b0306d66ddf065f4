// Stand-in for the GMap.NET map control (not served by any registry here).
// Map providers: the base class, the OpenStreetMap base, the empty provider and the registry of
// known providers (by Guid and as a list). GetTileImageUsingHttp fetches nothing and returns null.
using System;
using System.Collections.Generic;

namespace GMap.NET.MapProviders
{
   public abstract class GMapProvider
   {
      public abstract Guid Id {get;}
      public abstract string Name {get;}
      /// <summary>Providers whose tiles are drawn on top of each other; usually just this one.</summary>
      public abstract GMapProvider[] Overlays {get;}
      public abstract PureImage GetTileImage(GPoint pos, int zoom);
      /// <summary>No network access here: no tile is fetched.</summary>
      protected PureImage GetTileImageUsingHttp(string url) => null;
      public override string ToString() => Name;
   }

   public abstract class OpenStreetMapProviderBase: GMapProvider
   {
   }

   public class OpenStreetMapProvider: OpenStreetMapProviderBase
   {
      public static readonly OpenStreetMapProvider Instance = new OpenStreetMapProvider();
      private GMapProvider[] overlays;
      private OpenStreetMapProvider() {}
      public override Guid Id {get;} = new Guid("AA5236A8-4474-4CB7-A692-E784D65334D0");
      public override string Name => "OpenStreetMap";
      public override GMapProvider[] Overlays => overlays ??= new GMapProvider[]{this};
      public override PureImage GetTileImage(GPoint pos, int zoom) => GetTileImageUsingHttp(string.Format("https://tile.openstreetmap.org/{0}/{1}/{2}.png", zoom, pos.X, pos.Y));
   }

   /// <summary>The provider of no map at all.</summary>
   public class EmptyProvider: GMapProvider
   {
      public static readonly EmptyProvider Instance = new EmptyProvider();
      private EmptyProvider() {}
      public override Guid Id => Guid.Empty;
      public override string Name => "None";
      public override GMapProvider[] Overlays => new GMapProvider[0];
      public override PureImage GetTileImage(GPoint pos, int zoom) => null;
   }

   /// <summary>The library's own providers, as a list (empty provider first) and by Id.</summary>
   public static class GMapProviders
   {
      public static readonly EmptyProvider EmptyProvider = EmptyProvider.Instance;
      public static readonly OpenStreetMapProvider OpenStreetMap = OpenStreetMapProvider.Instance;
      public static readonly List<GMapProvider> List = new List<GMapProvider>{EmptyProvider, OpenStreetMap};
      public static readonly Dictionary<Guid, GMapProvider> Hash = new Dictionary<Guid, GMapProvider>();
      static GMapProviders()
       {foreach (var p in List) Hash[p.Id] = p;}
   }
}
