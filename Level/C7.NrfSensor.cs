/*
 * Models a radio sensor with up to six optional analog channels, selected by the A bitmask in
 * ains. That mask controls which channels are enumerated, read, written and sized, always in the
 * same fixed order. Changing Receive, or a channel's Enable, renames or unregisters the affected
 * channels and clears references to disabled ones. Prepare links consecutive sensors through nxoff
 * using the root's write context, so it must run for every sensor before Write emits the chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using Solvario;
using static Solvario.Notifying;


namespace Level
{
	#region C7Sensor_Nrf

	public partial class C7
	{
		public partial class NrfSensor:Device
		{
			public NrfSensor()
			{
				// All six channels start enabled, each with a distinct kind 0-5 and an unbounded
				// range.
				ains = A.All;
				beat = new(this, "Beat");
				thermo = new(this,A.Thermo,"thermo"){kind=0,prec=1,from=float.NegativeInfinity,to=float.PositiveInfinity};
				humid  = new(this,A.Humid,"humid")  {kind=1,        from=float.NegativeInfinity,to=float.PositiveInfinity};
				press  = new(this,A.Press,"press")  {kind=2,prec=2,from=float.NegativeInfinity,to=float.PositiveInfinity};
				light  = new(this,A.Light,"light")  {kind=3,prec=2,from=float.NegativeInfinity,to=float.PositiveInfinity};
				tvoc   = new(this,A.TVOC,"tvoc")    {kind=4,        from=float.NegativeInfinity,to=float.PositiveInfinity};
				co2eq  = new(this,A.CO2EQ,"co2eq")    {kind=5,        from=float.NegativeInfinity,to=float.PositiveInfinity};
			}

			#region Access

			[XmlNo, Default(null), Display("Signal accepted", "Přijetí signálu")]
			public Program Beat
			{
				get => (Program)beat;
				set => beat.Set(value);
			}

			[XmlA("beat"), Default(""), Browsable(false),EditorBrowsable(EditorBrowsableState.Never)]
			public string BeatName
			{
				get => beat.Name;
				set => beat.Name = value;
			}

			[XmlA("id"), Default(0u), Display("Sensor ID", "Výrobní číslo")]
			public uint Id
			{
				get => id;
				set => Set("Id", ref id, value);
			}

			[Display("Received values", "Přijímané hodnoty"), XmlA("receive"), Default(A.All), Grid(Refresh="!")]
			public A Receive

			{
				get => ains;
				set
				{
					// XOR isolates the changed bits, so only those channels update; for example,
					// All to Thermo|Humid gives a delta of Press|Light|TVOC|CO2EQ and disables
					// four channels.
					var delta = ains ^ value;
					if (delta != 0 && Set("Enable", ref ains, value)) {
						if ((delta&A.Thermo)!=0) thermo.UpdateEnable();
						if ((delta&A.Humid)!=0) humid.UpdateEnable();
						if ((delta&A.Press)!=0) press.UpdateEnable();
						if ((delta&A.Light)!=0) light.UpdateEnable();
						if ((delta&A.TVOC)!=0) tvoc.UpdateEnable();
						if ((delta&A.CO2EQ)!=0) co2eq.UpdateEnable();
						ResetNode();
					}
				}
			}

			[XmlE("thermo"), Display("Temperature","Teplota"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public OptAnalog Thermo => thermo;
			[XmlE("humid"), Display("Humidity","Vlhkost"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public OptAnalog Humid => humid;
			[XmlE("press"), Display("Pressure","Tlak"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public OptAnalog Press => press;
			[XmlE("light"), Display("Light","Světlo"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public OptAnalog Light => light;
			[XmlE("tvoc"), Display("TVOC - Total Volatile Organic Compounds", "TVOC - Množství těkavých orgranických látek"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public OptAnalog TVOC => tvoc;
			[XmlE("co2eq"), Display("CO2 Equivalent", "Množství CO2"),ReadOnly(true),DesignerSerializationVisibility(DesignerSerializationVisibility.Content)] public OptAnalog CO2eq => co2eq;

			#endregion
			#region Fixed slot holders

			[PropsAttribute("Name,Enable,..")]
			public class OptAnalog:Device.Custom
			{
				// flag
				protected A flag;

				[XmlNo,Browsable(false)] public NrfSensor Sensor => (NrfSensor)device;
				public OptAnalog(NrfSensor sensor, A flag,string name) : base(sensor, name) => this.flag = flag;

				[Display("Enable","Povol"), Default(true), XmlNo, Grid(Refresh = "Name")]
				public bool Enable
				{
					get => (Sensor.ains&flag) != 0;
					set
					{
						if (value==Enable) return;
						// Routed through Receive so the sensor's update path runs. Since value
						// differs from Enable, XOR flips exactly this channel's bit.
						Sensor.Receive ^= flag;
					}
				}

				/// <summary>
				/// Disabling makes each referrer drop its reference, blanks the name and removes
				/// the channel from the global list. Enabling assigns a unique name and re-adds it.
				/// Both registry steps are skipped while root is null.
				/// </summary>
				internal void UpdateEnable()
				{
					if (!Enable) {
						if (IsReferenced)
							foreach (var r in GetRefs())
								r.obj.Deleting(this,r.prop);
						name = "";
						if (root != null) root.devs.Global.Remove(this);
					}
					else if (root != null) {
						Name = this.GetUniqueName<Named>(root.space);
						root.devs.Global.Add(this);
					}
					OnPropertyChanged("Enable");
				}
			}

			#endregion
			#region Flags

			[Flags]
			public enum A:byte
			{
				None=0,
				Thermo = 1 << 0,
				Humid = 1 << 1,
				Press = 1 << 2,
				Light = 1 << 3,
				TVOC = 1 << 4,
				CO2EQ = 1 << 5,
				All = Thermo | Humid | Press | Light | TVOC | CO2EQ,
			}
			[Flags]
			protected enum F:byte {
				None=0,
			}
			#endregion
			#region Methods

			/// <summary>
			/// The order here must match Read, Write and Prepare, since the stream holds channel
			/// records back to back.
			/// </summary>
			public override IEnumerator<Analog> GetEnumerator()
			{
				if ((ains & A.Thermo) != 0) yield return thermo;
				if ((ains & A.Humid)  != 0) yield return humid;
				if ((ains & A.Press)  != 0) yield return press;
				if ((ains & A.Light)  != 0) yield return light;
				if ((ains & A.TVOC)   != 0) yield return tvoc;
				if ((ains & A.CO2EQ)  != 0) yield return co2eq;
			}
			public override void Read(Stream s)
			{
				ReadName(s);
				nxoff = ARR.w(s);
				beat.Read(s);
				// The mask is read before the channels because it decides which channel records
				// follow.
				ains =(A) ARR.b(s);
				flags = (F)ARR.b(s);
				id = ARR.u(s);
				if ((ains & A.Thermo) != 0) thermo.Read(s);
				if ((ains & A.Humid) != 0) humid.Read(s);
				if ((ains & A.Press) != 0) press.Read(s);
				if ((ains & A.Light) != 0) light.Read(s);
				if ((ains & A.TVOC) != 0) tvoc.Read(s);
				if ((ains & A.CO2EQ) != 0) co2eq.Read(s);
			}
			public override void Prepare(ref int off)
			{
				PrepareAdjust4(ref off);
				// The previous sensor's nxoff is set to this sensor's offset, building a forward
				// chain whose head is fstNrfSensor. This sensor's nxoff stays 0 unless a later
				// sensor overwrites it.
				if (root.wrctx.prevNrfSensor != null) root.wrctx.prevNrfSensor.nxoff = (ushort)(off);
				if (root.wrctx.fstNrfSensor == null) root.wrctx.fstNrfSensor = this;
				root.wrctx.prevNrfSensor = this;
				nxoff = 0;
				// Header size 20 = 1 id + 9 name + 2 next + 2 beat + 1 ains + 1 flags + 4 id,
				// taken from the constant rather than sizeof.
				off+=RAW.SIZE;
				if ((ains & A.Thermo) != 0) thermo.Prepare(ref off);
				if ((ains & A.Humid)  != 0) humid.Prepare(ref off);
				if ((ains & A.Press)  != 0) press.Prepare(ref off);
				if ((ains & A.Light)  != 0) light.Prepare(ref off);
				if ((ains & A.TVOC)   != 0) tvoc.Prepare(ref off);
				if ((ains & A.CO2EQ)  != 0) co2eq.Prepare(ref off);
			}
			public override void Write(Stream s)
			{
				WriteHead(s, OID.NRFSENSOR);
				ARR.w(s, nxoff);
				beat.Write(s);
				// Writes the mask byte, the flags byte and the 4-byte id in one chain, matching
				// the order in Read.
				ARR.u(ARR.b(ARR.b(s, (byte)ains), (byte)flags), id);
				if ((ains & A.Thermo) != 0) thermo.Write(s);
				if ((ains & A.Humid) != 0) humid.Write(s);
				if ((ains & A.Press) != 0) press.Write(s);
				if ((ains & A.Light) != 0) light.Write(s);
				if ((ains & A.TVOC) != 0) tvoc.Write(s);
				if ((ains & A.CO2EQ) != 0) co2eq.Write(s);
			}
			#endregion

			#region RAW
			/// <summary>
			/// Describes the fixed header layout that Read and Write follow field by field; Prepare
			/// uses SIZE as the header length.
			/// </summary>
			public unsafe struct RAW
			{
				public byte oid;
				public fixed sbyte name[9];
				public ushort next;
				public ushort beat;
				public byte ains;
				public byte flags;
				public uint id;
				public const int SIZE = 20;
			}
			#endregion
		}
	}

	#endregion
}
