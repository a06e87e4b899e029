using System.Runtime.CompilerServices;

namespace NoOps {
	internal class NoOpHooks
	{
		/// <summary>
		/// NoInlining keeps calls to this empty method in place as real calls.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Reset()
		{
		}
	}
}
