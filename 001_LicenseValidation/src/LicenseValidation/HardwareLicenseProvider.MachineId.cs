/*
 * Builds a hardware-based machine identifier from values read through WMI and network interface
 * queries, and adds file, RSA signature and lookup-table helpers used around it. GetMachineId
 * takes a cached key or a hardware serial, then prefixes, transforms, hex-formats and punctuates
 * it into a fixed layout. The private hardware getters each pair a loaded flag with a cached
 * field, so their WMI queries run at most once per process and a failed or empty result is
 * remembered too. In this file, knownHashes and knownKeys are filled only as side effects of
 * GetNetworkFingerprint and GetFallbackSerial, which IsKnownMachine and IsKnownKey then consult.
 * File access goes either through FileStream or through handle-based CreateFile, ReadFile and
 * WriteFile calls.
 */
using System;
using System.ComponentModel;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Net.NetworkInformation;

using System.IO;

using System.Text;

using System.Runtime.CompilerServices;

using Rules;

namespace LicenseValidation
{
	internal partial class HardwareLicenseProvider : LicenseProvider
	{
		/// <summary>
		/// Calculates and returns the machine id
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetMachineId()
		{
			// AlternateName is a shared static field used as the working buffer for every step
			// below, so its value between statements is only a partial result.
			AlternateName = "";

			// A cached key of 29 or more characters skips all hardware queries.
			if (cachedMachineKey != null && ((string)cachedMachineKey).Length >= 29)
			{
				AlternateName = cachedMachineKey;
			}
			else
			{
				// Later sources are tried only when an earlier call throws; an empty string from
				// GetBiosSerial is accepted as is and does not move on to the drive serial.
				try
				{
					AlternateName = GetBiosSerial();
				}
				catch
				{
					try
					{
						AlternateName = GetDriveSerial();
					}
					catch
					{
						try
						{
							AlternateName = GetWmiSerialNumber();
						}
						catch
						{
							AlternateName = "";
						}
					}
				}
			}

			AlternateName = (string)AlternateName + StringLookup.gkoeM1ldU(57994);

			if (((string)ProductPrefix).Length > 0)
			{
				AlternateName = (string)ProductPrefix + (string)AlternateName;
			}

			AlternateName = cJpLhAS5I7((string)AlternateName);

			// UTF-16 gives two bytes per character, so the loop below reads the first 8 characters
			// and needs at least 16 bytes, or indexing throws.
			byte[] keyBytes = Encoding.Unicode.GetBytes((string)AlternateName);

			AlternateName = "";
			for (int index = 0; index < 16; index++)
			{
				AlternateName = (string)AlternateName + keyBytes[index].ToString(StringLookup.gkoeM1ldU(57860));
			}

			AlternateName = StringLookup.gkoeM1ldU(57982) + (string)AlternateName + StringLookup.gkoeM1ldU(57988);

			// Each position counts the text added by the earlier inserts, so the four inserts must
			// stay in this order. The string must already be at least 24 characters long, or
			// Insert throws ArgumentOutOfRangeException.
			AlternateName = ((string)AlternateName).Insert(9, StringLookup.gkoeM1ldU(56206));
			AlternateName = ((string)AlternateName).Insert(14, StringLookup.gkoeM1ldU(56206));
			AlternateName = ((string)AlternateName).Insert(19, StringLookup.gkoeM1ldU(56206));
			AlternateName = ((string)AlternateName).Insert(24, StringLookup.gkoeM1ldU(56206));

			return (string)AlternateName;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static uint WriteLicenseFile(object folder, object fileName, object content)
		{
			// Any exception from opening or writing is turned into a return value of 0.
			try
			{
				uint written = WriteFileContent(content, folder, fileName);
				return written;
			}
			catch
			{
				return 0;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string ReadLicenseFile(object folder, object fileName)
		{
			// A missing file makes ReadFileContent throw, and that becomes an empty string here,
			// as does any other failure.
			try
			{
				return ReadFileContent(folder, fileName);
			}
			catch
			{
				return "";
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static RsaVerifier LoadRsaKey(object keyXml, int keySize)
		{
			// The key size is given to the constructor before the XML key is loaded into the
			// verifier.
			RsaVerifier verifier = new RsaVerifier(keySize);
			verifier.FromXmlString((string)keyXml);
			return verifier;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool VerifySignature(object verifier, object data, object signature)
		{
			// The arguments arrive as object and must really be an RsaVerifier and two byte
			// arrays, or the casts throw InvalidCastException.
			return ((RsaVerifier)verifier).wbqFySQ2jh((byte[])data, (byte[])signature);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static byte[] ReadAllBytes(object path)
		{
			byte[] buffer;
			using (FileStream stream = new FileStream((string)path, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				int offset = 0;
				long length = stream.Length;
				// The file length is narrowed to int, which sets the buffer size and the number of
				// bytes still to read.
				int remaining = (int)length;

				buffer = new byte[remaining];
				// Read may return fewer bytes than asked for, so the loop advances the offset
				// until the total is reached. For a 10-byte file, a first read of 6 leaves offset
				// 6 and remaining 4, and a second read finishes it.
				while (remaining > 0)
				{
					int read = stream.Read(buffer, offset, remaining);

					offset += read;
					remaining -= read;
				}
			}
			return buffer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriteAllBytes(object path, object data)
		{
			// FileMode.Create replaces the content of an existing file; FileShare.Read still lets
			// other readers open it meanwhile.
			using (FileStream stream = new FileStream((string)path, FileMode.Create, FileAccess.Write, FileShare.Read))
			{
				stream.Write((byte[])data, 0, ((Array)data).Length);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static string ReadFileContent(object folder, object fileName)
		{
			//GENERIC_READ     = 0x80000000,
			//OPEN_EXISTING = 3,
			//FILE_SHARE_READ = 1,
			uint handle = CreateFile((string)folder + StringLookup.gkoeM1ldU(1316) + (string)fileName, genericReadAccess, 1, IntPtr.Zero, 3, 0, IntPtr.Zero);

			// CreateFile returns INVALID_HANDLE_VALUE, which is all bits set and so uint.MaxValue
			// in this unsigned form, when the file cannot be opened.
			if (handle != uint.MaxValue)
			{
				uint size = GetFileSize(handle, IntPtr.Zero);

				// The buffer is sized from GetFileSize, and the whole buffer is decoded as ASCII
				// below, whatever count ReadFile reports.
				byte[] buffer = new byte[(long)size];

				uint read = 0;
				ReadFile(handle, buffer, size, ref read, IntPtr.Zero);

				CloseHandle(handle);

				return Encoding.ASCII.GetString(buffer, 0, buffer.Length);
			}
			else
			{
				// The exception only signals failure to ReadLicenseFile, which discards it; its
				// message is the folder path.
				throw new Exception((string)folder);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static uint WriteFileContent(object content, object folder, object fileName)
		{
			uint written = 0;

			//CREATE_ALWAYS = 2,
			//GENERIC_WRITE = 0x40000000,
			//FILE_SHARE_WRITE = 2,
			byte[] data = Encoding.ASCII.GetBytes((string)content);
			// The handle is not checked; if opening failed, WriteFile fails on it, and the method
			// returns 33 after CloseHandle.
			uint handle = CreateFile((string)folder + StringLookup.gkoeM1ldU(1316) + (string)fileName, genericWriteAccess, 2, IntPtr.Zero, 2, 0, IntPtr.Zero);

			bool success = WriteFile(handle, data, (uint)data.Length, ref written, IntPtr.Zero);

			CloseHandle(handle);

			if (!success)
			{
				// 33 is returned on failure; otherwise the result is the byte count that WriteFile
				// reported.
				return 33;
			}
			return written;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		static string GetWmiSerialNumber()
		{
			// serialLoaded is set after both query paths, so a failed query is not retried on
			// later calls.
			if (!serialLoaded)
			{
				try
				{
					string serial = string.Empty;

					System.Management.ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringLookup.gkoeM1ldU(58078));
					ManagementObjectCollection instances = searcher.Get();

					foreach (ManagementObject instance in instances.OfType<ManagementObject>())
					{
						if (serial == string.Empty)
						{
							try
							{
								// A null property makes ToString throw; the empty catch skips to
								// the next instance, and the first non-empty value ends the loop.
								serial = instance[StringLookup.gkoeM1ldU(58160)].ToString();

								if (serial.Length == 0)
								{
									serial = string.Empty;
								}
								else
								{
									break;
								}
							}
							catch { }
						}
					}

					cachedWmiSerial = serial;
				}
				catch
				{
					// Reached only when the searcher path throws; it reads the same property
					// through ManagementClass instances instead.
					try
					{
						string serial = string.Empty;

						ManagementClass managementClass = new ManagementClass(StringLookup.gkoeM1ldU(58186));
						ManagementObjectCollection instances = managementClass.GetInstances();

						foreach (ManagementObject instance in instances)
						{
							if (serial == string.Empty)
							{
								try
								{
									serial = instance.Properties[StringLookup.gkoeM1ldU(58160)].Value.ToString();

									if (serial.Length == 0)
									{
										serial = string.Empty;
									}
									else
									{
										break;
									}
								}
								catch { }
							}
						}

						cachedWmiSerial = serial;
					}
					catch { }
				}

				serialLoaded = true;
			}

			if ((string)cachedWmiSerial == string.Empty)
			{
				cachedWmiSerial = "";
			}

			return (string)cachedWmiSerial;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetBiosSerial()
		{
			if (!biosLoaded)
			{
				// The flag is set before the query, so a query that throws is remembered as an
				// empty result and not retried.
				biosLoaded = true;

				try
				{
					ManagementObjectCollection instances = GetInstancesOf(StringLookup.gkoeM1ldU(58220));

					// Three properties are concatenated; each comes from the first instance where
					// that property can be read, so they may come from different instances.
					cchjaJ8NpE = GetFirstProperty(instances, StringLookup.gkoeM1ldU(58254)) + GetFirstProperty(instances, StringLookup.gkoeM1ldU(58272)) + GetFirstProperty(instances, StringLookup.gkoeM1ldU(58300));
				}
				catch { }

				if ((string)cchjaJ8NpE == string.Empty)
				{
					cchjaJ8NpE = "";
				}
			}

			return (string)cchjaJ8NpE;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetAdapterMacCode()
		{
			if (!boardLoaded)
			{
				try
				{
					// The adapter scan below runs only when KvELc1Pjoc returns an empty string.
					string macCode = KvELc1Pjoc();

					if (macCode.Length == 0)
					{
						macCode = string.Empty;

						ManagementClass adapterClass = new ManagementClass(StringLookup.gkoeM1ldU(58328));
						ManagementObjectCollection instances = adapterClass.GetInstances();

						foreach (ManagementObject adapter in instances)
						{
							if (macCode != string.Empty)
							{
								break;
							}
							try
							{
								// An adapter qualifies only when its first property is non-null
								// and true and its second property is non-null and non-empty; the
								// first qualifying adapter wins, since the check at the top of the
								// loop then breaks out.
								if (adapter[StringLookup.gkoeM1ldU(58398)] != null && (bool)adapter[StringLookup.gkoeM1ldU(58398)] && adapter[StringLookup.gkoeM1ldU(58420)] != null && adapter[StringLookup.gkoeM1ldU(58420)].ToString().Length > 0)
								{
									macCode = adapter[StringLookup.gkoeM1ldU(58420)].ToString().ToUpper();

									// The value is uppercased and every occurrence of the
									// looked-up string is removed from it.
									macCode = macCode.Replace(StringLookup.gkoeM1ldU(1316), "");
								}
							}
							catch { }
						}
					}

					cachedBoardCode = macCode;
				}
				catch { }

				boardLoaded = true;
			}

			if ((string)cachedBoardCode == string.Empty)
			{
				cachedBoardCode = "";
			}

			return (string)cachedBoardCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsKnownMachine(object code)
		{
			// Only codes added by GetNetworkFingerprint, two hashed bytes per MAC, are in this
			// table.
			if (((Hashtable)knownHashes).Contains(code))
			{
				return true;
			}

			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetNetworkFingerprint()
		{
			if (!macLoaded)
			{
				try
				{
					List<string> routedAddresses = new List<string>();

					ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringLookup.gkoeM1ldU(58444));

					// Route entries whose first property contains the looked-up string contribute
					// their address property, with that separator string removed, for matching
					// against raw MAC strings below.
					foreach (ManagementObject route in searcher.Get())
					{
						if (route[StringLookup.gkoeM1ldU(58672)].ToString().Contains(StringLookup.gkoeM1ldU(58698)))
						{
							string routeAddress = route[StringLookup.gkoeM1ldU(58710)].ToString().Replace(StringLookup.gkoeM1ldU(1316), "");
							routedAddresses.Add(routeAddress);
						}
					}

					string bestAddress = "";
					int bestIndex = int.MaxValue;
					string formatted = "";

					foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
					{
						// Only Ethernet, FastEthernetFx and FastEthernetT adapters with IPv4
						// support are considered.
						if (nic.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
							nic.NetworkInterfaceType == NetworkInterfaceType.FastEthernetFx ||
							nic.NetworkInterfaceType == NetworkInterfaceType.FastEthernetT)
						{
							if (nic.Supports(NetworkInterfaceComponent.IPv4))
							{
								string mac = nic.GetPhysicalAddress().ToString();
								try
								{
									if (mac != null && mac.Length > 0)
									{
										formatted = "";
										// PhysicalAddress.ToString gives hex digits with no
										// separators, so pairs are cut out and joined. For 12
										// digits this is 6 pairs with 5 separators between them.
										for (int i = 0; i < mac.Length / 2; i++)
										{
											if (i > 0)
											{
												formatted += StringLookup.gkoeM1ldU(56206);
											}
											formatted += mac.Substring(i * 2, 2);
										}

										// Bytes 3 and 11 of the transformed UTF-16 bytes form the
										// code. Hashtable.Add throws on a duplicate code or when
										// the array is too short, and the empty catch ignores
										// both.
										byte[] byteSeq = StringLookup.QWtocWPwk(Encoding.Unicode.GetBytes(formatted));
										string code = byteSeq[3].ToString(StringLookup.gkoeM1ldU(57860));
										code += byteSeq[11].ToString(StringLookup.gkoeM1ldU(57860));
										((Hashtable)knownHashes).Add(code, code);
									}
								}
								catch
								{
								}

								// Among adapters whose MAC appears in the route list, the one with
								// the lowest IPv4 interface index is chosen.
								if (routedAddresses.Contains(mac))
								{
									IPv4InterfaceProperties properties = nic.GetIPProperties().GetIPv4Properties();

									if (properties != null && properties.Index < bestIndex)
									{
										bestIndex = properties.Index;
										bestAddress = mac;
									}
								}
							}
						}
					}

					formatted = "";
					// Without a routed adapter, or when anything above throws, the value comes
					// from GetAdapterMacCode instead.
					if (bestAddress.Length > 0)
					{
						for (int i = 0; i < bestAddress.Length / 2; i++)
						{
							if (i > 0)
							{
								formatted += StringLookup.gkoeM1ldU(56206);
							}
							formatted += bestAddress.Substring(i * 2, 2);
						}
						cachedMacCode = formatted;
					}
					else
					{
						cachedMacCode = GetAdapterMacCode();
					}
				}
				catch
				{
					cachedMacCode = GetAdapterMacCode();
				}

				// macLoaded is set only here, so the hash table entries are added during the first
				// call only.
				macLoaded = true;

				if ((string)cachedMacCode == string.Empty)
				{
					cachedMacCode = "";
				}
			}

			return (string)cachedMacCode;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string QueryWmiProperty(object className, object propertyName)
		{
			string result = "";

			// Never throws: a failing class or instance lookup gives an empty string.
			try
			{
				ManagementClass managementClass = new ManagementClass((string)className);
				ManagementObjectCollection instances = managementClass.GetInstances();

				foreach (ManagementObject instance in instances)
				{
					if (result == "")
					{
						try
						{
							// The loop breaks on the first instance whose property can be read,
							// even when its text is empty; a null property throws and the scan
							// moves on.
							result = instance[(string)propertyName].ToString();
							break;
						}
						catch
						{
							result = "";
						}
					}
				}
			}
			catch
			{
				result = "";
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static string GetFirstProperty(object instances, object propertyName)
		{
			string result = "";

			try
			{
				// Same first-readable-instance rule as QueryWmiProperty, but over a collection the
				// caller already fetched, so one query can serve several properties.
				foreach (ManagementObject instance in (ManagementObjectCollection)instances)
				{
					if (result == "")
					{
						try
						{
							result = instance[(string)propertyName].ToString();
							break;
						}
						catch
						{
							result = "";
						}
					}
				}
			}
			catch
			{
				result = "";
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static ManagementObjectCollection GetInstancesOf(object className)
		{
			// No exception handling here; both callers wrap the call in their own try.
			ManagementClass managementClass = new ManagementClass((string)className);
			ManagementObjectCollection instances = managementClass.GetInstances();
			return instances;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetCpuId()
		{
			if (!cpuLoaded)
			{
				try
				{
					// The flag is set before the query, so a failure is cached as an empty string.
					cpuLoaded = true;

					ManagementObjectCollection instances = GetInstancesOf(StringLookup.gkoeM1ldU(58734));

					// Four properties are concatenated, each taken from the first instance where
					// it can be read.
					cachedCpuId = GetFirstProperty(instances, StringLookup.gkoeM1ldU(58272)) + GetFirstProperty(instances, StringLookup.gkoeM1ldU(58758)) + GetFirstProperty(instances, StringLookup.gkoeM1ldU(58796)) + GetFirstProperty(instances, StringLookup.gkoeM1ldU(58822));
				}
				catch
				{
					cachedCpuId = "";
				}
			}

			return (string)cachedCpuId;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetUuid()
		{
			if (!uuidLoaded)
			{
				try
				{
					uuidLoaded = true;

					cachedUuid = QueryWmiProperty(StringLookup.gkoeM1ldU(58840), StringLookup.gkoeM1ldU(58300));
				}
				catch
				{
					cachedUuid = "";
				}
			}

			return (string)cachedUuid;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetDriveSerial()
		{
			// qQ3jA8Sjve marks that the search has already run; its result, possibly empty, is
			// then returned directly.
			if (qQ3jA8Sjve)
			{
				return (string)rm5jmwNPDE;
			}

			qQ3jA8Sjve = true;

			rm5jmwNPDE = "";

			try
			{
				ArrayList diskIds = new ArrayList();

				ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringLookup.gkoeM1ldU(58886));
				foreach (ManagementObject disk in searcher.Get())
				{
					// A disk is kept only when its id property is non-null and its second property
					// is non-null and equals neither of the two looked-up values.
					if (disk[StringLookup.gkoeM1ldU(58948)] != null && disk[StringLookup.gkoeM1ldU(58968)] != null && disk[StringLookup.gkoeM1ldU(58968)].ToString() != StringLookup.gkoeM1ldU(58998) && disk[StringLookup.gkoeM1ldU(58968)].ToString() != StringLookup.gkoeM1ldU(59008))
					{
						diskIds.Add(disk[StringLookup.gkoeM1ldU(58948)].ToString());
					}
				}

				searcher = new ManagementObjectSearcher(StringLookup.gkoeM1ldU(59020));
				ManagementObjectCollection media = searcher.Get();
				// Disks are tried in the order they were found; the first matching medium with a
				// usable serial returns immediately.
				foreach (string diskId in diskIds)
				{
					foreach (ManagementObject medium in media)
					{
						if (medium[StringLookup.gkoeM1ldU(59090)] != null)
						{
							string mediumTag = medium[StringLookup.gkoeM1ldU(59090)].ToString();

							if (mediumTag == diskId && medium[StringLookup.gkoeM1ldU(58300)] != null)
							{
								object serial = medium[StringLookup.gkoeM1ldU(58300)];

								// A missing or empty serial, or one starting with character 0x1F,
								// ends the inner loop and moves on to the next disk.
								if (serial == null || serial.ToString() == string.Empty || serial.ToString()[0] == Convert.ToChar(0x1F))
								{
									break;
								}

								rm5jmwNPDE = serial.ToString().Trim();

								return (string)rm5jmwNPDE;
							}
						}
					}
				}
			}
			catch
			{
				rm5jmwNPDE = "";
			}

			return "";
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static bool IsKnownKey(object code)
		{
			// Only codes added by GetFallbackSerial are in this table.
			if (((Hashtable)knownKeys).Contains(code))
			{
				return true;
			}
			return false;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static string GetFallbackSerial()
		{
			if (fallbackLoaded)
			{
				return (string)cachedFallbackSerial;
			}

			fallbackLoaded = true;

			cachedFallbackSerial = "";

			bool found = false;

			try
			{
				ArrayList diskIds = new ArrayList();

				Dictionary<string, string> serials = new Dictionary<string, string>();

				ManagementObjectSearcher searcher = new ManagementObjectSearcher(StringLookup.gkoeM1ldU(58886));
				Hashtable excludedDisks = new Hashtable();

				foreach (ManagementObject disk in searcher.Get())
				{
					if (disk[StringLookup.gkoeM1ldU(58948)] != null && disk[StringLookup.gkoeM1ldU(58968)] != null && disk[StringLookup.gkoeM1ldU(58968)].ToString() != StringLookup.gkoeM1ldU(58998) && disk[StringLookup.gkoeM1ldU(58968)].ToString() != StringLookup.gkoeM1ldU(59008))
					{
						bool usable = true;

						// A disk is marked unusable when its interface property equals one
						// looked-up value or, once uppercased, contains either of two others.
						// Unusable disks are still listed and hashed, but are not chosen.
						if (disk[StringLookup.gkoeM1ldU(59100)] != null && disk[StringLookup.gkoeM1ldU(59100)].ToString() == StringLookup.gkoeM1ldU(59122))
						{
							usable = false;
						}

						if (usable)
						{
							if (disk[StringLookup.gkoeM1ldU(59100)] != null)
							{
								string interfaceType = disk[StringLookup.gkoeM1ldU(59100)].ToString().ToUpper();

								if (interfaceType.IndexOf(StringLookup.gkoeM1ldU(59156)) >= 0 || interfaceType.IndexOf(StringLookup.gkoeM1ldU(59180)) >= 0)
								{
									usable = false;
								}
							}
						}

						diskIds.Add(disk[StringLookup.gkoeM1ldU(58948)].ToString());

						// The serial is read from the disk object itself and stored per disk id;
						// unusable disks are marked as excluded only when they have a serial.
						if (disk[StringLookup.gkoeM1ldU(58300)] != null && disk[StringLookup.gkoeM1ldU(58300)].ToString().Trim().Length > 0)
						{
							serials[disk[StringLookup.gkoeM1ldU(58948)].ToString()] = disk[StringLookup.gkoeM1ldU(58300)].ToString().Trim();

							if (!usable)
							{
								excludedDisks.Add(disk[StringLookup.gkoeM1ldU(58948)].ToString(), disk[StringLookup.gkoeM1ldU(58948)].ToString());
							}
						}
					}
				}

				searcher = new ManagementObjectSearcher(StringLookup.gkoeM1ldU(59020));

				ManagementObjectCollection media = searcher.Get();

				foreach (string diskId in diskIds)
				{
					foreach (ManagementObject medium in media)
					{
						if (medium[StringLookup.gkoeM1ldU(59090)] != null)
						{
							string mediumTag = medium[StringLookup.gkoeM1ldU(59090)].ToString();

							if (mediumTag == diskId)
							{
								// Only media whose disk has a stored serial are hashed.
								// Hashtable.Add throws on a repeated code, for example two disks
								// with the same serial; that lands in the outer catch and ends the
								// scan, keeping any serial already chosen.
								if (serials.ContainsKey(mediumTag))
								{
									byte[] byteSeq = StringLookup.QWtocWPwk(Encoding.Unicode.GetBytes(serials[mediumTag]));

									string code = byteSeq[3].ToString(StringLookup.gkoeM1ldU(57860));
									code += byteSeq[11].ToString(StringLookup.gkoeM1ldU(57860));

									((Hashtable)knownKeys).Add(code, code);

									// The first disk, in listing order, that is not excluded
									// supplies the result; the disks after it are still hashed
									// into knownKeys.
									if (!found)
									{
										if (!excludedDisks.ContainsKey(mediumTag))
										{
											found = true;
											cachedFallbackSerial = serials[mediumTag];
										}
									}
								}
							}
						}
					}
				}
			}
			catch { }

			if (found)
			{
				return (string)cachedFallbackSerial;
			}

			// An empty string is returned when no usable disk matched; the cached field stays
			// empty, so later calls also return empty.
			return "";
		}
	}
}
