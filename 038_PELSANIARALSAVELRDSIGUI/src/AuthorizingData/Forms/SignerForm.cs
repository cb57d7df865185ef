using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using PELSANIA.RALSAVEL.RD.SIG.API.AuthorizingData;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.UI.Extensions;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.AuthorizingData.Forms;

/// <summary>
/// The authorizing-data dialog: the signer's NIP or PESEL, names, birth date and amount are
/// entered, checked (DataRecord.Validate) and appended to the document by 037's SignerCore; the
/// dialog closes with OK once they are, and shows why not otherwise.
/// </summary>
public class SignerForm : Form
{
	public readonly SignerCore signerCore;
	public Parameters Parameters { get; }
	public DataRecord DataRecord { get; } = new DataRecord { DataUrodzenia = DateTime.Today };
	public bool SignSuccess { get; private set; }
	internal readonly Button buttonSign;

	public SignerForm(RegistryKey settingKey, Parameters parameters, string fileNameToSign, string fileNameSigned = "", ContentType contentType = ContentType.Xml)
		: this(parameters, new SignerCore(parameters, fileNameToSign, fileNameSigned, contentType == ContentType.Nieznany ? ContentType.Xml : contentType))
	{
	}

	public SignerForm(RegistryKey settingKey, Parameters parameters, Stream streamToSign, Stream streamSigned, string attachmentFileName, ContentType contentType = ContentType.Nieznany)
		: this(parameters, new SignerCore(parameters, streamToSign, streamSigned, attachmentFileName, contentType))
	{
	}

	private SignerForm(Parameters parameters, SignerCore signerCore)
	{
		this.signerCore = signerCore;
		Parameters = parameters;
		Text = "Dane autoryzujące";
		ClientSize = new System.Drawing.Size(480, 300);
		PropertyGrid grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = DataRecord, ToolbarVisible = false };
		buttonSign = new Button { Text = "Podpisz", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(270, 13), Size = new System.Drawing.Size(100, 25) };
		Button buttonCancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(375, 13), Size = new System.Drawing.Size(100, 25) };
		Panel panelButtons = new Panel { Dock = DockStyle.Bottom, Size = new System.Drawing.Size(480, 50) };
		panelButtons.Controls.Add(buttonSign);
		panelButtons.Controls.Add(buttonCancel);
		Controls.Add(grid);
		Controls.Add(panelButtons);
		CancelButton = buttonCancel;
		buttonSign.Click += (sender, e) => Sign();
		this.InheritIconAndTitle();
	}

	private void Sign()
	{
		try
		{
			DataRecord.Validate();
			if (signerCore.Signatures.Contains(DataRecord.Convert()) && MessageBox.Show("Dokument ma już te dane autoryzujące!\nCzy na pewno dodać je ponownie?", "Pytanie", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
				return;
			SignSuccess = signerCore.Sign(DataRecord);
		}
		catch (Exception ex)
		{
			MessageBox.Show(ex.Message, "Uwaga!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
		}
		if (SignSuccess)
			DialogResult = DialogResult.OK;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing)
			signerCore.Dispose();
		base.Dispose(disposing);
	}
}
