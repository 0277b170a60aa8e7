// Stand-in for the FastReport library, which no registry here serves: only the members that
// frmReport calls, laying a plain XML template out as lines of text on A4 pages.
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

        public string Name { get; set; }
        public Base Parent { get; set; }
        public string Tag { get; set; }

        internal IEnumerable<Base> Todos() => Objetos.SelectMany(o => new[] { o }.Concat(o.Todos()));
    }

    public class DataBand : Base
    {
        public DataSourceBase DataSource { get; set; }
    }

    public class Parameter : Base
    {
        public Parameter(string name)
        {
            Name = name;
        }

        public Type DataType { get; set; }
        public object Value { get; set; }
    }

    public class StyleCollection : Dictionary<string, Font>
    {
        public void Load(Stream stream)
        {
            foreach (XElement estilo in XElement.Load(stream).Elements())
                this[(string)estilo.Attribute("Name")] = new Font("Arial", (float)estilo.Attribute("Size"));
        }
    }

    public class PrintSettings
    {
        public bool ShowDialog { get; set; } = true;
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
            set
            {
                preview = value;
                value.Report = this;
            }
        }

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

        public void RegisterData(DataSet data, bool enabled)
        {
            foreach (DataTable tabela in data.Tables)
                Dictionary.DataSources.Add(new DataSourceBase { Name = tabela.TableName, Tabela = tabela });
        }

        public void ApplyStyles()
        {
            foreach (Base objeto in Todos().Where(o => o.Style != null && Styles.ContainsKey(o.Style)))
                objeto.Fonte = Styles[objeto.Style];
        }

        public Base FindObject(string name) => Todos().FirstOrDefault(o => o.Name == name);

        public void Prepare()
        {
            Dictionary.DataSources.ForEach(d => d.Linha = d.Tabela.Rows.Cast<DataRow>().FirstOrDefault());
            var linhas = new List<Linha>();
            Imprimir(this, linhas);

            Paginas = new List<List<Linha>> { new List<Linha>() };
            float y = Margem;
            foreach (Linha linha in linhas)
            {
                float altura = linha.Fonte.SizeInPoints * 1.5f;
                if (y + altura > Altura - 2 * Margem && Paginas.Last().Any())
                {
                    Paginas.Add(new List<Linha>());
                    y = Margem;
                }
                linha.Y = y;
                y += altura;
                Paginas.Last().Add(linha);
            }
            for (int i = 0; i < Paginas.Count; i++)
                Paginas[i].Add(new Linha { Texto = string.Format(Res.Get("Pagina", "Page {0} of {1}"), i + 1, Paginas.Count), Fonte = SystemFonts.DefaultFont, Y = Altura - Margem });
        }

        private void Imprimir(Base objeto, List<Linha> linhas)
        {
            DataSourceBase fonte = (objeto as DataBand)?.DataSource;
            var grafico = objeto as MSChartObject;
            if (fonte != null)
            {
                Base acima = objeto.Parent;
                while (acima != null && (acima as DataBand)?.DataSource == null)
                    acima = acima.Parent;
                DataSourceBase externa = (acima as DataBand)?.DataSource;
                Relation relacao = Dictionary.Relations.FirstOrDefault(r => r.ChildDataSource == fonte && externa != null && r.ParentDataSource == externa);
                foreach (DataRow linha in fonte.Tabela.Rows)
                {
                    if (relacao != null && Pai(relacao, linha) != relacao.ParentDataSource.Linha)
                        continue;
                    fonte.Linha = linha;
                    ImprimirConteudo(objeto, linhas);
                }
            }
            else if (grafico != null)
            {
                foreach (MSChartSeries serie in grafico.Series)
                {
                    IEnumerable<string> pontos = grafico.DataSource.Tabela.Rows.Cast<DataRow>().Select(linha =>
                    {
                        grafico.DataSource.Linha = linha;
                        return Avaliar(serie.XValue) + "=" + Avaliar(serie.YValue1);
                    });
                    linhas.Add(new Linha { Texto = $"{serie.SeriesSettings.Name} ({serie.SeriesSettings.ChartType}): {string.Join("; ", pontos)}", Fonte = serie.SeriesSettings.Font });
                }
            }
            else
            {
                ImprimirConteudo(objeto, linhas);
            }
        }

        private void ImprimirConteudo(Base objeto, List<Linha> linhas)
        {
            if (objeto.Text != null)
                linhas.Add(new Linha { Texto = Avaliar(objeto.Text), Fonte = objeto.Fonte ?? SystemFonts.DefaultFont });
            objeto.Objetos.ForEach(o => Imprimir(o, linhas));
        }

        // [Nome] is a parameter, [Tabela.Campo] a column of the current row and [Filho.Pai.Campo] a
        // column of the parent row that the relation reaches from the child's current row.
        private string Avaliar(string texto) => Regex.Replace(texto, @"\[([^\]]+)\]", m =>
        {
            string[] nomes = m.Groups[1].Value.Split('.');
            if (nomes.Length == 1)
                return Parameters.FirstOrDefault(p => p.Name == nomes[0])?.Value?.ToString() ?? "";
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
            Preview.AutoScrollMinSize = new Size((int)(Largura * 4 / 3) + 2 * Preview.PageOffset.X, (int)(Altura * 4 / 3 + Preview.PageOffset.Y) * Paginas.Count);
            Preview.Invalidate();
        }

        public bool ShowPrintDialog(out PrinterSettings printerSettings)
        {
            using (var dialogo = new PrintDialog { PrinterSettings = new PrinterSettings() })
            {
                bool escolheu = dialogo.ShowDialog() == DialogResult.OK;
                printerSettings = impressora = dialogo.PrinterSettings;
                return escolheu;
            }
        }

        public void Print()
        {
            if (PrintSettings.ShowDialog && !ShowPrintDialog(out impressora))
                return;
            Prepare();
            int pagina = 0;
            using (var documento = new PrintDocument { PrinterSettings = impressora ?? new PrinterSettings(), PrintController = new StandardPrintController() })
            {
                documento.PrintPage += (s, e) =>
                {
                    Desenhar(e.Graphics, pagina, 0, 0);
                    e.HasMorePages = ++pagina < Paginas.Count;
                };
                documento.Print();
            }
        }

        public void Export(PDFExport export, Stream stream)
        {
            var documento = new PdfDocument();
            documento.Options.NoCompression = !export.Compressed;
            foreach (List<Linha> pagina in Paginas)
            {
                PdfPage pdfPage = documento.AddPage();
                using (XGraphics grafico = XGraphics.FromPdfPage(pdfPage))
                    foreach (Linha linha in pagina)
                        grafico.DrawString(linha.Texto, new XFont(linha.Fonte.Name, linha.Fonte.SizeInPoints), XBrushes.Black, Margem, linha.Y, XStringFormats.TopLeft);
            }
            documento.Save(stream, false);
        }

        public void Design()
        {
            using (var janela = new Form { Text = "Design" })
            {
                var lista = new ListBox { Dock = DockStyle.Fill };
                lista.Items.AddRange(Todos().Select(o => $"{o.GetType().Name} {o.Name} {o.Text}").ToArray());
                janela.Controls.Add(lista);
                janela.ShowDialog();
            }
        }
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
