/*
 * Converts map providers to and from text so a property editor can show, pick and parse a provider
 * by name. Parsing tries, in order: empty text or "None" for the empty provider, the custom
 * provider's name, a GUID matched first against the custom provider and then the library's
 * provider table, and then a STR.EqualsOIC name match over the library list. Anything else falls
 * back to the empty provider rather than failing. Writing gives the provider's Name, and the
 * dropdown list is built once and cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using GMap.NET.MapProviders;
using Solvario;

namespace Level
{
   public class GMapProviderConverter: TypeConverter
   {
      private TypeConverter.StandardValuesCollection  _vals;

      public override bool CanConvertFrom(ITypeDescriptorContext context, System.Type sourceType)
        => sourceType == typeof(string)
           ? true
           : base.CanConvertFrom(context, sourceType);

      public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
       {if (value is string str)
           {if (str.Length == 0  ||  STR.EqualsOIC(str,"None"))
               return GMapProviders.EmptyProvider;
            if (STR.EqualsOIC(str, GMapLevelOsmProvider.Instance.Name))
               return GMapLevelOsmProvider.Instance;
            GMapProvider p = null;
            // Text that is not a GUID makes the Guid constructor throw; the empty catch swallows
            // that so the name search below still runs.
            try
             {Guid pid = new Guid(str);
              if (pid == GMapLevelOsmProvider.Instance.Id)
                 return GMapLevelOsmProvider.Instance;
              if (GMapProviders.Hash.TryGetValue(pid, out p))
                 return p;
             }
            catch{}
            foreach (GMapProvider mp in GMapProviders.List)
               if (STR.EqualsOIC(mp.Name, str))
                  return mp;
            return GMapProviders.EmptyProvider;
           }
        return base.ConvertFrom (context, culture, value);
       }

      public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
       {GMapProvider p = (GMapProvider)value ?? GMapProviders.EmptyProvider;
        if (destinationType == typeof(string))
           return p.Name;
        return base.ConvertTo(context, culture, value, destinationType);
       }

      public override bool GetStandardValuesSupported (ITypeDescriptorContext context)
        => true;

      public override TypeConverter.StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
       {if (_vals == null)
           {var prov = new List<GMapProvider>(GMapProviders.List.Count+1);
            prov.AddRange(GMapProviders.List);
            // Insert at index 1 puts the custom provider second, directly after the library list's
            // first entry; an empty library list would make this Insert throw.
            prov.Insert(1, GMapLevelOsmProvider.Instance);
            _vals = new StandardValuesCollection(prov);
           }
        return _vals;
       }
   }
}
