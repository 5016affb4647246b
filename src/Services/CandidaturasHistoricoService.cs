/*
 * Produces an application's timeline and records changes to it. Get reads the stored history rows
 * and payments for one application and turns both into display items with dates and Portuguese
 * descriptions. Every Save overload ends in the one that writes a history row. SaveIfChanged first
 * copies any new values onto the application entity and writes history only when something
 * actually differed.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Helpers;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Models;
using galnevex.Services.Responses;
using InovarDal;
using InovarDal.IdentOrmModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasHistoricoService
    {
        #region GET

        public static Result<List<CandidaturaHistorico>> Get(int idCandidatura)
        {
            List<InovarDal.IdentOrmModel.CandidaturasHistorico> candidaturasHitorico = IdentDataConnection.Select<InovarDal.IdentOrmModel.CandidaturasHistorico>(x => x.IdCandidatura == idCandidatura);
            List<CandidaturaHistorico> result = new List<CandidaturaHistorico>();
            // With no history rows the method returns an empty list at once, so payments are not
            // read either.
            if (candidaturasHitorico == null || !candidaturasHitorico.Any())
            {
                return Result<List<CandidaturaHistorico>>.FromOk(result);
            }

            //anos
            Dictionary<int, string> anosLetivos = CandidaturasConfigService.GetAllAnos().ToDictionary(x => x.Id, z => z.Name);

            // i counts the rows already emitted, so only the earliest row by date is labelled as
            // the pre-registration.
            int i = 0;
            foreach (var candidaturaHistorico in candidaturasHitorico.OrderBy(x => x.Data))
            {
                CandidaturaHistorico item = new CandidaturaHistorico
                {
                    AnoLetivo = candidaturaHistorico.AnoLetivoDestino,
                    Data = candidaturaHistorico.Data,
                    Estado = (EstadoCandidaturaEnum)candidaturaHistorico.Estado,
                    Descricao = i == 0 ? "Pré-inscrição" : ""
                };

                if (anosLetivos.ContainsKey(candidaturaHistorico.AnoEscolarDestino))
                    item.AnoEscolar = anosLetivos[candidaturaHistorico.AnoEscolarDestino];

                // Rows created by the maintenance service get that label instead, even when they
                // are the first row.
                if (candidaturaHistorico.CreatedBy.Equals("Serviço Manutenção", StringComparison.OrdinalIgnoreCase))
                    item.Descricao = "Serviço Manutenção";

                result.Add(item);
                i++;
            }



            //Pagamentos
            List<InovarDal.IdentOrmModel.CandidaturasPagamento> pagamentos = IdentDataConnection.Select<InovarDal.IdentOrmModel.CandidaturasPagamento>(x => x.IdCandidatura == idCandidatura);
            string descFormatPagamento = "Pagamento - {0} ({1}€)";
            foreach (var pagamento in pagamentos.OrderBy(x => x.Data))
            {
                TipoPagamento tipo = (TipoPagamento)pagamento.Tipo;
                string tipoDesc = "";

                switch (tipo)
                {
                    case TipoPagamento.PreInscricao:
                        tipoDesc = "Pré-inscrição";
                        break;
                    case TipoPagamento.Matricula:
                        tipoDesc = "Matrícula";
                        break;
                    case TipoPagamento.Outro:
                        tipoDesc = "Outro";
                        break;
                    // An unknown payment type leaves the type text empty, giving e.g. "Pagamento -
                    // (10€)".
                    default:
                        tipoDesc = "";
                        break;
                }

                CandidaturaHistorico item = new CandidaturaHistorico
                {
                    Data = pagamento.Data,
                    Descricao = string.Format(descFormatPagamento, tipoDesc, pagamento.Valor.ToString("#####.##"))
                };

                result.Add(item);
            }

            return Result<List<CandidaturaHistorico>>.FromOk(result);
        }

        #endregion GET

        #region SAVE

        /// <summary>
        /// Records a state change only, with both destination years stored as 0.
        /// </summary>
        internal static Result<int> Save(IDbConnection db, int idCandidatura, int estado, string user, string ip)
        {
            return Save(db, idCandidatura, 0, 0, estado, user, ip);
        }

        internal static Result<int> Save(IDbConnection db, InovarDal.IdentOrmModel.Candidatura c, string user, string ip)
        {
            return Save(db, c.Id, c.AnoLetivoDestino, c.AnoEscolarDestino, c.Estado, user, ip);
        }

        /// <summary>
        /// Each non-null argument that differs from the entity is copied onto c, and a state change
        /// also stamps DataAlteracaoEstado with the local time. This method writes only the history
        /// row, not c itself, and it discards the result of the history Save.
        /// </summary>
        internal static void SaveIfChanged(IDbConnection db, InovarDal.IdentOrmModel.Candidatura c, int? anoLetivo, int? anoEscolar, EstadoCandidaturaEnum? estado, int? idSubEstado, string user, string ip)
        {
            bool changed = false;

            if (idSubEstado != null && idSubEstado != c.IdSubEstado)
            {
                c.IdSubEstado = idSubEstado;
                changed = true;
            }

            if (estado != null && (int)estado != c.Estado)
            {
                c.Estado = (int)estado;
                c.DataAlteracaoEstado = DateTime.Now;
                changed = true;
            }

            if (anoLetivo != null && anoLetivo != c.AnoLetivoDestino)
            {
                c.AnoLetivoDestino = anoLetivo.Value;
                changed = true;
            }

            if (anoEscolar != null && anoEscolar != c.AnoEscolarDestino)
            {
                c.AnoEscolarDestino = anoEscolar.Value;
                changed = true;
            }

            // The history row is built from c's values after the updates, so fields that did not
            // change are repeated from the entity.
            if (changed)
                Save(db, c.Id, c.AnoLetivoDestino, c.AnoEscolarDestino, c.Estado, user, ip);
        }

        /// <summary>
        /// Appends one history row stamped with the current local time and a user built from user
        /// and ip. Any failure is returned as an error result with the exception's message.
        /// </summary>
        internal static Result<int> Save(IDbConnection db, int idCandidatura, int anoLetivoDest, int anoEscolarDest, int estado, string user, string ip)
        {
            string createdBy = CandidaturasHelper.BuildUser(user, ip);

            try
            {
                InovarDal.IdentOrmModel.CandidaturasHistorico item = new InovarDal.IdentOrmModel.CandidaturasHistorico();
                item.IdCandidatura = idCandidatura;
                item.Data = DateTime.Now;
                item.AnoLetivoDestino = anoLetivoDest;
                item.AnoEscolarDestino = anoEscolarDest;
                item.Estado = estado;
                // The returned id is read from item after db.Save has run.
                db.Save(item, createdBy);

                return Result<int>.FromOk(item.Id);
            }
            catch (Exception ex) { return Result<int>.FromError(ex.Message); }
        }

        #endregion SAVE
    }
}
