/*
 * xUnit tests that drive frmReport end to end. They build it from Exemplo.frx and the sample
 * tables, export PDFs and read them back with the pdftotext command. A WinForms timer clicks
 * through whatever modal dialog opens. The checks cover tables, variables, relations, font sizes,
 * charts, attachments, screen preview, printing, keys and compile events.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using GENOMA.Modelos.Enums;
using RelatorioFastReport;
using Xunit;
using static Exemplo.Program;

namespace Testes
{
    public class TestesFrmReport
    {
        /// <summary>
        /// Exemplo.frx is read from the working directory, and extra tables follow Clientes and
        /// Pedidos.
        /// </summary>
        private static frmReport Relatorio(params DataTable[] outras) => new frmReport(File.ReadAllBytes("Exemplo.frx"), Tabelas().Concat(outras).ToArray());

        // The PDF's text, its lines joined by "|".
        private static string Texto(byte[] pdf, string opcoes = "-layout")
        {
            // Every call overwrites teste.pdf; "-" sends pdftotext's output to standard output.
            File.WriteAllBytes("teste.pdf", pdf);
            var pdftotext = Process.Start(new ProcessStartInfo("pdftotext", opcoes + " teste.pdf -") { RedirectStandardOutput = true, UseShellExecute = false });
            return string.Join("|", pdftotext.StandardOutput.ReadToEnd().Split('\n').Select(l => l.Trim()).Where(l => l != ""));
        }

        // Answers each modal dialog that opens with its OK (or Cancel) button, after preencher.
        private static Timer Responder(List<Form> vistos, bool aceitar, Action<Form> preencher = null)
        {
            // A Forms timer ticks on the UI thread, so it still fires inside a modal dialog's
            // message loop; disposing it through using stops it.
            var timer = new Timer { Interval = 300, Enabled = true };
            timer.Tick += (s, e) =>
            {
                Form dialogo = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && !vistos.Contains(f));
                if (dialogo == null)
                    return;
                // Recording the dialog first keeps a later tick from answering it again while it
                // closes.
                vistos.Add(dialogo);
                preencher?.Invoke(dialogo);
                (aceitar ? dialogo.AcceptButton : dialogo.CancelButton).PerformClick();
            };
            return timer;
        }

        [Fact]
        public void ModeloRegistraTabelasPulaNulaERecusaNomeRepetido()
        {
            // A null table is expected to be skipped. Without a relation, each client lists all
            // three orders and the name after the dash is empty.
            string texto = Texto(Relatorio((DataTable)null).ObterPDF());
            Assert.Contains("Ana|Livro -|Caneta -|Mochila -|Bruno|Livro -", texto);
            Assert.EndsWith("Página 1 de 1", texto);
            // A second Clientes table must throw DuplicateNameException, as DataSet does for a
            // repeated table name.
            Assert.Throws<DuplicateNameException>(() => Relatorio(Tabela("Clientes", "Id", 3)));
        }

        [Fact]
        public void VariavelImprimeOValorENuloLancaExcecao()
        {
            frmReport relatorio = Relatorio().AddVariaveis("Empresa", "Loja Teste");
            Assert.StartsWith("Clientes de Loja Teste|", Texto(relatorio.ObterPDF()));
            Assert.Throws<NullReferenceException>(() => relatorio.AddVariaveis("Outra", null));
        }

        [Fact]
        public void RelacaoFiltraODetalhePeloMestre()
        {
            string texto = Texto(Relatorio().AddRelations("Clientes", "Pedidos", "Id", "ClienteId").ObterPDF());
            // ClienteId 1 gives Ana Livro and Mochila, and ClienteId 2 gives Bruno only Caneta.
            Assert.Contains("|Ana|Livro - Ana|Mochila - Ana|Bruno|Caneta - Bruno|", texto);
        }

        [Fact]
        public void EstiloFonteMudaOTamanhoDaFonte()
        {
            float[] alturas = new[] { TamanhoFonte.Pequena, TamanhoFonte.Normal, TamanhoFonte.Grande }.Select(tamanho =>
            {
                // In -bbox output each word has xMin, yMin, xMax and yMax attributes. After
                // splitting on quotes, the item before ">Ana<" is yMax and five before it is yMin,
                // so their difference is the word's height.
                string[] caixa = Texto(Relatorio().EstiloFonte(tamanho).ObterPDF(), "-bbox").Split('"');
                int ana = Array.FindIndex(caixa, c => c.StartsWith(">Ana<"));
                return float.Parse(caixa[ana - 1]) - float.Parse(caixa[ana - 5]);
            }).ToArray();
            Assert.True(alturas[0] < alturas[1] && alturas[1] < alturas[2], string.Join(" ", alturas));
        }

        [Fact]
        public void GraficoTemUmaSeriePorTabela()
        {
            // Metas is given Fev before Jan yet must print Jan=100; Fev=160, following the Vendas
            // rows through the "Vendas.Metas" path.
            Assert.StartsWith("Loja Exemplo|Vendas (Column): Jan=120; Fev=150|Metas (Column): Jan=100; Fev=160|", Texto(JanelaGrafico().ObterPDF()));
            Assert.Contains("(Pie)", Texto(JanelaGrafico(TiposDeGraficoReport.Pizza).ObterPDF()));
        }

        [Fact]
        public void PdfEAnexoTrazemORelatorio()
        {
            var anexo = Relatorio().ObterAnexoEmail("relatorio.pdf");
            Assert.Equal((TipoAnexoEmail.PDF, "relatorio.pdf"), (anexo.TipoDeAnexo, anexo.NomeArquivo));
            Assert.Contains("|Bruno|", Texto(anexo.Arquivo));
        }

        [Fact]
        public void TelaMostraORelatorioPreparado()
        {
            frmReport janela = Relatorio();
            Control visualizador = janela.Controls[0];
            janela.ImprimirEmTela();
            var imagem = new Bitmap(300, 300);
            visualizador.DrawToBitmap(imagem, new Rectangle(0, 0, 300, 300));
            Assert.True(janela.Visible);
            // Some pixel on row 70 between x 50 and 149 must be dark, meaning text was painted on
            // the white page.
            Assert.Contains(Enumerable.Range(50, 100), x => imagem.GetPixel(x, 70).GetBrightness() < 0.5);
            janela.Close();
        }

        [Fact]
        public void ImpressoraImprimeComUmDialogoECancelarNaoImprime()
        {
            // The printer is expected to write each job as a PDF into HOME/PDF, which is emptied
            // first.
            string pasta = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Directory.CreateDirectory(pasta);
            Array.ForEach(Directory.GetFiles(pasta), File.Delete);
            var vistos = new List<Form>();
            frmReport relatorio = Relatorio();
            using (Responder(vistos, false))
                relatorio.ImprimirEmImpressora();
            using (Responder(vistos, true))
                relatorio.ImprimirEmImpressora();
            Assert.Equal(2, vistos.Count);
            // Polls up to 100 times at 300 ms for the file, then waits two seconds more for it to
            // finish; Single shows the cancelled job left nothing.
            for (int i = 0; i < 100 && Directory.GetFiles(pasta).Length == 0; i++)
                System.Threading.Thread.Sleep(300);
            System.Threading.Thread.Sleep(2000);
            Assert.Contains("|Bruno|", Texto(File.ReadAllBytes(Directory.GetFiles(pasta).Single())));
        }

        [Fact]
        public void TeclasSalvamOPdfEFecham()
        {
            string arquivo = Path.GetFullPath("salvo.pdf");
            File.Delete(arquivo);
            frmReport janela = Relatorio();
            janela.Show();
            var vistos = new List<Form>();
            using (Responder(vistos, false))
                Tecla(janela, Keys.Control | Keys.S);
            Assert.False(File.Exists(arquivo));
            // The save dialog's one editable combo box gets the full path as the file name.
            using (Responder(vistos, true, d => d.Controls.OfType<ComboBox>().Single(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = arquivo))
                Tecla(janela, Keys.Control | Keys.S);
            Assert.Contains("|Bruno|", Texto(File.ReadAllBytes(arquivo)));
            Tecla(janela, Keys.Escape);
            Assert.True(janela.IsDisposed);
        }

        /// <summary>
        /// OnKeyDown is protected, so reflection calls it as if the key were pressed on the form.
        /// </summary>
        private static void Tecla(Form janela, Keys tecla) => typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(janela, new object[] { new KeyEventArgs(tecla) });

        [Fact]
        public void EventosCercamCadaPreparo()
        {
            var chamadas = new List<string>();
            frmReport relatorio = Relatorio();
            relatorio.PreCompile += (s, e) => chamadas.Add("Pre" + (e.Report != null));
            relatorio.PosCompile += (s, e) => chamadas.Add("Pos" + (e.Report != null));
            relatorio.ObterPDF();
            relatorio.ImprimirEmTela();
            // The PDF and the screen output each raise PreCompile then PosCompile, both with a
            // report.
            Assert.Equal(new[] { "PreTrue", "PosTrue", "PreTrue", "PosTrue" }, chamadas);
            relatorio.Close();
        }
    }
}
