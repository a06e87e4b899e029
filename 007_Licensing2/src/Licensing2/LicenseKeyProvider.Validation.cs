using System;
using System.ComponentModel;
using System.IO;
using System.Numerics;
using System.Runtime.CompilerServices;
using System.ServiceModel;
using MetadataHandles;

namespace Licensing2
{
	internal partial class LicenseKeyProvider : LicenseProvider
	{
		/// <summary>
		/// Set by nothing in this build, so TimerHolder never shuts down on its own.
		/// </summary>
		private static bool shutdownRequested;

		/// <summary>
		/// The licence check behind GetLicense, LicenseStore, PayloadCipher and MessageGuard2. The
		/// licence comes from the bytes or the file handed in, else from the key saved in the
		/// context, and counts only with the vendor's signature, checked with the key that the
		/// licence state loads. Any failure on the way refuses: with allowExceptions a
		/// LicenseException is thrown, otherwise null is returned.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal License ValidateLicense(LicenseContext context, Type type, object instance, bool allowExceptions, bool storeLicense, bool readShared, bool checkEntry, string entry, string licensePath, byte[] licenseBytes, bool reserved, bool checkBlob, bool readBlob)
		{
			byte[] license = null;
			bool valid = false;
			try
			{
				LicenseState state = new LicenseState();
				license = licenseBytes;
				if (license == null && licensePath.Length != 0)
				{
					license = File.ReadAllBytes(licensePath);
				}
				if (license == null && context != null)
				{
					license = Convert.FromBase64String(context.GetSavedLicenseKey(type, null));
				}
				valid = state.VerifySignedData(license);
			}
			catch
			{
			}
			Licensing.LicenseStore.LicenseChecked = true;
			Licensing.LicenseStore.LicenseValid = valid;
			if (valid)
			{
				LicenseKeyProvider.ResultBuffer = license;
				return new LicenseKeyProvider.ProtectedLicense(this, "");
			}
			if (allowExceptions)
			{
				throw new LicenseException(type, instance);
			}
			return null;
		}

		/// <summary>
		/// Shows a licence notice. The library has no window of its own, so the notice goes to
		/// standard error.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void ShowMessage(string message)
		{
			Console.Error.WriteLine(message);
		}

		/// <summary>
		/// Packs the six options in order, one '1' or '0' each.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string FormatFlags(bool option1, bool option2, bool option3, bool option4, bool option5, bool option6)
		{
			return string.Concat(option1 ? "1" : "0", option2 ? "1" : "0", option3 ? "1" : "0", option4 ? "1" : "0", option5 ? "1" : "0", option6 ? "1" : "0");
		}

		/// <summary>
		/// The folder of the licensed assembly: from the context's ITypeResolutionService at
		/// design time, else from the assembly's code base or module path.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetContextKey(object context)
		{
			string text = null;
			if (context != null)
			{
				System.ComponentModel.Design.ITypeResolutionService typeResolutionService = (System.ComponentModel.Design.ITypeResolutionService)((LicenseContext)context).GetService(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(16777405)));
				if (typeResolutionService != null)
				{
					text = Path.GetDirectoryName(typeResolutionService.GetPathOfAssembly(Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.GetName()));
				}
			}
			if (text != null)
			{
				return text;
			}
			text = Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Assembly.CodeBase;
			if (text.StartsWith(Environment2.Checks.DecryptString(46714)))
			{
				text = text.Replace(Environment2.Checks.DecryptString(46714), "");
			}
			else
			{
				text = Type.GetTypeFromHandle(HandleResolver.GetTypeHandle(33554442)).Module.FullyQualifiedName;
			}
			return Path.GetDirectoryName(text);
		}

		/// <summary>
		/// An out-of-bounds range returns false instead of throwing.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool BytesEqual(object first, object second, int firstOffset, int secondOffset, int count)
		{
			if (firstOffset + count > ((Array)first).Length || secondOffset + count > ((Array)second).Length)
			{
				return false;
			}
			for (int i = 0; i < count; i++)
			{
				if (((byte[])first)[firstOffset + i] != ((byte[])second)[secondOffset + i])
				{
					return false;
				}
			}
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ManagedRsa LoadKey(object keyXml, int keySize)
		{
			ManagedRsa key = new ManagedRsa(keySize);
			key.FromXmlString((string)keyXml);
			return key;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool VerifySignature(object key, object data, object signature)
		{
			return ((ManagedRsa)key).VerifyHash((byte[])data, (byte[])signature);
		}

		/// <summary>
		/// Writes the licence bytes to the path; FileMode.Create truncates an existing file.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void WriteLicenseFile(object path, object data)
		{
			using (FileStream stream = new FileStream((string)path, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				stream.Write((byte[])data, 0, ((Array)data).Length);
			}
		}

		/// <summary>
		/// The licence that a key stands for is hidden data, so this fails.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] CpQL8lJCx1(object key)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Stops the store's polls, the heartbeat and every session's ping; closeSessions also
		/// closes the sessions' channels and drops them.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void Shutdown(bool closeSessions)
		{
			Licensing.LicenseStore.StopAllTimers();
			if (HeartbeatSession.currentHeartbeat != null)
			{
				((HeartbeatSession)HeartbeatSession.currentHeartbeat).StopHeartbeat();
			}
			ServiceSession.StopAllPings();
			if (closeSessions)
			{
				ServiceSession.CloseAll();
			}
		}

		internal class LicenseData
		{
		}

		internal static class Defaults
		{
			/// <summary>
			/// Hidden data that this build does not carry.
			/// </summary>
			internal static object Key
			{
				[MethodImpl(MethodImplOptions.NoInlining)]
				get { throw new NotSupportedException(); }
			}
		}

		/// <summary>
		/// The keyed hash behind KeyedHasher. Its algorithm is hidden data, so hashing fails.
		/// </summary>
		internal class HashProvider
		{
			private object key;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public HashProvider(string key)
			{
				this.key = key;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] ComputeHash(byte[] data)
			{
				throw new NotSupportedException();
			}
		}

		/// <summary>
		/// WCF client of the licence server's IByteTransform contract at the given address.
		/// </summary>
		internal class LicenseServiceClient : ClientBase<IByteTransform>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public LicenseServiceClient(string serverUrl) : base(new BasicHttpBinding(), new EndpointAddress(serverUrl))
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public byte[] SendRequest(byte[] request)
			{
				return base.Channel.TransformBytes(request);
			}
		}

		partial class ByteArrayCompletedEventArgs : AsyncCompletedEventArgs
		{
			private object resultObject;

			[MethodImpl(MethodImplOptions.NoInlining)]
			public ByteArrayCompletedEventArgs(object[] results, Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
			{
				this.resultObject = results;
			}
		}

		/// <summary>
		/// Unsigned number kept as little-endian 32-bit words; System.Numerics.BigInteger does the
		/// arithmetic. Bytes come in and go out big-endian, as in RSAParameters.
		/// </summary>
		internal partial class BigNumber
		{
			internal enum Sign
			{
				Negative = -1,
				Zero = 0,
				Positive = 1
			}

			public BigNumber(byte[] bytes) : this(new BigInteger(bytes, true, true))
			{
			}

			private BigNumber(BigInteger value)
			{
				byte[] bytes = value.ToByteArray(true, false);
				this.length = (uint)Math.Max(1, (bytes.Length + 3) / 4);
				this.digits = new uint[this.length];
				for (int i = 0; i < bytes.Length; i++)
				{
					this.digits[i / 4] |= (uint)bytes[i] << (8 * (i % 4));
				}
			}

			private BigInteger ToBigInteger()
			{
				byte[] bytes = new byte[this.length * 4];
				for (int i = 0; i < bytes.Length; i++)
				{
					bytes[i] = (byte)(this.digits[i / 4] >> (8 * (i % 4)));
				}
				return new BigInteger(bytes, true, false);
			}

			public byte[] GetBytes()
			{
				return this.ToBigInteger().ToByteArray(true, true);
			}

			public BigNumber ModPow(BigNumber exponent, BigNumber modulus)
			{
				return new BigNumber(BigInteger.ModPow(this.ToBigInteger(), exponent.ToBigInteger(), modulus.ToBigInteger()));
			}

			public static bool operator >=(BigNumber left, BigNumber right)
			{
				return left.ToBigInteger() >= right.ToBigInteger();
			}

			public static bool operator <=(BigNumber left, BigNumber right)
			{
				return left.ToBigInteger() <= right.ToBigInteger();
			}
		}
	}
}
