/*
 * Shows a modal WinForms dialog with a read-only description, an optional help icon with a
 * tooltip, a set of radio buttons and an OK button, and returns the id of the chosen RadioItem.
 * The chosen id lives in a field: FormRadioBox seeds it with the preselected id, the
 * CheckedChanged handler overwrites it as the user clicks, and the method reads it back after
 * ShowDialog returns. Closing the window without pressing OK yields null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using Color = System.Drawing.Color;
using Image = System.Drawing.Image;
using System.Runtime.InteropServices;

namespace solvetra.WebActivity
{

    public class MessageBoxRadio
    {
        /// <summary>
        /// Win32 call used from the Shown handler to bring the new dialog's window to the
        /// foreground.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        private string selectedRadioItemId="";

        /// <summary>
        /// Fires both for the button that loses the check and for the one that gains it; only the
        /// checked one updates the field, using the RadioItem stored in its Tag.
        /// </summary>
        private void radioButton_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton radioButton = (RadioButton)sender;
            if (radioButton.Checked)
            {
                RadioItem item = (RadioItem)radioButton.Tag;
                selectedRadioItemId = item.id;
            }
        }
        public string FormRadioBox(string title, string description, List<RadioItem> items, string radioLabel, string selectedRadioItemId, string tooltipText = "")
        {
            Form prompt = new Form();
            Label contentLabel = new Label();
            // Because the field is seeded, pressing OK with nothing clicked returns the
            // preselected id unchanged, even when no item matched it.
            this.selectedRadioItemId= selectedRadioItemId;
            contentLabel.Text = radioLabel;
            contentLabel.Padding = new Padding(0, 10, 0, 0);
            contentLabel.AutoSize = true;
            contentLabel.Dock = DockStyle.Top;

            RichTextBox descriptionLabel = new RichTextBox();
            descriptionLabel.Text = description;
            descriptionLabel.ReadOnly = true;
            descriptionLabel.Size = new System.Drawing.Size(300, 120); 
            descriptionLabel.ScrollBars = RichTextBoxScrollBars.Vertical;
            descriptionLabel.Dock = DockStyle.Top;
            descriptionLabel.BorderStyle = BorderStyle.None;

            Panel descriptionPanel = new Panel();
            descriptionPanel.Dock = DockStyle.Top;
            descriptionPanel.Padding = new Padding(10, 10, 10, 10);
            descriptionPanel.Size = new System.Drawing.Size(400, 140); 
            descriptionPanel.BorderStyle = BorderStyle.FixedSingle;
                      // The help icon sits at x = 400 - 15 = 385 inside the panel, using the panel
                      // width set just above. The tooltip appears without delay and stays up for
                      // 50 000 ms, and Image.FromFile resolves assets/question.png against the
                      // working directory.
                      if (!string.IsNullOrEmpty(tooltipText))
            {
                PictureBox questionMark = new PictureBox();
                questionMark.Image = Image.FromFile("assets/question.png");
                questionMark.SizeMode = PictureBoxSizeMode.Zoom;
                questionMark.Location = new System.Drawing.Point(descriptionPanel.Width - 15, 5); 
                questionMark.Size = new System.Drawing.Size(20, 20);
                ToolTip toolTip = new ToolTip()
                {
                    ToolTipIcon = ToolTipIcon.Info,
                    AutomaticDelay = 0,
                    AutoPopDelay = 50000
                };

                toolTip.SetToolTip(questionMark, tooltipText);
                descriptionPanel.Controls.Add(questionMark);


            }
            descriptionPanel.Controls.Add(descriptionLabel);

            prompt.Height = 370;
            prompt.Width = 450;
            prompt.Text = title;
            prompt.Padding = new Padding(10, 5, 10, 5);
            prompt.TopMost = true;

            GroupBox radioButtonsGroupBox = new GroupBox();
            radioButtonsGroupBox.Padding = new Padding(10, 0, 10, 10);
            radioButtonsGroupBox.Dock = DockStyle.Top;

            foreach (var item in items)
            {
                RadioButton radioButton = new RadioButton();
                radioButton.Text = item.name; 
                radioButton.Tag = item;
                radioButton.Dock = DockStyle.Top;
                // The preset check is set before the handler is attached, so it doesn't fire the
                // handler; the field already holds this id.
                if (item.id == selectedRadioItemId)
                {
                    radioButton.Checked = true;
                }
                radioButton.CheckedChanged += new EventHandler(radioButton_CheckedChanged);
                radioButtonsGroupBox.Controls.Add(radioButton);
            }

            Button confirmButton = new Button();
            confirmButton.Text = "OK";
            confirmButton.Dock = DockStyle.Top;
            confirmButton.Width = 50;
            FlowLayoutPanel spacePanel = new FlowLayoutPanel();
            spacePanel.Dock = DockStyle.Top;
            spacePanel.Padding = new Padding(0, 10, 0, 0);
            spacePanel.Height = 20;
            confirmButton.Size = new System.Drawing.Size(70, 30);
            confirmButton.Click += (sender, args) =>
            {
                prompt.DialogResult = DialogResult.OK;
                prompt.Close();
            };

            // With DockStyle.Top the control added last is docked first, so from top to bottom the
            // dialog shows the description panel, label, radio group, spacer and OK button. Radio
            // buttons inside the group likewise appear in reverse list order.
            prompt.Controls.Add(confirmButton);
            prompt.Controls.Add(spacePanel);
            prompt.Controls.Add(radioButtonsGroupBox);
            prompt.Controls.Add(contentLabel);
            prompt.Controls.Add(descriptionPanel);
            prompt.StartPosition = FormStartPosition.CenterScreen;
            prompt.FormBorderStyle = FormBorderStyle.FixedDialog; 
            prompt.MaximizeBox = false; 
            prompt.MinimizeBox = false;
            prompt.AcceptButton = confirmButton;
            prompt.Shown += (sender, args) =>
            {
                Form form = (Form)sender;
                SetForegroundWindow(form.Handle);
            };

            // Closing through the window's close box leaves DialogResult as Cancel, which maps to
            // null; only the OK click sets OK.
            prompt.ShowDialog();
            if (prompt.DialogResult == DialogResult.Cancel) return null;
            return this.selectedRadioItemId;
        }

    }
}
