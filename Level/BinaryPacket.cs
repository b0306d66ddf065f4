/*
 * Packet whose raw bytes and data are both the same given array.
 */
using Solvario;

namespace Level
{
public class BinaryPacket : Packet
{
  public BinaryPacket(byte[] data) { raw = this.data = data; }
}
}
