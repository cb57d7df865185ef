using System;
using System.ComponentModel;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Forms;
using Microsoft.Win32;
using PELSANIA.RALSAVEL.RD.SIG.UI.Classes;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.Forms;

/// <summary>
/// Base of the signing dialogs: lists the current user's personal certificates (most used and
/// signing ones first, ranks kept under the dialog's setting key) and raises ButtonSelectClick
/// for the chosen one; the dialog closes with OK unless the handler cancels.
/// </summary>
public class SelectCertificateForm : Form
{
	private readonly RegistryKey settingKey;
	private readonly DataGridView viewCertificates;
	private readonly Button buttonSelect;
	protected internal Panel panelButtons;
	protected internal Button buttonCancel;

	public event EventHandler<CancelEventArgs> ButtonSelectClick;

	public string ButtonSelectText
	{
		get => buttonSelect.Text;
		set => buttonSelect.Text = value;
	}

	public X509Certificate2 SelectedCertificate => (viewCertificates.CurrentRow?.DataBoundItem as CertificateInfo)?.Certificate;

	public SelectCertificateForm() : this(null)
	{
	}

	public SelectCertificateForm(RegistryKey settingKey)
	{
		this.settingKey = settingKey;
		viewCertificates = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = false };
		buttonSelect = new Button { Text = "Wybierz", Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(520, 13), Size = new System.Drawing.Size(125, 25) };
		buttonCancel = new Button { Text = "Anuluj", DialogResult = DialogResult.Cancel, Anchor = AnchorStyles.Bottom | AnchorStyles.Right, Location = new System.Drawing.Point(650, 13), Size = new System.Drawing.Size(125, 25) };
		panelButtons = new Panel { Dock = DockStyle.Bottom, Size = new System.Drawing.Size(784, 50) };
		panelButtons.Controls.Add(buttonSelect);
		panelButtons.Controls.Add(buttonCancel);
		Controls.Add(viewCertificates);
		Controls.Add(panelButtons);
		CancelButton = buttonCancel;
		buttonSelect.Click += (sender, e) => Select(SelectedCertificate);
		using (X509Store store = new X509Store(StoreName.My, StoreLocation.CurrentUser))
		{
			store.Open(OpenFlags.ReadOnly);
			viewCertificates.DataSource = store.Certificates.Cast<X509Certificate2>().Select(c => new CertificateInfo(c, settingKey)).OrderBy(c => c.Order).ToList();
		}
	}

	/// <summary>Selects the certificate with the thumbprint (if listed) and presses the select button for it; from any thread.</summary>
	public void AutoSelectCertificate(string thumbprint)
	{
		if (string.IsNullOrEmpty(thumbprint))
			return;
		if (InvokeRequired)
		{
			Invoke(new Action<string>(AutoSelectCertificate), thumbprint);
			return;
		}
		foreach (DataGridViewRow row in viewCertificates.Rows)
			if (string.Equals(((CertificateInfo)row.DataBoundItem).Certificate.Thumbprint, thumbprint, StringComparison.OrdinalIgnoreCase))
			{
				viewCertificates.CurrentCell = row.Cells[0];
				Select(SelectedCertificate);
				return;
			}
	}

	private void Select(X509Certificate2 certificate)
	{
		CancelEventArgs e = new CancelEventArgs();
		ButtonSelectClick?.Invoke(this, e);
		if (e.Cancel)
			return;
		if (certificate != null)
			CertificateInfo.UpdateRanking(settingKey, certificate);
		DialogResult = DialogResult.OK;
	}
}
