/// <summary>
/// Defines a WCF service contract whose single operation, Encrypt, maps a byte array to a byte
/// array.
/// </summary>
[global::System.ServiceModel.ServiceContractAttribute()]
[global::System.Reflection.ObfuscationAttribute(Exclude=true, StripAfterObfuscation=false)]
public interface IDataEncryptor
{
    [global::System.ServiceModel.OperationContractAttribute()]
    [global::System.Reflection.ObfuscationAttribute(Exclude=true, StripAfterObfuscation=false)]
    byte[] Encrypt(byte[] data);
}
