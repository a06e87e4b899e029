/*
 * Lists three storage locations with explicit values 0 to 2, so their numbers stay fixed even if
 * members are reordered.
 */
namespace StorageModels {
    internal enum StorageKind : int {
        
        [global::System.Reflection.ObfuscationAttribute(Exclude=true, StripAfterObfuscation=false)]
        Inbuilt = 0,
        
        [global::System.Reflection.ObfuscationAttribute(Exclude=true, StripAfterObfuscation=false)]
        ExternalAssembly = 1,
        
        [global::System.Reflection.ObfuscationAttribute(Exclude=true, StripAfterObfuscation=false)]
        HardDisk = 2,
    }
}
