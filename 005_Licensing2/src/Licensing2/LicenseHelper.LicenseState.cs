/*
 * Holds the LicenseState nested in LicenseHelper: a set of instance settings with default values,
 * plus two checks of signed byte blobs. Both checks split a blob the same way, a 4-byte length,
 * then that many signature bytes, then the signed content, and pass the parts to VerifySignature.
 * VerifyData parses its key from a resource string on every call. VerifyWithEmbeddedKey decrypts
 * an embedded resource into the static cachedKey and reuses it. Both report any exception as false
 * rather than throwing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using App.Hashing;

namespace Licensing2
{
	internal partial class LicenseHelper : LicenseProvider
	{
      internal partial class LicenseState
      {
         /// <summary>
         /// Defaults for the instance settings. String-like values are typed object, and several
         /// are loaded through CryptoHelper.LoadResourceString each time an instance is
         /// constructed.
         /// </summary>
         internal object text1=""; 
         internal object entries=new ArrayList(); 
         internal bool flag1=true; 
         internal bool flag2=true; 
         internal bool flag3; 
         internal bool flag4; 
         internal bool flag5; 
         internal object text2=""; 
         internal object text3=""; 
         internal bool flag6; 
         internal bool flag7; 
         internal bool flag8=true; 
         internal bool flag9; 
         internal bool flag10; 
         internal bool flag11=true; 
         internal bool flag12; 
         internal bool flag13; 
         internal bool flag14; 
         internal object text4=""; 
         internal bool flag15=true; 
         internal bool flag16; 
         internal bool flag17; 
         internal object text5=CryptoHelper.LoadResourceString(50906); 
         internal bool flag18; 
         internal int number1=28; 
         internal object text6=ResourceNames.DefaultName; 
         internal int number2=5; 
         internal int number3; 
         internal bool flag19; 
         internal bool flag20; 
         internal int number4=31; 
         internal bool flag21; 
         /// <summary>
         /// Computed per instance at construction, as one day after the local time at which the
         /// LicenseState was created.
         /// </summary>
         internal DateTime date1=DateTime.Now.AddDays(1); 
         internal bool flag22; 
         internal int number5=20; 
         internal bool flag23; 
         internal int number6=10; 
         internal bool flag24; 
         internal int number7=60; 
         internal bool flag25; 
         internal int number8=1; 
         internal bool flag26; 
         internal bool flag27=true; 
         internal bool flag28=true; 
         internal bool flag29=true; 
         internal bool flag30=true; 
         internal bool flag31=true; 
         internal bool flag32=true; 
         internal bool flag33=true; 
         internal bool flag34=true; 
         internal bool flag35=true; 
         internal bool flag36=true; 
         internal bool flag37=true; 
         internal bool flag38=true; 
         internal bool flag39; 
         internal bool flag40=true; 
         internal bool flag41=true; 
         internal bool flag42=true; 
         internal object text7=CryptoHelper.LoadResourceString(50924); 
         internal object text8=CryptoHelper.LoadResourceString(51236); 
         internal object text9=CryptoHelper.LoadResourceString(51458); 
         internal object text10=CryptoHelper.LoadResourceString(51886); 
         internal object text11=CryptoHelper.LoadResourceString(52156); 
         internal object text12=CryptoHelper.LoadResourceString(52330); 
         internal object text13=CryptoHelper.LoadResourceString(52664); 
         internal object text14=CryptoHelper.LoadResourceString(52718); 
         internal object text15=CryptoHelper.LoadResourceString(52880); 
         internal object text16=CryptoHelper.LoadResourceString(53072); 
         internal object text17=CryptoHelper.LoadResourceString(53258); 
         internal bool flag43=true; 
         internal int number9=90; 
         internal object text18=""; 
         internal object text19=CryptoHelper.LoadResourceString(53368); 
         internal object table=new Hashtable(); 
         /// <summary>
         /// Static, so it is shared by every LicenseState. It is filled on the first
         /// VerifyWithEmbeddedKey call, and there is no locking, so simultaneous first calls may
         /// each run the load.
         /// </summary>
         internal static RsaKeyPair cachedKey;
         /// <summary>
         /// Checks a blob against a 2048-bit key parsed from a resource string on each call.
         /// Example: a 300-byte blob whose first four bytes read 256 as a little-endian Int32 gives
         /// a 256-byte signature and 300-4-256 = 40 content bytes.
         /// </summary>
         internal bool VerifyData(byte[] data) 
         {
            try 
            {
               MemoryStream stream=new MemoryStream(data);
               BinaryReader reader=new BinaryReader(stream);
               stream.Position=0;
               // ReadBytes returns fewer bytes when the prefix exceeds what remains, and content
               // then comes out empty. A negative prefix, or a blob under four bytes, throws and
               // lands in the catch.
               byte[] signature=reader.ReadBytes(reader.ReadInt32());
               byte[] content=reader.ReadBytes((int)(stream.Length-4-signature.Length));
               reader.Close();
               if(VerifySignature(ParseKey(CryptoHelper.LoadResourceString(46982),2048),content,signature))
               {
                  return true;
               }
               return false;
            }
            catch 
            {
               return false;
            }
         }
         /// <summary>
         /// Reads one length-prefixed field whose length is a single byte, so a field is 0 to 255
         /// bytes. Example: at offset 0 with buffer 3,x,y,z the chunk is x,y,z and offset moves to
         /// 4. A length that runs past the end makes Array.Copy throw.
         /// </summary>
         private static byte[] ReadChunk(ref int offset,object buffer) 
         {
            byte[] chunk=new byte[(byte)((byte[])buffer)[offset]];
            Array.Copy((byte[])buffer,offset+1,chunk,0,chunk.Length);
            offset+=1+chunk.Length;
            return chunk;
         }
         internal static bool VerifyWithEmbeddedKey(object data) 
         {
            try 
            {
               try 
               {
                  // The key is loaded only while cachedKey is null. Once cachedKey is assigned
                  // below, later calls skip the load.
                  if(cachedKey==null)
                  {
                     BinaryReader resourceReader=new BinaryReader(typeof(LicenseState).Assembly.GetManifestResourceStream(CryptoHelper.LoadResourceString(53390))); 
                     resourceReader.BaseStream.Position=0;
                     byte[] encrypted=resourceReader.ReadBytes((int)resourceReader.BaseStream.Length);
                     byte[] key=new byte[32]; // resource key placeholder
                     byte[] iv=new byte[16]; // resource IV placeholder
                     SymmetricAlgorithm algorithm=CryptoHelper.CreateSymmetricAlgorithm();
                     algorithm.Mode=CipherMode.CBC;
                     ICryptoTransform decryptor=algorithm.CreateDecryptor(key,iv);
                     MemoryStream output=new MemoryStream();
                     CryptoStream cryptoStream=new CryptoStream(output,decryptor,CryptoStreamMode.Write);
                     cryptoStream.Write(encrypted,0,encrypted.Length);
                     // FlushFinalBlock decrypts the last block and strips its padding. Without it,
                     // ToArray would miss the final bytes.
                     cryptoStream.FlushFinalBlock();
                     byte[] keyData=output.ToArray();
                     output.Close();
                     cryptoStream.Close();
                     resourceReader.Close();
                     cachedKey=new RsaKeyPair(1024);
                     int offset=0;
                     cachedKey.Modulus=new BigNumber(ReadChunk(ref offset,keyData));
                     cachedKey.Exponent=new BigNumber(ReadChunk(ref offset,keyData));
                     // Private components are read only when at least two bytes remain after the
                     // modulus and exponent. Example: a 128-byte modulus and a 3-byte exponent
                     // leave offset at 133, so a 133-byte keyData yields a public-only key.
                     if(offset<keyData.Length-1)
                     {
                        cachedKey.P=new BigNumber(ReadChunk(ref offset,keyData));
                        cachedKey.Q=new BigNumber(ReadChunk(ref offset,keyData));
                        cachedKey.DP=new BigNumber(ReadChunk(ref offset,keyData));
                        cachedKey.DQ=new BigNumber(ReadChunk(ref offset,keyData));
                        cachedKey.InverseQ=new BigNumber(ReadChunk(ref offset,keyData));
                        cachedKey.D=new BigNumber(ReadChunk(ref offset,keyData));
                     }
                  }
               }
               catch 
               {
               }
               // Load failures are swallowed above, so verification still proceeds. A null blob is
               // rejected here, and any exception below returns false.
               if(data==null)return false;
               MemoryStream stream=new MemoryStream((byte[])data);
               BinaryReader reader=new BinaryReader(stream);
               stream.Position=0;
               // Same layout as in VerifyData: an Int32 length prefix, the signature, then the
               // rest as content.
               byte[] signature=reader.ReadBytes(reader.ReadInt32());
               byte[] content=reader.ReadBytes((int)(stream.Length-4-signature.Length));
               reader.Close();
               if(VerifySignature(cachedKey,content,signature))return true;
               return false;
            }
            catch 
            {
               return false;
            }
         }
      }
	}
}
