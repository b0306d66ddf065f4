using System;
using System.Security.Cryptography;
using System.ComponentModel;
using System.IO;
using System.Reflection.Emit;
using Solvario;


namespace Level
{
	/// <summary>
	/// ProtocolConverter je konvertor typu enum PROTOCOL pro potřeby PropertyGrid.
	/// </summary>
	public class ProtocolConverter : FireEnum
	{
		/// <summary>
		/// Konstruktor konvertoru typu PROTOCOL, jako vstupní parametr se musí uvést System.Type.
		/// </summary>
		/// <param name="type">Typ objektu PROTOCOL</param>
		public ProtocolConverter(Type type) : base(type)
		{
		}

		/// <summary>
		/// Vrací seznam povolených hodnot
		/// </summary>
		/// <param name="context">Definuje parametry pro filtrování typu objektu předávaného jako parametr metody GetTypesSupported. Parametr <I>context</I> může mít hodnotu <B>null</B>.</param>
		/// <returns>Seznam které je přímo vhodný pro ComboBox.DataSource</returns>
		public override TypeConverter.StandardValuesCollection GetStandardValues(System.ComponentModel.ITypeDescriptorContext context)
		{
			// The collection is built once on first request and then reused, listing values in
			// array order with Packet first.
			if (Values==null)
			{
				Values=new TypeConverter.StandardValuesCollection(values);
			}
			return Values;
		}
		/// <summary>
		/// Konverze na požadovaný typ 
		/// </summary>
		/// <param name="context">Definuje parametry pro filtrování typu objektu předávaného jako parametr metody GetTypesSupported. Parametr <I>context</I> může mít hodnotu <B>null</B>.</param>
		/// <param name="culture">Definuje kulturu.</param>
		/// <param name="value">Objekt, který je třeba konvertovat.</param>
		/// <param name="destinationType">Požadovaný typ.</param>
		/// <returns>Konvertovaná hodnota</returns>
		public override object ConvertTo(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value, Type destinationType)
		{
			PROTOCOL l=(PROTOCOL)value;
			if (destinationType==typeof(string))
			{
				// Null, neutral and invariant cultures get the short codes, which ConvertFrom
				// accepts, so a value written this way round-trips.
				if (culture is null  ||  culture.IsNeutralCulture  ||  culture.LCID==System.Globalization.CultureInfo.InvariantCulture.LCID)
				{
					switch (l)
					{
						case PROTOCOL.AES:		return "aes";
						case PROTOCOL.Packet:	return "p2";
						case PROTOCOL.Stream:	return "p1";
					}
				}
				// The low byte of an LCID is the primary language, and 0x09 is English, so every
				// English culture gets these names whatever its region.
				if ((culture.LCID & 0xFF)==0x09)
				{
					switch (l)
					{
						case PROTOCOL.AES:		return "AES (Protocol#2 Ciphered)";
						case PROTOCOL.Packet:	return "Packet (Protocol#2 Plain)";
						case PROTOCOL.Stream:	return "Stream (Protocol#1)";
					}
				}
				// Czech and Slovak names are used only for the exact cs-CZ and sk-SK cultures;
				// other regions of those languages fall through to the base converter.
				if (culture.LCID==System.Globalization.CultureInfo.GetCultureInfo("cs-CZ").LCID  ||  culture.LCID==System.Globalization.CultureInfo.GetCultureInfo("sk-SK").LCID)
				{
					switch (l)
					{
						case PROTOCOL.AES:		return "AES (šifrovaný protokol#2)";
						case PROTOCOL.Packet:	return "Paket (nešifrovaný protokol#2)";
						case PROTOCOL.Stream:	return "Proud (protokol#1)";
					}
				}
			}
			return base.ConvertTo(context, culture, value, destinationType);
		}
		/// <summary>
		/// Konverze do typu PROTOCOL
		/// </summary>
		/// <param name="context">Definuje parametry pro filtrování typu objektu předávaného jako parametr metody GetTypesSupported. Parametr <I>context</I> může mít hodnotu <B>null</B>.</param>
		/// <param name="culture">Definuje kulturu.</param>
		/// <param name="value">Objekt, který je třeba konvertovat.</param>
		/// <returns>Objekt typu <B>PROTOCOL</B></returns>
		public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
		{
			string s=value as string;
			if (s!=null)
			{
				// Only the first word is compared, so a full display name such as "Packet
				// (Protocol#2 Plain)" or "Paket (nešifrovaný protokol#2)" reads back as the same
				// value.
				s=s.Trim();
				int x=s.IndexOf(' ');
				if (x>=0)
				{
					s=s.Substring(0,x);
				}
				s=s.ToLower(culture ?? System.Globalization.CultureInfo.InvariantCulture);
				// The short codes "p2c" and "p2p" are accepted here even though ConvertTo never
				// produces them.
				if (s=="aes"  ||  s=="p2c")
				{
					return PROTOCOL.AES;
				}

				if (s=="packet" || s=="paket" || s=="p2" || s=="p2p")
				{
					return PROTOCOL.Packet;
				}

				if (s=="stream" || s=="proud" || s=="p1")
				{
					return PROTOCOL.Stream;
				}
			}
			// Strings that match no known name, and all non-string values, go to the base
			// converter.
			return base.ConvertFrom(context, culture, value);
		}

		/// <summary>
		/// Seznam povolených objektů
		/// </summary>
		static readonly PROTOCOL[] values=new PROTOCOL[] {PROTOCOL.Packet, PROTOCOL.AES, PROTOCOL.Stream};
	}
}
