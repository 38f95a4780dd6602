/*
 * Tests frmQuickText's DecipherNumberRange parser, Execute as a modal prompt, and the save
 * button's check of text against the mode. Timer ticks run inside modal loops to drive the
 * dialogs, and private controls and handlers are reached by reflection.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;
using ZenleVo;
using Mode = ZenleVo.frmQuickText.eQuickTextMode;
using Op = ZenleVo.frmQuickText.eOperation;

[Collection("WinForms")]
public class QuickTextTests {
  [Theory]
  [InlineData("5", Op.Equals, 5, -1)]
  [InlineData("> 5", Op.GreaterThan, 5, -1)]
  [InlineData(">=-3", Op.GreaterThanOrEqualTo, -3, -1)]
  [InlineData("<2", Op.LessThan, 2, -1)]
  [InlineData("<=0", Op.LessThanOrEqualTo, 0, -1)]
  [InlineData("-3-10", Op.Between, -3, 10)]
  [InlineData("2 - 10", Op.Between, 2, 10)]
  [InlineData("007", Op.Invalid, -1, -1)]
  [InlineData("5a", Op.Invalid, -1, -1)]
  public void DecipherNumberRange_ReadsEachOperation(string text, Op op, int num1, int num2) {
    frmQuickText.DecipherNumberRange(text, out Op got, out int n1, out int n2);
    Assert.Equal((op, num1, num2), (got, n1, n2));
  }

  static T Get<T>(Form f, string name) =>
    (T)typeof(frmQuickText).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f);

  // Runs `act` on the first open form that `pick` chooses, from a timer tick inside the modal loop.
  static R WithTimer<R>(Func<Form, bool> pick, Action<Form> act, Func<R> run) {
    using ( var t = new Timer { Interval = 30 } ) {
      t.Tick += (s, e) => {
        var f = Application.OpenForms.Cast<Form>().FirstOrDefault(pick);
        // The timer stops before act runs, so act runs at most once.
        if ( f != null ) { t.Stop(); act(f); }
      };
      t.Start();
      return run();
    }
  }

  [Fact]
  public void Execute_ReturnsTypedText_NullOnCancel() {
    string seen = null;
    string got = WithTimer(f => f is frmQuickText, f => {
      seen = f.Text + "|" + Get<Label>(f, "lblDisplay").Text + "|" + Get<TextBox>(f, "txtText").Text;
      Get<TextBox>(f, "txtText").Text = "typed";
      Get<Button>(f, "btnSave").PerformClick();
    }, () => frmQuickText.Execute("Name:", "Title", "preset"));
    // Caption, label and box come from the title, prompt and preset; Save returns the typed text.
    Assert.Equal(("Title|Name:|preset", "typed"), (seen, got));
    Assert.Null(WithTimer(f => f is frmQuickText, f => Get<Button>(f, "btnCancel").PerformClick(),
      () => frmQuickText.Execute("Name:", "Title")));
  }

  [Theory]
  [InlineData(Mode.Text, false, "", false)]
  [InlineData(Mode.Text, true, "", true)]
  [InlineData(Mode.Integer, false, "12", true)]
  [InlineData(Mode.Integer, false, "1.5", false)]
  [InlineData(Mode.Double, false, "-3", true)]
  [InlineData(Mode.Double, false, "abc", false)]
  [InlineData(Mode.Currency, false, "10", true)]
  [InlineData(Mode.Currency, false, "$10", false)]
  [InlineData(Mode.NumberRange, false, "2-10", true)]
  [InlineData(Mode.NumberRange, false, "007", false)]
  public void Save_AcceptsOnlyTextThatFitsMode(Mode mode, bool allowEmpty, string text, bool accepted) {
    using ( var f = new frmQuickText { Mode = mode, AllowEmptyString = allowEmpty } ) {
      Get<TextBox>(f, "txtText").Text = text;
      bool told = false; // a refused text shows a message box owned by the form; the timer closes it
      WithTimer(m => m.Owner == f, m => { told = true; m.Close(); }, () => {
        // btnSave_Click is invoked directly on a form never shown; only its DialogResult and any
        // message box matter.
        typeof(frmQuickText).GetMethod("btnSave_Click", BindingFlags.NonPublic | BindingFlags.Instance)
          .Invoke(f, new object[] { null, EventArgs.Empty });
        return 0;
      });
      // Accepted text sets OK with no message; refused text leaves None and raises a box the form
      // owns.
      Assert.Equal((accepted ? DialogResult.OK : DialogResult.None, !accepted), (f.DialogResult, told));
    }
  }
}
