/*
 * Draws a vertical power bar against a 0 to 100 scale. NewData stores a value and threshold, sets
 * the bar red when the value exceeds the threshold and green otherwise, updates the Hi and Lo
 * watermarks and requests a repaint. Each paint draws into an offscreen bitmap: first the bar with
 * its threshold, HI and LO lines, then the axes and tick labels on top, before copying the bitmap
 * to the control. Bar_Resize sets the plot bounds that GetY and the drawing code share.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Evrafen.Controls
{
    public partial class Bar : UserControl
    {
        StringFormat sfr = new StringFormat();
        /// <summary>
        /// Plot area left, right, top and bottom edges plus its width and height, in pixels.
        /// </summary>
        int l, r, t, b, w, h;
        /// <summary>
        /// Scale runs from ymin to ymax in ydiv steps, so ticks fall every 10 units.
        /// </summary>
        int ydiv = 10;
        int ymin = 0;
        int ymax = 100;
        double PowerValue;
        double Threshold;
        double Hi;
        /// <summary>
        /// Lo starts at the top of the scale and Hi at the bottom, so the first NewData call moves
        /// both to that value.
        /// </summary>
        double Lo = 100;

        Pen ThickWhite = new Pen(Brushes.White, 4);
        Pen ThickBlue = new Pen(Brushes.Blue, 3);
        Color StatusColor = Color.Green;

        public Bar(Control c)
        {
            this.Parent = c;
            InitializeComponent();
            // The designer sets Size before it hooks Resize, so the plot area is laid out here once.
            Bar_Resize(this, EventArgs.Empty);
            sfr.Alignment = StringAlignment.Far;
            sfr.LineAlignment = StringAlignment.Center;
        }

        private void Bar_Paint(object sender, PaintEventArgs e)
        {
            Font Scale = new Font(FontFamily.GenericMonospace, 12F, GraphicsUnit.Point);

            // Create an image that we will do all our drawing on.
            Bitmap objBitmap = new Bitmap(Width, Height);

            // Now create a graphics object from the image.  Anything drawn
            // using this graphics object will be reproduced in the Image object
            // that was passed in the constructor.
            Graphics objGraphics = Graphics.FromImage((Image)objBitmap);

            // The grid is drawn after the data so the axis lines stay visible over the bar.
            DrawData(objGraphics);
            DrawGrid(objGraphics);

            // Copy the image to the control.
            e.Graphics.DrawImage((Image)objBitmap, 0, 0);

            // get rid of our buffer.
            objGraphics.Dispose();
            objBitmap.Dispose();
            Scale.Dispose();
        }

        private void DrawGrid(Graphics g)
        {
            RectangleF rf = new RectangleF();
            Font TBig = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Regular, GraphicsUnit.Point);
            TBig = Toolbox.MaxFont(8, 24, ClientRectangle.Size, "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", TBig);
            Font T = new Font(FontFamily.GenericSansSerif, TBig.SizeInPoints - 4, FontStyle.Regular, GraphicsUnit.Point);

            // Left wall
            g.DrawLine(ThickWhite, l, t, l, b);
            rf.X = 0;
            // Label column runs from the left edge to 12 pixels left of the axis; tick marks reach
            // 10 pixels out.
            rf.Width = l - 12;
            rf.Height = h / ydiv;

            int y1, y2;
            Font TSmall = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Regular, GraphicsUnit.Point);
            TSmall = Toolbox.MaxFont(8, 24, rf.Size, "XXX", TSmall);
            for (int y = 0; y <= ydiv; y++)
            {
                // y1 is this tick's row and y2 the next tick's. The label box is one division tall
                // and centred on y1: with b=252 and h=224, tick 1 gives y1=230, y2=208, and a box
                // from 219 to 241.
                y1 = b - y * h / ydiv;
                y2 = b - (y + 1) * h / ydiv;
                rf.Y = y1 - (y1 - y2) / 2;
                // Tick label value: y=3 gives 3*100/10 = 30.
                int val = y * (ymax - ymin) / ydiv;
                string ys = val.ToString();

                g.DrawString(ys, TSmall, Brushes.White, rf, sfr);
                g.DrawLine(Pens.White, l, y1, l - 10, y1);
            }
            // Bottom wall
            g.DrawLine(ThickWhite, l, b, r, b);
            TBig.Dispose();
            T.Dispose();
            TSmall.Dispose();
        }

        private void DrawData(Graphics g)
        {
            Font T = new Font(FontFamily.GenericSansSerif, 16F, FontStyle.Regular, GraphicsUnit.Point);
            T = Toolbox.MaxFont(8, 24, ClientRectangle.Size, "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", T);

            StringFormat s = new StringFormat();
            s.Alignment = StringAlignment.Center;
            s.LineAlignment = StringAlignment.Near;
            RectangleF rf = new RectangleF();

            using (SolidBrush status = new SolidBrush(StatusColor))
                g.FillRectangle(status, GetBarRect());

            // The threshold line crosses the plot, and its "T" label sits in the strip right of r,
            // in a box centred vertically on the line.
            int y = GetY((UInt16)Threshold);
            g.DrawLine(Pens.Yellow, l, y, r, y);
            rf.X = r;
            rf.Width = Width - r;
            rf.Y = y - Height / 20;
            rf.Height = Height / 10;
            g.DrawString("T", T, Brushes.Yellow, rf, s);

            // HI and LO reuse the label column set for T, changing only the row.
            y = GetY((UInt16)Hi);
            rf.Y = y - Height / 20;
            g.DrawLine(Pens.Silver, l, y, r, y);
            g.DrawString("HI", T, Brushes.Silver, rf, s);

            y = GetY((UInt16)Lo);
            rf.Y = y - Height / 20;
            g.DrawLine(Pens.Silver, l, y, r, y);
            g.DrawString("LO", T, Brushes.Silver, rf, s);
            T.Dispose();
            s.Dispose();
        }

        private Rectangle GetBarRect()
        {
            Rectangle rr = new Rectangle();

            rr.X = l + 10;
            rr.Width = w - 20;
            // The bar runs from the value's row down to the bottom axis and is inset 10 pixels on
            // each side, so w=220 gives a 200-pixel bar.
            rr.Y = GetY((UInt16)PowerValue);
            rr.Height = b - rr.Y;

            return rr;
        }

        private int GetY(int val)
        {
            // Integer mapping from value to row: with b=252 and h=224, 50 gives 252-112=140 and
            // 100 gives 28, the top edge; values above 100 land above the plot.
            int val1 = b - val * h / (ymax - ymin);
            return val1;
        }

        private void Bar_Resize(object sender, EventArgs e)
        {
            // Plot area spans 30% to 90% of the width and 10% to 90% of the height. At 367x281
            // this gives l=110, r=330, t=28, b=252, w=220, h=224. Also run once by the constructor.
            l = this.Width * 30 / 100;
            r = this.Width * 90 / 100;
            t = this.Height * 10 / 100;
            b = this.Height * 90 / 100;
            w = r - l;
            h = b - t;
            this.Invalidate();
        }

        public void NewData(double val, double threshold)
        {
            // The UInt16 cast drops the fraction, so 42.7 is stored and compared as 42.
            PowerValue = (UInt16)val;
            Threshold = (UInt16)threshold;

            // Only a value strictly above the threshold turns red; an equal value stays green.
            if (PowerValue > Threshold) {
                StatusColor = Color.Red;
            } else {
                StatusColor = Color.Green;
            }

            Hi = Math.Max(Hi, PowerValue);
            Lo = Math.Min(Lo, PowerValue);

            this.Invalidate();
        }

        public void ResetWatermarks()
        {
            // No Invalidate here, so the reset shows at the next repaint.
            Hi = 0;
            Lo = 100;
        }
    }
}
