using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using SBX509;
using Xunit;

namespace Security.Tests.X509.Messages
{
	/// <summary>
	/// What the tests need to start behind the licence checks of the PKI units (fields and steps
	/// that the checked entries reach after the check), and a small PKI made with openssl: a CA, a
	/// signer, a time-stamping authority and an OCSP responder, each with its RSA key.
	/// </summary>
	static class Behind
	{
		const BindingFlags All = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

		static MemberInfo Find(Type T, string Name)
		{
			for (; T != null; T = T.BaseType)
			{
				MemberInfo[] M = T.GetMember(Name, All | BindingFlags.DeclaredOnly);
				if (M.Length > 0)
					return M[0];
			}
			throw new MissingMemberException(Name);
		}

		public static object Get(object O, string Field)
		{
			return ((FieldInfo)Find(O.GetType(), Field)).GetValue(O);
		}

		public static void Set(object O, string Field, object Value)
		{
			((FieldInfo)Find(O.GetType(), Field)).SetValue(O, Value);
		}

		public static object Call(object O, string Method, params object[] Args)
		{
			for (Type T = O.GetType(); T != null; T = T.BaseType)
				foreach (MethodInfo M in T.GetMethods(All | BindingFlags.DeclaredOnly))
					if ((M.Name == Method) && (M.GetParameters().Length == Args.Length))
						try
						{
							return M.Invoke(O, Args);
						}
						catch (TargetInvocationException E)
						{
							throw E.InnerException;
						}
			throw new MissingMethodException(Method);
		}

		/// <summary>A certificate read from DER as LoadFromBuffer reads it after its check, with its PEM key.</summary>
		public static TElX509Certificate Cert(byte[] Der, byte[] KeyPem = null)
		{
			TElX509Certificate C = X509.Behind.LoadCert(Der);
			if (KeyPem != null)
			{
				byte[] Key = null;
				int Size = 0;
				string Header = "";
				Assert.Equal(0, SBPEM.__Global.Decode(KeyPem, ref Key, "", ref Size, ref Header));
				X509.Behind.ImportKey(C, SBUtils.__Global.CloneBuffer(Key, 0, Size));
			}
			return C;
		}

		/// <summary>TElPKCS7Message.LoadFromBuffer, after its check.</summary>
		public static int LoadPKCS7(SBPKCS7.TElPKCS7Message Msg, byte[] Data)
		{
			SBASN1Tree.TElASN1ConstrainedTag Tree = (SBASN1Tree.TElASN1ConstrainedTag)Get(Msg, "FMessage");
			Tree.Clear();
			Msg.Clear();
			if (Tree.LoadFromBufferSingle(Data) == -1)
				return 7681;
			return Msg.ProcessMessage();
		}

		public static string Run(string File, string Args, string Dir = null)
		{
			ProcessStartInfo PSI = new ProcessStartInfo(File, Args) { WorkingDirectory = Dir ?? Pki.Dir, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
			using (Process P = Process.Start(PSI))
			{
				string Out = P.StandardOutput.ReadToEnd();
				string Err = P.StandardError.ReadToEnd();
				P.WaitForExit();
				Assert.True(P.ExitCode == 0, File + " " + Args + ": " + Err);
				return Out + Err;
			}
		}
	}

	/// <summary>The test PKI, made once per run in a temporary folder.</summary>
	static class Pki
	{
		public static readonly string Dir;

		static Pki()
		{
			Dir = Path.Combine(Path.GetTempPath(), "x509-messages-" + Process.GetCurrentProcess().Id);
			Directory.CreateDirectory(Dir);
			File.WriteAllText(Path.Combine(Dir, "ext.cnf"),
				"[ca]\nbasicConstraints=critical,CA:TRUE\nkeyUsage=critical,keyCertSign,cRLSign,digitalSignature\nsubjectKeyIdentifier=hash\n" +
				"[signer]\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,keyEncipherment,nonRepudiation\nsubjectKeyIdentifier=hash\nauthorityKeyIdentifier=keyid\n" +
				"[tsa]\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature,nonRepudiation\nextendedKeyUsage=critical,timeStamping\nsubjectKeyIdentifier=hash\n" +
				"[ocsp]\nbasicConstraints=CA:FALSE\nkeyUsage=critical,digitalSignature\nextendedKeyUsage=critical,OCSPSigning\nsubjectKeyIdentifier=hash\n");
			Behind.Run("openssl", "req -x509 -newkey rsa:2048 -nodes -keyout ca.key -out ca.pem -days 3650 -sha256 -subj /CN=Messages-CA/O=Security-Tests -extensions ca -config ext.cnf");
			foreach (string Name in new[] { "signer", "tsa", "ocsp" })
			{
				Behind.Run("openssl", "req -newkey rsa:2048 -nodes -keyout " + Name + ".key -out " + Name + ".csr -subj /CN=Messages-" + Name + "/O=Security-Tests");
				Behind.Run("openssl", "x509 -req -in " + Name + ".csr -CA ca.pem -CAkey ca.key -CAcreateserial -days 365 -sha256 -extfile ext.cnf -extensions " + Name + " -out " + Name + ".pem");
			}
			foreach (string Name in new[] { "ca", "signer", "tsa", "ocsp" })
			{
				Behind.Run("openssl", "x509 -in " + Name + ".pem -outform DER -out " + Name + ".der");
				Behind.Run("openssl", "rsa -in " + Name + ".key -traditional -out " + Name + ".rsa");
			}
		}

		public static string FileName(string Name) { return Path.Combine(Dir, Name); }

		public static byte[] Bytes(string Name) { return File.ReadAllBytes(FileName(Name)); }

		/// <summary>The named certificate (ca, signer, tsa, ocsp), with its private key when asked.</summary>
		public static TElX509Certificate Cert(string Name, bool WithKey = true)
		{
			return Behind.Cert(Bytes(Name + ".der"), WithKey ? Bytes(Name + ".rsa") : null);
		}
	}
}
