/*
 * Runs a demo report window. With "grafico" as the first argument it opens a chart report built
 * from small in-memory tables. Otherwise it loads Exemplo.frx from beside the executable and feeds
 * it the Clientes and Pedidos tables, a variable, a master-detail relation and a font size. It
 * then shows the preview and runs the message loop.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using GENOMA.Modelos;
using GENOMA.Modelos.Enums;
using RelatorioFastReport;

namespace Exemplo
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            // With no arguments FirstOrDefault gives null, which takes the template branch.
            frmReport janela = args.FirstOrDefault() == "grafico"
                ? JanelaGrafico()
                : new frmReport(File.ReadAllBytes(Path.Combine(Application.StartupPath, "Exemplo.frx")), Tabelas())
                    .AddVariaveis("Empresa", "Loja Exemplo")
                    .AddRelations("Clientes", "Pedidos", "Id", "ClienteId")
                    .EstiloFonte(TamanhoFonte.Normal);
            janela.ImprimirEmTela();
            Application.Run(janela);
        }

        internal static frmReport JanelaGrafico(TiposDeGraficoReport tipo = TiposDeGraficoReport.Barra) => new frmReport(tipo, Tabela("Emitente", "Nome", "Loja Exemplo"),
            new Grafico(Tabela("Vendas", "Campo,Valor", "Jan", 120, "Fev", 150)),
            new Grafico(Tabela("Metas", "Campo,Valor", "Fev", 160, "Jan", 100), "Vendas.Metas"));

        internal static DataTable[] Tabelas() => new[]
        {
            Tabela("Clientes", "Id,Nome", 1, "Ana", 2, "Bruno"),
            Tabela("Pedidos", "ClienteId,Produto", 1, "Livro", 2, "Caneta", 1, "Mochila")
        };

        // The values fill the columns row after row.
        internal static DataTable Tabela(string nome, string colunas, params object[] valores)
        {
            var tabela = new DataTable(nome);
            string[] nomes = colunas.Split(',');
            // Column types come from the first row's values, so at least one full row is needed or
            // valores[i] is out of range.
            for (int i = 0; i < nomes.Length; i++)
                tabela.Columns.Add(nomes[i], valores[i].GetType());
            // With "Id,Nome" and 1, "Ana", 2, "Bruno" the step is 2, giving the rows (1, Ana) and
            // (2, Bruno).
            for (int i = 0; i < valores.Length; i += nomes.Length)
                tabela.Rows.Add(valores.Skip(i).Take(nomes.Length).ToArray());
            return tabela;
        }
    }
}
