/*
 * TextBox for entering a decimal number that keeps the number in a field separate from the
 * displayed text and renders it two ways. While the box has focus (IsEditing) it shows the plain
 * number; otherwise it shows the number through Format. Focus drives the round trip: OnEnter
 * rewrites the text unformatted, OnLeave parses the text back through EditTextToValue and
 * reformats it, and OnValidating then rejects unparsed or out-of-range input. OnKeyPress filters
 * typed characters by the current culture's sign and decimal-separator characters, and every
 * accepted Value assignment raises ValueChanged.
 */
using System;
using System.Windows;
using System.Windows.Forms;
using System.Globalization;
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;

namespace PELSANIA.RALSAVEL.RD.Controls
{
    /// <summary>
    /// Box to input decimal values.
    /// </summary>
    [System.ComponentModel.Description("Box to input decimal values")]
    [System.ComponentModel.Designer(typeof(DecimalBoxDesigner))]
    [System.Security.Permissions.PermissionSet(System.Security.Permissions.SecurityAction.Demand, Name = "FullTrust")]
    public class DecimalBox : TextBox
    {
        public event EventHandler ValueChanged;

        /// <summary>
        /// Captured once at construction from the current culture; OnKeyPress takes its sign and
        /// decimal-separator characters from here.
        /// </summary>
        private readonly NumberFormatInfo formatInfo = CultureInfo.CurrentCulture.NumberFormat;

        private decimal value;
        /// <summary>
        /// Result of the last text parse; starts true and is read by OnValidating, so a failed
        /// parse blocks validation until a later parse succeeds.
        /// </summary>
        private bool isParsed = true;
        /// <summary>
        /// The limits default to the full decimal range, so until they are set only a failed parse
        /// can cancel validation.
        /// </summary>
        private decimal maximum = decimal.MaxValue;
        private decimal minimum = decimal.MinValue;
        /// <summary>
        /// Standard numeric format used while not editing; SetFormat only accepts strings that
        /// decimal formatting does not reject.
        /// </summary>
        private string format = "N";

        public DecimalBox()
        {
            TextAlign = HorizontalAlignment.Right;
            // IsEditing is still false here, so the initial zero is shown formatted; under en-US
            // with "N" that is 0.00.
            ValueToEditText();
        }

        [Description("Gets or sets value.")]
        [Category("Appearance")]
        [Bindable(true)]
        [DefaultValue(typeof(decimal), "0")]
        [RefreshProperties(RefreshProperties.All)]
        public decimal Value
        {
            // While editing, the getter reads the typed text rather than the stored field.
            get { return GetValue(); }
            set { SetValue(value); }
        }

        [Browsable(false)]
        public bool IsParsed
        {
            get { return isParsed; }
            private set { isParsed = value; }
        }

        [Bindable(false)]
        [Browsable(false)]
        public new string Text
        {
            get { return base.Text; }
            // Assigning Text parses it at once; when parsing succeeds the Value setter rewrites
            // the text in its own rendering, so the assigned string may not stay as given.
            set { base.Text = value; EditTextToValue(); }
        }

        [Description("Gets or sets maximum of value.")]
        [Category("Data")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(typeof(decimal), "79228162514264337593543950335")]
        public decimal Maximum
        {
            get { return this.maximum; }
            // Lowering Maximum below the current value pulls Value down to it; raising it leaves
            // Value as it is.
            set { SetMaximumValue(value); }
        }

        [Description("Gets or sets minimum of value.")]
        [Category("Data")]
        [RefreshProperties(RefreshProperties.All)]
        [DefaultValue(typeof(decimal), "-79228162514264337593543950335")]
        public decimal Minimum
        {
            get { return this.minimum; }
            set { SetMinimumValue(value); }
        }

        [Description("Gets or sets format to display value.")]
        [Category("Appearance")]
        [DefaultValue("N")]
        public string Format
        {
            get { return this.format; }
            set { SetFormat(value); }
        }

        [Description("Gets or sets text horizontal alignment.")]
        [Category("Appearance")]
        [DefaultValue(HorizontalAlignment.Right)]
        public new HorizontalAlignment TextAlign
        {
            get { return base.TextAlign; }
            set { base.TextAlign = value; }
        }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool IsEditing { get; private set; }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new string[] Lines { get => base.Lines; set => base.Lines = new string[0];}

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override bool Multiline { get =>  base.Multiline; set =>  base.Multiline = false; }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public override int MaxLength { get => base.MaxLength; set => base.MaxLength = Int16.MaxValue; }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new char PasswordChar { get => base.PasswordChar; set => base.PasswordChar = ' '; }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new bool UseSystemPasswordChar { get => base.UseSystemPasswordChar; set => base.UseSystemPasswordChar = false; }

        [Browsable(false)]
        [Bindable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public new bool WordWrap { get => base.WordWrap; set => base.WordWrap = false; }

        private void ValueToEditText()
        {
            // Editing text uses plain ToString so no group separators get in the user's way; for
            // example 1234.5 shows as 1234.5 while editing and as 1,234.50 under en-US with "N"
            // otherwise.
            base.Text = this.IsEditing ? this.value.ToString() : this.value.ToString(format);
            // Selecting everything after each rewrite lets the next keystroke replace the whole
            // number.
            SelectAll();
        }

        private void EditTextToValue()
        {
            decimal text;
            // TryParse uses the current culture and leaves the value field untouched on failure;
            // only isParsed records the failure.
            this.isParsed = decimal.TryParse(base.Text, out text);
            if (this.isParsed)
            {
                // Goes through the Value setter, so the text is rewritten and ValueChanged is
                // raised.
                this.Value = text;
            }
        }

        private decimal GetValue()
        {
            if (this.IsEditing)
            {
                decimal value;
                // Text that does not parse, such as a lone minus sign typed so far, reads as zero.
                if (decimal.TryParse(base.Text, out value))
                {
                    return value;
                }
                return decimal.Zero;
            }
            return this.value;
        }

        private void SetValue(decimal value)
        {
            // When ReadOnly is true the assignment is dropped: field, text and event all stay
            // unchanged. No clamping happens here; an out-of-range value is stored and later
            // cancels validation.
            if (!this.ReadOnly)
            {
                this.value = value;
                this.ValueToEditText();
                this.OnValueChanged(new EventArgs());
            }
        }

        private void SetMaximumValue(decimal value)
        {
            this.maximum = value;
            // Compares through the Value getter, so while editing it is the typed text that gets
            // checked.
            if (this.Value > this.maximum)
            {
                this.Value = this.maximum;
            }
        }

        private void SetMinimumValue(decimal value)
        {
            this.minimum = value;
            if (this.Value < this.minimum)
            {
                this.Value = this.minimum;
            }
        }

        private void SetFormat(string value)
        {
            try
            {
                decimal result = 0;
                // try to set the format, this must be good
                result.ToString(value);
                this.format = value;
                // While editing the text is unformatted, so a new format first shows after
                // OnLeave.
                if (!this.IsEditing)
                {
                    this.ValueToEditText();
                }
            }
            catch (FormatException)
            {
                // Intentional, the format is not valid just
                // ignore it.
            }
        }

        public new void Clear()
        {
            base.Clear();
            // Goes through the Value setter, which rewrites the text as a formatted zero; on a
            // read-only box the setter does nothing, leaving the text empty and the stored value
            // unchanged.
            this.Value = decimal.Zero;
        }

        private static void OnValuePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Noop
        }

        private void OnValuePropertyChanged(decimal oldValue, decimal newValue)
        {
            // Noop
        }

        protected override void OnEnter(EventArgs e)
        {
            // IsEditing must be true before the rewrite so the text comes out unformatted; if
            // anything throws, the flag is reset so the box does not stay in edit rendering.
            this.IsEditing = true;
            try
            {
                this.ValueToEditText();
                base.OnEnter(e);
            }
            catch (Exception)
            {
                this.IsEditing = false;
                throw;
            }
        }

        protected override void OnLeave(EventArgs e)
        {
            // Parsing runs while IsEditing is still true; the flag is then cleared and the text
            // re-rendered through Format. If the text fails to parse, the previous value is shown
            // formatted and IsParsed stays false, so the Validating step that follows Leave
            // cancels.
            base.OnLeave(e);
            this.EditTextToValue();
            this.IsEditing = false;
            this.ValueToEditText();
        }

        /// <summary>
        /// Handles before text input check.
        /// </summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // ignore control characters
            if (char.IsControl(e.KeyChar) || char.IsDigit(e.KeyChar))
            {
                return;
            }

            // x is only ok for hex!
            bool hex = this.format.IndexOf("x", StringComparison.InvariantCultureIgnoreCase) != -1;
            // With an x in the format, letters a to f in either case are accepted, and sign and
            // separator keys are all refused.
            if (hex)
            {
                if ((e.KeyChar >= 'a' && e.KeyChar <= 'f') || (e.KeyChar >= 'A' && e.KeyChar <= 'F'))
                {
                    return;
                }
            }

            if (!hex)
            {
                // The text that would remain once the typed key replaces the selection, with
                // trailing whitespace trimmed.
                string str = this.Text.Remove(this.SelectionStart, this.SelectionLength).TrimEnd();

                char ch = this.formatInfo.PositiveSign[0];
                int num = str.IndexOf(ch);
                // A sign is accepted only as the first character, meaning nothing else remains
                // outside the selection, and only when the range allows that sign; for example
                // with all of "12" selected, '-' is accepted if Minimum is below zero and refused
                // if Minimum is 0.
                if (e.KeyChar == ch && num == -1 && str.Length == 0 && this.Maximum > decimal.Zero)
                {
                    return;
                }

                ch = this.formatInfo.NegativeSign[0];
                num = str.IndexOf(ch);
                if (e.KeyChar == ch && num == -1 && str.Length == 0 && this.Minimum < decimal.Zero)
                {
                    return;
                }

                ch = this.formatInfo.NumberDecimalSeparator[0];
                num = str.IndexOf(ch);
                // Accepted once: with "1.5" and nothing selected, typing '.' under a culture that
                // uses '.' finds it already present and is refused.
                if (e.KeyChar == ch && num == -1)
                {
                    return;
                }
            }
            // Any other character is swallowed and never reaches the text.
            e.Handled = true;
        }

        protected override void OnValidating(System.ComponentModel.CancelEventArgs e)
        {
            base.OnValidating(e);
            // Ored into Cancel so a cancel set by base handlers is kept; the range check uses the
            // stored field, not the typed text.
            e.Cancel |= !this.isParsed || this.value < this.Minimum || this.value > this.Maximum;
        }

        protected virtual void OnValueChanged(EventArgs e)
        {
            // Raised on every accepted assignment, even when the number is unchanged.
            if (ValueChanged != null)
            {
                ValueChanged(this, new EventArgs());
            }
        }
    }
}
