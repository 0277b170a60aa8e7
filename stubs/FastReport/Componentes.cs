// Stand-in for the FastReport library, which no registry here serves: its data dictionary,
// locale, preview control, PDF export and chart object, with only the members frmReport calls.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FastReport.DataVisualization.Charting;
using PdfSharp.Fonts;
using PdfSharp.Snippets.Font;

namespace FastReport.Data
{
    public class DataSourceBase : Base
    {
        internal DataTable Tabela;
        internal DataRow Linha;
    }

    public class Relation : Base
    {
        public string Alias { get; set; }
        public DataSourceBase ParentDataSource { get; set; }
        public DataSourceBase ChildDataSource { get; set; }
        public string[] ParentColumns { get; set; }
        public string[] ChildColumns { get; set; }
    }

    public class Dictionary : Base
    {
        public List<DataSourceBase> DataSources { get; } = new List<DataSourceBase>();
        public List<Relation> Relations { get; } = new List<Relation>();

        public void ClearRegisteredData() => DataSources.Clear();
    }
}

namespace FastReport.Utils
{
    public enum UIStyle
    {
        VisualStudio2010
    }

    // A locale is read as lines "chave=texto".
    public static class Res
    {
        private static Dictionary<string, string> textos = new Dictionary<string, string>();

        public static void LoadLocale(Stream stream)
        {
            textos = new StreamReader(stream).ReadToEnd().Split('\n').Select(l => l.Split(new[] { '=' }, 2))
                .Where(p => p.Length == 2).ToDictionary(p => p[0].Trim(), p => p[1].Trim());
        }

        internal static string Get(string chave, string padrao) => textos.TryGetValue(chave, out string texto) ? texto : padrao;
    }
}

namespace FastReport.Preview
{
    public class PreviewControl : UserControl
    {
        public PreviewControl()
        {
            AutoScroll = true;
            DoubleBuffered = true;
        }

        public PreviewButtons Buttons { get; set; }
        public PreviewClouds Clouds { get; set; }
        public PreviewExports Exports { get; set; }
        public Point PageOffset { get; set; }
        public string SaveInitialDirectory { get; set; }
        public Utils.UIStyle UIStyle { get; set; }
        public Report Report { get; internal set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            float escala = 72 / e.Graphics.DpiX, y = (AutoScrollPosition.Y + PageOffset.Y) * escala;
            for (int i = 0; i < (Report?.Paginas.Count ?? 0); i++, y += Report.Altura + PageOffset.Y * escala)
                Report.Desenhar(e.Graphics, i, (AutoScrollPosition.X + PageOffset.X) * escala, y);
        }
    }
}

namespace FastReport.Export.Pdf
{
    public class PDFExport : IDisposable
    {
        static PDFExport()
        {
            GlobalFontSettings.FontResolver = new FailsafeFontResolver();
        }

        public bool ShowProgress { get; set; }
        public bool Compressed { get; set; }
        public bool AllowPrint { get; set; }
        public bool EmbeddingFonts { get; set; }

        public void Dispose()
        {
        }
    }
}

namespace FastReport.MSChart
{
    public class MSChartSeries
    {
        public string XValue { get; set; }
        public string YValue1 { get; set; }
        public Series SeriesSettings { get; set; }
    }

    public class MSChartObject : Base
    {
        public Chart Chart { get; } = new Chart();
        public List<MSChartSeries> Series { get; } = new List<MSChartSeries>();
        public Data.DataSourceBase DataSource { get; set; }

        public void AddSeries(SeriesChartType chartType)
        {
            var serie = new Series { ChartType = chartType };
            Chart.Series.Add(serie);
            Series.Add(new MSChartSeries { SeriesSettings = serie });
        }
    }
}

namespace FastReport.DataVisualization.Charting
{
    public enum SeriesChartType
    {
        Column, Spline
    }

    public class Series
    {
        public string Name { get; set; }
        public SeriesChartType ChartType { get; set; }
        public int BorderWidth { get; set; }
        public Font Font { get; set; }
    }

    public class Chart
    {
        public List<Series> Series { get; } = new List<Series>();
    }
}
