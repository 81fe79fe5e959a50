using System;
using System.Drawing;
using System.Windows.Forms;
using VisualJS.Charts;
using VisualJS.Web.Forms;
using MessageBox = VisualJS.Web.Forms.MessageBox;

namespace Sample
{
    /// <summary>
    /// The form each client gets: a sales chart drawn on Load, a message box whose answer
    /// renames the form, and a click on the chart that reports the clicked serie.
    /// </summary>
    public class MainForm : VisualJS.Web.Forms.Form
    {
        VisualJS.Web.Forms.Panel chartPanel = new VisualJS.Web.Forms.Panel { Name = "chartPanel", Size = new Size(400, 300) };
        Chart chart;

        public MainForm(string clientId)
            : base(clientId)
        {
            Text = "Sales";
            Controls.Add(chartPanel);
            chart = new Chart(chartPanel);
            chart["sales"][SerieType.Line].Show = true;
            chart["sales"].Items.Add(new ChartData(1, 10));
            chart["sales"].Items.Add(new ChartData(2, 25));
            Load += MainForm_Load;
            chartPanel.MouseUp += ChartPanel_MouseUp;
        }

        public MainForm()
            : this(CurrentClientId())
        {
        }

        void MainForm_Load(object sender, EventArgs e)
        {
            chart.Draw();
            MessageBox.Show("Welcome", "Keep the sales chart?", this, MessageBoxType.YesNo, Answered);
        }

        void Answered(MessageBoxResult result)
        {
            Text = "Sales (" + result + ")";
        }

        void ChartPanel_MouseUp(object sender, MouseEventArgs e)
        {
            MessageBox.Show("You clicked " + chart.GetClickedSerieName() + ", point " + chart.GetClickedPointIndex(), this);
        }
    }
}
