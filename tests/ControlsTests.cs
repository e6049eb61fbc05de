/*
 * Each test builds controls inside Helpers.OnFormsThread, renders them with DrawToBitmap and
 * checks pixel colours at points worked out from the layouts given in the comments. The last test
 * checks the IPEditBox address round trip.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Evrafen.Connection;
using Evrafen.Controls;
using Xunit;

public class ControlsTests
{
    /// <summary>
    /// Renders the control without showing it. x and y are in the control's own coordinates.
    /// </summary>
    static Color PixelOf(Control c, int x, int y)
    {
        using (Bitmap bitmap = new Bitmap(c.Width, c.Height))
        {
            c.DrawToBitmap(bitmap, new Rectangle(0, 0, c.Width, c.Height));
            return bitmap.GetPixel(x, y);
        }
    }

    [Fact]
    public void BarIsRedAboveTheThresholdAndGreenAtIt()
    {
        Helpers.OnFormsThread(() =>
        {
            using (Form form = new Form())
            {
                Bar bar = new Bar(form);
                // Plot area 90..270 by 20..180; the bar spans x 100..260 from the value down to 180.
                bar.Size = new Size(300, 200);
                bar.NewData(80, 50);
                Assert.Equal(Color.Red.ToArgb(), PixelOf(bar, 180, 150).ToArgb());
                // A value equal to the threshold draws green, so only a value above the threshold
                // turns the bar red.
                bar.NewData(50, 50);
                Assert.Equal(Color.Green.ToArgb(), PixelOf(bar, 180, 150).ToArgb());
            }
        });
    }

    [Fact]
    public void TemporalFillsRunsAtOrAboveTheThresholdRedAfterXDivisionsIsSet()
    {
        Helpers.OnFormsThread(() =>
        {
            using (Form form = new Form())
            {
                Temporal chart = new Temporal(form);
                // Chart 50..450 by 30..270; with 10 divisions, slot i sits at x = 50 + i * 400 / 9.
                chart.Size = new Size(500, 300);
                foreach (double v in new double[] { 80, 80, 80, 80, 80 })
                    chart.PushData(v, 50);
                chart.XDivisions = 10;
                foreach (double v in new double[] { 10, 10, 10, 80, 50, 80, 10, 10, 10, 10 })
                    chart.PushData(v, 50);
                // The ten values fill the ten slots. x 227 is close to slot 4 (227.7), which holds
                // 50, at the threshold, so it is red. x 94 and x 405 are close to slots 1 and 8
                // (94.4 and 405.6), which hold 10, so they are not red near the bottom.
                Assert.Equal(Color.Red.ToArgb(), PixelOf(chart, 227, 200).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), PixelOf(chart, 94, 260).ToArgb());
                Assert.NotEqual(Color.Red.ToArgb(), PixelOf(chart, 405, 260).ToArgb());

                // Placed low in its parent, the bottom caption still sits at 285..295 below the
                // chart, and one division puts the one sample at the left edge.
                Temporal low = new Temporal(form) { Bounds = new Rectangle(0, 1000, 500, 300), BottomCaption = "MMMMMMMMMMMMMMMMMMMM" };
                low.XDivisions = 1;
                low.PushData(80, 50);
                using (Bitmap bitmap = new Bitmap(low.Width, low.Height))
                {
                    low.DrawToBitmap(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
                    // With the single sample at the left edge, x 100 is expected to show
                    // PaleGoldenrod rather than a fill.
                    Assert.Equal(Color.PaleGoldenrod.ToArgb(), bitmap.GetPixel(100, 240).ToArgb());
                    // At least one pixel in x 50..449, y 285..294 is not black. This shows the
                    // caption is placed from the control's own top and not from its position at y
                    // 1000 in the form.
                    Assert.Contains(Enumerable.Range(50, 400), x => Enumerable.Range(285, 10).Any(y => bitmap.GetPixel(x, y).ToArgb() != Color.Black.ToArgb()));
                }
            }
        });
    }

    [Fact]
    public void IPEditBoxReadsBackItsAddressAndCleansItsFields()
    {
        Helpers.OnFormsThread(() =>
        {
            using (IPEditBox box = new IPEditBox())
            {
                box.Address = "192.168.10.254";
                Assert.Equal("192.168.10.254", box.Address);
                box.SubAddress[2].Text = "ab";
                // Text that is not digits is refused and the field is left empty.
                Assert.Equal("", box.SubAddress[2].Text);
                box.SubAddress[3].Text = "007";
                // The expected 192..7.254 shows that SubAddress[2] is the second part and
                // SubAddress[3] the third. The cleared part reads as empty, and "007" reads back
                // as 7.
                Assert.Equal("192..7.254", box.Address);
            }
        });
    }
}
