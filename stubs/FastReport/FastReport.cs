// Stand-in for the FastReport library, which no registry here serves: only the members that
// frmReport calls. It lays a plain XML template out as lines of text on A4 pages.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;
using FastReport.Data;
using FastReport.DataVisualization.Charting;
using FastReport.Export.Pdf;
using FastReport.MSChart;
using FastReport.Preview;
using FastReport.Utils;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace FastReport
{
    public class Base
    {
        internal List<Base> Objetos = new List<Base>();
        internal string Text, Style;
        internal Font Fonte;

        public string Name, Tag;
        public Base Parent;

        internal IEnumerable<Base> Todos() => Objetos.SelectMany(o => new[] { o }.Concat(o.Todos()));
    }

    public class DataBand : Base
    {
        public DataSourceBase DataSource;
    }

    public class Parameter : Base
    {
        public Parameter(string name) => Name = name;

        public Type DataType;
        public object Value;
    }

    public class StyleCollection : Dictionary<string, Font>
    {
        /// <summary>
        /// Each style becomes an Arial font of the given Size, and other attributes are ignored;
        /// FastReport's styles also carry fills, borders and colours.
        /// </summary>
        public void Load(Stream stream)
        {
            foreach (XElement estilo in XElement.Load(stream).Elements())
                this[(string)estilo.Attribute("Name")] = new Font("Arial", (float)estilo.Attribute("Size"));
        }
    }

    public class PrintSettings
    {
        public bool ShowDialog = true;
    }

    internal class Linha
    {
        internal string Texto;
        internal Font Fonte;
        internal float Y;
    }

    public class Report : Base
    {
        internal const float Largura = 595, Altura = 842, Margem = 40;
        internal List<List<Linha>> Paginas = new List<List<Linha>>();
        private float y;
        private PreviewControl preview;
        private PrinterSettings impressora;

        public Dictionary Dictionary { get; } = new Dictionary();
        public List<Parameter> Parameters { get; } = new List<Parameter>();
        public StyleCollection Styles { get; } = new StyleCollection();
        public PrintSettings PrintSettings { get; } = new PrintSettings();
        public List<Base> AllObjects => Todos().ToList();

        public PreviewControl Preview
        {
            get => preview;
            set => (preview = value).Report = this;
        }

        /// <summary>
        /// Only DataBand and MSChartObject elements get their own types here, and every other
        /// element becomes a plain Base; FastReport builds its full object model from the template.
        /// </summary>
        public void Load(Stream stream) => Carregar(XElement.Load(stream), this);

        private static void Carregar(XElement elemento, Base pai)
        {
            foreach (XElement filho in elemento.Elements())
            {
                Base objeto = filho.Name == "DataBand" ? new DataBand() : filho.Name == "MSChartObject" ? new MSChartObject() : new Base();
                objeto.Name = (string)filho.Attribute("Name");
                objeto.Tag = (string)filho.Attribute("Tag");
                objeto.Text = (string)filho.Attribute("Text");
                objeto.Style = (string)filho.Attribute("Style");
                objeto.Parent = pai;
                pai.Objetos.Add(objeto);
                Carregar(filho, objeto);
            }
        }

        /// <summary>
        /// The enabled argument is ignored here; FastReport uses it to mark the registered sources
        /// enabled or not.
        /// </summary>
        public void RegisterData(DataSet data, bool enabled)
        {
            foreach (DataTable tabela in data.Tables)
                Dictionary.DataSources.Add(new DataSourceBase { Name = tabela.TableName, Tabela = tabela });
        }

        public void ApplyStyles()
        {
            foreach (Base objeto in Todos().Where(o => Styles.ContainsKey(o.Style ?? "")))
                objeto.Fonte = Styles[objeto.Style];
        }

        public Base FindObject(string name) => Todos().FirstOrDefault(o => o.Name == name);

        public void Prepare()
        {
            Dictionary.DataSources.ForEach(d => d.Linha = d.Tabela.Rows.Cast<DataRow>().FirstOrDefault());
            Paginas = new List<List<Linha>> { new List<Linha>() };
            y = Margem;
            Imprimir(this, null);
            for (int i = 0; i < Paginas.Count; i++)
                Paginas[i].Add(new Linha { Texto = string.Format(Res.Pagina, i + 1, Paginas.Count), Fonte = SystemFonts.DefaultFont, Y = Altura - Margem });
        }

        private void Adicionar(string texto, Font fonte)
        {
            fonte = fonte ?? SystemFonts.DefaultFont;
            if (y + fonte.SizeInPoints * 1.5f > Altura - 2 * Margem && Paginas.Last().Any())
            {
                Paginas.Add(new List<Linha>());
                y = Margem;
            }
            Paginas.Last().Add(new Linha { Texto = texto, Fonte = fonte, Y = y });
            y += fonte.SizeInPoints * 1.5f;
        }

        private void Imprimir(Base objeto, DataSourceBase externa)
        {
            DataSourceBase fonte = (objeto as DataBand)?.DataSource;
            if (fonte != null)
            {
                Relation relacao = Dictionary.Relations.FirstOrDefault(r => r.ChildDataSource == fonte && r.ParentDataSource == externa && externa != null);
                foreach (DataRow linha in fonte.Tabela.Rows)
                {
                    if (relacao != null && Pai(relacao, linha) != externa.Linha)
                        continue;
                    fonte.Linha = linha;
                    ImprimirConteudo(objeto, fonte);
                }
            }
            else if (objeto is MSChartObject grafico)
            {
                // A chart becomes one text line per series, "Name (Type): x=y; ...", over its data
                // source's rows, not the picture FastReport draws.
                foreach (MSChartSeries serie in grafico.Series)
                {
                    Adicionar($"{serie.SeriesSettings.Name} ({serie.SeriesSettings.ChartType}): " + string.Join("; ", grafico.DataSource.Tabela.Rows.Cast<DataRow>().Select(linha =>
                    {
                        grafico.DataSource.Linha = linha;
                        return Avaliar(serie.XValue) + "=" + Avaliar(serie.YValue1);
                    })), serie.SeriesSettings.Font);
                }
            }
            else
            {
                ImprimirConteudo(objeto, externa);
            }
        }

        private void ImprimirConteudo(Base objeto, DataSourceBase externa)
        {
            if (objeto.Text != null)
                Adicionar(Avaliar(objeto.Text), objeto.Fonte);
            objeto.Objetos.ForEach(o => Imprimir(o, externa));
        }

        /// <summary>
        /// Only [Parameter] and dotted [Table.Column] paths are understood here, while FastReport
        /// evaluates full expressions in brackets.
        /// </summary>
        private string Avaliar(string texto) => Regex.Replace(texto, @"\[([^\]]+)\]", m =>
        {
            string[] nomes = m.Groups[1].Value.Split('.');
            if (nomes.Length == 1)
                return Parameters.FirstOrDefault(p => p.Name == nomes[0])?.Value?.ToString();
            DataSourceBase fonte = Dictionary.DataSources.FirstOrDefault(d => d.Name == nomes[0]);
            DataRow linha = fonte?.Linha;
            for (int i = 1; i < nomes.Length - 1 && linha != null; i++)
            {
                Relation relacao = Dictionary.Relations.FirstOrDefault(r => r.ChildDataSource == fonte && r.ParentDataSource?.Name == nomes[i]);
                fonte = relacao?.ParentDataSource;
                linha = relacao == null ? null : Pai(relacao, linha);
            }
            return linha != null && linha.Table.Columns.Contains(nomes.Last()) ? linha[nomes.Last()].ToString() : "";
        });

        private static DataRow Pai(Relation relacao, DataRow filha) => relacao.ParentDataSource.Tabela.Rows.Cast<DataRow>()
            .FirstOrDefault(pai => relacao.ParentColumns.Select((coluna, i) => Equals(pai[coluna], filha[relacao.ChildColumns[i]])).All(igual => igual));

        internal void Desenhar(Graphics grafico, int pagina, float x, float y)
        {
            grafico.PageUnit = GraphicsUnit.Point;
            grafico.FillRectangle(Brushes.White, x, y, Largura, Altura);
            foreach (Linha linha in Paginas[pagina])
                grafico.DrawString(linha.Texto, linha.Fonte, Brushes.Black, x + Margem, y + linha.Y);
        }

        public void Show()
        {
            Prepare();
            Preview.AutoScrollMinSize = new Size(820, 1130 * Paginas.Count);
            Preview.Invalidate();
        }

        public bool ShowPrintDialog(out PrinterSettings printerSettings)
        {
            printerSettings = impressora = new PrinterSettings();
            using (var dialogo = new PrintDialog { PrinterSettings = impressora })
                return dialogo.ShowDialog() == DialogResult.OK;
        }

        public void Print()
        {
            if (PrintSettings.ShowDialog && !ShowPrintDialog(out impressora))
                return;
            Prepare();
            int pagina = 0;
            var documento = new PrintDocument { PrinterSettings = impressora ?? new PrinterSettings() };
            documento.PrintPage += (s, e) =>
            {
                Desenhar(e.Graphics, pagina, 0, 0);
                e.HasMorePages = ++pagina < Paginas.Count;
            };
            documento.Print();
        }

        /// <summary>
        /// The PDFExport options are not read, and the pages are the text lines of the last
        /// Prepare; FastReport applies the export's options.
        /// </summary>
        public void Export(PDFExport export, Stream stream)
        {
            var documento = new PdfDocument();
            foreach (List<Linha> pagina in Paginas)
            {
                XGraphics grafico = XGraphics.FromPdfPage(documento.AddPage());
                foreach (Linha linha in pagina)
                    grafico.DrawString(linha.Texto, new XFont(linha.Fonte.Name, linha.Fonte.SizeInPoints), XBrushes.Black, Margem, linha.Y, XStringFormats.TopLeft);
            }
            documento.Save(stream, false);
        }

        /// <summary>
        /// Lists each object's type, name and text instead of opening FastReport's designer.
        /// </summary>
        public void Design() => new Form { Text = "Design", Controls = { new ListBox { Dock = DockStyle.Fill, DataSource = Todos().Select(o => $"{o.GetType().Name} {o.Name} {o.Text}").ToList() } } }.ShowDialog();
    }

    [Flags]
    public enum PreviewButtons
    {
        Print = 1, Save = 2, Zoom = 4, Navigator = 8, Close = 16
    }

    public enum PreviewClouds
    {
        None
    }

    public enum PreviewExports
    {
        Pdf
    }
}

namespace FastReport.Data
{
    public class DataSourceBase : Base
    {
        internal DataTable Tabela;
        internal DataRow Linha;
    }

    public class Relation : Base
    {
        public string Alias;
        public DataSourceBase ParentDataSource, ChildDataSource;
        public string[] ParentColumns, ChildColumns;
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

    // A locale holds the preview's page caption.
    public static class Res
    {
        internal static string Pagina = "Page {0} of {1}";

        /// <summary>
        /// The whole stream text becomes the page caption format ({0} page, {1} count); FastReport
        /// reads an XML locale of many strings.
        /// </summary>
        public static void LoadLocale(Stream stream) => Pagina = new StreamReader(stream).ReadToEnd().Trim();
    }
}

namespace FastReport.Preview
{
    public class PreviewControl : UserControl
    {
        /// <summary>
        /// These settings are stored but unused: this control only paints pages and has none of the
        /// toolbar that FastReport's preview has.
        /// </summary>
        public PreviewButtons Buttons;
        public PreviewClouds Clouds;
        public PreviewExports Exports;
        public Point PageOffset;
        public string SaveInitialDirectory;
        public UIStyle UIStyle;
        public Report Report;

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
            PdfSharp.Fonts.GlobalFontSettings.FontResolver = new PdfSharp.Snippets.Font.FailsafeFontResolver();
        }

        public bool ShowProgress, Compressed, AllowPrint, EmbeddingFonts;

        public void Dispose()
        {
        }
    }
}

namespace FastReport.MSChart
{
    public class MSChartSeries
    {
        public string XValue, YValue1;
        public Series SeriesSettings;
    }

    public class MSChartObject : Base
    {
        public Chart Chart { get; } = new Chart();
        public List<MSChartSeries> Series { get; } = new List<MSChartSeries>();
        public DataSourceBase DataSource;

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
        Column, Pie
    }

    public class Series
    {
        public string Name;
        public SeriesChartType ChartType;
        public int BorderWidth;
        public Font Font;
    }

    public class Chart
    {
        public List<Series> Series { get; } = new List<Series>();
    }
}
