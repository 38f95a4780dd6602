namespace ZenleVo {
  using System;
  using System.Windows.Forms;
  using System.Runtime.CompilerServices;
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
      get { return default(eQuickTextMode); }
      set { }
    }

    private bool allowEmptyString;

    public bool AllowEmptyString {
      get { return true; }
      set { }
    }

    private static ImageList imgList;

    public static ImageList ImgList {
      get { return null; }
      set { }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public frmQuickText() {
      InitializeComponent();
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void btnSave_Click(object sender, EventArgs e) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static string Execute(string Text, string Caption) {
      return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static string Execute(string Text, string Caption, string Value) {
      return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static string ExecutePassword(string Text, string Caption) {
      return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static string ExecutePassword(string Text, string Caption, string Value) {
      return null;
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static string ExecuteNumberRange(string Caption, string Value) {
      return null;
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

    /// <summary>
    /// Parses a range filter such as "5", "&gt;5", "&lt;=-3" or "2-10"; spaces are stripped first,
    /// so "&gt; = 5" reads as "&gt;=5". Unmatched text yields Invalid with both numbers at -1.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static void DecipherNumberRange(string Text, out eOperation Operation, out int Num1, out int Num2) {
      Operation = eOperation.Invalid;

      Text = Text.Replace(" ", "");

      Match picker;

      // Patterns are anchored and reject leading zeros, so "007" and "5a" fall through to Invalid;
      // a value past Int32 range still matches here and makes Int32.Parse throw.
      if ( (picker = Regex.Match(Text, @"^-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.Equals;
        Num1 = Int32.Parse(picker.Value);
        Num2 = -1;
        return;
      } else if ( (picker = Regex.Match(Text, @"^>-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.GreaterThan;
        Num1 = Int32.Parse(picker.Value.Substring(1));
        Num2 = -1;
        return;
      } else if ( (picker = Regex.Match(Text, @"^<-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.LessThan;
        Num1 = Int32.Parse(picker.Value.Substring(1));
        Num2 = -1;
        return;
      } else if ( (picker = Regex.Match(Text, @"^>=-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.GreaterThanOrEqualTo;
        Num1 = Int32.Parse(picker.Value.Substring(2));
        Num2 = -1;
        return;
      } else if ( (picker = Regex.Match(Text, @"^<=-?(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.LessThanOrEqualTo;
        Num1 = Int32.Parse(picker.Value.Substring(2));
        Num2 = -1;
        return;
      } else if ( (picker = Regex.Match(Text, @"^-?(0|[1-9]\d*)-(0|[1-9]\d*)$")).Success ) {
        Operation = eOperation.Between;
        // First bound is the text before the last "-" separator: for "-3-10", Groups[2] is "10"
        // (length 2), so Substring(0, 5 - 2 - 1) is "-3". TryParse leaves 0 on overflow instead of
        // throwing.
        Int32.TryParse(picker.Value.Substring(0, picker.Value.Length - picker.Groups[2].Length - 1), out Num1);
        Int32.TryParse(picker.Groups[2].Value, out Num2);
        return;
      } else {
        // Single-number results also set Num2 to -1, so -1 in Num2 means "no second bound" only
        // when Operation is not Between.
        Num1 = Num2 = -1;
        return;
      }
    }

    /// <summary>
    /// Returns null on Cancel; any other result parses the box text with Int32.Parse, which throws
    /// if the text is empty or not an integer.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static Int32? ExecuteNumber(string Caption, string Label, string Value = "") {
      using ( var form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = frmQuickText.eQuickTextMode.Integer;
        form.txtText.Text = Value;
        if ( form.ShowDialog() == DialogResult.Cancel ) {
          return null;
        } else {
          return Int32.Parse(form.txtText.Text);
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static Double? ExecuteDouble(string Caption, string Label, string Value = "") {
      using ( frmQuickText form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = eQuickTextMode.Double;
        form.txtText.Text = Value;
        if ( form.ShowDialog() == DialogResult.Cancel ) {
          return null;
        } else {
          // Double.Parse uses the current culture, so the decimal separator follows the user's
          // locale.
          return Double.Parse(form.txtText.Text);
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public static Decimal? ExecuteCurrency(string Caption, string Label, string Value = "") {
      using ( frmQuickText form = new frmQuickText() ) {
        form.Text = Caption;
        form.lblDisplay.Text = Label;
        form.Mode = eQuickTextMode.Currency;
        form.txtText.Text = Value;
        if ( form.ShowDialog() == DialogResult.Cancel ) {
          return null;
        } else {
          // Decimal.Parse with default styles accepts no currency symbol, so the box text has to
          // be a plain number.
          decimal d = Decimal.Parse(form.txtText.Text);
          return d;
        }
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent() {
    }

    private System.ComponentModel.IContainer components;
    private Label lblDisplay;
    private Button btnCancel;
    private Button btnSave;
    private TextBox txtText;
  }
}
