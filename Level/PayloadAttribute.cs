namespace Level
{
/// <summary>Names the UBX message (class-id, e.g. "MON-VER") a payload class decodes.</summary>
[System.AttributeUsage(System.AttributeTargets.Class)]
public sealed class PayloadAttribute : System.Attribute
	{
	public readonly string Name;
	public PayloadAttribute(string name) { Name = name; }
	}
}
