using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using Xunit;
using Unmanaged = PELSANIA.RALSAVEL.RD.SIG.UI.ExportAPI.Unmanaged;

namespace Security.Tests.SigUi
{
	/// <summary>
	/// Part 038 under Xvfb: a native host's calls into 038's flat API, through SignerHub to the dialogs.
	/// </summary>
	public class UnmanagedSigningTests
	{
		[Fact]
		public void BufferForQualifiedSignatureOpensTheDialogAndAClosedDialogSignsNothing()
		{
			byte[] xml = Encoding.UTF8.GetBytes("<Deklaracja xmlns=\"urn:example:tax\"><Pozycja>1</Pozycja></Deklaracja>");
			IntPtr input = Marshal.AllocHGlobal(xml.Length);
			string shown = null;
			// the user's part: the dialog waits for a certificate; here it is closed instead
			var timer = new Timer { Interval = 200 };
			timer.Tick += (s, e) =>
			{
				Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f is PELSANIA.RALSAVEL.RD.SIG.UI.QualifiedSignature.Forms.SignerForm);
				if (dialog == null)
					return;
				timer.Stop();
				shown = dialog.Controls.Find("buttonSignatures", true).Single().Text;
				dialog.DialogResult = DialogResult.Cancel;
			};
			try
			{
				Marshal.Copy(xml, 0, input, xml.Length);
				IntPtr signed = new IntPtr(1);
				int size = -1;
				timer.Start();
				int result = Unmanaged.PodpiszBufor(0, (int)SignType.PodpisKwalifikowany, input, xml.Length, ref signed, ref size, "a.xml", (int)ContentType.Nieznany);
				Assert.Equal("Istniejące podpisy (0)", shown);
				Assert.Equal(0, result);
				Assert.Equal(IntPtr.Zero, signed);
				Assert.Equal(0, size);
			}
			finally
			{
				timer.Dispose();
				Marshal.FreeHGlobal(input);
			}
		}

		[Fact]
		public void FileForTrustedProfileStopsAtTheBrowserRuntimeCheck()
		{
			string file = Path.Combine(Path.GetTempPath(), "sigui-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(file, "<Deklaracja/>");
			try
			{
				// no WebView2 runtime here: the signing error code and the check's message for the host
				Assert.Equal(-5, Unmanaged.PodpiszPlik(0, (int)SignType.ProfilZaufany, file, "", (int)ContentType.Xml));
				Assert.Contains("WebView2", Unmanaged.OstatniKomunikatBledu());
				Assert.Equal("<Deklaracja/>", File.ReadAllText(file));
			}
			finally
			{
				File.Delete(file);
			}
		}
	}
}
