/*
 * Classifies UT values: by enum order, by equality with the standard types, or as one of the 55
 * types.
 */
using Solvario;
using System;

namespace Level
{
	public static class UnitTypeExtensions
	{
		public static Boolean IsValid(this UT ut) { return ut<=UT.DAC55; }
		public static Boolean IsStd(this UT ut) { return ut==0 || ut==UT.GC92; }
		public static Boolean Is55(this UT ut) { return ut==UT.GC55 || ut==UT.DAC55; }
	}
}
