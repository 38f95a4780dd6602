/*
 * Renders MyPictureBox with DrawToBitmap and reads pixels to check the grey drawing of a disabled
 * box and where each size mode puts a 10x10 image in a 40x20 box.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Xunit;
using ZenleVo;

[Collection("WinForms")]
public class PictureBoxTests {
  static Bitmap Solid(int w, int h, Color c) {
    var b = new Bitmap(w, h);
    using ( var g = Graphics.FromImage(b) ) g.Clear(c);
    return b;
  }

  static Bitmap Draw(MyPictureBox pb) {
    var b = new Bitmap(pb.Width, pb.Height);
    pb.DrawToBitmap(b, new Rectangle(Point.Empty, pb.Size));
    return b;
  }

  [Fact]
  public void Paint_DrawsImageEnabled_AndGreyWhenDisabled() {
    using ( var pb = new MyPictureBox { Size = new Size(20, 20), Image = Solid(8, 8, Color.Red) } ) {
      Assert.Equal(Color.Red.ToArgb(), Draw(pb).GetPixel(4, 4).ToArgb());
      pb.Enabled = false;
      // The disabled drawing is expected as an even grey, 76 in each channel, at the same pixel.
      Assert.Equal(Color.FromArgb(76, 76, 76).ToArgb(), Draw(pb).GetPixel(4, 4).ToArgb());
    }
  }

  [Theory]
  [InlineData(PictureBoxSizeMode.Normal, 0, 0, 10, 10)]
  [InlineData(PictureBoxSizeMode.AutoSize, 0, 0, 10, 10)]
  [InlineData(PictureBoxSizeMode.StretchImage, 0, 0, 40, 20)]
  [InlineData(PictureBoxSizeMode.CenterImage, 15, 5, 10, 10)]
  [InlineData(PictureBoxSizeMode.Zoom, 10, 0, 20, 20)]
  public void SizeMode_PlacesImage(PictureBoxSizeMode mode, int x, int y, int w, int h) {
    using ( var pb = new MyPictureBox { Size = new Size(40, 20), BackColor = Color.White, Image = Solid(10, 10, Color.Blue), SizeMode = mode } ) {
      Bitmap b = Draw(pb);
      // The B > 200 and R < 100 test rejects the white background and any grey.
      var blue = (from px in Enumerable.Range(0, b.Width) from py in Enumerable.Range(0, b.Height)
                  where b.GetPixel(px, py).B > 200 && b.GetPixel(px, py).R < 100 select new Point(px, py)).ToList();
      // The +1 makes right and bottom exclusive, so the bounding box equals the drawn image
      // rectangle.
      var got = Rectangle.FromLTRB(blue.Min(p => p.X), blue.Min(p => p.Y), blue.Max(p => p.X) + 1, blue.Max(p => p.Y) + 1);
      Assert.Equal(new Rectangle(x, y, w, h), got);
    }
  }
}
