// The Evrafen controls in one window: a Bar and a Temporal fed values against a threshold of 50
// by a Forms timer, and an IPEditBox.
using System;
using System.Drawing;
using System.Windows.Forms;

static class ControlsExample
{
    [STAThread]
    static void Main()
    {
        Form form = new Form();
        form.Text = "Evrafen controls";

        Evrafen.Controls.Bar bar = new Evrafen.Controls.Bar(form);
        bar.Location = new Point(0, 30);
        Evrafen.Controls.Temporal chart = new Evrafen.Controls.Temporal(form);
        chart.Location = new Point(bar.Right + 10, 30);
        chart.XDivisions = 60;
        Evrafen.Connection.IPEditBox address = new Evrafen.Connection.IPEditBox();
        address.Location = new Point(10, 5);
        address.Parent = form;
        address.Address = "127.0.0.1";
        form.ClientSize = new Size(chart.Right, chart.Bottom);

        double[] values = { 20, 35, 48, 62, 75, 81, 70, 55, 44, 30, 25, 40, 58, 66, 50, 38 };
        int n = 0;
        Timer timer = new Timer();
        timer.Interval = 250;
        timer.Tick += delegate
        {
            double v = values[n++ % values.Length];
            bar.NewData(v, 50);
            chart.PushData(v, 50);
        };
        timer.Start();
        Application.Run(form);
    }
}
