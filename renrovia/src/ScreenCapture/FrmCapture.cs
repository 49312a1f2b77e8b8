/*
 * Lets the user cut a rectangle out of a still image of the whole desktop. The constructor
 * captures every screen into a bitmap and sizes a borderless topmost form to cover it. Mouse down,
 * move and up track the drag and repaint the selection. Releasing the button writes the cropped
 * area to a PNG file and raises its path through onSendImg. A right click, Esc or a failed save
 * closes the form without a picture.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using renrovia;

namespace ScreenCapture
{
    /// <summary>
    /// Screen capture: a borderless form over a still shot of all screens. Dragging with the left
    /// button marks a rectangle; releasing saves it as a PNG under ResourceDir\ImageCach and hands
    /// the file to onSendImg. The right button or Esc closes without a picture.
    /// </summary>
    public class FrmCapture : Form
    {
        public event OnSendScreenImg onSendImg;

        private readonly Bitmap screen;
        private Point start;
        private Rectangle selection;
        private bool dragging;

        public FrmCapture()
        {
            Rectangle bounds = SystemInformation.VirtualScreen;
            screen = new Bitmap(bounds.Width, bounds.Height);
            using (Graphics g = Graphics.FromImage(screen))
            {
                // The form's Bounds equal the virtual screen, so client coordinates match bitmap
                // pixels even when the virtual screen's origin is negative on multi-monitor
                // setups.
                g.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);
            }
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            Bounds = bounds;
            TopMost = true;
            ShowInTaskbar = false;
            DoubleBuffered = true;
            KeyPreview = true;
            Cursor = Cursors.Cross;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            e.Graphics.DrawImage(screen, 0, 0);
            using (Region shade = new Region(ClientRectangle))
            using (Brush brush = new SolidBrush(Color.FromArgb(100, Color.Black)))
            {
                // Everything except the selection is darkened; before any drag the selection is
                // empty, so the whole shot is dimmed.
                shade.Exclude(selection);
                e.Graphics.FillRegion(brush, shade);
            }
            if (selection.Width > 0 && selection.Height > 0)
            {
                e.Graphics.DrawRectangle(Pens.DeepSkyBlue, selection);
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                dragging = true;
                start = e.Location;
                selection = Rectangle.Empty;
            }
            else if (e.Button == MouseButtons.Right)
            {
                Close();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (dragging)
            {
                // The rectangle is normalised so that dragging left or up still gives a positive
                // size. For example, a drag from (100,80) to (40,120) gives left 40, top 80, width
                // 60 and height 40.
                selection = Rectangle.FromLTRB(Math.Min(start.X, e.X), Math.Min(start.Y, e.Y), Math.Max(start.X, e.X), Math.Max(start.Y, e.Y));
                Invalidate();
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || !dragging) return;
            dragging = false;
            // A plain click or a drag smaller than 2 pixels keeps the form open for another try.
            if (selection.Width < 2 || selection.Height < 2) return;
            try
            {
                string fileName = Global.ResourceDir + "ImageCach\\" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".png";
                using (Bitmap part = screen.Clone(selection, screen.PixelFormat))
                {
                    part.Save(fileName, ImageFormat.Png);
                }
                // The form is closed before the handler receives the file path.
                Close();
                if (onSendImg != null)
                {
                    onSendImg(fileName);
                }
            }
            catch (Exception ex)
            {
                Global.log.Error("截图保存异常：" + ex.Message);
                Close();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                Close();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                screen.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
