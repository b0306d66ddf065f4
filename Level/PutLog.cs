/*
 * A TextLoad payload tagged with the putLOG service.
 */
namespace Level {
	public class PutLog : TextLoad {
		public override SERVICE SERVICE { get { return SERVICE.putLOG; } }
		public PutLog() : base() {}
		public PutLog(string text) : base(text) {}
	}
}
