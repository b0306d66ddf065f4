// Every test run keeps the programs' settings (~/.config/LEVEL/...) in a temporary HOME of its own: set
// before the first test, removed when the run ends.
using System;
using System.IO;

namespace System.Runtime.CompilerServices { [AttributeUsage(AttributeTargets.Method)] sealed class ModuleInitializerAttribute : Attribute { } }

static class TestHome
{
	[System.Runtime.CompilerServices.ModuleInitializer]
	internal static void Set()
	{
		if (Environment.GetEnvironmentVariable("LEVEL_TEST_HOME") != null) return; // set in this process already (another application domain)
		string home = Path.Combine(Path.GetTempPath(), "level-home-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(home);
		Environment.SetEnvironmentVariable("LEVEL_TEST_HOME", home);
		Environment.SetEnvironmentVariable("HOME", home);
		Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, ".config"));
		EventHandler gone = (s, e) => { try { Directory.Delete(home, true); } catch (Exception) { } };
		AppDomain.CurrentDomain.DomainUnload += gone; // the test runner's own domain
		AppDomain.CurrentDomain.ProcessExit += gone;
	}
}
