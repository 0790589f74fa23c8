/*
 * Filters keystrokes by InputType: OnKeyPress asks ValidateChar, whose Protect methods return true
 * to reject a character, and a rejected key is marked handled so the box does not insert it.
 * Integer allows digits, Decimal also allows a single '.', and Character allows anything. All
 * three stop new input once HasLengthLimitation is on and Text reaches MaxLength, while backspace
 * always passes. CheckValidEmpty, GetInteger and GetDecimalr check the finished text afterwards.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Net.UI.Text
{
    [ToolboxBitmap("Net.UI.Text.RuleTextBox.bmp")]
    public class RuleTextBox : TextBox
    {
        private System.ComponentModel.IContainer components = null;

        public RuleTextBox()
        {
            this.InitializeComponent();
        }

        [Description("決定是否能空白。"), Category(".Net UI")]
        public Boolean CanEmpty { get; set; }

        [Description("決定是否有長度限制。"), Category(".Net UI")]
        public Boolean HasLengthLimitation { get; set; }

        /// <summary>
        /// Read only by the key checks here; this auto-property does not call the base TextBox
        /// MaxLength.
        /// </summary>
        [Description("字串的最大長度限制。"), Category(".Net UI")]
        public override int MaxLength { get; set; }

        [Description("輸入屬性。"), Category(".Net UI")]
        public TextInputType InputType { get; set; }

        [Description("焦點進入清除內容致能。"), Category(".Net UI")]
        public Boolean FocusClearEnable { get; set; }

        public Boolean CheckValidEmpty()
        {
            // True when empty text is allowed or the box holds any text; whitespace counts as
            // text.
            return (this.CanEmpty || !String.IsNullOrEmpty(this.Text));
        }


        public Boolean GetInteger(out int val)
        {
            return Int32.TryParse(this.Text, out val);
        }

        /// <summary>
        /// Uses Double.TryParse's defaults, so the result follows the current culture's number
        /// format.
        /// </summary>
        public Boolean GetDecimalr(out double val)
        {
            return Double.TryParse(this.Text, out val);
        }

 
        /// <summary>
        /// Returning true means reject; any InputType other than these three accepts every key.
        /// </summary>
        private Boolean ValidateChar(char inputChar)
        {
            switch (InputType)
            {
                case TextInputType.Integer:
                    return this.ProtectInteger(inputChar);
                case TextInputType.Decimal:
                    return this.ProtectDecimal(inputChar);
                case TextInputType.Character:
                    return this.ProtectCharacter(inputChar);
                default:
                    return false;
            }
        }

        private Boolean ProtectInteger(int value)
        {
            // 48 to 57 are the codes of '0' to '9' and 8 is backspace; e.g. with MaxLength 3 and
            // Text "123", '4' is rejected but backspace passes.
            if ((value < 48 || value > 57) || (this.HasLengthLimitation && (this.Text.Length >= MaxLength)))
            {
                if (value != 8) { return true; }
            }
            return false;
        }

        private Boolean ProtectDecimal(int value)
        {
            if (this.ProtectInteger(value))
            {
                // Any non-digit other than '.' is rejected, and so is a '.' at the length limit.
                if (value != 46 || (this.HasLengthLimitation && (this.Text.Length >= MaxLength)))
                {
                    return true;
                }

                // Splitting on '.' gives two or more parts once the text holds a '.': "1.5" gives
                // ["1","5"], so a second '.' is rejected, while "15" gives one part and accepts
                // it.
                string[] parts = Text.Split('.');
                if (parts.Length >= 2)
                {
                    return true;
                }
            }
            return false;
        }

        private Boolean ProtectCharacter(int value)
        {
            // Any character passes until the limit is reached.
            if (this.HasLengthLimitation && (this.Text.Length >= MaxLength))
            {
                if (value != 8) { return true; }
            }
            return false;
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (ValidateChar(e.KeyChar))
            {
                e.Handled = true;
            }
            base.OnKeyPress(e);
        }

        protected override void OnEnter(EventArgs e)
        {
            // Clearing happens on every focus entry, before base.OnEnter raises Enter.
            if (this.FocusClearEnable) { this.Text = string.Empty; }
            base.OnEnter(e);
        }


        protected override void OnPaint(PaintEventArgs pe)
        {
            base.OnPaint(pe);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }
    }
}
