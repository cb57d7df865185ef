namespace PELSANIA.RALSAVEL.RD.SIG.UI.QualifiedSignature.Forms
{
  partial class SignerForm
    {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    private System.Windows.Forms.Button buttonSignatures;

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.buttonSignatures = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // buttonSignatures
      // 
      this.buttonSignatures.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
      this.buttonSignatures.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
      this.buttonSignatures.Location = new System.Drawing.Point(10, 13);
      this.buttonSignatures.Name = "buttonSignatures";
      this.buttonSignatures.Size = new System.Drawing.Size(125, 25);
      this.buttonSignatures.TabIndex = 0;
      this.buttonSignatures.Text = "Istniejące podpisy";
      this.buttonSignatures.UseVisualStyleBackColor = true;
      this.buttonSignatures.Click += new System.EventHandler(this.buttonSignatures_Click);
      // 
      // SignerForm
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.ButtonSelectText = "Podpisz";
      this.CancelButton = this.buttonCancel;
      this.ClientSize = new System.Drawing.Size(784, 425);
      this.Location = new System.Drawing.Point(0, 0);
      this.Name = "SignerForm";
      this.Text = "Wybierz certyfikat do podpisu";
      this.ButtonSelectClick += new System.EventHandler<System.ComponentModel.CancelEventArgs>(this.SignerForm_ButtonSelectClick);
      this.Shown += new System.EventHandler(this.SignerForm_ShownAsync);
      this.ResumeLayout(false);

    }

    #endregion
  }
}
