namespace Level {
	public partial class GpsMemRead {
		/// <summary>
		/// A read stands outside the flash sequence: nothing follows it.
		/// </summary>
		public override GpsFirmTx CreateNext() {
			return null;
		}
	}

	public partial class GpsMemWrite {
		/// <summary>
		/// The BBR clear is followed by erasing from the base address.
		/// </summary>
		public override GpsFirmTx CreateNext() {
			return new GpsFlashErase( file, file.addr );
		}
	}
}
