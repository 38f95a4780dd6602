/*
 * A Control that paints a bitmap itself instead of using the stock picture box. It keeps two
 * private copies of the assigned image, one as given and one turned to grayscale, and paints the
 * one that matches Enabled. Setting Image converts the value to a Bitmap, rebuilds both copies
 * through ProcessBitmap, resizes the control in AutoSize mode and repaints. OnPaint chooses the
 * target rectangle from SizeMode. A tooltip is created on the first hover that has ToolTip text
 * set.
 */
namespace ZenleVo {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;

  /// <summary>
  /// A different implementation of picture box that does not inherit from panel.
  /// 
  /// This class utilizes double buffering.
  /// </summary>
  public class MyPictureBox : Control, ISupportInitialize {
    private string toolTipText;
    private System.Windows.Forms.ToolTip tip;

    [Browsable(true)]
    public string ToolTip {
      get { return toolTipText; }
      set { toolTipText = value; }
    }

    private PictureBoxSizeMode sizeMode;

    public PictureBoxSizeMode SizeMode {
      get { return sizeMode; }
      set {
        sizeMode = value;
        // AutoSize only resizes when an image is present; clearing the image leaves the current
        // size.
        if ( sizeMode == PictureBoxSizeMode.AutoSize && image != null ) Size = image.Size;
        Invalidate();
      }
    }

    /// <summary>
    /// Empty ISupportInitialize members: property changes during designer initialization apply
    /// immediately, nothing is deferred.
    /// </summary>
    public void BeginInit() {
    }

    public void EndInit() {
    }

    public MyPictureBox() {
      // Double buffering plus AllPaintingInWmPaint and UserPaint make all drawing go through
      // OnPaint into one off-screen buffer, which avoids flicker.
      this.DoubleBuffered = true;
      this.SetStyle(ControlStyles.UserPaint, true);
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
    }

    protected override void Dispose(bool disposing) {
      if ( disposing ) {
        // Only the copies built by ProcessBitmap are disposed; the image field may be the caller's
        // own bitmap and is left alone.
        enabledBitmap?.Dispose();
        disabledBitmap?.Dispose();
        tip?.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      tip = new System.Windows.Forms.ToolTip();
    }

    protected override void OnMouseHover(EventArgs e) {
      if ( !string.IsNullOrEmpty(toolTipText) ) {
        // The ToolTip is created only on first hover with text set, so controls without a tooltip
        // never allocate one.
        if ( tip == null ) InitializeComponent();
        Point p = PointToClient(MousePosition);
        // The tip is placed 20 pixels below the cursor and stays up for the ToolTip's
        // AutoPopDelay.
        tip.Show(toolTipText, this, p.X, p.Y + 20, tip.AutoPopDelay);
      }
      base.OnMouseHover(e);
    }

    protected override CreateParams CreateParams {
      get {
        CreateParams cp = base.CreateParams;
        cp.ExStyle |= 0x20; // WS_EX_TRANSPARENT
        return cp;
      }
    }

    protected override void OnPaint(PaintEventArgs e) {
      base.OnPaint(e);
      // Disabled controls draw the grayscale copy; with no image both copies are null and nothing
      // is drawn.
      Bitmap b = Enabled ? enabledBitmap : disabledBitmap;
      if ( b == null ) return;
      Rectangle r = ClientRectangle;
      switch ( sizeMode ) {
        case PictureBoxSizeMode.StretchImage:
          // Stretch keeps the whole client rectangle, so the bitmap is scaled to fill it without
          // keeping its aspect ratio.
          break;
        case PictureBoxSizeMode.CenterImage:
          // Client 100x80 with a 40x20 bitmap gives (30,30,40,20); a bitmap larger than the client
          // gets negative offsets and is cropped evenly on both sides.
          r = new Rectangle((r.Width - b.Width) / 2, (r.Height - b.Height) / 2, b.Width, b.Height);
          break;
        case PictureBoxSizeMode.Zoom:
          // Client 200x100 with a 50x50 bitmap: z = min(4, 2) = 2, so w = h = 100, placed at
          // (50,0).
          float z = Math.Min((float)r.Width / b.Width, (float)r.Height / b.Height);
          int w = (int)(b.Width * z), h = (int)(b.Height * z);
          r = new Rectangle((r.Width - w) / 2, (r.Height - h) / 2, w, h);
          break;
        default: // Normal and AutoSize
          // Normal and AutoSize draw at natural size from the top-left corner; in AutoSize the
          // control was already resized to fit.
          r = new Rectangle(0, 0, b.Width, b.Height);
          break;
      }
      e.Graphics.DrawImage(b, r);
    }

    protected override void OnPaintBackground(PaintEventArgs e) {
      base.OnPaintBackground(e);
    }

    protected override void OnEnabledChanged(EventArgs e) {
      // Invalidate so the next paint switches between the normal and grayscale copies.
      Invalidate();
      base.OnEnabledChanged(e);
    }

    private void ProcessBitmap(Bitmap bitmap) {
      // Old copies are disposed before being replaced, so each image change frees the previous
      // pair.
      enabledBitmap?.Dispose();
      disabledBitmap?.Dispose();
      // Both are new copies, so the grayscale pass never touches the caller's bitmap or the
      // enabled copy.
      enabledBitmap = bitmap == null ? null : new Bitmap(bitmap);
      disabledBitmap = bitmap == null ? null : new Bitmap(bitmap);
      if ( disabledBitmap != null ) EnumerateBitmap(disabledBitmap, 0);
    }

    private bool EnumerateBitmap(Bitmap bmp, int mode) {
      // Only mode 0 is handled; any other mode returns false and leaves the bitmap unchanged.
      if ( mode != 0 ) return false;
      for ( int y = 0; y < bmp.Height; y++ ) {
        for ( int x = 0; x < bmp.Width; x++ ) {
          Color c = bmp.GetPixel(x, y);
          // Standard luma weights; pure red (255,0,0) gives 0.299*255 = 76.2, so the pixel becomes
          // (76,76,76), and its alpha is kept.
          int l = (int)(0.299 * c.R + 0.587 * c.G + 0.114 * c.B);
          bmp.SetPixel(x, y, Color.FromArgb(c.A, l, l, l));
        }
      }
      return true;
    }

    private Bitmap image;

    public Image Image {
      get { return image; }
      set {
        // Non-Bitmap images, such as metafiles, are rasterised into a new Bitmap so that the
        // pixel-level grayscale pass can run.
        image = value == null ? null : value as Bitmap ?? new Bitmap(value);
        ProcessBitmap(image);
        if ( sizeMode == PictureBoxSizeMode.AutoSize && image != null ) Size = image.Size;
        Invalidate();
      }
    }

    private Bitmap disabledBitmap;
    private Bitmap enabledBitmap;
  }
}
