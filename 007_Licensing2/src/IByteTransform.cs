using System.Reflection;
using System.ServiceModel;

/// <summary>
/// Kept out of renaming so the WCF contract and operation names stay the same on both ends.
/// </summary>
[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
[ServiceContract]
public interface IByteTransform
{
	[OperationContract]
	[Obfuscation(Exclude = true, StripAfterObfuscation = false)]
	byte[] TransformBytes(byte[] data);
}
