using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using Security.Tests.Pdf;
using Xunit;

namespace Security.Tests.SigUi
{
	/// <summary>
	/// Part 038 under Xvfb: the qualified-signature dialog over a document that already has
	/// a signature, and the list of that document's signatures.
	/// </summary>
	public class SignerFormTests
	{
		/// <summary>An XML document with one XAdES signature by "Jan Kowalski".</summary>
		static byte[] SignedXml(out X509Certificate2 Signer)
		{
			string d = Path.Combine(Path.GetTempPath(), "sigui-tests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(d);
			PdfSigning.Run(d, "openssl", "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 30 -sha256 -subj \"/CN=Jan Kowalski/serialNumber=PNOPL-44051401359\"");
			Signer = new X509Certificate2(Path.Combine(d, "c.pem"));
			string cert = Convert.ToBase64String(Signer.RawData);
			return Encoding.UTF8.GetBytes("<Deklaracja xmlns=\"urn:example:tax\"><Pozycja>1</Pozycja>" +
				"<ds:Signature xmlns:ds=\"http://www.w3.org/2000/09/xmldsig#\" Id=\"S1\"><ds:SignedInfo/><ds:SignatureValue>AA==</ds:SignatureValue>" +
				"<ds:KeyInfo><ds:X509Data><ds:X509Certificate>" + cert + "</ds:X509Certificate></ds:X509Data></ds:KeyInfo>" +
				"<ds:Object><xades:QualifyingProperties xmlns:xades=\"http://uri.etsi.org/01903/v1.3.2#\" Target=\"#S1\"><xades:SignedProperties>" +
				"<xades:SignedSignatureProperties><xades:SigningTime>2026-03-01T10:15:00Z</xades:SigningTime></xades:SignedSignatureProperties>" +
				"</xades:SignedProperties></xades:QualifyingProperties></ds:Object></ds:Signature></Deklaracja>");
		}

		static T Find<T>(Form Form, string Name) where T : Control
		{
			return (T)Form.Controls.Find(Name, true).Single();
		}

		/// <summary>Each button lies inside its panel (the user can press it).</summary>
		static void AssertInside(Control Panel)
		{
			foreach (Control button in Panel.Controls)
				Assert.True(Panel.ClientRectangle.Contains(button.Bounds), button.Text + " at " + button.Bounds + " in " + Panel.ClientRectangle);
		}

		static void Store(X509Certificate2 Certificate, bool Add)
		{
			using (var store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
			{
				store.Open(OpenFlags.ReadWrite);
				if (Add) store.Add(Certificate); else store.Remove(Certificate);
			}
		}

		[Fact]
		public void QualifiedSignerDialogShowsTheDocumentsSignaturesAndStaysOpenWithoutACertificate()
		{
			var parameters = new Parameters();
			var output = new MemoryStream();
			// a personal certificate of the user (in Mono's store for the test's run), listed with its icons
			var mine = new X509Certificate2(Path.Combine(PdfSigning.KeyPair(), "c.pem"));
			byte[] document = SignedXml(out X509Certificate2 signer);
			Store(mine, true);
			Store(signer, true);
			try
			{
				using (var form = new PELSANIA.RALSAVEL.RD.SIG.UI.QualifiedSignature.Forms.SignerForm(null, parameters, new MemoryStream(document), output, "a.xml"))
				{
					form.Show();
					Application.DoEvents();
					var certificates = form.Controls.OfType<DataGridView>().Single();
					var row = certificates.Rows.Cast<DataGridViewRow>().Single(r => ((PELSANIA.RALSAVEL.RD.SIG.UI.Classes.CertificateInfo)r.DataBoundItem).Certificate.Equals(mine));
					Assert.Equal(2, row.Cells.Cast<DataGridViewCell>().Count(c => c.Value is System.Drawing.Image));
					Assert.True(form.Visible);
					AssertInside(form.panelButtons);
					var existing = Find<Button>(form, "buttonSignatures");
					Assert.Equal("Istniejące podpisy (1)", existing.Text);
					Assert.True(existing.Enabled);
					// no certificate chosen (or an unknown one asked for): nothing is signed, the dialog stays
					certificates.CurrentCell = null;
					form.AutoSelectCertificate("00");
					form.panelButtons.Controls.OfType<Button>().Single(b => b.Text == "Podpisz").PerformClick();
					Assert.Equal(DialogResult.None, form.DialogResult);
					Assert.False(form.SignSuccess);
					Assert.Equal(0, output.Length);
					// the certificate that already signed it: "No" to signing again leaves the dialog open
					var answer = new Timer { Interval = 300 };
					answer.Tick += (s, a) => Application.OpenForms.Cast<Form>().Where(f => f != form).SelectMany(f => f.Controls.OfType<Button>()).FirstOrDefault(b => b.Text == "No")?.PerformClick();
					answer.Start();
					form.AutoSelectCertificate(signer.Thumbprint);
					answer.Stop();
					Assert.Equal(DialogResult.None, form.DialogResult);
					Assert.Equal(0, output.Length);

					// the list of its signatures
					using (var list = new PELSANIA.RALSAVEL.RD.SIG.UI.Forms.SignaturesListForm(form.signerCore.Signatures))
					{
						list.Show();
						Application.DoEvents();
						var grid = list.Controls.OfType<Control>().SelectMany(c => new[] { c }.Concat(c.Controls.Cast<Control>())).OfType<DataGridView>().Single();
						Assert.Equal(1, grid.Rows.Count);
						Assert.Contains(grid.Rows[0].Cells.Cast<DataGridViewCell>(), c => "Jan Kowalski".Equals(c.Value));
					}
				}
			}
			finally
			{
				Store(mine, false);
				Store(signer, false);
			}
		}
	
		[Fact]
		public void AuthorizingDataDialogAppendsTheEnteredData()
		{
			var output = new MemoryStream();
			var input = new MemoryStream(Encoding.UTF8.GetBytes("<Deklaracja xmlns=\"urn:example:tax\"><Pozycja>1</Pozycja></Deklaracja>"));
			using (var form = new PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms.SignerForm(null, new Parameters(), input, output, "PIT-11.xml"))
			{
				form.Show();
				Application.DoEvents();
				AssertInside(form.buttonSign.Parent);
				var record = form.DataRecord;
				record.Identyfikator = "44051401359";
				record.PierwszeImie = "Jan";
				record.Nazwisko = "Kowalski";
				record.DataUrodzenia = new DateTime(1944, 5, 14);
				record.Kwota = 1234.56m;
				form.buttonSign.PerformClick();
				Assert.True(form.SignSuccess);
				Assert.Equal(DialogResult.OK, form.DialogResult);
			}
			string signed = Encoding.UTF8.GetString(output.ToArray());
			Assert.Contains("<Pozycja>1</Pozycja>", signed);
			Assert.Contains("1234.56", signed);
		}
	}
}
