using Xunit;
using ZenleVo;
using Op = ZenleVo.frmQuickText.eOperation;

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
}
