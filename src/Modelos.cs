/*
 * Plain data holders. Grafico pairs a DataTable with the table path a chart series reads, and
 * AnexoEmail holds file bytes with a type and a name. Enums cover chart type, font size and
 * attachment type.
 */
using System.Data;
using GENOMA.Modelos.Enums;

namespace GENOMA.Modelos
{
    public class Grafico
    {
        // The series reads nomeTabelaRelation, e.g. "Vendas.Metas" for Metas reached from Vendas.
        public Grafico(DataTable dataTable, string nomeTabelaRelation = null)
        {
            DataTable = dataTable;
            // Without a path the series reads the table itself, so a table named "Vendas" gives
            // "Vendas"; then a null dataTable throws here.
            NomeTabelaRelation = nomeTabelaRelation ?? dataTable.TableName;
        }

        public DataTable DataTable { get; }
        public string NomeTabela => DataTable.TableName;
        public string NomeTabelaRelation { get; }
    }

    public class AnexoEmail
    {
        public AnexoEmail(byte[] arquivo)
        {
            Arquivo = arquivo;
        }

        public byte[] Arquivo { get; }
        public TipoAnexoEmail TipoDeAnexo { get; set; }
        public string NomeArquivo { get; set; }
    }
}

namespace GENOMA.Modelos.Enums
{
    public enum TiposDeGraficoReport
    {
        Barra, Pizza
    }

    public enum TamanhoFonte
    {
        Pequena, Normal, Grande
    }

    public enum TipoAnexoEmail
    {
        PDF
    }
}
