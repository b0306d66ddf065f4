using System.Diagnostics.CodeAnalysis;
namespace Solvario
{
	[SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses")]
	[System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
	[global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
	[global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
	public class FireIcos
	{
		static global::System.Resources.ResourceManager resourceMan;

		static global::System.Globalization.CultureInfo resourceCulture;

		internal FireIcos() { }

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if (resourceMan == null)
					resourceMan = new global::System.Resources.ResourceManager("Solvario.FireIcos", typeof(FireIcos).Assembly);
				return resourceMan;
			}
		}

		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get { return resourceCulture; }
			set { resourceCulture = value; }
		}

		public static System.Drawing.Icon Application
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Application", resourceCulture))); }
		}

		public static System.Drawing.Icon Cancel
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Cancel", resourceCulture))); }
		}

		public static System.Drawing.Icon Config
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Config", resourceCulture))); }
		}

		public static System.Drawing.Icon Connect
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Connect", resourceCulture))); }
		}

		public static System.Drawing.Icon Disconnect
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Disconnect", resourceCulture))); }
		}

		public static System.Drawing.Icon Grid
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Grid", resourceCulture))); }
		}

		public static System.Drawing.Icon Sync
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("Sync", resourceCulture))); }
		}

		public static System.Drawing.Icon ZoomIn
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("ZoomIn", resourceCulture))); }
		}

		public static System.Drawing.Icon ZoomOut
		{
			get { return ((System.Drawing.Icon)(ResourceManager.GetObject("ZoomOut", resourceCulture))); }
		}
	}
}
