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
            frmReport janela;
            if (args.Length > 0 && args[0] == "grafico")
            {
                janela = new frmReport(TiposDeGraficoReport.Barra, Tabela("Emitente", "Nome", "Loja Exemplo"),
                    new Grafico(Tabela("Vendas", "Campo,Valor", "Jan", 120, "Fev", 150)),
                    new Grafico(Tabela("Metas", "Campo,Valor", "Jan", 100, "Fev", 160), "Vendas.Metas"));
            }
            else
            {
                byte[] modelo = File.ReadAllBytes(Path.Combine(Application.StartupPath, "Exemplo.frx"));
                janela = new frmReport(modelo, Tabela("Clientes", "Id,Nome", 1, "Ana", 2, "Bruno"),
                        Tabela("Pedidos", "ClienteId,Produto", 1, "Livro", 2, "Caneta", 1, "Mochila"))
                    .AddVariaveis("Empresa", "Loja Exemplo")
                    .AddRelations("Clientes", "Pedidos", "Id", "ClienteId")
                    .EstiloFonte(TamanhoFonte.Normal);
            }

            janela.ImprimirEmTela();
            Application.Run(janela);
        }

        // The values fill the columns row after row.
        private static DataTable Tabela(string nome, string colunas, params object[] valores)
        {
            var tabela = new DataTable(nome);
            string[] nomes = colunas.Split(',');
            for (int i = 0; i < nomes.Length; i++)
                tabela.Columns.Add(nomes[i], valores[i].GetType());
            for (int i = 0; i < valores.Length; i += nomes.Length)
                tabela.Rows.Add(valores.Skip(i).Take(nomes.Length).ToArray());
            return tabela;
        }
    }
}
