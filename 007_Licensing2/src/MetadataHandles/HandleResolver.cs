using System;
using System.Runtime.CompilerServices;

namespace MetadataHandles {
	/// <summary>
	/// Resolves the numbered type references of the licence engine. The table behind the numbers
	/// is hidden data that this build does not carry, so every lookup fails.
	/// </summary>
	internal class HandleResolver
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RuntimeTypeHandle GetTypeHandle(int token)
		{
			throw new NotSupportedException();
		}
	}
}
