/*
 * A read-only dialog that lists existing signatures in a grid bound to the given SignaturesInfo.
 * Its only control is a close button, which is also the CancelButton, so Escape closes the dialog.
 * Columns are declared by hand because AutoGenerateColumns is false.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using PELSANIA.RALSAVEL.RD.SIG.API.Classes;
using PELSANIA.RALSAVEL.RD.SIG.UI.Extensions;
using PELSANIA.RALSAVEL.RD.SIG.UI.Properties;

#nullable disable
namespace PELSANIA.RALSAVEL.RD.SIG.UI.Forms;

public class SignaturesListForm : Form
{
	private IContainer components;

	private DataGridView viewSignatures;

	private BindingSource sourceSignatures;

	internal Button buttonCancel;

	private Panel panelButtons;

	private DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;

	private DataGridViewTextBoxColumn columnSubject;

	private DataGridViewTextBoxColumn columnIdType;

	private DataGridViewTextBoxColumn columnIdFull;

	private DataGridViewTextBoxColumn columnType;

	private DataGridViewTextBoxColumn columnSigningTime;

	public SignaturesListForm(SignaturesInfo signatures)
	{
		InitializeComponent();
		this.InheritIconAndTitle();
		// This replaces the designer-assigned BindingSource with the passed object, which becomes
		// the grid's direct data source.
		viewSignatures.DataSource = signatures;
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		components = new System.ComponentModel.Container();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
		System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle3 = new System.Windows.Forms.DataGridViewCellStyle();
		viewSignatures = new System.Windows.Forms.DataGridView();
		sourceSignatures = new System.Windows.Forms.BindingSource(components);
		buttonCancel = new System.Windows.Forms.Button();
		panelButtons = new System.Windows.Forms.Panel();
		dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
		columnSubject = new System.Windows.Forms.DataGridViewTextBoxColumn();
		columnIdType = new System.Windows.Forms.DataGridViewTextBoxColumn();
		columnIdFull = new System.Windows.Forms.DataGridViewTextBoxColumn();
		columnType = new System.Windows.Forms.DataGridViewTextBoxColumn();
		columnSigningTime = new System.Windows.Forms.DataGridViewTextBoxColumn();
		((System.ComponentModel.ISupportInitialize)viewSignatures).BeginInit();
		((System.ComponentModel.ISupportInitialize)sourceSignatures).BeginInit();
		panelButtons.SuspendLayout();
		SuspendLayout();
		viewSignatures.AllowUserToAddRows = false;
		viewSignatures.AllowUserToDeleteRows = false;
		viewSignatures.AutoGenerateColumns = false;
		viewSignatures.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
		viewSignatures.BackgroundColor = System.Drawing.Color.White;
		viewSignatures.BorderStyle = System.Windows.Forms.BorderStyle.None;
		viewSignatures.CausesValidation = false;
		viewSignatures.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.SingleHorizontal;
		viewSignatures.ColumnHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.Single;
		dataGridViewCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
		dataGridViewCellStyle.BackColor = System.Drawing.SystemColors.Control;
		dataGridViewCellStyle.Font = new System.Drawing.Font("Segoe UI", 8.25f);
		dataGridViewCellStyle.ForeColor = System.Drawing.SystemColors.WindowText;
		dataGridViewCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
		dataGridViewCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
		dataGridViewCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
		viewSignatures.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle;
		viewSignatures.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
		viewSignatures.Columns.AddRange(columnSubject, columnIdType, columnIdFull, columnType, columnSigningTime);
		viewSignatures.DataSource = sourceSignatures;
		dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
		dataGridViewCellStyle2.BackColor = System.Drawing.Color.White;
		dataGridViewCellStyle2.Font = new System.Drawing.Font("Segoe UI", 8.25f);
		dataGridViewCellStyle2.ForeColor = System.Drawing.Color.Black;
		dataGridViewCellStyle2.Padding = new System.Windows.Forms.Padding(3, 0, 3, 0);
		dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.FromArgb(235, 235, 235);
		dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
		dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
		viewSignatures.DefaultCellStyle = dataGridViewCellStyle2;
		viewSignatures.Dock = System.Windows.Forms.DockStyle.Fill;
		viewSignatures.GridColor = System.Drawing.Color.Silver;
		viewSignatures.Location = new System.Drawing.Point(0, 0);
		viewSignatures.MultiSelect = false;
		viewSignatures.Name = "viewSignatures";
		viewSignatures.ReadOnly = true;
		viewSignatures.RowHeadersVisible = false;
		dataGridViewCellStyle3.Font = new System.Drawing.Font("Segoe UI", 8.25f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 238);
		viewSignatures.RowsDefaultCellStyle = dataGridViewCellStyle3;
		viewSignatures.RowTemplate.DefaultCellStyle.Font = new System.Drawing.Font("Segoe UI", 9f);
		viewSignatures.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
		viewSignatures.ShowCellErrors = false;
		viewSignatures.ShowCellToolTips = false;
		viewSignatures.ShowEditingIcon = false;
		viewSignatures.ShowRowErrors = false;
		viewSignatures.Size = new System.Drawing.Size(684, 311);
		viewSignatures.StandardTab = true;
		viewSignatures.TabIndex = 0;
		sourceSignatures.DataSource = typeof(SignaturesInfo);
		buttonCancel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
		buttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
		buttonCancel.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
		buttonCancel.Location = new System.Drawing.Point(602, 15);
		buttonCancel.Name = "buttonCancel";
		buttonCancel.Size = new System.Drawing.Size(70, 25);
		buttonCancel.TabIndex = 2;
		buttonCancel.Text = "Zamknij";
		buttonCancel.UseVisualStyleBackColor = true;
		panelButtons.Controls.Add(buttonCancel);
		panelButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
		panelButtons.Location = new System.Drawing.Point(0, 261);
		panelButtons.Name = "panelButtons";
		panelButtons.Size = new System.Drawing.Size(684, 50);
		panelButtons.TabIndex = 2;
		dataGridViewTextBoxColumn1.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		dataGridViewTextBoxColumn1.DataPropertyName = "Type";
		dataGridViewTextBoxColumn1.FillWeight = 20f;
		dataGridViewTextBoxColumn1.HeaderText = "Rodzaj podpisu";
		dataGridViewTextBoxColumn1.MinimumWidth = 150;
		dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
		dataGridViewTextBoxColumn1.ReadOnly = true;
		columnSubject.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		columnSubject.DataPropertyName = "Subject";
		columnSubject.FillWeight = 40f;
		columnSubject.HeaderText = "Podmiot";
		columnSubject.MinimumWidth = 200;
		columnSubject.Name = "columnSubject";
		columnSubject.ReadOnly = true;
		columnIdType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		columnIdType.DataPropertyName = "IdType";
		columnIdType.FillWeight = 10f;
		columnIdType.HeaderText = "Rodzaj identyfikatora";
		columnIdType.MinimumWidth = 80;
		columnIdType.Name = "columnIdType";
		columnIdType.ReadOnly = true;
		columnIdFull.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		columnIdFull.DataPropertyName = "IdFull";
		columnIdFull.FillWeight = 20f;
		columnIdFull.HeaderText = "Identyfikator";
		columnIdFull.MinimumWidth = 150;
		columnIdFull.Name = "columnIdFull";
		columnIdFull.ReadOnly = true;
		columnType.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		columnType.DataPropertyName = "TypeText";
		columnType.FillWeight = 20f;
		columnType.HeaderText = "Rodzaj podpisu";
		columnType.MinimumWidth = 150;
		columnType.Name = "columnType";
		columnType.ReadOnly = true;
		columnSigningTime.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
		columnSigningTime.DataPropertyName = "SigningTime";
		columnSigningTime.FillWeight = 10f;
		columnSigningTime.HeaderText = "Czas podpisania";
		columnSigningTime.MinimumWidth = 120;
		columnSigningTime.Name = "columnSigningTime";
		columnSigningTime.ReadOnly = true;
		AutoScaleDimensions = new System.Drawing.SizeF(6f, 13f);
		AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
		BackColor = System.Drawing.Color.White;
		CancelButton = buttonCancel;
		ClientSize = new System.Drawing.Size(684, 311);
		Controls.Add(panelButtons);
		Controls.Add(viewSignatures);
		Font = new System.Drawing.Font("Segoe UI", 8.25f);
		ForeColor = System.Drawing.Color.Black;
		MinimizeBox = false;
		MinimumSize = new System.Drawing.Size(700, 350);
		Name = "SignaturesListForm";
		StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
		Text = "Lista istniejących podpisów";
		((System.ComponentModel.ISupportInitialize)viewSignatures).EndInit();
		((System.ComponentModel.ISupportInitialize)sourceSignatures).EndInit();
		panelButtons.ResumeLayout(false);
		ResumeLayout(false);
	}
}
