/*
 * A small modal prompt that asks for one line of input. The static helpers build the form, fill in
 * the caption, label, mode and starting value, and show it modally. They return null when it is
 * cancelled; otherwise they return the text or the parsed number. Save checks the text against
 * Mode and closes with OK only if it passes. Otherwise it warns and puts focus back in the text
 * box. DecipherNumberRange parses the range syntax used by NumberRange mode and is also public.
 */
namespace ZenleVo {
  using System;
  using System.Windows.Forms;
  using System.Text.RegularExpressions;

  public class frmQuickText : Form {
    public enum eQuickTextMode {
      Text,
      Integer,
      Double,
      NumberRange,
      Currency
    }
    private eQuickTextMode mode;

    public eQuickTextMode Mode {
      get { return mode; }
      set { mode = value; }
    }

    private bool allowEmptyString;

    public bool AllowEmptyString {
      get { return allowEmptyString; }
      set { allowEmptyString = value; }
    }

    private static ImageList imgList;

    public static ImageList ImgList {
      get { return imgList; }
      set { imgList = value; }
    }

    public frmQuickText() {
      InitializeComponent();
    }

    private void btnSave_Click(object sender, EventArgs e) {
      string t = txtText.Text;
      string err = null;
      switch ( mode ) {
        case eQuickTextMode.Text:
          // Empty text passes only when AllowEmptyString is set; the static helpers never set it,
          // so their Text prompts reject an empty entry.
          if ( t.Length == 0 && !allowEmptyString ) err = "Please enter a value.";
          break;
        case eQuickTextMode.Integer:
          // TryParse uses the current culture, the same as the Parse calls in the Execute helpers,
          // so text that passes here also parses there.
          if ( !Int32.TryParse(t, out _) ) err = "Please enter a whole number.";
          break;
        case eQuickTextMode.Double:
          if ( !Double.TryParse(t, out _) ) err = "Please enter a number.";
          break;
        case eQuickTextMode.Currency:
          if ( !Decimal.TryParse(t, out _) ) err = "Please enter an amount.";
          break;
        case eQuickTextMode.NumberRange:
          // Only the operation is checked here; the parsed numbers are discarded.
          DecipherNumberRange(t, out eOperation op, out _, out _);
          if ( op == eOperation.Invalid ) err = "Please enter a number or a range such as 5, >5, <=5 or 2-10.";
          break;
      }
      if ( err == null ) {
        // Setting DialogResult closes the modal form. Save has no DialogResult of its own, so
        // invalid input keeps the dialog open.
        DialogResult = DialogResult.OK;
      } else {
        MessageBox.Show(this, err, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        txtText.Focus();
      }
    }

    public static string Execute(string Text, string Caption) {
      return Execute(Text, Caption, "");
    }

    public static string Execute(string Text, string Caption, string Value) {
      return Prompt(Text, Caption, Value, eQuickTextMode.Text, false);
    }

    public static string ExecutePassword(string Text, string Caption) {
      return ExecutePassword(Text, Caption, "");
    }

    public static string ExecutePassword(string Text, string Caption, string Value) {
      return Prompt(Text, Caption, Value, eQuickTextMode.Text, true);
    }

    public static string ExecuteNumberRange(string Caption, string Value) {
      return Prompt("Number or range (5, >5, <=5, 2-10):", Caption, Value, eQuickTextMode.NumberRange, false);
    }

    private static string Prompt(string Label, string Caption, string Value, eQuickTextMode Mode, bool Password) {
      using ( var form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = Mode;
        form.txtText.UseSystemPasswordChar = Password;
        form.txtText.Text = Value;
        // Cancel, Escape and closing from the title bar all return Cancel, which gives null; any
        // other result returns the raw text.
        return form.ShowDialog() == DialogResult.Cancel ? null : form.txtText.Text;
      }
    }

    public enum eOperation {
      Invalid,
      Equals,
      GreaterThan,
      GreaterThanOrEqualTo,
      LessThan,
      LessThanOrEqualTo,
      Between
    }

    public static void DecipherNumberRange(string Text, out eOperation Operation, out int Num1, out int Num2) {
      Operation = eOperation.Invalid;

      // All spaces are removed first, so "> 5" and "2 - 10" parse like ">5" and "2-10".
      Text = Text.Replace(" ", "");

      Match match;

      // A plain integer with an optional minus and no leading zeros: "-7" and "0" match, "05" and
      // "+5" do not.
      if ( (match = Regex.Match(Text, @"^-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.Equals;
        Num1 = Int32.Parse(match.Value);
        Num2 = -1;
        return;
      } else if ( (match = Regex.Match(Text, @"^>-?(0|[1-9]\d*)$")).Success ) {
        // ">=5" cannot match the ">" pattern because '=' is not a digit, so the order of these
        // branches does not change the result.
        Operation = eOperation.GreaterThan;
        // Substring(1) drops the one-character operator; the ">=" and "<=" branches drop two.
        Num1 = Int32.Parse(match.Value.Substring(1));
        Num2 = -1;
        return;
      } else if ( (match = Regex.Match(Text, @"^<-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.LessThan;
        Num1 = Int32.Parse(match.Value.Substring(1));
        Num2 = -1;
        return;
      } else if ( (match = Regex.Match(Text, @"^>=-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.GreaterThanOrEqualTo;
        Num1 = Int32.Parse(match.Value.Substring(2));
        Num2 = -1;
        return;
      } else if ( (match = Regex.Match(Text, @"^<=-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.LessThanOrEqualTo;
        Num1 = Int32.Parse(match.Value.Substring(2));
        Num2 = -1;
        return;
      } else if ( (match = Regex.Match(Text, @"^-?(0|[1-9]\d*)-(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.Between;
        // For "-3-10", group 2 is "10", so the substring is the first 5-2-1 = 2 characters, "-3":
        // Num1 = -3 and Num2 = 10. Only the first bound may be negative, and the bounds are not
        // put in order.
        Int32.TryParse(match.Value.Substring(0, match.Value.Length - match.Groups[2].Length - 1), out Num1);
        Int32.TryParse(match.Groups[2].Value, out Num2);
        return;
      } else {
        // Invalid input sets both numbers to -1; single-value operations also report Num2 as -1.
        Num1 = Num2 = -1;
        return;
      }
    }

    public static Int32? ExecuteNumber(string Caption, string Label, string Value = "") {
      using ( var form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = eQuickTextMode.Integer;
        form.txtText.Text = Value;
        if ( form.ShowDialog() == DialogResult.Cancel ) {
          return null;
        } else {
          // The parse succeeds because OK is returned only after the Integer check in
          // btnSave_Click has passed on the same text.
          return Int32.Parse(form.txtText.Text);
        }
      }
    }

    public static Double? ExecuteDouble(string Caption, string Label, string Value = "") {
      using ( frmQuickText form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = eQuickTextMode.Double;
        form.txtText.Text = Value;
        if ( form.ShowDialog() == DialogResult.Cancel ) {
          return null;
        } else {
          // Double mode was validated with TryParse before OK was set.
          return Double.Parse(form.txtText.Text);
        }
      }
    }

    public static Decimal? ExecuteCurrency(string Caption, string Label, string Value = "") {
      using ( frmQuickText form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = eQuickTextMode.Currency;
        form.txtText.Text = Value;
        if ( form.ShowDialog() == DialogResult.Cancel ) {
          return null;
        } else {
          // Currency mode was validated with Decimal.TryParse before OK was set.
          return Decimal.Parse(form.txtText.Text);
        }
      }
    }

    protected override void Dispose(bool disposing) {
      if ( disposing && components != null ) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// btnCancel carries DialogResult.Cancel and closes without any check, while btnSave, also the
    /// Enter key target, closes only through the validation in btnSave_Click.
    /// </summary>
    private void InitializeComponent() {
      components = new System.ComponentModel.Container();
      lblDisplay = new Label { Location = new System.Drawing.Point(12, 9), Size = new System.Drawing.Size(296, 20) };
      txtText = new TextBox { Location = new System.Drawing.Point(12, 32), Size = new System.Drawing.Size(296, 20) };
      btnSave = new Button { Text = "&Save", Location = new System.Drawing.Point(152, 64), Size = new System.Drawing.Size(75, 23) };
      btnCancel = new Button { Text = "&Cancel", Location = new System.Drawing.Point(233, 64), Size = new System.Drawing.Size(75, 23), DialogResult = DialogResult.Cancel };
      btnSave.Click += btnSave_Click;
      ClientSize = new System.Drawing.Size(320, 99);
      Controls.AddRange(new Control[] { lblDisplay, txtText, btnSave, btnCancel });
      AcceptButton = btnSave;
      CancelButton = btnCancel;
      FormBorderStyle = FormBorderStyle.FixedDialog;
      MaximizeBox = MinimizeBox = ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
    }

    private System.ComponentModel.IContainer components;
    private Label lblDisplay;
    private Button btnCancel;
    private Button btnSave;
    private TextBox txtText;
  }
}
