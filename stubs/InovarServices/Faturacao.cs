// Stand-in for the invoicing servers, which are not rebuilt: the maker's own invoicing
// (InovarServices.GLOBAL_.FaturacaoService) and the SIGE Web API client
// (InovarServices.API.SIGEWeb.Client.Pagamentos). Both record each invoice in the Faturas table
// of src/Schema.sql, numbered per issuer and year, give it back as a PDF, and compute an ATM
// (Multibanco) reference from the school's entity (Escola.EntidadeMB), the id and the amount.
using System;
using System.Linq;
using Dapper;
using InovarDal;
using InovarMais.Core.Shared;
using InovarServices.API.SIGEWeb.Models;
using Relatorios.Alunos;

namespace InovarServices.API.SIGEWeb.Models
{
    public class ApiSigeResult<T>
    {
        public bool Ok { get; set; }
        public string Message { get; set; }
        public T Value { get; set; }

        internal static ApiSigeResult<T> From(Func<T> f)
        {
            try { return new ApiSigeResult<T> { Ok = true, Value = f() }; }
            catch (Exception ex) { return new ApiSigeResult<T> { Ok = false, Message = ex.Message }; }
        }
    }

    internal static class Faturas
    {
        /// <summary>Records the invoice and returns its id; the number is "issuer year/sequence".</summary>
        internal static ApiFaturarResposta Faturar(string emissor, ApiFaturarDados dados)
        {
            if (dados == null || dados.Valor <= 0) throw new ArgumentException("Dados de faturação inválidos.");
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                int ano = DateTime.Today.Year;
                int seq = db.ExecuteScalar<int>("SELECT COUNT(*) FROM Faturas WHERE Emissor = @emissor AND substr(Data, 1, 4) = @ano", new { emissor, ano = ano.ToString() }) + 1;
                long id = db.ExecuteScalar<long>(
                    "INSERT INTO Faturas (Numero, Emissor, IdCandidatura, Nome, Nif, Morada, CodigoPostal, Localidade, Email, Valor, Data) " +
                    "VALUES (@numero, @emissor, @Id, @Nome, @Nif, @Morada, @CodigoPostal, @Localidade, @Email, @Valor, @data); SELECT last_insert_rowid()",
                    new { numero = $"{emissor} {ano}/{seq}", emissor, dados.Id, dados.Nome, dados.Nif, dados.Morada, dados.CodigoPostal, dados.Localidade, dados.Email, dados.Valor, data = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") });
                return new ApiFaturarResposta { IdDocumento = id };
            }
        }

        /// <summary>The invoice as a PDF; null when there is no invoice with that id.</summary>
        internal static byte[] Documento(long id)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var f = db.Query("SELECT Numero, Nome, Nif, Morada, CodigoPostal, Localidade, Valor, Data FROM Faturas WHERE Id = @id", new { id }).FirstOrDefault();
                if (f == null) return null;
                var html = $"<div>Fatura {f.Numero}</div><div>Data: {f.Data}</div><div>{f.Nome} - NIF {f.Nif}</div><div>{f.Morada}, {f.CodigoPostal} {f.Localidade}</div><div>Pré-inscrição: {Convert.ToDecimal(f.Valor):0.00} €</div>";
                var report = new HTML();
                report.SetFormula(new HTML.Formula { Content = html, Id = f.Numero }, null);
                return report.Export(DownloadContentType.Pdf);
            }
        }

        /// <summary>
        /// The ATM reference: seven digits of the id followed by two check digits, 98 less the
        /// remainder by 97 of entity, id and amount in cents.
        /// </summary>
        internal static ApiRefMBResposta Referencia(int id, decimal valor)
        {
            if (valor <= 0) throw new ArgumentException("Montante inválido.");
            string entidade;
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                entidade = db.ExecuteScalar<string>("SELECT EntidadeMB FROM Escola ORDER BY Id LIMIT 1");
            if (string.IsNullOrWhiteSpace(entidade)) throw new InvalidOperationException("A escola não tem entidade Multibanco.");
            string baseRef = (id % 10000000).ToString("D7");
            var resto = System.Numerics.BigInteger.Parse(entidade + baseRef + ((long)Math.Round(valor * 100)).ToString("D8")) % 97;
            return new ApiRefMBResposta { Entidade = entidade, Referencia = baseRef + (98 - (int)resto).ToString("D2"), Valor = valor };
        }
    }
}

namespace InovarServices.API.SIGEWeb.Client
{
    public class Pagamentos
    {
        public ApiSigeResult<ApiFaturarResposta> PreInscricaoFaturar(ApiFaturarDados dados) => ApiSigeResult<ApiFaturarResposta>.From(() => Faturas.Faturar("SIGE", dados));

        public ApiSigeResult<ApiRefMBResposta> PreInscricaoPedidoMB(int id, decimal valor) => ApiSigeResult<ApiRefMBResposta>.From(() => Faturas.Referencia(id, valor));

        public byte[] GetDocumento(long idDocumento) => Faturas.Documento(idDocumento);
    }
}

namespace InovarServices.GLOBAL_
{
    public class FaturacaoService
    {
        public ApiSigeResult<ApiFaturarResposta> PreInscricaoFaturar(ApiFaturarDados dados) => ApiSigeResult<ApiFaturarResposta>.From(() => Faturas.Faturar("FT", dados));

        public ApiSigeResult<ApiRefMBResposta> GetPedidoReferencia(int id, decimal valor) => ApiSigeResult<ApiRefMBResposta>.From(() => Faturas.Referencia(id, valor));

        public byte[] GetDocumento(long idDocumento) => Faturas.Documento(idDocumento);
    }
}
