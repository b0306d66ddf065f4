/*
 * Shows a GSM multiplexer trace as eight coloured logs: AT channels 0–3 on top and mux channels
 * MX0–MX3 below. The lower half stays hidden until an MX0 line arrives. Process classifies each
 * text packet by its prefix, sets the target log index and colour in the fields last and
 * lastColor, and always finishes by appending the line there. Lines it cannot classify reuse the
 * previous target. Modem-status information from the packets is kept per channel in sg and
 * rendered by updsig into labels above the MX logs.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Solvario;

namespace Level
{
   [DesignerCategory("Code")]
   public class GsmMuxView : SplitContainer
   {
      public  static  Font      MonoSmallFont = new Font("Consolas", 8);

      /// <summary>
      /// sat splits the top half into two, and sat1/sat2 split each half again, giving a 2×2 grid
      /// of AT logs. smx, smx1 and smx2 do the same for the MX logs.
      /// </summary>
      private SplitContainer sat  = new SplitContainer{ Dock=DockStyle.Fill, Size=new Size(900, 298), SplitterDistance = 448 },
                             smx  = new SplitContainer{ Dock=DockStyle.Fill, Size=new Size(900, 298), SplitterDistance = 448 },
                             sat1 = new SplitContainer{ Dock=DockStyle.Fill, Size=new Size(448, 298), SplitterDistance = 222 },
                             sat2 = new SplitContainer{ Dock=DockStyle.Fill, Size=new Size(448, 298), SplitterDistance = 222 },
                             smx1 = new SplitContainer{ Dock=DockStyle.Fill, Size=new Size(448, 298), SplitterDistance = 222 },
                             smx2 = new SplitContainer{ Dock=DockStyle.Fill, Size=new Size(448, 298), SplitterDistance = 222 };

      /// <summary>
      /// Index is the log target used by last: 0–3 are AT0–AT3 and 4–7 are MX0–MX3.
      /// </summary>
      private DebugLog[]  box    = { new DebugLog("AT0"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("AT1"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("AT2"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("AT3"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("MX0"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("MX1"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("MX2"){Dock=DockStyle.Fill, Font=MonoSmallFont},
      								 new DebugLog("MX3"){Dock=DockStyle.Fill, Font=MonoSmallFont} };
      /// <summary>
      /// One signal label per mux channel, placed above MX0–MX3; the index matches sg.
      /// </summary>
      private Label[]     sig    = { new Label{ Dock=DockStyle.Top, Font=MonoSmallFont, Size=new Size(90, 16) },
                                     new Label{ Dock=DockStyle.Top, Font=MonoSmallFont, Size=new Size(90, 16) },
                                     new Label{ Dock=DockStyle.Top, Font=MonoSmallFont, Size=new Size(90, 16) },
                                     new Label{ Dock=DockStyle.Top, Font=MonoSmallFont, Size=new Size(90, 16) } };
      /// <summary>
      /// PSC and RXF share bit 1. The low three bits (RXF, RTS, DTR) come from the frames parsed
      /// while msc is set, and TXF, CTS, DSR, DCD and RI come from MX0 "S" lines.
      /// </summary>
      [Flags]
      private enum SIG { RXF=1, PSC=1, RTS=2, DTR=4, RI=8, TXF=16, CTS=32, DSR=64, DCD=128 }
      private SIG[]       sg     = new SIG[4];

      /// <summary>
      /// Carried between calls, so a packet that matches no prefix is logged to the same box and
      /// colour as the one before it.
      /// </summary>
      private int         last;
      private Color       lastColor = Color.Black;
      /// <summary>
      /// AT channel that last sent an AT+CMGF= command; -1 until one is seen.
      /// </summary>
      private int         lastSms = -1;
      /// <summary>
      /// Set by an MX0 line with "MS" at positions 14–15; the next packet is then parsed as status
      /// frames.
      /// </summary>
      private bool        msc;

      public GsmMuxView()
      {
         Text     = "GSM Multiplex View";
         Font     = MonoSmallFont;
         ClientSize = new Size(900, 600);

         UI.AddControl(sat1.Panel1, box[0]);
         UI.AddControl(sat1.Panel2, box[1]);
         UI.AddControl(sat2.Panel1, box[2]);
         UI.AddControl(sat2.Panel2, box[3]);

         UI.AddControls(smx1.Panel1, box[4], sig[0]);
         UI.AddControls(smx1.Panel2, box[5], sig[1]);
         UI.AddControls(smx2.Panel1, box[6], sig[2]);
         UI.AddControls(smx2.Panel2, box[7], sig[3]);

         UI.AddControl(sat .Panel1, sat1);
         UI.AddControl(sat .Panel2, sat2);
         UI.AddControl(smx .Panel1, smx1);
         UI.AddControl(smx .Panel2, smx2);

         Orientation      = Orientation.Horizontal;
         Panel2Collapsed  = true;
         UI.AddControl(Panel1, sat);
         UI.AddControl(Panel2, smx);
      }

      /// <summary>
      /// Empties every log and hides the lower half; sg and the signal labels keep their values.
      /// </summary>
      public void Clear()
      {
         foreach(var c in box) c.Clear();

         Panel2Collapsed = true;
      }

      private void updsig(int idx)
      {
         var s = (int)sg[idx];
         // Channel 0 shows only CTS and PSC, and the other channels show every bit. For example,
         // sg = RXF|CTS (33) gives "RXF1 RTS0 DTR0 TXF0 CTS1 DSR0 DCD0 RI0".
         sig[idx].Text = STR.Invariant(idx > 0 ? "RXF{0} RTS{1} DTR{2} TXF{4} CTS{5} DSR{6} DCD{7} RI{3}" : "CTS{5} PSC{0}", s&1, (s>>1)&1, (s>>2)&1, (s>>3)&1, (s>>4)&1, (s>>5)&1, (s>>6)&1, (s>>7)&1);
      }
      public void Process(TxtPacket p)
      {
      	string s = p.text;
      	// The flag is consumed whether or not this packet parses.
      	if(msc)
      	{
      		msc = false;
      		if(s.Length > 8)
      		{
      			string x = s;
      			while(true)
      			{
	      			int i = 0;
	      			// The character at position 6 selects the channel: '7', 'B' or 'F' give
	      			// channels 1–3. Anything else ends the loop.
	      			switch(x[6])
	      			{
	      				case '7':i=1;break;
	      				case 'B':i=2;break;
	      				case 'F':i=3;break;
	      			}
	      			if(i <= 0 || x.Length <= 8) break;
	      			// Clears RXF, RTS and DTR, keeping the flags that come from MX0 "S" lines.
	      			sg[i] &= (SIG)0xF8;
	      			// The hex digit at 8 is read as a nibble with its lowest bit ignored: bit 1
	      			// gives RXF, bit 2 gives DTR and bit 3 gives RTS. For example, '6' sets
	      			// RXF|DTR.
	      			switch(x[8])
	      			{
	      				case '2':case '3': sg[i] |= SIG.RXF; break;
	      				case '4':case '5': sg[i] |= SIG.DTR; break;
	      				case '6':case '7': sg[i] |= SIG.RXF|SIG.DTR; break;
	      				case '8':case '9': sg[i] |= SIG.RTS; break;
	      				case 'A':case 'B': sg[i] |= SIG.RXF|SIG.RTS; break;
	      				case 'C':case 'D': sg[i] |= SIG.RTS|SIG.DTR; break;
	      				case 'E':case 'F': sg[i] |= SIG.RXF|SIG.RTS|SIG.DTR; break;
	      			}
	      			updsig(i);
	      			if(x.Length <= 18) break;
	      			// Moves to the next frame 11 characters on, or 12 when the separator at
	      			// position 11 is a space or control character.
	      			x = x.Substring(x[11] <= ' ' ? 12 : 11);
      			}
      		}
      	}
         // These events go to the AT0 log in black.
         if(s.StartsWith("CALL") || s.StartsWith("CLIP") || s.StartsWith("RING") || s.StartsWith("BOOK") || s.StartsWith("HANG"))
         {
         	last = 0;
         	lastColor = Color.Black;
         }
         else
         if(s.Equals("LOOP"))
         {
         	// Clears every log except AT0.
         	for(int i=1;i<8;i++) box[i].Clear();
         	last=0;
         	lastColor = Color.Black;
         }
         else
         if(s.StartsWith("MUX"))
         {
         	last = 0;
         	lastColor = Color.Black;
         }
         else
         if(s.StartsWith("GPRS"))
         {
         	last = 3;
         	lastColor = Color.Green;
         }
         else
         if(s.StartsWith("IP"))
         {
         	last = 3;
         	lastColor = Color.Red;
         }
         else
         if(s.StartsWith("CTS"))
         {
         	// "CTS1" sets channel 0's CTS bit; any other character clears it.
         	if(s.Length > 3 && s[3] == '1')
         		sg[0] |= SIG.CTS;
         	else
         		sg[0] &= unchecked((SIG)~SIG.CTS);
         	updsig(0);
       		lastColor = Color.Black;
         }
         else
         if(s.StartsWith("PSC"))
         {
         	if(s.Length > 3 && s[3] == '1')
         		sg[0] |= SIG.RXF;
         	else
         		sg[0] &= unchecked((SIG)~SIG.RXF);
         	updsig(0);
       		lastColor = Color.Black;
         }
         else
         if(s == " ...")
         {
         }
         else
         if(s.Length <= 3)
         {
         }
         else
         if((s[0] < '0' || s[0] > '9') && (s[0] < 'A' || s[0] > 'F')
         || (s[1] < '0' || s[1] > '9') && (s[1] < 'A' || s[1] > 'F')
         || (s[2] < '0' || s[2] > '9') && (s[2] < 'A' || s[2] > 'F')
         || (s[3] < '0' || s[3] > '9') && (s[3] < 'A' || s[3] > 'F'))
         {
         	// Reached only when one of the first four characters is not 0–9 or A–F. Lines of four
         	// hex digits, " ..." and lines of at most three characters skip every branch and are
         	// logged to the previous box and colour.
         	var color = Color.Transparent;
         	switch(s[3])
         	{
         		case '>': color = Color.Blue; break;
         		case '<': color = Color.Gray; break;
         		case ':':
         		case '*':
         		case '$': color = Color.Black; break;
         		case '?':
         		case '!': color = Color.Red; break;
         		// An unlisted fourth character sends the line to AT0 in green and leaves color
         		// Transparent, so the prefix chain below is skipped.
         		default : if(s != " ...") { last = 0; lastColor = Color.Green; }break;
         	}
         	if(color != Color.Transparent)
         	{
	         	if(s.StartsWith("AT0"))
	         	{
	         		last = 0;
	         		lastColor = color;
	         		// Remembers which AT channel switched SMS format, so later PDU lines can be
	         		// copied to that channel's log.
	         		if(STR.StartsWith(s, 5, "AT+CMGF=")) lastSms = 0;
	         	}
	         	else
	         	if(s.StartsWith("AT1"))
	         	{
	         		last = 1;
	         		lastColor = color;
	         		if(STR.StartsWith(s, 5, "AT+CMGF=")) lastSms = 1;
	         	}
	         	else
	         	if(s.StartsWith("AT2"))
	         	{
	         		last = 2;
	         		lastColor = color;
	         		if(STR.StartsWith(s, 5, "AT+CMGF=")) lastSms = 2;
	         	}
	         	else
	         	if(s.StartsWith("AT3"))
	         	{
	         		last = 3;
	         		lastColor = color;
	         		if(STR.StartsWith(s, 5, "AT+CMGF=")) lastSms = 3;
	         	}
	         	else
	         	if(s.StartsWith("MUX"))
	         	{
	         		last = 4;
	         		lastColor = color;
	         	}
	         	else
	         	if(s.StartsWith("MX0"))
	         	{
	         		Panel2Collapsed = false;
	         		// An MX0 line with 'S' at position 14 carries a status for channel 1–3 named
	         		// at position 15. Lines shorter than 24 characters are ignored because flags
	         		// are read up to position 23.
	         		if(s.Length > 15 && s[14] == 'S')
	         		{
	         			switch(s[15])
	         			{
	         				case '1':
	         				case '2':
	         				case '3':
	         					if(s.Length < 24) break;

	         					int i = s[15]-'0';
	         					// Keeps only RXF, RTS and DTR before setting the flags read from
	         					// this line.
	         					sg[i] &= (SIG)~0xF8;
	         					if(s[17] == '1') sg[i] |= SIG.TXF;
	         					if(s[18] == '1') sg[i] |= SIG.CTS;
	         					if(s[20] == '1') sg[i] |= SIG.DSR;
	         					if(s[21] == '1') sg[i] |= SIG.DCD;
	         					if(s[23] == '1') sg[i] |= SIG.RI;
	         					updsig(i);
	         					break;
	         			}
	         		}
	         		else
	         		if(s.Length > 15 && s[14] == 'M' && s[15] == 'S') msc = true;
	         		last = 4;
	         		lastColor = color;
	         	}
	         	else
	         	if(s.StartsWith("MX1"))
	         	{
	         		last = 5;
	         		lastColor = color;
	         	}
	         	else
	         	if(s.StartsWith("MX2"))
	         	{
	         		last = 6;
	         		lastColor = color;
	         	}
	         	else
	         	if(s.StartsWith("MX3"))
	         	{
	         		last = 7;
	         		lastColor = color;
	         	}
	         	else
	         	if(s.StartsWith("ATc") || s.StartsWith("URC"))
	         	{
	         		last = 0;
	         		lastColor = Color.Black;
	         		if(STR.StartsWith(s, 5, "AT+CMGF=")) lastSms = 0;
	         	}
	         	else
	         	if(s.StartsWith("GSM"))
	         	{
	         		last = 0;
	         		lastColor = Color.Black;
	         	}
	         	else
	         	if(s.StartsWith("PPP"))
	         	{
	         		last = 3;
	         		lastColor = Color.Red;
	         		// An 'X' at position 6 colours the line blue when position 5 is 'T' and black
	         		// otherwise, overriding the default red.
	         		if(s.Length > 6 && s[6] == 'X')
	         			lastColor = (s[5] == 'T' ? Color.Blue : Color.Black);
	         		else
	         		if(s.StartsWith("PPP> Ph") || s.StartsWith("PPP> Ip") || s.StartsWith("PPP> OIP"))
	         			lastColor = Color.Green;
	         	}
	         	else
	         	if(s.StartsWith("LCP") || s.StartsWith("IP") || s.StartsWith("UDP"))
	         	{
	         		last = 3;
	         		lastColor = Color.Green;
	         	}
	         	else
	         	if(s.StartsWith("SMS"))
	         	{
	         		last = 0;
	         		lastColor = Color.Black;
	         	}
	         	else
	         	if(s.StartsWith("PDU"))
	         	{
	         		last = 0;
	         		lastColor = Color.Black;
	         		// Besides the AT0 entry made below, the PDU is copied in black to the AT
	         		// channel that last ran AT+CMGF=, but only for channels 1–3.
	         		if(lastSms > 0) box[lastSms].Push(Color.Black, "{0:HH:mm:ss.ff}: {1}\n", p.Created.ToLocalTime(), s);
	         	}
	         	else
	         	{
	         		last = 0;
	         		lastColor = Color.Green;
	         	}
	         }
         }
         // Every packet ends up in exactly one box here, stamped with its creation time in local
         // hours, minutes, seconds and hundredths.
         box[last].Push(lastColor, "{0:HH:mm:ss.ff}: {1}\n", p.Created.ToLocalTime(), s);
      }
   }
}
