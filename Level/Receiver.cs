/*
 * Base for objects that receive packets from a link for one device id. Assigning Link or DeviceId
 * moves the Process handler registration so that it matches the current link and id, and disposing
 * detaches it. Multi also listens on extra links under id 0, and those links are dropped whenever
 * the main link changes.
 */
using Solvario;
using System.ComponentModel;

namespace Level {
	public abstract class Receiver : Disposable {
		protected ILink link;
		protected uint  devid;

		protected override void Dispose(bool disposing) { this.Link = null; }
		protected abstract void Process(object s, Packet pkt);

		[DefaultValue(null)]
		public ILink Link {
			get { return link; }
			set { if (link == value) return; SetLink(value); }
		}
		/// <summary>
		/// The delegate removed from the old link is the same object that is registered on the new
		/// one.
		/// </summary>
		protected virtual void SetLink(ILink value) {
			Packet.Event old = null;
			if (link != null) link.RemoveHandler(devid, old = Process);
			link = value;
			if (value != null) value.AddHandler(devid, old ?? Process);
		}
		public uint DeviceId {
			get { return devid; }
			set { if (value == devid) return; SetDeviceId(value); }
		}
		protected virtual void SetDeviceId(uint value) {
			// The link is told the old id, so the handler is re-registered before devid changes.
			if (link != null) link.UpdateHandler(devid, value, Process);
			devid = value;
		}
		protected bool LinkIsLocal { get { return null != link && link.IsLocal; } }
		protected bool LinkIsSlow  { get { return (link as Link)?.IsSlow ?? false; } }
		protected bool LinkIsCom   { get { return LinkIsLocal && link is Link.Com; } }
		protected bool LinkIsFast  { get { return LinkIsLocal && !(link is Link.Tester); } }
		protected bool LinkIsOn    { get { return null != link && link.IsOn; } }

		public abstract class Multi : Receiver {
			protected System.Collections.Generic.List<ILink> linkList;

			protected override void SetLink(ILink value) {
				base.SetLink(value);
				if (linkList != null) {
					Packet.Event old = null;
					// Handlers on extra links are registered with id 0, so they are removed with
					// id 0 as well.
					foreach (var lnk in linkList) lnk.RemoveHandler(0, old ?? (old = Process));
					linkList.Clear();
				}
			}
			public void AddLink(ILink lnk) {
				if (linkList == null) linkList = new System.Collections.Generic.List<ILink>();
				linkList.Add(lnk);
				lnk.AddHandler(0, Process);
			}
			protected override void Dispose(bool disposing) {
				if (linkList != null) {
					Packet.Event old = null;
					foreach (var lnk in linkList) lnk.RemoveHandler(0, old ?? (old = Process));
					linkList = null;
				}
				base.Dispose(disposing);
			}
		}
	}
}
