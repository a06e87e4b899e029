namespace LicenseValidation
{
    /// <summary>
    /// WCF contract of the licence server: one request goes out, one reply comes back, both as
    /// bytes.
    /// </summary>
    [System.ServiceModel.ServiceContract]
    [System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
    public interface ILicenseService
    {
        [System.ServiceModel.OperationContract]
        [System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        byte[] Exchange(byte[] request);
    }
}
