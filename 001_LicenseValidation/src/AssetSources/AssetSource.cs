/*
 * Lists three asset origins, Inbuilt, ExternalAssembly and HDD; Inbuilt is zero and so the default
 * value.
 */
namespace AssetSources
{
    internal enum AssetSource
    {
        [System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        Inbuilt,
        [System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        ExternalAssembly,
        [System.Reflection.Obfuscation(Exclude = true, StripAfterObfuscation = false)]
        HDD
    }
}
