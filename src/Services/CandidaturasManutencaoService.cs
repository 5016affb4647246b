/*
 * Runs upkeep on application records. The public entry point does nothing unless advanced mode is
 * on; otherwise it queues the payment-deadline check on a background task and returns without
 * waiting. That check cancels each application still awaiting payment whose state changed before a
 * working-day cutoff, then emails the applicant. Two other routines act on the states this code
 * sets. One marks applications as withdrawn when a given question went unanswered after the last
 * sent form. The other deletes cancelled or withdrawn records once they are old enough. Each
 * routine opens its own database connection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using InovarServices;
using static InovarDal.IdentDataConnection;
using ServiceStack.OrmLite;
using InovarServices.EnsinoBasico;
using galnevex.Services.Candidaturas.Enums;
using InovarDal.IdentOrmModel;
using galnevex.Services.Candidaturas.Models;
using System.Data;
using InovarServices.GLOBAL_;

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
                // Only this check and scheduling the task run on the caller's thread; the deadline
                // work runs later on the thread pool.
                if (!CandidaturasConfigService.IsModoAvancado())
                {
                    return;
                }
                
                System.Threading.Tasks.Task.Factory.StartNew(() =>
                {

                    TratamentoCandidaturasForaPrazoPagamento();
                

                });
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Anula candidaturas a aguardar pagamento há mais dias úteis do que o prazo existente na config.
        /// </summary>
        private static void TratamentoCandidaturasForaPrazoPagamento()
        {

            try
            {
                // Holidays keyed by date for the active school year, passed to AddWorkDays so they
                // are not counted as working days.
                Dictionary<DateTime, string> feriados = FeriadosService.DaFeriadosAnoLetivoGuardadosAsDictionary(new AnoLectivoService().GetAnoLectivoActivo(1));

                using (IDbConnection dbc = DBFactory.OpenDbConnection())
                {
                    int prazo = dbc.GetScalar<CandidaturasConfig, int>(x => x.PrazoDiasPagamento);

                    // The cutoff moves back prazo working days from now, so a holiday inside the
                    // window pushes it one further day earlier.
                    DateTime dataMax = DateTime.Now.AddWorkDays(-prazo, feriados);

                    // Rows with no state-change date are excluded, and the strict comparison keeps
                    // a record whose change falls exactly on the cutoff.
                    List<Candidatura> candidaturasForaPrazo = dbc.SelectParam<Candidatura>(x => (EstadoCandidaturaEnum)x.Estado == EstadoCandidaturaEnum.AguardaPagamento && x.DataAlteracaoEstado != null  && x.DataAlteracaoEstado < dataMax);

                    if (!candidaturasForaPrazo.Any()) return;

                    foreach (Candidatura cand in candidaturasForaPrazo)
                    {
                        // The state is changed before the email is sent, so the applicant is
                        // notified of a cancellation already recorded.
                        CandidaturaService.UpdateCandidatura(dbc, cand, EstadoCandidaturaEnum.Anulada, null, null, null, "Serviço Manutenção", "");
                        CandidaturasComunicarService.TrySendEmailFaltaPagamento(cand, "Serviço Manutenção");

                    }

                    
                }



            }
            catch (Exception ex)
            {

            }
        }

       

        private static void TratamentoCandidaturasForaPrazoResponder()
        {

            using (IDbConnection dbc = DBFactory.OpenDbConnection())
            {
                int prazo = dbc.GetScalar<CandidaturasConfig, int>(x => x.PrazoDiasResponder);

                // Counts calendar days, unlike the payment check, which counts working days.
                DateTime dataMax = DateTime.Now.AddDays(-prazo);

                List<int> estados = new List<int> { (int)EstadoCandidaturaEnum.PreInscrito, (int)EstadoCandidaturaEnum.AguardaPagamento };

                // Joins communications to their applications, keeping rows that have a form, are
                // still awaiting an answer and were sent before the cutoff.
                var sqlCons = new JoinSqlBuilder<Candidatura, Candidatura>().Join<CandidaturasComunicacao, Candidatura>(x => x.IdCandidatura, z => z.Id).Select<CandidaturasComunicacao>(x => new { x.IdCandidatura, x.IdFormulario, x.DataEnvio }).Where<CandidaturasComunicacao>(x => x.IdFormulario != null && x.Estado == (int)EstadoComunicacao.AguardaResposta &&  x.DataEnvio < dataMax);



                // Further restricts to applications awaiting an answer or payment.
                var sqlCons2 = sqlCons.And<Candidatura>(x => Sql.In(x.Estado, estados));

                
               
                // Result columns map onto Helper by name.
                List<Helper> res = dbc.SqlList<Helper>(sqlCons2.ToSql());


                if (!res.Any()) return;

                List<int> forms = res.Select(x=> x.IdFormulario).Distinct().ToList();
                // Only forms containing this question id matter; rows for other forms are dropped
                // next.
                var formsComRenovacao = FormulariosService.FormulariosComPergunta(forms, "a6a3feea-0bf9-43c4-b010-f877b7bad74a");

                res.RemoveAll(x => !formsComRenovacao.Contains(x.IdFormulario));

                
                foreach (var registosCand in res.GroupBy(x => x.IdCandidatura))
                {




                    // Takes the most recent sending per application; only an answer created after
                    // it counts as a reply.
                    Helper last = registosCand.OrderByDescending(x => x.DataEnvio).FirstOrDefault();

                    if(!dbc.SelectParam<CandidaturaResposta>(x => x.IdCandidatura == registosCand.Key && x.IdPergunta == "a6a3feea-0bf9-43c4-b010-f877b7bad74a" && x.CreatedOn > last.DataEnvio).Any())
                    {

                       

                        // Reloads the full record by id before changing its state, since the join
                        // rows hold only ids and dates.
                        Candidatura cand = CandidaturaService.GetById(registosCand.Key);



                        CandidaturaService.UpdateCandidatura(dbc, cand, EstadoCandidaturaEnum.Desistiu, null, null, null, "Serviço Manutenção", "");


                    }
                   


                    


                    
                   
                }



            }



        }


        private static void EliminaCandidaturasPorPagar()
        {
            using (IDbConnection dbc = DBFactory.OpenDbConnection())
            {

                // Loads every cancelled record; the age filter is applied in memory below.
                List<Candidatura> cand = dbc.SelectParam<Candidatura>(x => (EstadoCandidaturaEnum)x.Estado == EstadoCandidaturaEnum.Anulada);

                if (!cand.Any()) return;

               
                foreach (Candidatura c in cand)
                {
                    // Example: a state change at 14:00 six months ago gives 14:00 today, which is
                    // later than today's midnight, so the record is kept until tomorrow.
                    if (c.DataAlteracaoEstado.Value.AddMonths(6) > DateTime.Now.Date) continue;

                    CandidaturaService.DeleteCandidatura(c.Id, "Serviço Manutenção", "", 0);
                }



            }


        }

        private static void EliminaCandidaturasPorResponder()
        {
            using (IDbConnection dbc = DBFactory.OpenDbConnection())
            {

                List<Candidatura> cand = dbc.SelectParam<Candidatura>(x => (EstadoCandidaturaEnum)x.Estado == EstadoCandidaturaEnum.Desistiu);

                if (!cand.Any()) return;


                foreach (Candidatura c in cand)
                {
                    // Same rule as the cancelled records, but with a seven-day window.
                    if (c.DataAlteracaoEstado.Value.AddDays(7) > DateTime.Now.Date) continue;

                    CandidaturaService.DeleteCandidatura(c.Id, "Serviço Manutenção", "", 0);
                }



            }


        }


        /// <summary>
        /// Shape of one projected join row: application id, form id and send date.
        /// </summary>
        private class Helper
        {
            public int IdCandidatura { get; set; }

            public int IdFormulario { get; set; }

            public DateTime DataEnvio { get; set; }
        }

     


    }
}
