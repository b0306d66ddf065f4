/*
 * An extension that returns a packet's Payload, or null for a null packet.
 */
namespace Level {
	public static class PacketUtils {
		public static Payload GetPayload( this Packet pkt ) {
			return pkt?.Payload;
		}
	}
}
