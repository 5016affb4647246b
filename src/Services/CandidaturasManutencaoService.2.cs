using InovarServices;
using InovarServices.EnsinoBasico;
using InovarServices.GLOBAL_;
using ServiceStack.OrmLite;
using InovarDal;
using InovarDal.IdentOrmModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using galnevex.Services.Models;
using galnevex.Services.Candidaturas.Enums;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasManutencaoService
    {

        /// <summary>
        /// Runs only in advanced mode. The work is started in a fire-and-forget task, so the caller
        /// never waits and never sees any error from it.
        /// </summary>
        public static void ServicoManutencaoCandidaturas()
        {
            try
            {
                if (!CandidaturasConfigService.IsModoAvancado())
                    return;

                Task.Factory.StartNew(() =>
                {
                    TratamentoCandidaturasForaPrazoPagamento();
                });
            } catch (Exception ex) { 
            }
        }

        /// <summary>
        /// Anula candidaturas a aguardar pagamento há mais dias úteis do que o prazo existente na config.
        /// </summary>
        private static void TratamentoCandidaturasForaPrazoPagamento()
        {
            try
            {
                // Holidays for the active academic year are skipped when counting business days
                // back for the deadline.
                Dictionary<DateTime, string> diasFeriados = FeriadosService.DaFeriadosAnoLetivoGuardadosAsDictionary(new AnoLectivoService().GetAnoLectivoActivo(1));

                using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
                {
                    // The configured payment period in business days. Example: 5 days counted back
                    // from a Monday with no holidays gives the previous Monday.
                    int prazoPagamento = db.GetScalar<CandidaturasConfig, int>(x => x.PrazoDiasPagamento);

                    DateTime dataMax = System.DateTime.Now.AddWorkDays(-prazoPagamento, diasFeriados);

                    // Applications with no recorded status-change date are never cancelled here.
                    var lCandi = db.SelectParam<Candidatura>(x => x.Estado == (int)EstadoCandidaturaEnum.AguardaPagamento && x.DataAlteracaoEstado != null && x.DataAlteracaoEstado < dataMax);

                    //Caso não haja nada, termina
                    if (!lCandi.Any())
                        return;

                    foreach (var cand in lCandi)
                    {
                        // Each application is cancelled before its notification email is sent. An
                        // exception at any point ends the whole run silently, leaving the
                        // remaining applications for a later run.
                        CandidaturaService.UpdateCandidatura(db, cand, EstadoCandidaturaEnum.Anulada, null, null, "Serviço Manutenção", "");
                        CandidaturasComunicarService.TrySendEmailFaltaPagamento(cand, "Serviço Manutenção");
                    }
                }
            }
            catch (Exception ex)
            {
            }
        }

        private static void EliminaCandidaturasPorPagar()
        {
            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var lCandi = db.SelectParam<Candidatura>(x => x.Estado == (int)EstadoCandidaturaEnum.Anulada);
                
                //Caso não haja nada, termina
                if (!lCandi.Any())
                    return;

                foreach (var cand in lCandi)
                {
                    // Deletes applications cancelled at least six months ago. This assumes every
                    // cancelled row has a change date, because .Value throws on null.
                    if (cand.DataAlteracaoEstado.Value.AddMonths(6) <= DateTime.Now.Date)
                        CandidaturaService.DeleteCandidatura(cand.Id, "Serviço Manutenção", "", 0);
                }
            }
        }

        private static void EliminaCandidaturasPorResponder()
        {
            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                var lCandi = db.SelectParam<Candidatura>(x => x.Estado == (int)EstadoCandidaturaEnum.Desistiu);

                //Caso não haja nada, termina
                if (!lCandi.Any())
                    return;

                foreach (var cand in lCandi)
                {
                    // Same rule for withdrawn applications, seven days after the status change.
                    if (cand.DataAlteracaoEstado.Value.AddDays(7) <= DateTime.Now.Date)
                        CandidaturaService.DeleteCandidatura(cand.Id, "Serviço Manutenção", "", 0);
                }
            }
        }

        private class Helper
        {
            public int IdCandidatura { get; set; }
            public int IdFormulario { get; set; }
            public DateTime DataEnvio { get; set; }
        }
    }
}
