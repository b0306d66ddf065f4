namespace Level {
	public partial class LeonFirmware {
		/// <summary>
		/// The module image is sent as loaded (XModem after at+ufwupd); only its size is checked.
		/// </summary>
		protected override void Parse() {
		}
	}
}
