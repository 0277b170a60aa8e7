/*
 * Wraps a FastReport report in a form that previews, prints or exports it to PDF. Each constructor
 * builds the shared report field from a template and DataTables. The file-based path binds bands
 * to sources, while the chart path uses the embedded Grafico template and adds a relation and one
 * chart series per dataset. The chainable AddVariaveis, AddRelations and EstiloFonte methods edit
 * that same report, so they belong after construction and before an output method. The output
 * methods raise PreCompile just before the report is printed, shown or prepared and PosCompile
 * right after.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FastReport;
using FastReport.Data;
using FastReport.DataVisualization.Charting;
using FastReport.MSChart;
using FastReport.Preview;
using FastReport.Utils;
using GENOMA.Modelos;
using GENOMA.Modelos.Enums;
using RelatorioFastReport.Properties;

namespace RelatorioFastReport
{
    public partial class frmReport : Form
    {
        /// <summary>
        /// Starting with empty delegates lets the events be raised without a null check even when
        /// nobody subscribes.
        /// </summary>
        public event EventHandler<FastReportEventArgs> PreCompile = delegate { };
        public event EventHandler<FastReportEventArgs> PosCompile = delegate { };

        private Report report;
        /// <summary>
        /// Maps the caller's chart kind to a series type; any kind missing here makes the lookups
        /// in ImprimirGrafico throw KeyNotFoundException.
        /// </summary>
        private Dictionary<TiposDeGraficoReport, SeriesChartType> dicChart = new Dictionary<TiposDeGraficoReport, SeriesChartType>()
        {
            {TiposDeGraficoReport.Barra, SeriesChartType.Column}
          , {TiposDeGraficoReport.Pizza, SeriesChartType.Pie}
        };

        public frmReport(TiposDeGraficoReport tipoGrafico, DataTable emitente, params Grafico[] dadosGrafico)
        {
            InitializeComponent();
            ImprimirGrafico(tipoGrafico, emitente, dadosGrafico);
        }

        public frmReport(byte[] arquivoFrx, params DataTable[] dt)
        {
            InitializeComponent();
            CarregarRelatorio(arquivoFrx, dt);
        }

        private Report MontarReport(byte[] arquivoFrx, params DataTable[] dt)
        {
            // Loads the Brazilian Portuguese locale for FastReport's own UI texts before the
            // report is built.
            Res.LoadLocale(new MemoryStream(Resources.Portuguese__Brazil_));

            DataSet dsReport = new DataSet();
            // Null tables are skipped, so a null emitente in the chart path is simply left out; a
            // table already owned by another DataSet makes Tables.Add throw ArgumentException.
            dt.ToList().ForEach(table =>
            {
                if (table != null)
                    dsReport.Tables.Add(table);
            });

            // Gerar relatório
            report = new Report();
            report.Load(new MemoryStream(arquivoFrx));
            // Sources, registered data and relations stored in the template are dropped, so only
            // the tables passed in become data sources.
            report.Dictionary.ClearRegisteredData();
            report.Dictionary.DataSources.Clear();
            report.Dictionary.Relations.Clear();
            report.RegisterData(dsReport, true);

            // Template parameters are removed; only those added through AddVariaveis remain.
            report.Parameters.Clear();

            return report;
        }

        /// <summary>
        /// Only while a debugger is attached does it offer the designer; it returns false just for
        /// Cancel, which ImprimirEmTela treats as abort.
        /// </summary>
        private bool DesignReport(Report report)
        {
            if (Debugger.IsAttached)
            {
                DialogResult dr = MessageBox.Show("Deseja Abrir Design do Relatório?", "Design...", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dr == DialogResult.Yes)
                {
                    report.Design();
                }

                return dr != DialogResult.Cancel;
            }

            return true;
        }

        /// <summary>
        /// The parameter type comes from the value's runtime type, so a null value throws here.
        /// </summary>
        public frmReport AddVariaveis(string nomeVariavel, object valorVariavel)
        {
            report.Parameters.Add(new Parameter(nomeVariavel)
            {
                DataType = valorVariavel.GetType()
                  , Value = valorVariavel
            });

            return this;
        }

        /// <summary>
        /// Example: AddRelations("Pedido", "Item", "Id") relates Pedido.Id to Item.Id under the
        /// alias Pedido_Item; the child column defaults to the parent column name.
        /// </summary>
        public frmReport AddRelations(string nomeTabelaPai, string nomeTabelaFilho, string nomeCampo, string nomeCampoFilho = null)
        {
            DataSourceBase dsPai = report.Dictionary.DataSources.Cast<DataSourceBase>().FirstOrDefault(x => x.Name == nomeTabelaPai);
            DataSourceBase dsFilho = report.Dictionary.DataSources.Cast<DataSourceBase>().FirstOrDefault(x => x.Name == nomeTabelaFilho);

            //Cria Relations
            Relation relation = new Relation()
            {
                Alias = $"{nomeTabelaPai}_{nomeTabelaFilho}"
                  , ChildColumns = new[] { nomeCampoFilho ?? nomeCampo }
                  , ChildDataSource = dsFilho
                  , ParentColumns = new[] { nomeCampo }
                  , ParentDataSource = dsPai
                  , Parent = report.Dictionary
            };
            report.Dictionary.Relations.Add(relation);

            return this;
        }

        /// <summary>
        /// Replaces every report style with the embedded style sheet for the chosen size, then
        /// reapplies styles to all objects.
        /// </summary>
        public frmReport EstiloFonte(TamanhoFonte fonte)
        {
            byte[] resource = null;

            switch (fonte)
            {
                case TamanhoFonte.Pequena:
                    resource = Resources.Fonte_Pequena;
                    break;
                case TamanhoFonte.Normal:
                    resource = Resources.Fonte_Normal;
                    break;
                case TamanhoFonte.Grande:
                    resource = Resources.Fonte_Grande;
                    break;
            }

            report.Styles.Clear();
            report.Styles.Load(new MemoryStream(resource));
            report.ApplyStyles();

            return this;
        }

        private void CarregarRelatorio(byte[] arquivoFrx, params DataTable[] dt)
        {
            report = MontarReport(arquivoFrx, dt);

            // A DataBand is bound to the source whose name equals its Tag, so templates pick a
            // band's table through Tag.
            foreach (DataSourceBase dataSource in report.Dictionary.DataSources)
            {
                report.AllObjects?.OfType<DataBand>().Where(x => x.Tag == dataSource.Name).ToList().ForEach(dataBand => dataBand.DataSource = dataSource);
            }
        }

        private void ImprimirGrafico(TiposDeGraficoReport tipoGrafico, DataTable emitente, params Grafico[] dadosGrafico)
        {
            // The emitente table is registered after all chart tables.
            report = MontarReport(Resources.Grafico, dadosGrafico.Select(x => x.DataTable).Concat(new[] { emitente }).ToArray());

            // dsPrimario is the first registered source, in dictionary order, named by any chart
            // dataset; dsFilho is the first other one, and the relation below makes it the parent
            // through the Campo column.
            DataSourceBase dsPrimario = report.Dictionary.DataSources.Cast<DataSourceBase>().FirstOrDefault(x => dadosGrafico.Select(y => y.NomeTabela).Contains(x.Name));
            DataSourceBase dsFilho = report.Dictionary.DataSources.Cast<DataSourceBase>().FirstOrDefault(x => dadosGrafico.Where(y => y.NomeTabela != dsPrimario.Name).Select(z=>z.NomeTabela).Contains(x.Name));

            //Cria Relations
            Relation relation = new Relation()
            {
                Alias = string.Join("_", dadosGrafico.Select(x => x.NomeTabela))
                  , ChildColumns  = new[] { "Campo" }
                  , ChildDataSource = dsPrimario
                  , ParentColumns = new[] { "Campo" }
                  , ParentDataSource = dsFilho
                  , Parent = report.Dictionary
            };
            report.Dictionary.Relations.Add(relation);

            // The Grafico template is expected to hold an MSChartObject named MSChart.
            MSChartObject chart =  (MSChartObject)report.FindObject("MSChart");

            // Both the underlying chart series and FastReport's series wrappers are cleared so
            // only the series added below exist, kept in step with each other.
            chart.Chart.Series.Clear();
            chart.Series.Clear();

            chart.DataSource = dsPrimario;

            dadosGrafico.ToList().ForEach(x =>
            {
                // AddSeries appends, so the last series in the list is the one just created.
                chart.AddSeries(dicChart[tipoGrafico]);

                var ser = chart.Series.Cast<MSChartSeries>().LastOrDefault();
                // With NomeTabelaRelation X, the series reads [X.Campo] on the axis and [X.Valor]
                // as the value.
                ser.XValue = "[" + x.NomeTabelaRelation + ".Campo]";
                ser.YValue1 = "[" + x.NomeTabelaRelation + ".Valor]";

                ser.SeriesSettings.Name = x.NomeTabela;
                ser.SeriesSettings.ChartType = dicChart[tipoGrafico];
                ser.SeriesSettings.BorderWidth = 2;
                ser.SeriesSettings.Font = new Font("Microsoft Sans Serif", 7f);
            });
        }

        public void ImprimirEmImpressora()
        {
            report.Preview = frpViewer;
            // Turning off the built-in dialog avoids a second prompt inside Print; the events and
            // printing run only when the user confirms the explicit dialog.
            report.PrintSettings.ShowDialog = false;

            if (report.ShowPrintDialog(out _))
            {
                PreCompile(this, new FastReportEventArgs(report));
                report.Print();
                PosCompile(this, new FastReportEventArgs(report));
            }
        }

        public void ImprimirEmTela()
        {
            // Cancel in the debug design prompt closes the form without showing anything.
            if(!DesignReport(report))
            {
                Close();
                return;
            }
            report.Preview = frpViewer;
            PreCompile(this, new FastReportEventArgs(report));
            // Show renders into frpViewer because Preview was set just above.
            report.Show();
            PosCompile(this, new FastReportEventArgs(report));

            BringToFront();
            Show();
        }

        public byte[] ObterPDF()
        {
            report.Preview = frpViewer;
            PreCompile(this, new FastReportEventArgs(report));
            // Prepare fills the viewer, and the export below reads that prepared report from the
            // viewer.
            report.Prepare();
            PosCompile(this, new FastReportEventArgs(report));
            MemoryStream memoryStream = new MemoryStream();
            using (FastReport.Export.Pdf.PDFExport pdfExport = new FastReport.Export.Pdf.PDFExport())
            {
                pdfExport.ShowProgress = false;
                pdfExport.Compressed = true;
                pdfExport.AllowPrint = true;
                pdfExport.EmbeddingFonts = true;
                frpViewer.Report.Export(pdfExport, memoryStream);
            }

            return memoryStream.ToArray();
        }

        /// <summary>
        /// The attachment carries a fresh PDF, so its events fire again on each call.
        /// </summary>
        public AnexoEmail ObterAnexoEmail(string nomeAnexo) => new AnexoEmail(ObterPDF())
        {
            TipoDeAnexo = TipoAnexoEmail.PDF
          , NomeArquivo = nomeAnexo
        };

        private void frmReport_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview, set in the designer, lets the form see keys before the viewer does.
            if (e.KeyCode == Keys.Escape)
            {
                e.Handled = true;
                Close();
            }
            else if (e.KeyCode == Keys.S && e.Control)
            {
                e.Handled = true;

                using (var sfd = new SaveFileDialog() { Filter = "Arquivos PDF (*.pdf)|*.pdf" })
                {
                    if (sfd.ShowDialog() == DialogResult.Cancel)
                        return;

                    // Saving rebuilds the PDF through ObterPDF, raising PreCompile and PosCompile
                    // once more.
                    File.WriteAllBytes(sfd.FileName, ObterPDF());
                }
            }
        }
    }
}
