// Stand-in for the GMap.NET map control (not served by any registry here).
// Core value types: geographic point, tile coordinate, tile image and the tile manager.
// No tiles are ever fetched or cached by this stand-in.
using System;

namespace GMap.NET
{
   /// <summary>A latitude/longitude pair in degrees (WGS84).</summary>
   public struct PointLatLng
   {
      public double Lat {get; set;}
      public double Lng {get; set;}
      public PointLatLng(double lat, double lng) {Lat = lat; Lng = lng;}
   }

   /// <summary>A tile (or pixel) position: X column, Y row.</summary>
   public struct GPoint
   {
      public long X {get; set;}
      public long Y {get; set;}
   }

   /// <summary>One tile image as a provider returns it (the stand-in never has one).</summary>
   public class PureImage
   {
   }

   /// <summary>The tile manager; the stand-in keeps no tile cache, so there is nothing to cancel.</summary>
   public class GMaps
   {
      public static readonly GMaps Instance = new GMaps();
      public void CancelTileCaching() {}
   }
}
