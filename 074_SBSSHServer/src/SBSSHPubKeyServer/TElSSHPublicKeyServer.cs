/*
 * Implements the server side of a length-prefixed public key request protocol without doing any
 * I/O itself. DataAvailable reads one packet through OnReceive into FInBuffer, GetDataPacket
 * validates its 4-byte length, and DispatchDataPacket reads the leading request name and routes
 * the body to DoVersion, DoStatus, DoAdd, DoRemove, DoList or DoListAttributes. Every reply is
 * built in FOutBuffer after a 4-byte length slot and handed to OnSend. Open must run before
 * DataAvailable does anything, and the version request sets FActualVersion, which then decides how
 * add and list bodies are parsed and formatted. Key storage is left to the OnAdd, OnRemove, OnList
 * and OnListAttributes handlers; an unassigned handler yields status 8.
 */
using System;
using System.ComponentModel;
using SBSSHCommon;
using SBUtils;
using SBConstants;
using SBSSHUtils;
using SBStringList;
using SBSSHPubKeyCommon;
using SBSSHKeyStorage;
using SBX509;

namespace SBSSHPubKeyServer
{
	// SSH public key server component
	[ToolboxItem(true)]
	public class TElSSHPublicKeyServer : TSBControlBase
	{
		// Events
		private TNotifyEvent FOnOpen;

		private TNotifyEvent FOnClose;

		private TSBSSHPublicKeyErrorEvent FOnError;

		private TSBSSHPublicKeyReceiveEvent FOnReceive;

		private TSBSSHPublicKeySendEvent FOnSend;

		private TSBSSHPublicKeyStatusEvent FOnStatus;

		private TSBSSHPublicKeyAddEvent FOnAdd;

		private TSBSSHPublicKeyRemoveEvent FOnRemove;

		private TSBSSHPublicKeyListEvent FOnList;

		private TSBSSHPublicKeyListAttributesEvent FOnListAttributes;

		private TSBSSHPublicKeyAttrubuteSupportedEvent FOnAttributeSupported;

		/// <summary>
		/// Version this server offers; the constructor sets it to 2 and SendVersion announces it.
		/// </summary>
		private int FLocalVersion;

		/// <summary>
		/// Version the peer announced; Open resets it to -1 until a version request arrives.
		/// </summary>
		private int FRemoteVersion;

		/// <summary>
		/// Smaller of the local and remote versions, chosen in DoVersion; 1 or 2 selects the add
		/// and list wire layouts, and any other value is refused there.
		/// </summary>
		private int FActualVersion;

		/// <summary>
		/// Receive buffer of 16384 bytes, which is why GetDataPacket refuses declared lengths above
		/// that size.
		/// </summary>
		protected byte[] FInBuffer;

		/// <summary>
		/// Reply buffer: bytes 0 to 3 are reserved for the length prefix and the reply body starts
		/// at offset 4.
		/// </summary>
		protected byte[] FOutBuffer;

		protected int FInBufferIndex;

		/// <summary>
		/// Set by Open and cleared by Close; DataAvailable ignores input while it is false.
		/// </summary>
		protected bool FActive;

		/// <summary>
		/// Writes the GetBytes32 encoding of Size at the start of FOutBuffer, whose body must
		/// already sit at offset 4, and sends prefix plus body through OnSend; a 10-byte body goes
		/// out as 14 bytes.
		/// </summary>
		protected virtual void SendReply(int Size)
		{
			byte[] buf = null;
			try
			{
				buf = SBUtils.__Global.GetBytes32((uint)(Size));
				SBUtils.__Global.SBMove(buf, 0, FOutBuffer, 0, (buf != null) ? buf.Length : 0);
				DoSend(FOutBuffer, 0, Size + ((buf != null) ? buf.Length : 0));
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buf);
			}
		}

		/// <summary>
		/// Copies the body to offset 4 of FOutBuffer and lets the Size overload fill in the prefix;
		/// a null Buffer sends a bare zero length.
		/// </summary>
		protected void SendReply(byte[] Buffer)
		{
			SBUtils.__Global.SBMove(Buffer, 0, FOutBuffer, 4, (Buffer != null) ? Buffer.Length : 0);
			SendReply((Buffer != null) ? Buffer.Length : 0);
		}

		/// <summary>
		/// Returns false at the first mandatory attribute that OnAttributeSupported does not
		/// accept; non-mandatory attributes are never offered to the handler, and an empty list
		/// passes.
		/// </summary>
		protected bool CheckAttrs(TElSSHPublicKeyAttributes attrs)
		{
			bool retVal = true;
			int I = 0;
			bool accept = true;
			for (I = 0; I <= attrs.Count - 1; I++)
			{
				if (attrs.get_Mandatory(I))
				{
					// Starts from refusal, so with no OnAttributeSupported handler any mandatory
					// attribute makes the whole check fail.
					accept = false;
					if (FOnAttributeSupported != null)
						FOnAttributeSupported(this, attrs[I], ref accept);
					if (!accept)
					{
						retVal = false;
						break;
					}
				}
			}
			return retVal;
		}

		/// <summary>
		/// Reads a 4-byte length and then that many body bytes into FInBuffer through OnReceive. It
		/// sends status 7 and returns false on a short length read, a length outside 1..16384, or a
		/// short body; on success Size holds the body length.
		/// </summary>
		protected virtual bool GetDataPacket(ref byte[] Buffer, ref int Size)
		{
			byte[] LSize = null;
			bool retVal = default(bool);
			int readed = default(int);
			int S = 0;
			try
			{
				retVal = true;
				LSize = new byte[4];
				DoReceive(ref LSize, 4, ref readed);
				S = System.Convert.ToInt32(SBSSHUtils.__Global.ReadLength(LSize, 0, 4));
				if (readed != 4)
				{
					SendStatus(7, "", "");
					retVal = false;
					return retVal;
				}

				// The upper bound matches the size of FInBuffer; a declared length of 20000 is
				// refused before any body bytes are read.
				if (S < 1 || S > 16384)
				{
					SendStatus(7, "", "");
					retVal = false;
					return retVal;
				}

				DoReceive(ref FInBuffer, S, ref readed);
				if (readed != S)
				{
					SendStatus(7, "", "");
					retVal = false;
					return retVal;
				}

				Size = S;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref LSize);
			}
			return retVal;
		}

		/// <summary>
		/// Reading is left entirely to OnReceive, which reports the byte count in Written; with no
		/// handler Written keeps the caller's 0, so GetDataPacket treats it as a short read.
		/// </summary>
		protected virtual void DoReceive(ref byte[] Buffer, int MaxSize, ref int Written)
		{
			if (FOnReceive != null)
				FOnReceive(this, ref Buffer, MaxSize, ref Written);
		}

		/// <summary>
		/// With no OnSend handler the reply bytes are simply dropped.
		/// </summary>
		protected virtual void DoSend(byte[] Buffer, int Offset, int Size)
		{
			if (FOnSend != null)
				FOnSend(this, Buffer, Offset, Size);
		}

		/// <summary>
		/// Parses a peer status body laid out as a 4-byte code followed by two length-prefixed
		/// strings, then raises OnStatus. A parse failure is answered with status 7 unless
		/// DefaultExceptionHandler asks for a rethrow.
		/// </summary>
		protected void DoStatus(byte[] P, int Size)
		{
			int i = default(int);
			string str0 = null, str1 = null;
			try
			{
				i = System.Convert.ToInt32(SBSSHUtils.__Global.ReadLength(P, 0, Size));
				str0 = SBSSHUtils.__Global.ReadString(P, 4, Size);
				// The second string follows the 4-byte code, the first string's 4-byte length and
				// its characters; with a 2-character first string it is read at offset 10.
				str1 = SBSSHUtils.__Global.ReadString(P, 8 + ((str0 != null) ? str0.Length : 0), Size);
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				SendStatus(7, "", "");
				return;
			}
			if (FOnStatus != null)
				FOnStatus(this, i, str0, str1);
		}

		/// <summary>
		/// Reads the peer's 4-byte version, stores it in FRemoteVersion and settles on the smaller
		/// of it and FLocalVersion.
		/// </summary>
		protected void DoVersion(byte[] P, int Size)
		{
			int ver = default(int);
			try
			{
				ver = System.Convert.ToInt32(SBSSHUtils.__Global.ReadLength(P, 0, Size));
			}
			catch (Exception E)
			{
				if (SBUtils.__Global.DefaultExceptionHandler(E))
					throw;
				SendStatus(7, "", "");
				return;
			}
			FRemoteVersion = ver;
			// For example, a local version of 2 with a remote of 1 gives 1, a remote of 3 gives 2,
			// and a remote of 0 gives 0, which the default branch refuses.
			FActualVersion = System.Convert.ToInt32(SBUtils.__Global.Min((long)FLocalVersion, (long)FRemoteVersion));
			switch (FActualVersion)
			{
				// OnOpen fires before the version reply is sent, so the handler runs before the
				// peer sees this server's version.
				case 1 : 
				case 2 : 
					DoOpen();
					SendVersion();
					break;
				// Sends status 3 to the peer and error 108 to OnError; FActive is not cleared, so
				// later packets are still dispatched.
				default: 
					SendStatus(3, "Only 1 and 2 versions are supported", "");
					DoError(108, __Global.SErrorUnsupportedVersion);
					break;
			}
		}

		/// <summary>
		/// Parses an add request, loads the key, checks mandatory attributes and sends the status
		/// that OnAdd returns. Version 1 bodies start with an extra string that only advances the
		/// offset; version 2 bodies append a replace flag and a counted list of name, value and
		/// mandatory triples.
		/// </summary>
		protected void DoAdd(byte[] P, int Size)
		{
			string comment = null, name = null, value = null, sCompoundName = null;
			byte[] blob = null;
			bool replace = default(bool);
			int i = default(int), j = default(int), c = default(int), ret = default(int);
			TElSSHKey k = null;
			TElSSHPublicKeyAttributes attrs = null;
			try
			{
				replace = false;
				// Without an OnAdd handler the request gets status 8 before any parsing.
				if (FOnAdd == null)
				{
					SendStatus(8, "Unsupported feature", "");
					return;
				}

				try
				{
					{
						k = new TElSSHKey();
						attrs = new TElSSHPublicKeyAttributes();
						try
						{
							j = 0;
							if (FActualVersion == 1)
							{
								sCompoundName = SBSSHUtils.__Global.ReadString(P, j, Size);
								j = j + 4 + ((sCompoundName != null) ? sCompoundName.Length : 0);
							}

							comment = SBSSHUtils.__Global.ReadString(P, j, Size);
							// j moves past each string's 4-byte length and characters and past one
							// byte per boolean; a 7-character comment read at offset 0 moves j to
							// 11.
							j = j + 4 + ((comment != null) ? comment.Length : 0);
							blob = SBUtils.__Global.BytesOfString(SBSSHUtils.__Global.ReadString(P, j, Size));
							j = j + 4 + ((blob != null) ? blob.Length : 0);
							if (FActualVersion >= 2)
							{
								replace = SBSSHUtils.__Global.ReadBoolean(P, j, Size);
								j++;
								c = System.Convert.ToInt32(SBSSHUtils.__Global.ReadLength(P, j, Size));
								j = j + 4;
								for (i = 0; i <= c - 1; i++)
								{
									name = SBSSHUtils.__Global.ReadString(P, j, Size);
									j = j + 4 + ((name != null) ? name.Length : 0);
									value = SBSSHUtils.__Global.ReadString(P, j, Size);
									j = j + 4 + ((value != null) ? value.Length : 0);
									attrs.Add(name, value, SBSSHUtils.__Global.ReadBoolean(P, j, Size));
									j++;
								}
							}

							// A non-zero load result is answered with status 5, and OnAdd is not
							// called.
							ret = k.LoadPublicKeyFromBlob(comment, blob, 0, (blob != null) ? blob.Length : 0);
							if (ret != 0)
							{
								SendStatus(5, "", "");
								return;
							}

							// Status 9 is sent when CheckAttrs refuses a mandatory attribute.
							if (!CheckAttrs(attrs))
							{
								SendStatus(9, "", "");
								return;
							}

							// comment is reused as the handler's reply text; ret still holds 0
							// from the successful load, so a handler that leaves it alone reports
							// status 0.
							comment = "";
							FOnAdd(this, k, attrs, replace, ref ret, ref comment);
							SendStatus(ret, comment, "");
						}
						finally
						{
							// The key and attribute objects are freed on every path, early returns
							// included, so OnAdd must not keep references to them.
							object obj = k;
							SBUtils.__Global.FreeAndNil(ref obj);
							k = (TElSSHKey)obj;
							obj = attrs;
							SBUtils.__Global.FreeAndNil(ref obj);
							attrs = (TElSSHPublicKeyAttributes)obj;
						}
					}
				}
				catch (Exception E)
				{
					// A parse or handler exception becomes status 7 unless DefaultExceptionHandler
					// asks for a rethrow.
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					SendStatus(7, "", "");
					return;
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseString(ref comment);
				SBUtils.__Global.ReleaseString(ref name);
				SBUtils.__Global.ReleaseString(ref value);
				SBUtils.__Global.ReleaseArray(ref blob);
			}
		}

		/// <summary>
		/// Parses a comment string and a key blob, loads the key and passes it to OnRemove, then
		/// sends the status and comment the handler set. A blob that fails to load raises OnError
		/// with the loader's code and is answered with status 5.
		/// </summary>
		protected void DoRemove(byte[] P, int Size)
		{
			int ret = default(int);
			string comment = null;
			byte[] blob = null;
			TElSSHKey key = null;
			if (FOnRemove == null)
			{
				SendStatus(8, "Unsupported feature", "");
				return;
			}

			try
			{
				try
				{
					comment = SBSSHUtils.__Global.ReadString(P, 0, Size);
					// The blob string starts after the comment's 4-byte length and its characters.
					blob = SBUtils.__Global.BytesOfString(SBSSHUtils.__Global.ReadString(P, 4 + ((comment != null) ? comment.Length : 0), Size));
				}
				catch (Exception E)
				{
					if (SBUtils.__Global.DefaultExceptionHandler(E))
						throw;
					SendStatus(7, "", "");
					return;
				}

				key = new TElSSHKey();
				try
				{
					ret = key.LoadPublicKeyFromBlob(comment, blob, 0, (blob != null) ? blob.Length : 0);
					if (ret != 0)
					{
						DoError(ret, __Global.SKeyParseError);
						SendStatus(5, __Global.SKeyParseError, "");
						return;
					}

					// ret is 0 at this point, so a handler that leaves it untouched results in
					// status 0.
					comment = "";
					FOnRemove(this, key, ref ret, ref comment);
				}
				finally
				{
					object obj = key;
					SBUtils.__Global.FreeAndNil(ref obj);
					key = (TElSSHKey)obj;
				}
				// The status goes out after the key is freed, so OnRemove must not keep the key.
				SendStatus(ret, comment, "");
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref blob);
			}
		}

		/// <summary>
		/// Asks OnList to fill parallel lists of keys and attributes, sends one publickey reply per
		/// key, then a final status. Keys beyond the end of the attribute list count as having
		/// none; an item of the wrong type throws EElSSHPublicKeyError, which is not caught here
		/// and propagates to the caller of DataAvailable.
		/// </summary>
		protected void DoList(byte[] P, int Size)
		{
			string status = null, algorithm = null;
			byte[] blob = null, data = null, comp = null;
			int status1 = default(int), s = default(int), i = default(int);
			TElSSHKey key = null;
			TElSSHPublicKeyAttributes attrs = null;
			System.Collections.ArrayList keys = null, attributes = null;
			if (FOnList == null)
			{
				SendStatus(8, "Unsupported feature", "");
				return;
			}

			try
			{
				{
					keys = new System.Collections.ArrayList();
					attributes = new System.Collections.ArrayList();
					try
					{
						// status1 starts at 0, so a handler that leaves it unchanged has its keys
						// listed.
						status1 = 0;
						status = "";
						FOnList(this, keys, attributes, ref status1, ref status);
						if (status1 == 0)
						{
							for (i = 0; i <= keys.Count - 1; i++)
							{
								if (!(keys[i] is TElSSHKey))
									throw new EElSSHPublicKeyError(__Global.SInvalidObjectType);
								key = keys[i] as TElSSHKey;
								if (i < attributes.Count)
								{
									if (!(attributes[i] is TElSSHPublicKeyAttributes))
										throw new EElSSHPublicKeyError(__Global.SInvalidObjectType);
									attrs = attributes[i] as TElSSHPublicKeyAttributes;
								}
								else
								{
									attrs = null;
								}

								// The first save, with an empty blob, only obtains the needed size
								// in s; the blob is then sized and the second call fills it.
								s = 0;
								key.SavePublicKeyToBlob(ref algorithm, blob, 0, ref s);
								SBUtils.__Global.SetLength(ref blob, s);
								status1 = key.SavePublicKeyToBlob(ref algorithm, blob, 0, ref s);
								SBUtils.__Global.SetLength(ref blob, s);
								// A key that fails to save is skipped, and because status1 is
								// overwritten for each key, the final status reflects the last
								// key's save result.
								if (status1 != 0)
									continue;
								SBUtils.__Global.SetLength(ref data, 0);
								comp = SBUtils.__Global.EmptyArray();
								// Version 2 appends a 4-byte attribute count followed by a name
								// string and a value string for each attribute, with no mandatory
								// flags; without attributes the count is 0.
								if (FActualVersion >= 2)
								{
									if (attrs != null)
									{
										data = SBUtils.__Global.GetBytes32((uint)(attrs.Count));
										for (s = 0; s <= attrs.Count - 1; s++)
										{
											data = SBUtils.__Global.SBConcatMultipleArrays(new [] {data, SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(attrs[s]), false), SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(attrs.get_Values(s)), false)});
										}
									}
									else
									{
										data = SBUtils.__Global.GetBytes32(0);
									}
								}
								else
								{
									// Version 1 has no attribute block; instead it sends the value
									// of the first attribute named comment as a single string, or
									// an empty string if there is none.
									if (attrs != null)
									{
										for (s = 0; s <= attrs.Count - 1; s++)
										{
											if (SBUtils.__Global.CompareStr(attrs[s], "comment") == 0)
											{
												comp = SBUtils.__Global.BytesOfString(attrs.get_Values(s));
												break;
											}
										}
									}

									comp = SBSSHUtils.__Global.WriteString(comp, false);
								}

								// Each reply is the string publickey, then the comment string in
								// version 1 only, then the algorithm name and the key blob, with
								// the version 2 attribute block appended below.
								comp = SBUtils.__Global.SBConcatMultipleArrays(new [] {SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString("publickey"), false), comp, SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(algorithm), false), SBSSHUtils.__Global.WriteString(blob, false)});
								if (FActualVersion >= 2)
								{
									comp = SBUtils.__Global.SBConcatArrays(comp, data);
								}

								SendReply(comp);
							}
						}

						SendStatus(status1, status, "");
					}
					finally
					{
						object obj = keys;
						SBUtils.__Global.FreeAndNil(ref obj);
						keys = (System.Collections.ArrayList)obj;
						obj = attributes;
						SBUtils.__Global.FreeAndNil(ref obj);
						attributes = (System.Collections.ArrayList)obj;
					}
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref data);
				SBUtils.__Global.ReleaseArray(ref blob);
				SBUtils.__Global.ReleaseArray(ref comp);
			}
		}

		/// <summary>
		/// Lets OnListAttributes fill a list of attribute names and a bit set of supported flags,
		/// sends one attribute reply per name with its flag, then a status carrying errorCode and
		/// the handler's name text.
		/// </summary>
		protected void DoListAttributes(byte[] P, int Size)
		{
			int i = default(int), errorCode = 0;
			TElStringList attrNames = null;
			TElBits attrsSupported = null;
			string name = "";

			if (FOnListAttributes == null)
			{
				SendStatus(8, "Unsupported feature", "");
				return;
			}

			attrNames = new TElStringList();
			attrsSupported = new TElBits();
			try
			{
				FOnListAttributes(this, attrNames, attrsSupported, ref errorCode, ref name);
				if (errorCode == 0)
				{
					for (i = 0; i <= attrNames.Count - 1; i++)
					{
						// A bit is read only for i < Size, so any name at index Size or later is
						// reported as unsupported.
						SendReply(SBUtils.__Global.SBConcatMultipleArrays(new [] {SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString("attribute"), false), SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(attrNames.get_Strings(i)), false), SBSSHUtils.__Global.WriteBoolean((i < attrsSupported.Size) ? attrsSupported.get_Bits(i) : false)}));
					}
				}

				// The status is sent even when errorCode is non-zero; in that case no attribute
				// replies come before it.
				SendStatus(errorCode, name, "");
			}
			finally
			{
				object obj = attrNames;
				SBUtils.__Global.FreeAndNil(ref obj);
				attrNames = (TElStringList)obj;
				obj = attrsSupported;
				SBUtils.__Global.FreeAndNil(ref obj);
				attrsSupported = (TElBits)obj;
			}
		}

		/// <summary>
		/// Reads the leading request name from FInBuffer, copies the remaining Size - s bytes into
		/// a fresh buffer and routes it by exact name; unknown names get status 8. For example, a
		/// 20-byte packet starting with the 4-character name list gives s = 8 and a 12-byte body
		/// for DoList.
		/// </summary>
		protected virtual void DispatchDataPacket(int Size)
		{
			string type = null;
			int s = default(int);
			byte[] buffer = null;
			try
			{
				type = SBSSHUtils.__Global.ReadString(FInBuffer, 0, Size);
				s = 4 + ((type != null) ? type.Length : 0);
				SBUtils.__Global.SetLength(ref buffer, Size - s);
				SBUtils.__Global.SBMove(FInBuffer, s, buffer, 0, Size - s);
				if (type == "version")
				{
					DoVersion(buffer, Size - s);
				}
				else if (type == "status")
				{
					DoStatus(buffer, Size - s);
				}
				else if (type == "add")
				{
					DoAdd(buffer, Size - s);
				}
				else if (type == "remove")
				{
					DoRemove(buffer, Size - s);
				}
				else if (type == "list")
				{
					DoList(buffer, Size - s);
				}
				else if (type == "listattributes")
				{
					DoListAttributes(buffer, Size - s);
				}
				else
				{
					SendStatus(8, "", "");
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref buffer);
			}
		}

		/// <summary>
		/// Reads one request through OnReceive and answers it.
		/// </summary>
		public void DataAvailable()
		{
			// Each call handles at most one packet, so the caller must call again for every
			// further request.
			int Size = 0;
			if (FActive && GetDataPacket(ref FInBuffer, ref Size))
				DispatchDataPacket(Size);
		}

		protected virtual void DoClose()
		{
			if (FOnClose != null)
				FOnClose(this);
		}

		protected virtual void DoOpen()
		{
			if (FOnOpen != null)
				FOnOpen(this);
		}

		protected virtual void DoError(int ErrorCode, string Comment)
		{
			if (FOnError != null)
				FOnError(this, ErrorCode, Comment);
		}

		/// <summary>
		/// A status reply is the string status, a 4-byte code, then description and tag strings;
		/// the codes sent here are 3, 5, 7, 8 and 9, plus whatever the handlers return.
		/// </summary>
		protected void SendStatus(int Status, string Descr, string Tag)
		{
			this.SendReply(SBUtils.__Global.SBConcatMultipleArrays(new [] {SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString("status"), false), SBUtils.__Global.GetBytes32((uint)Status), SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(Descr), false), SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString(Tag), false)}));
		}

		/// <summary>
		/// Announces FLocalVersion rather than the negotiated value.
		/// </summary>
		protected void SendVersion()
		{
			this.SendReply(SBUtils.__Global.SBConcatArrays(SBSSHUtils.__Global.WriteString(SBUtils.__Global.BytesOfString("version"), false), SBUtils.__Global.GetBytes32((uint)(FLocalVersion))));
		}

		/// <summary>
		/// Allocates both 16384-byte buffers and offers version 2; the server stays inactive until
		/// Open is called.
		/// </summary>
		public TElSSHPublicKeyServer(Component AOwner)
		{
			FDisposed = false;
			FInBuffer = new byte[16384];
			FOutBuffer = new byte[16384];
			FInBufferIndex = 0;
			FLocalVersion = 2;
		}

		public TElSSHPublicKeyServer() : this(null)
		{
		}

		public override void Destroy()
		{
			SBUtils.__Global.ReleaseArray(ref FInBuffer);
			SBUtils.__Global.ReleaseArray(ref FOutBuffer);
			base.Destroy();
		}
		/// <summary>
		/// OnClose fires while the server is still marked active; after that, DataAvailable calls
		/// are ignored.
		/// </summary>
		public void Close()
		{
			DoClose();
			FActive = false;
		}

		/// <summary>
		/// Marks the server active and forgets the previous peer version; FActualVersion keeps its
		/// old value until the next version request.
		/// </summary>
		public void Open()
		{
			FActive = true;
			FRemoteVersion = -1;
		}

		public bool Active
		{
			get { return FActive; }
		}

		/// <summary>
		/// This is -1 after Open until the peer's version arrives.
		/// </summary>
		public int RemoteVersion
		{
			get { return FRemoteVersion; }
		}

		/// <summary>
		/// Negotiated version; a new instance reports 0 until a version request is handled.
		/// </summary>
		public int Version
		{
			get { return FActualVersion; }
		}

		/// <summary>
		/// Every event accessor combines or removes delegates, so several handlers can be attached;
		/// with ref parameters, each handler sees the value left by the one before it, and the last
		/// handler's value wins.
		/// </summary>
		public event TSBSSHPublicKeyReceiveEvent OnReceive
		{
			add { FOnReceive = (TSBSSHPublicKeyReceiveEvent)Delegate.Combine(FOnReceive, value); }
			remove { FOnReceive = (TSBSSHPublicKeyReceiveEvent)Delegate.Remove(FOnReceive, value); }
		}

		public event TSBSSHPublicKeySendEvent OnSend
		{
			add { FOnSend = (TSBSSHPublicKeySendEvent)Delegate.Combine(FOnSend, value); }
			remove { FOnSend = (TSBSSHPublicKeySendEvent)Delegate.Remove(FOnSend, value); }
		}

		public event TNotifyEvent OnClose
		{
			add { FOnClose = (TNotifyEvent)Delegate.Combine(FOnClose, value); }
			remove { FOnClose = (TNotifyEvent)Delegate.Remove(FOnClose, value); }
		}

		public event TSBSSHPublicKeyErrorEvent OnError
		{
			add { FOnError = (TSBSSHPublicKeyErrorEvent)Delegate.Combine(FOnError, value); }
			remove { FOnError = (TSBSSHPublicKeyErrorEvent)Delegate.Remove(FOnError, value); }
		}

		public event TNotifyEvent OnOpen
		{
			add { FOnOpen = (TNotifyEvent)Delegate.Combine(FOnOpen, value); }
			remove { FOnOpen = (TNotifyEvent)Delegate.Remove(FOnOpen, value); }
		}

		public event TSBSSHPublicKeyStatusEvent OnStatus
		{
			add { FOnStatus = (TSBSSHPublicKeyStatusEvent)Delegate.Combine(FOnStatus, value); }
			remove { FOnStatus = (TSBSSHPublicKeyStatusEvent)Delegate.Remove(FOnStatus, value); }
		}

		public event TSBSSHPublicKeyAddEvent OnAdd
		{
			add { FOnAdd = (TSBSSHPublicKeyAddEvent)Delegate.Combine(FOnAdd, value); }
			remove { FOnAdd = (TSBSSHPublicKeyAddEvent)Delegate.Remove(FOnAdd, value); }
		}

		public event TSBSSHPublicKeyRemoveEvent OnRemove
		{
			add { FOnRemove = (TSBSSHPublicKeyRemoveEvent)Delegate.Combine(FOnRemove, value); }
			remove { FOnRemove = (TSBSSHPublicKeyRemoveEvent)Delegate.Remove(FOnRemove, value); }
		}

		public event TSBSSHPublicKeyListEvent OnList
		{
			add { FOnList = (TSBSSHPublicKeyListEvent)Delegate.Combine(FOnList, value); }
			remove { FOnList = (TSBSSHPublicKeyListEvent)Delegate.Remove(FOnList, value); }
		}

		public event TSBSSHPublicKeyListAttributesEvent OnListAttributes
		{
			add { FOnListAttributes = (TSBSSHPublicKeyListAttributesEvent)Delegate.Combine(FOnListAttributes, value); }
			remove { FOnListAttributes = (TSBSSHPublicKeyListAttributesEvent)Delegate.Remove(FOnListAttributes, value); }
		}

		public event TSBSSHPublicKeyAttrubuteSupportedEvent OnAttributeSupported
		{
			add { FOnAttributeSupported = (TSBSSHPublicKeyAttrubuteSupportedEvent)Delegate.Combine(FOnAttributeSupported, value); }
			remove { FOnAttributeSupported = (TSBSSHPublicKeyAttrubuteSupportedEvent)Delegate.Remove(FOnAttributeSupported, value); }
		}
	}
}
