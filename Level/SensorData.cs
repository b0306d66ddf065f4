/*
 * Decodes a sensor-data payload from fixed byte offsets into a counter, a BCD-decoded identifier,
 * signal fields, humidity, temperature and pressure. ToString prints these values, with some of
 * them scaled.
 */
using Solvario;

namespace Level {
public class SensorData: Payload.Rx {
public uint counter;
public string imsi;
public sbyte rssi, rsrp;
public byte sinr;
public sbyte rsrq;
public byte celevel;
public byte humid;
public short temper;
public int apress;

public override SERVICE SERVICE { get { return SERVICE.sensorData; } }

/// <summary>
/// Each field sits at a fixed offset, from 0 for the counter through 20 for the last 32-bit read.
/// </summary>
public override void Parse(byte[] data) {
  counter = ARR.bigu(data, 0);
  imsi = PingLoad.bcd2str(data, 4, 8, null);
  rssi = (sbyte)ARR.getb(data, 12);
  rsrp = (sbyte)ARR.getb(data, 13);
  sinr = ARR.getb(data, 14);
  rsrq = (sbyte)ARR.getb(data, 15);
  celevel = ARR.getb(data, 16);
  humid = ARR.getb(data, 17);
  temper = (short)ARR.bigw(data, 18);
  apress = ARR.bigi(data, 20);
}

public override string ToString() {
  // Raw values are scaled only here, e.g. sinr 100 prints as 0 and humid 128 as 50.
  return Lang.lfmt("{0}: sq:{1}/{2}/{3}/{4} {5}% {6}°C {7}hPa", imsi, rssi, rsrp, sinr * 0.2 - 20, rsrq, humid * 0.390625, temper * 0.00390625, apress * 0.00015625);
}
}
}
