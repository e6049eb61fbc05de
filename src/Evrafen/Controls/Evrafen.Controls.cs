/*
 * Draws a scrolling chart of one value over time on a black Windows Forms control. PushData
 * appends a sample with its timestamp and three flags that mark where the value rises to or falls
 * below the threshold. It trims all five parallel queues to XDivisions and requests a repaint.
 * Paint then draws the data (a filled area, red bands while above the threshold, minute markers),
 * then the grid and captions on top, then the yellow threshold line. Resize lays out the chart as
 * the middle 80% of the control, and ToChartX and ToChartY map slots and values into that
 * rectangle, clamped to it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Evrafen.Controls
{
    public class Temporal : UserControl
    {
        private IContainer components;
    private int ChartTop;
        private int ChartBottom;
        private int ChartLeft;
        private int ChartRight;
        private int ChartWidth;
        private int ChartHeight;
        //
        //       Grid Draw elements
        //======================================
        public string TopCaption = "Signal Strength over Time";
        public string TopCaption2 = "";
        public string BottomCaption = "";
        public string LeftCaption = "";
        public string RightCaption = "Right Caption";
        RectangleF TopCaptionRect = new RectangleF(0, 0, 0, 0);
        RectangleF TopCaption2Rect = new RectangleF(0, 0, 0, 0);
        RectangleF BottomCaptionRect = new RectangleF(0, 0, 0, 0);
        RectangleF LeftCaptionRect = new RectangleF(0, 0, 0, 0);
        RectangleF RightCaptionRect = new RectangleF(0, 0, 0, 0);
        /// <summary>
        /// Both the number of horizontal slots and the number of samples kept.
        /// </summary>
        private int _XDivisions = 300;
        //
        //
        //       Data Draw elements
        //===================================
        public DateTime XStart;
        public TimeSpan XSpan;
        public int XInterval;
        /// <summary>
        /// Parallel queues: the same position in each describes the same sample. DrawData indexes
        /// all five with one index, so they must always hold the same count.
        /// </summary>
        Queue<double> XData = new Queue<double>();
        Queue<bool> XDataStartFlag = new Queue<bool>();
        Queue<bool> XDataCallFlag = new Queue<bool>();
        Queue<bool> XDataStopFlag = new Queue<bool>();
        Queue<DateTime> XDataTime = new Queue<DateTime>();
        public List<string> LegendX = new List<string>();
        public int YMin;
        public int YMax = 100;
        public int YDivisions = 10;
        /// <summary>
        /// True while the most recent sample is inside an above-threshold run.
        /// </summary>
        private bool CallFlag;
        
        //
        //       Threshold Variables
        //=================================
        double Threshold;
        //
        
        //
        //       Misc. Drawing Elements
        Pen ThickBlack = new Pen(Color.Black, 4);
        Pen ThickWhite = new Pen(Color.White, 4);
        /// <summary>
        /// sf centres text both ways; sfr right-aligns it, centred vertically, for the Y-axis
        /// labels.
        /// </summary>
        StringFormat sf = new StringFormat();
        StringFormat sfr = new StringFormat();
        public Temporal(Control c)
        {
            this.Parent = c;
            sf.Alignment = StringAlignment.Center;
            sf.LineAlignment = StringAlignment.Center;
            sfr.Alignment = StringAlignment.Far;
            sfr.LineAlignment = StringAlignment.Center;
            InitializeComponent();
            // The designer sets Size before it hooks Resize, so the chart is laid out here once.
            Temporal_Resize(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
          base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // Temporal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Black;
            this.DoubleBuffered = true;
            this.Name = "Temporal";
            this.Size = new System.Drawing.Size(568, 297);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.Temporal_Paint);
            this.Resize += new System.EventHandler(this.Temporal_Resize);
            this.ResumeLayout(false);

        }

        //       Divisions in X-Axis of chart
        //===========================================
        public int XDivisions
        {
            get { return _XDivisions; }
            set
            {
                // Kept at least 1; it also sets how many samples PushData keeps. All five queues
                // are cleared together so they stay aligned.
                _XDivisions = Math.Max(1, value);
                XData.Clear();
                XDataStartFlag.Clear();
                XDataCallFlag.Clear();
                XDataStopFlag.Clear();
                XDataTime.Clear();
            }
        }

        /// <summary>
        /// The data is drawn first so the grid, axes and captions appear over the filled area. The
        /// threshold label sits in the right margin with its top at the threshold line, and its
        /// height is a quarter of the bottom margin.
        /// </summary>
        private void Temporal_Paint(object sender, PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            DrawData(g);
            DrawGrid(g);

            int ty = ToChartY(Threshold);
            RectangleF R = new RectangleF(ChartRight, ty, this.Width - ChartRight, (this.Height - ChartBottom) / 4);
            Font f = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Point);
            f = Toolbox.MaxFont(8, 24, R.Size, "XXXXXX", f);
            // now draw the Threshold line
            g.DrawLine(Pens.Yellow, new Point(ChartLeft, ToChartY(Threshold)),
                new Point(ChartRight, ToChartY(Threshold)));
            g.DrawString("THRESHOLD", f, Brushes.Yellow, R, sf);
            f.Dispose();
        }

        /// <summary>
        /// Equal to the threshold counts as above. Example with threshold 50 and values 40, 60, 70,
        /// 45: 40 sets no flag; 60 sets the start flag and CallFlag; 70 sets the call flag; 45 sets
        /// the stop flag and clears CallFlag. The threshold can change on every call, and the
        /// latest value is the one drawn.
        /// </summary>
        public void PushData(double val, double threshold)
        {
            Threshold = threshold;
            XData.Enqueue(val);
            XDataTime.Enqueue(DateTime.Now);
            if (CallFlag)
            {
                XDataStartFlag.Enqueue(false);
                if (val < threshold)
                {
                    XDataCallFlag.Enqueue(false);
                    XDataStopFlag.Enqueue(true);
                    CallFlag = false;
                }
                else 
                {
                    XDataCallFlag.Enqueue(true);
                    XDataStopFlag.Enqueue(false);
                }
            }
            else
            {
                XDataCallFlag.Enqueue(false);
                XDataStopFlag.Enqueue(false);
                if (val >= threshold)
                {
                    CallFlag = true;
                    XDataStartFlag.Enqueue(true);
                }
                else
                {
                    XDataStartFlag.Enqueue(false);
                }
            }
            // Drops the oldest sample from every queue together, keeping the queues aligned and
            // the window at XDivisions samples.
            while (XData.Count > XDivisions)
            {
                XData.Dequeue();
                XDataStartFlag.Dequeue();
                XDataCallFlag.Dequeue();
                XDataStopFlag.Dequeue();
                XDataTime.Dequeue();
            }
            this.Invalidate();

        }

        /// <summary>
        /// Draws the Y-axis ticks and value labels, the chart border, the top and bottom captions,
        /// and the vertical legend lines. The legend fonts are recomputed on every paint from the
        /// current caption and label rectangles.
        /// </summary>
        private void DrawGrid(Graphics g)
        {
            RectangleF r = new RectangleF();
            Font tf = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Point);
            tf = Toolbox.MaxFont(8, 24, TopCaptionRect.Size, "XXXXXXXXXXXXXXXXXXXXXXXXXXXXXX", tf);
            Font tf2 = new Font(FontFamily.GenericSansSerif, tf.SizeInPoints - 4, FontStyle.Regular, GraphicsUnit.Point);
            // Y-Axis legend
            int ax = ChartLeft - 10;
            g.DrawLine(ThickWhite, ax, ChartTop, ax, ChartBottom);
            r.X = 0;
            r.Width = ax - 12;
            r.Height = ChartHeight / YDivisions;
            Font dvf = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Point);
            dvf = Toolbox.MaxFont(8, 24, r.Size, "XXX", dvf);
            // The loop runs from 0 to YDivisions inclusive, giving one tick more than the division
            // count. The multiplication comes before the integer division, so rounding does not
            // build up. For example, with height 240, YMax 100, YMin 0 and 10 divisions, i = 3
            // places the tick 72 pixels above the bottom with the label 30.
            for (int i = 0; i <= YDivisions; i++) 
            {
                int y1 = ChartBottom - i * ChartHeight / YDivisions;
                int y0 = ChartBottom - (i + 1) * ChartHeight / YDivisions;
                // The label rectangle is one division tall and starts half a division above the
                // tick, so the text is centred on the tick.
                r.Y = y1 - (y1 - y0) / 2;
                int val = i * (YMax - YMin) / YDivisions;
                string s = val.ToString();
                g.DrawString(s, dvf, Brushes.White, r, sfr);
                g.DrawLine(Pens.White, ax, y1, ax - 10, y1);
            }
            // axes
            g.DrawRectangle(Pens.White, ChartLeft, ChartTop, ChartWidth, ChartHeight);
            
            g.DrawString(TopCaption, tf, Brushes.White, TopCaptionRect, sf);
            g.DrawString(BottomCaption, tf, Brushes.White, BottomCaptionRect, sf);

            // Draw verical lines and frequency
            if (LegendX.Count > 1)
            {
                int XStep = ChartWidth / LegendX.Count;
                int lx = ChartLeft;
                Font fxl = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Point);
                r.Y = ChartBottom + (this.Height - ChartBottom) / 4;
                r.X = lx - (XStep / 2);
                r.Height = (this.Height - ChartBottom) / 4;
                r.Width = XStep;
                fxl = Toolbox.MaxFont(8, 24, r.Size, "XXXXXX", fxl);
                int i = 0;
                foreach (string s in LegendX)
                {
                    if (lx != ChartLeft)
                    {
                        g.DrawString(s, fxl, Brushes.White, r, sf);
                        g.DrawLine(Pens.Silver, lx, ChartTop, lx, ChartBottom + ((this.Height - ChartBottom) / 8));
                    }
                    i++;
                    lx = ChartLeft + (i * ChartWidth / LegendX.Count);
                    r.X = lx - (XStep / 2);

                }
                fxl.Dispose();
            }
            tf.Dispose();
            tf2.Dispose();
            dvf.Dispose();
        }

        /// <summary>
        /// Builds three paths: gp is the filled area under the curve, gph holds the red regions
        /// where the value is above the threshold, and gp2 holds the vertical minute lines.
        /// Timestamps are drawn directly.
        /// </summary>
        private void DrawData(Graphics g)
        {
            Point[] points = new Point[Math.Min(XDivisions, XData.Count)];
            System.Drawing.Drawing2D.GraphicsPath gp = new System.Drawing.Drawing2D.GraphicsPath();
            gp.ClearMarkers();
            Point current = new Point();
            Point previous = new Point();
            double[] da = XData.ToArray();
            bool[] cf = XDataStartFlag.ToArray();
            bool[] fm = XDataCallFlag.ToArray();
            bool[] sf = XDataStopFlag.ToArray();
            System.Drawing.Drawing2D.GraphicsPath gph = new System.Drawing.Drawing2D.GraphicsPath();
            DateTime[] da2 = XDataTime.ToArray();
            System.Drawing.Drawing2D.GraphicsPath gp2 = new System.Drawing.Drawing2D.GraphicsPath();
            int lastmin = 0;

            bool openfm = false;
            // When there are fewer samples than slots, the data is right-aligned so the newest
            // sample always sits at the right edge. For example, with 300 slots and 100 samples
            // the offset is 200: slot 200 shows sample 0 and slot 299 shows sample 99.
            for (int i = Math.Max(0, XDivisions - XData.Count); i < XDivisions; i++)
            {
                current.X = ToChartX(i);
                current.Y = ToChartY(da[i - Math.Max(0, XDivisions - XData.Count)]);
                // For the first visible sample, previous starts on the baseline directly below it,
                // so the filled area rises from the bottom edge.
                if (i - Math.Max(0, XDivisions - XData.Count) == 0)
                {
                    previous.X = current.X;
                    previous.Y = ChartBottom;
                }
                gp.AddLine(previous, current);
                points[i - Math.Max(0, XDivisions - XData.Count)].X = current.X;
                points[i - Math.Max(0, XDivisions - XData.Count)].Y = current.Y;
                previous = current;
                // A start flag opens a red region with a vertical edge from the baseline. A call
                // flag follows the curve, but if its sample is the oldest one kept (its start was
                // trimmed away), the region is opened from the baseline instead. A stop flag drops
                // back to the baseline and closes the figure.
                if (cf[i - Math.Max(0, XDivisions - XData.Count)])
                {
                    gph.AddLine(new Point(current.X, ChartBottom), new Point(current.X, current.Y));
                    openfm = true;
                }
                else if (fm[i - Math.Max(0, XDivisions - XData.Count)])
                {
                    if (i - Math.Max(0, XDivisions - XData.Count) == 0)
                    {
                        gph.AddLine(new Point(current.X, ChartBottom), new Point(current.X, current.Y));
                        openfm = true;
                    }
                    else
                    {
                        gph.AddLine(new Point(previous.X, previous.Y), new Point(current.X, current.Y));
                    }
                }
                if (sf[i - Math.Max(0, XDivisions - XData.Count)])
                {
                    gph.AddLine(new Point(current.X, current.Y), new Point(current.X, ChartBottom));
                    gph.CloseFigure();
                    openfm = false;
                }
                // A marker is drawn only for samples taken in second 0 of a minute. lastmin keeps
                // repeated samples within that same second from drawing a second line.
                if (da2[i - Math.Max(0, XDivisions - XData.Count)].Second == 0)
                {
                    if (da2[i - Math.Max(0, XDivisions - XData.Count)].Minute != lastmin)
                    {
                        gp2.StartFigure();
                        gp2.AddLine(new Point(current.X, ChartBottom), new Point(current.X, ChartTop));
                        gp2.CloseFigure();
                        lastmin = da2[i - Math.Max(0, XDivisions - XData.Count)].Minute;
                        // add timestamp
                        RectangleF R = new RectangleF(current.X, ChartBottom, ChartWidth / 20, (this.Height - ChartBottom) / 4);
                        Font f = new Font(FontFamily.GenericSansSerif, 16, FontStyle.Regular, GraphicsUnit.Point);
                        f = Toolbox.MaxFont(8, 24, R.Size, "XXXXXX", f);
                        g.DrawString(da2[i - Math.Max(0, XDivisions - XData.Count)].ToShortTimeString(), f, Brushes.White, R, this.sf);
                        f.Dispose();
                    }
                }
            }
            // A run still above the threshold at the newest sample is closed with a vertical edge
            // at the last x, from the chart top down to the baseline.
            if (openfm)
            {
                gph.AddLine(new Point(current.X, ChartTop), new Point(current.X, ChartBottom));
                gph.CloseFigure();
            }
            // Ends the area at the bottom-right corner so the fill closes along the baseline.
            current.X = ChartRight;
            current.Y = ChartBottom;
            gp.AddLine(previous, current);
            gp.CloseFigure();
            g.FillPath(Brushes.PaleGoldenrod, gp);
            g.FillPath(Brushes.Red, gph);
            // DrawLines needs at least two points, so a chart with a single sample shows only the
            // fill.
            if (points.Length >= 2)
                g.DrawLines(Pens.White, points);
            g.DrawPath(Pens.White, gp2);
            gp.Dispose();
            gph.Dispose();
            gp2.Dispose();
        }

        int ToChartX(int val)
        {
            // Divides by XDivisions - 1 so slot 0 lands on ChartLeft and the last slot on
            // ChartRight. With a width of 400 and 300 divisions, slot 299 maps to 299 * 400 / 299
            // = 400. With one division, the only slot lands on ChartLeft.
            return Math.Min(Math.Max(ChartLeft, val * ChartWidth / Math.Max(1, XDivisions - 1) + ChartLeft), ChartRight);
        }
        /// <summary>
        /// Scales the value by YMax - YMin, measured up from ChartBottom and clamped into the
        /// chart. With a chart top of 30, a bottom of 270 and a range of 100, the value 50 maps to
        /// 270 - 120 = 150, and 150 would map to -90, which is clamped to 30.
        /// </summary>
        int ToChartY(double val)
        {
            double vd = YMax - YMin;
            double vpp = ChartBottom - (val * ChartHeight / vd);
            int chs = Math.Min(Math.Max(ChartTop, (int)vpp), ChartBottom);
            return chs;
        }
        int ToDataY(int val)
        {
            return Math.Min(Math.Max(ChartLeft, val * ChartWidth / XDivisions + ChartLeft), ChartRight);
        }


        /// <summary>
        /// Gives each side a 10% margin, using integer division. For the default size of 568 by 297
        /// this yields top 29, left 56, bottom 267, right 511, width 455 and height 238. The top
        /// caption is then 23 pixels tall, and the bottom caption starts at y 282 and is 10 pixels
        /// tall.
        /// </summary>
        private void Temporal_Resize(object sender, EventArgs e)
        {
            ChartTop = this.Height / 10;
            ChartLeft = this.Width / 10;
            ChartBottom = 9 * this.Height / 10;
            ChartRight = 9 * this.Width / 10;
            ChartWidth = ChartRight - ChartLeft;
            ChartHeight = ChartBottom - ChartTop;
            TopCaptionRect.X = ChartLeft;
            TopCaptionRect.Y = 0;
            TopCaptionRect.Width = ChartWidth;
            TopCaptionRect.Height = 8 * ChartTop / 10;
            LeftCaptionRect.X = 0;
            LeftCaptionRect.Y = ChartBottom;
            LeftCaptionRect.Width = Math.Abs(ChartHeight); 
            LeftCaptionRect.Height = ChartLeft / 2;
            BottomCaptionRect.X = ChartLeft;
            BottomCaptionRect.Y = (this.Height + ChartBottom) / 2;
            BottomCaptionRect.Width = ChartWidth;
            BottomCaptionRect.Height = (this.Height - ChartBottom) / 3;
    }
    }
}
