/*
 * Shows a certificate-picking dialog for a qualified signature over a file or a stream, and hands
 * the actual signing to a SignerCore built in the constructor. Settings are kept under a
 * QualifiedSignature registry subkey. When the select button is clicked, the handler warns if this
 * certificate has already signed, records the thumbprint in the session output, signs, and sets
 * Cancel unless signing succeeded. On show, a certificate may be picked automatically on a worker
 * thread from the session input. The existing-signatures button lists what SignerCore already
 * holds.
 */
using PELSANIA.RALSAVEL.RD.Base;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.API.Enumerators;
using PELSANIA.RALSAVEL.RD.SIG.API.QualifiedSignature;
using PELSANIA.RALSAVEL.RD.SIG.API.Schemes;
using PELSANIA.RALSAVEL.RD.SIG.UI.Extensions;
using PELSANIA.RALSAVEL.RD.SIG.UI.Forms;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace PELSANIA.RALSAVEL.RD.SIG.UI.QualifiedSignature.Forms
{
  public partial class SignerForm : SelectCertificateForm
  {
    /// <summary>
    /// Guards Dispose so the core and components are released once, even when Dispose is called
    /// repeatedly.
    /// </summary>
    bool isDisposed = false;

    public readonly SignerCore signerCore;

    public Parameters Parameters { get; }

    public Boolean SignSuccess { get; private set; }

    /// <summary>
    /// Tworzenie formatki do podpisu kwalifikownaego
    /// </summary>
    public SignerForm(RegistryKey settingKey, Parameters parameters, String fileNameToSign, String fileNameSigned = "", ContentType contentType = 0)
      : base(settingKey?.CreateSubKey("QualifiedSignature", true))
    {
      // A null settingKey gives the base form null, because the ?. operator skips CreateSubKey.
      this.signerCore = new SignerCore(parameters, fileNameToSign, fileNameSigned, contentType);
      this.Parameters = parameters;
      this.InheritIconAndTitle();
      this.InitializeComponent();
      // Must run after InitializeComponent, which creates buttonSignatures, and after the core
      // exists, because the caption reads the signature count.
      this.InitializeControls();
    }


    /// <summary>
    /// Tworzenie formatki do podpisu kwalifikownaego
    /// </summary>
    public SignerForm(RegistryKey settingKey, Parameters parameters, Stream streamToSign, Stream streamSigned, String attachmentFileName, ContentType contentType = 0)
      : base(settingKey?.CreateSubKey("QualifiedSignature", true))
    {
      this.signerCore = new SignerCore(parameters, streamToSign, streamSigned, attachmentFileName, contentType);
      this.Parameters = parameters;
      this.InheritIconAndTitle();
      this.InitializeComponent();
      this.InitializeControls();
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    protected override void Dispose(bool disposing)
    {
      if (isDisposed)
        return;

      if (disposing)
      {
        if (components != null)
          this.components.Dispose();

        // The core is released only on explicit disposal, not from a finalizer path.
        signerCore.Dispose();
      }

      base.Dispose(disposing);

      this.isDisposed = true;
    }

    private void InitializeControls()
    {
      this.panelButtons.SuspendLayout();
      this.panelButtons.Controls.Add(this.buttonSignatures);
      this.panelButtons.ResumeLayout(false);
      // With 2 existing signatures the caption becomes "Istniejące podpisy (2)"; with 0 the button
      // is also disabled.
      this.buttonSignatures.Text = $"{this.buttonSignatures.Text} ({this.signerCore.Signatures.Count})";
      this.buttonSignatures.Enabled = this.signerCore.Signatures.Count > 0;
    }

    private void SignerForm_ButtonSelectClick(object sender, CancelEventArgs e)
    {
      if (this.SelectedCertificate != null)
      {
        // Any answer but Yes cancels and returns without touching SignSuccess.
        if (this.signerCore.Signatures.Contains(this.SelectedCertificate))
          if (MessageBox.Show($"Istnieje już podpis wykonany tym certyfikatem!\nCzy na pewno podpisać ponownie?", "Pytanie", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
          {
            e.Cancel = true;
            return;
          }

        // The selected thumbprint is recorded before signing, so it stays set even if signing
        // fails; SignedUsingCertificate is set only on success.
        this.Parameters.Session.Output.QualifiedSignature.SelectedCertificate = this.SelectedCertificate.Thumbprint;

        try
        {
          SignSuccess = this.signerCore.Sign(this.SelectedCertificate);

        }
        catch (Exception ex)
        {
          // A thrown exception leaves SignSuccess at its earlier value, so Cancel then follows the
          // previous attempt's outcome.
          MessageBox.Show(ex.Message, "Uwaga!", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        if (SignSuccess)
          this.Parameters.Session.Output.QualifiedSignature.SignedUsingCertificate = this.SelectedCertificate.Thumbprint;

      }
      // With no certificate selected, SignSuccess is unchanged (false on a first click), so the
      // click is cancelled.
      e.Cancel = !this.SignSuccess;
    }

    private void buttonSignatures_Click(object sender, EventArgs e)
    {
      using (SignaturesListForm form = new SignaturesListForm(this.signerCore.Signatures))
      {
        form.ShowDialog(this);
      }
    }

    private async void SignerForm_ShownAsync(object sender, EventArgs e)
    {
      // Any missing session, input or qualified-signature section passes null to
      // AutoSelectCertificate.
      await Task.Run(() => this.AutoSelectCertificate(this.Parameters.Session?.Input?.QualifiedSignature?.AutoSelectCertificate));
    }
  }
}
