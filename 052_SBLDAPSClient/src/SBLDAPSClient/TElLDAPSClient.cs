/*
 * An LDAP client that runs over the inherited SSL-capable connection. Each public operation builds
 * one request message, sends it through SendRequest, collects whatever arrives through GetResponse
 * and checks the reply's shape and result code. A single FCurrentMessageID counter is shared by
 * every request and advances after each send. Bind must come first because it opens the
 * connection; Unbind sends the closing message and always closes the connection. The class-level
 * properties feed the parameterless Search, and SearchURL wraps the whole connect, bind, search
 * and unbind cycle in one static call.
 */
using System;
using SBUtils;
using SBSimpleSSL;
using SBTypes;
using System.ComponentModel;
using SBLDAPSCore;
using SBSASL;
using SBRandom;
using SBStrUtils;
using SBStringList;

namespace SBLDAPSClient
{
	[ToolboxItem(true)]
	[PopulateAsyncMethods(true)]
	public class TElLDAPSClient : TElSimpleSSLClient
	{
		/// <summary>
		/// Message ID for the next request. It starts random and positive in the constructor and is
		/// incremented only after a send succeeds.
		/// </summary>
		private int FCurrentMessageID;
		/// <summary>
		/// Used only for the first wait in GetResponse; later messages in the same reply are
		/// awaited for 100 each.
		/// </summary>
		private int FRecvTimeout;
		private string FLDAPDN;
		private string FPassword;
		private TSBLDAPAuthenticationType FAuthType;
		private string FSASLMechanism;
		private string FBaseDN;
		private TSBLDAPScope FScope;
		private string FFilter;
		private string FAttrs;
		/// <summary>
		/// Parsed form of FAttrs, rebuilt by SetAttributes and copied into an array by the
		/// parameterless Search.
		/// </summary>
		private TElStringList FAttrsList;
		private bool FAttrsOnly;
		private TSBLDAPCustomSearchFilterEvent FOnCustomSearchFilter;

		/// <summary>
		/// Boxes the reference so FreeAndNil can free it, then writes the result back, which leaves
		/// the caller's variable nulled.
		/// </summary>
		private static void ReleaseObject<T>(ref T Obj) where T : class
		{
			object Temp = Obj;
			SBUtils.__Global.FreeAndNil(ref Temp);
			Obj = (T)Temp;
		}

		/// <summary>
		/// Serialises Req and writes it to the connection. The license check throws before anything
		/// is sent, so FCurrentMessageID stays unchanged on that path.
		/// </summary>
		private void SendRequest(ref TElLDAPMessage Req)
		{
			byte[] Buffer = null;

			SBUtils.__Global.CheckLicenseKey(3);

			if (!SBUtils.__Global.SwSPackageIncluded(23))
				throw new EElLicenseError("Your SecureBlackbox license key doesn't enable the requested functionality. Please check if you have a license for the components that you are trying to use.");

			if (SBUtils.__Global.GetTimeLen() != 1u)
				__Global.TickCounter();

			try
			{
				int Len = 0;
				// The first call runs with a null buffer and only reports the encoded length in
				// Len. The second call, after sizing, writes the bytes.
				Req.SaveToBuffer(ref Buffer, 0, ref Len);
				SBUtils.__Global.SetLength(ref Buffer, Len);

				Req.SaveToBuffer(ref Buffer, 0, ref Len);
				this.SendData(Buffer, Len);

				// This runs only when SendData returns, so a failed send does not consume an ID.
				FCurrentMessageID++;
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
		}

		/// <summary>
		/// Reads messages into Resp until nothing more arrives within 100 of the previous one. If
		/// nothing arrives within FRecvTimeout, Resp is left empty, and callers then treat the
		/// empty reply as an error.
		/// </summary>
		private void GetResponse(ref TElLDAPResponse Resp)
		{
			TElLDAPMessage Message;

			byte[] Buffer = null; 

			if (!this.Active || !this.CanReceive(FRecvTimeout))
				return;

			try
			{
				while (this.Active && this.CanReceive(100))
				{
					// Each message starts in a fresh 6-byte header buffer, which the body loop
					// below grows as needed.
					SBUtils.__Global.SetLength(ref Buffer, 6);
					int Pos = 0;
					int ToReceive;
					if (this.Active && this.CanReceive(100))
					{
						// The first two bytes are read before the length-size query, which
						// inspects them.
						ToReceive = 2; 
						this.ReceiveData(Buffer,0,ToReceive,true);
						Pos += ToReceive;
					}
					ToReceive = SBLDAPSCore.__Global.GetMessageLenSize(ref Buffer, Pos);
					// One is subtracted before reading, so a result of 1 reads no further header
					// bytes.
					ToReceive--;
					if (ToReceive > 0 && this.Active && this.CanReceive(100))
					{
						this.ReceiveData(Buffer,Pos,ToReceive,true);
						Pos += ToReceive;
					}
					int MessageLen = SBLDAPSCore.__Global.GetMessageLen(ref Buffer, Pos);
					// A declared total shorter than the header already read cannot be a valid
					// message.
					if (MessageLen < Pos)
						throw new EElLDAPSClientError(83, 5, "Wrong server response message");

					if (this.Active && this.CanReceive(100))
					{
						// The body is read in chunks of at most 65536. For example, MessageLen
						// 150000 with Pos 4 reads 65536, 65536 and then 18924.
						while (Pos < MessageLen)
						{
							ToReceive = Math.Min(MessageLen - Pos, 65536);
							SBUtils.__Global.SetLength(ref Buffer, Pos + ToReceive);
							this.ReceiveData(Buffer,Pos,ToReceive,true);
							Pos += ToReceive;
						}
					}
					int MessageType = SBLDAPSCore.__Global.GetMessageType(ref Buffer, Pos);
					// The type value selects the parser class. 101, 103, 105 and 107 all become
					// plain result messages, and any unlisted value aborts the whole read.
					switch (MessageType)
					{
						case 100:
							Message = new TElLDAPSearchEntryMessage(ref Buffer, 0, Pos);
							break;
						case 101:
						case 103:
						case 105:
						case 107:
							Message = new TElLDAPResultMessage(ref Buffer, 0, Pos);
							break;					
						case 97:
							Message = new TElLDAPBindResponseMessage(ref Buffer, 0, Pos);
							break;
						case 115:
							Message = new TElLDAPSearchReferenceMessage(ref Buffer, 0, Pos);
							break;
						default:
							throw new EElLDAPSClientError(83, 5, "Wrong server response message");
					}
					Resp.Add(ref Message);
				}
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref Buffer);
			}
		}

		/// <summary>
		/// Sends one simple bind with the stored DN and password. It requires exactly one bind
		/// response whose Success is true.
		/// </summary>
		private void BindSimple()
		{
			TElLDAPMessage Req = new TElLDAPSimpleBindMessage(FCurrentMessageID, FLDAPDN, FPassword);
			TElLDAPResponse Resp = new TElLDAPResponse();
			try
			{
				this.SendRequest(ref Req);
				this.GetResponse(ref Resp);
				if (Resp.Count != 1)
					throw new EElLDAPSClientError(83, 1, "Wrong server response message");

				if (!(Resp[0] is TElLDAPBindResponseMessage))
					throw new EElLDAPSClientError(83, 1, "Wrong server response message");

				TElLDAPBindResponseMessage BindResp = (TElLDAPBindResponseMessage)Resp[0];
				if (!BindResp.Success)
					throw new EElLDAPSClientError(1, BindResp.ResultCode, "Server returned error %d", BindResp.ResultCode);
				
			}
			finally
			{
				ReleaseObject(ref Req);
				ReleaseObject(ref Resp);
			}
		}

		/// <summary>
		/// Runs a SASL exchange through a client created for FSASLMechanism. The first round sends
		/// the mechanism's initial response to an empty challenge. Later rounds feed each server's
		/// credentials back to the mechanism until it reports Complete or the result code leaves 0
		/// and 14.
		/// </summary>
		private void BindSASL()
		{
			TElLDAPMessage Req;
			TElLDAPResponse Resp;

			byte[] Challenge = null;
			byte[] Response = null;
			// This value survives only if an exception occurs before the first response is read;
			// the first reply always overwrites it.
			int ResultCode = 2;
			TElSASLClient SASLClient = null;

			try
			{
				SASLClient = SBSASL.__Global.CreateSASLClient(FSASLMechanism);
				if (null == SASLClient)
					throw new EElLDAPSClientError(86, 6, "SASL error");
				SASLClient.set_Value("UserName", FLDAPDN);
				SASLClient.set_Value("Password", FPassword);

				SBUtils.__Global.SetLength(ref Challenge, 0);
				SBUtils.__Global.SetLength(ref Response, 0);
				SASLClient.ProcessChallenge(Challenge,out Response);
				Req = new TElLDAPSASLBindMessage(FCurrentMessageID, FLDAPDN, FPassword,FSASLMechanism,Response,(Response != null) ? Response.Length : 0);
				Resp = new TElLDAPResponse();
				try
				{
					this.SendRequest(ref Req);
					this.GetResponse(ref Resp);
					if (Resp.Count != 1)
						throw new EElLDAPSClientError(83, 1, "Wrong server response message");

					if (!(Resp[0] is TElLDAPBindResponseMessage))
						throw new EElLDAPSClientError(83, 1, "Wrong server response message");
					ResultCode = ((TElLDAPBindResponseMessage)Resp[0]).ResultCode; 

					Challenge = SBUtils.__Global.BytesOfString(((TElLDAPBindResponseMessage)Resp[0]).ServerSaslCreds);
				
				}
				finally
				{
					ReleaseObject(ref Req);
					ReleaseObject(ref Resp);
				}

				// With 14 another bind round trip follows. With 0 the loop continues only to check
				// that the mechanism has nothing left to send.
				while ((!SASLClient.Complete) && (ResultCode == 0 || ResultCode == 14))
				{
					try
					{
					SASLClient.ProcessChallenge(Challenge,out Response);
					
					}
					catch (Exception E)
					{
						if (SBUtils.__Global.DefaultExceptionHandler(E))
							throw;
						Req = new TElLDAPSASLBindMessage(FCurrentMessageID,"","","PLAIN",null,0);
						try
						{
							this.SendRequest(ref Req);
						}
						finally
						{
							ReleaseObject(ref Req);
						}
						break;
					}
					
					if (ResultCode == 14)
					{
						Req = new TElLDAPSASLBindMessage(FCurrentMessageID, FLDAPDN, FPassword, FSASLMechanism, Response, (Response != null) ? Response.Length : 0);
						Resp = new TElLDAPResponse();
						try
						{
							this.SendRequest(ref Req);
							this.GetResponse(ref Resp);
							if (Resp.Count != 1)
								throw new EElLDAPSClientError(83, 1, "Wrong server response message");

							if (!(Resp[0] is TElLDAPBindResponseMessage))
								throw new EElLDAPSClientError(83, 1, "Wrong server response message");
							ResultCode = ((TElLDAPBindResponseMessage)Resp[0]).ResultCode; 

							Challenge = SBUtils.__Global.BytesOfString(((TElLDAPBindResponseMessage)Resp[0]).ServerSaslCreds);

						}
						finally
						{
							ReleaseObject(ref Req);
							ReleaseObject(ref Resp);
						}
					}
					else
					{
						// The server already reported 0, so a further non-empty response from the
						// mechanism cannot be delivered and is treated as an error.
						if (Response != null && Response.Length > 0)
						{
							throw new EElLDAPSClientError(86, 6, "SASL error");
						}
					}
				}

				// Non-zero codes, including 14 when the mechanism reports Complete, end the bind
				// with an exception.
				if (ResultCode != 0)
					throw new EElLDAPSClientError(85, ResultCode, "Server returned error %d", ResultCode);
			}
			finally
			{
				ReleaseObject(ref SASLClient);
				SBUtils.__Global.ReleaseArray(ref Challenge);
				SBUtils.__Global.ReleaseArray(ref Response);
			}
		}

		/// <summary>
		/// Keeps the raw string and rebuilds FAttrsList from it by splitting on commas. An empty
		/// string leaves the list cleared.
		/// </summary>
		private void SetAttributes(string s)
		{
			FAttrs = s;
            FAttrsList.Clear();
			if (!SBStrUtils.__Global.StringIsEmpty(FAttrs))
				__Global.Split(FAttrs,',',new char[1]{' '},ref FAttrsList);
		}

		public TElLDAPSClient() : base()
		{
			Enabled = false;
			// Zero and negative values are rejected, so the first message ID is always at least 1.
			do
			{
				FCurrentMessageID = Convert.ToInt32(SBRandom.__Global.SBRndGenerate(0x7FFFFFFF));
			} while (FCurrentMessageID <= 0);
			Port = 389;
			FLDAPDN = "";
			FPassword = "";
			FRecvTimeout = 5000;
			FAuthType = TSBLDAPAuthenticationType.autSimple;
			FSASLMechanism = "CRAM-MD5";
			FBaseDN = "";
			FScope = TSBLDAPScope.scBase;
			FFilter = "";
			FAttrsList = new TElStringList();
			FAttrsOnly = false;
		}
		public override void Destroy()
		{
			ReleaseObject(ref FAttrsList);
			FLDAPDN = "";
			FPassword = "";
			FBaseDN = "";
			FFilter = "";
			base.Destroy();
		}

		/// <summary>
		/// Opens the connection before binding. An AuthType outside simple and SASL leaves the
		/// connection open with no bind sent.
		/// </summary>
		public void Bind()
		{
			this.Open();
			switch (this.AuthType)
			{
				case TSBLDAPAuthenticationType.autSimple:
					this.BindSimple();
					break;
				case TSBLDAPAuthenticationType.autSASL:
					this.BindSASL();
					break;
			}
		}

		/// <summary>
		/// No reply is read after the unbind message. Close runs even when the connection was not
		/// active.
		/// </summary>
		public void Unbind()
		{
			if (this.Active)
			{
				TElLDAPMessage Message = new TElLDAPUnbindMessage(FCurrentMessageID);
				try
				{
					this.SendRequest(ref Message);
				}
				finally
				{
					ReleaseObject(ref Message);
				}
			}
			this.Close(false);
		}

		/// <summary>
		/// Returns the collected search entries and references; the caller owns the returned
		/// object. The request object is always released. On any exception the response is also
		/// released before rethrowing.
		/// </summary>
		public virtual TElLDAPResponse Search(string BaseDN, TSBLDAPScope Scope, string Filter, string[] Attrs, bool AttrsOnly)
		{
			TElLDAPMessage Message = null;
			TElLDAPResponse Resp;
			TElLDAPResultMessage LastMessage;
			try
			{ 
				Message = new TElLDAPSearchMessage(FCurrentMessageID, BaseDN, Scope, Filter, Attrs, AttrsOnly);
				Resp = new TElLDAPResponse();
				try
				{
					// The filter string "---" acts as a marker. Registered handlers receive the
					// request and its FilterTag to build the filter before it is sent.
					if (SBStrUtils.__Global.StringEquals(Filter, "---") && FOnCustomSearchFilter != null)
						FOnCustomSearchFilter(this,Message as TElLDAPSearchMessage,(Message as TElLDAPSearchMessage).FilterTag);
					this.SendRequest(ref Message);
					this.GetResponse(ref Resp);
					if ( Resp.Count == 0 )
						throw new EElLDAPSClientError(83, 2, "Wrong server response message");

					TElLDAPMessage lastResponseElement = Resp[Resp.Count-1];
					// Only a trailing message with code 101 is checked and removed. Any other last
					// element stays in the returned list unchecked.
					if (lastResponseElement.Code == 101)
					{
						LastMessage = (TElLDAPResultMessage)lastResponseElement;
						if (!LastMessage.Success)
							throw new EElLDAPSClientError(85, LastMessage.ResultCode, "Server returned error %d", LastMessage.ResultCode);

						Resp.Remove(ref lastResponseElement);
					}
				}
				catch (Exception)
				{
					ReleaseObject(ref Resp);
					throw;
				}
			}
			finally
			{
				ReleaseObject(ref Message);
			}

		    return Resp;
		}

		/// <summary>
		/// Passes the "---" marker so the OnCustomSearchFilter handlers supply the filter.
		/// </summary>
		public virtual TElLDAPResponse Search(string BaseDN, TSBLDAPScope Scope, string[] Attrs, bool AttrsOnly)
		{
			return Search(BaseDN, Scope, "---", Attrs, AttrsOnly);
		}

		public virtual TElLDAPResponse Search(string BaseDN, TSBLDAPScope Scope, TElLDAPSSearchFilter Filter, string[] Attrs, bool AttrsOnly)
		{
			return Search(BaseDN, Scope, Filter.ToString(), Attrs, AttrsOnly);
		}

		/// <summary>
		/// Searches with the BaseDN, Scope, Filter, Attributes and AttributesOnly properties. The
		/// attribute list is copied into an array for the request.
		/// </summary>
		public virtual TElLDAPResponse Search()
		{
			string[] arr = null;
			
			try
			{
				SBUtils.__Global.SetLength(ref arr, ((System.Collections.ArrayList)FAttrsList).Count);
				for (int i = 0; i < ((System.Collections.ArrayList)FAttrsList).Count; i++)
					arr[i] = FAttrsList.get_Strings(i);
				return this.Search(FBaseDN, FScope, FFilter, arr,FAttrsOnly); 
			}
			finally
			{
				SBUtils.__Global.ReleaseArray(ref arr);
			}
		}

		/// <summary>
		/// Host, port, DN, scope, filter and attributes come from the URL. The temporary client
		/// binds with its defaults: simple authentication with an empty DN and password. It returns
		/// null when the client is not active after Bind.
		/// </summary>
		public static TElLDAPResponse SearchURL(string URL)
		{
			TElLDAPSClient Client;
			TElLDAPURL LDAPURL;
			TElLDAPResponse Resp = null;

			string [] Attrs = null;
			int i;
			LDAPURL = new TElLDAPURL(URL);
			Client = new TElLDAPSClient();
			try
			{
				Client.Address = LDAPURL.Host;
				Client.Port = LDAPURL.Port;

				SBUtils.__Global.SetLength(ref Attrs, LDAPURL.Attributes.Count);
				for (i = 0; i < LDAPURL.Attributes.Count; i++)
					Attrs[i] = LDAPURL.Attributes.get_Strings(i);
				Client.Bind();
				try
				{
					if (Client.Active)
						Resp = Client.Search(LDAPURL.DN, LDAPURL.Scope, LDAPURL.Filter, Attrs, false); 
				}
				finally
				{
					// Unbind runs even when the search throws, and the client itself is released
					// afterwards.
					Client.Unbind();
				}
			}
			finally
			{
				ReleaseObject(ref Client);
				ReleaseObject(ref LDAPURL);
				SBUtils.__Global.ReleaseArray(ref Attrs);
			}
			return Resp;
		}

		/// <summary>
		/// Deletes DN and requires exactly one result message with Success. The same request and
		/// check pattern is used by Add and Modify.
		/// </summary>
		public virtual void Remove(string DN)
		{
			TElLDAPMessage Req = new TElLDAPDeleteMessage(FCurrentMessageID, DN);
			TElLDAPResponse Resp = new TElLDAPResponse();
			try
			{
				this.SendRequest(ref Req);
				this.GetResponse(ref Resp);
				if (Resp.Count != 1)
					throw new EElLDAPSClientError(83, 8, "Wrong server response message");

				if (!(Resp[0] is TElLDAPResultMessage))
					throw new EElLDAPSClientError(83, 8, "Wrong server response message");

				TElLDAPResultMessage DelResp = (TElLDAPResultMessage)Resp[0];
				if (!DelResp.Success)
					throw new EElLDAPSClientError(85, DelResp.ResultCode, "Server returned error %d", DelResp.ResultCode);

            }
			finally
			{
				ReleaseObject(ref Req);
				ReleaseObject(ref Resp);
			}
		}

		/// <summary>
		/// Sends one add request and requires exactly one successful result message.
		/// </summary>
		public void Add(string DN, TElLDAPPartialAttribute[] Attrs)
		{
			TElLDAPMessage Req = new TElLDAPAddMessage(FCurrentMessageID, DN, Attrs);
			TElLDAPResponse Resp = new TElLDAPResponse();
			try
			{
				this.SendRequest(ref Req);
				this.GetResponse(ref Resp);
				if (Resp.Count != 1)
					throw new EElLDAPSClientError(83, 9, "Wrong server response message");

				if (!(Resp[0] is TElLDAPResultMessage))
					throw new EElLDAPSClientError(83, 9, "Wrong server response message");

				TElLDAPResultMessage AddResp = (TElLDAPResultMessage)Resp[0];
				if (!AddResp.Success)
					throw new EElLDAPSClientError(85, AddResp.ResultCode, "Server returned error %d", AddResp.ResultCode);
			}
			finally
			{
				ReleaseObject(ref Req);
				ReleaseObject(ref Resp);
			}
		}

		/// <summary>
		/// Sends one modify request for DN with the given attributes, checked the same way as Add.
		/// </summary>
		public virtual void Modify(string DN, TElLDAPPartialAttribute[] Attrs)
		{
			TElLDAPMessage Req = new TElLDAPModifyMessage(FCurrentMessageID,DN,Attrs);
			TElLDAPResponse Resp = new TElLDAPResponse();
			try
			{
				this.SendRequest(ref Req);
				this.GetResponse(ref Resp);
				if (Resp.Count != 1)
					throw new EElLDAPSClientError(83, 10, "Wrong server response message");

				if (!(Resp[0] is TElLDAPResultMessage))
					throw new EElLDAPSClientError(83, 10, "Wrong server response message");

				TElLDAPResultMessage ModifyResp = (TElLDAPResultMessage)Resp[0];
				if (!ModifyResp.Success)
					throw new EElLDAPSClientError(85, ModifyResp.ResultCode, "Server returned error %d", ModifyResp.ResultCode);
			}
			finally
			{
				ReleaseObject(ref Req);
				ReleaseObject(ref Resp);
			}
		}

		public int ReceiveTimeout
		{
			get { return FRecvTimeout; }
			set { FRecvTimeout = value; }
		}

		public string LDAPDN
		{
			get { return FLDAPDN; }
			set { FLDAPDN = value; }
		}

		public string Password
		{
			get { return FPassword; }
			set { FPassword = value; }
		}

		public TSBLDAPAuthenticationType AuthType
		{
			get { return FAuthType; }
			set { FAuthType = value; }
		}

		public string SASLMechanism
		{
			get { return FSASLMechanism; }
			set { FSASLMechanism = value; }
		}

		public string BaseDN
		{
			get { return FBaseDN; }
			set { FBaseDN = value; }
		}

		public TSBLDAPScope Scope
		{
			get { return FScope; }
			set { FScope = value; }
		}

		public string Filter
		{
			get { return FFilter; }
			set { FFilter = value; }
		}

		public string Attributes
		{
			get { return FAttrs; }
			// The setter also reparses the string into FAttrsList.
			set { SetAttributes(value); }
		}

		public bool AttributesOnly
		{
			get { return FAttrsOnly; }
			set { FAttrsOnly = value; }
		}


		/// <remarks>Handle this event to provide the search filter for all search requests which use "---" as the filter string.</remarks>
		public event TSBLDAPCustomSearchFilterEvent OnCustomSearchFilter
		{
			// Handlers are combined, so every registered handler runs in turn for each marked
			// search.
			add { FOnCustomSearchFilter = (TSBLDAPCustomSearchFilterEvent)Delegate.Combine(FOnCustomSearchFilter, value); }
			remove { FOnCustomSearchFilter = (TSBLDAPCustomSearchFilterEvent)Delegate.Remove(FOnCustomSearchFilter, value); }
		}
	}
}
