using System.Collections.Generic;

internal class NameIndex
{
	/// <summary>
	/// Has no initializer, so it stays null until assigned.
	/// </summary>
	internal static Dictionary<string, int> NameToIndex;
}
