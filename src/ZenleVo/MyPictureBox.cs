namespace ZenleVo {
  using System;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Runtime.CompilerServices;

  /// <summary>
  /// A different implementation of picture box that does not inherit from panel.
  /// 
  /// This class utilizes double buffering.
  /// </summary>
  public class MyPictureBox : Control, ISupportInitialize {
    private string toolTipText;

    [Browsable(true)]
    public string ToolTip {
      get { return null; }
      set { }
    }

    private PictureBoxSizeMode sizeMode;

    public PictureBoxSizeMode SizeMode {
      get { return default(PictureBoxSizeMode); }
      set { }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public void BeginInit() {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public void EndInit() {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public MyPictureBox() {
      // Paints to an off-screen buffer first to avoid flicker on redraw.
      this.DoubleBuffered = true;
      // UserPaint with AllPaintingInWmPaint routes background and foreground drawing through the
      // paint message only, which double buffering needs.
      this.SetStyle(ControlStyles.UserPaint, true);
      // Lets BackColor be transparent, so the parent shows through.
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void Dispose(bool disposing) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void InitializeComponent() {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnMouseHover(EventArgs e) {
    }

    protected override CreateParams CreateParams {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return null;
      }
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPaint(PaintEventArgs e) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnPaintBackground(PaintEventArgs e) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    protected override void OnEnabledChanged(EventArgs e) {
    }

    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private void ProcessBitmap(Bitmap bitmap) {
    }

    /// <summary>
    /// mode selects the per-pixel pass; the result reports whether enumeration finished.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    private bool EnumerateBitmap(Bitmap bmp, int mode) {
      return true;
    }

    private Bitmap image;

    public Image Image {
      get { return null; }
      set { }
    }

    /// <summary>
    /// Separate copies for each Enabled state, so switching Enabled can swap images without
    /// redrawing the source.
    /// </summary>
    private Bitmap disabledBitmap;
    private Bitmap enabledBitmap;
  }
}
