using InovarDal;
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Candidaturas.Services.Faturacao;
using galnevex.Services.Candidaturas.Models;
using galnevex.Services.Responses;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace galnevex.Services.Candidaturas.Services
{
    public class GestaoService
    {
        /// <summary>
        /// Devolve as candidaturas ACEITES há tempo suficiente para passar a por pagar
        /// </summary>
        /// <returns></returns>
        public static Result<List<CandidaturaModel>> GetCandidaturasPorPagar()
        {
            // Reads .Value without checking the result, so the config must load.
            var config = CandidaturasConfigService.GetConfig().Value;

            int estado = (int)EstadoCandidaturaEnum.Admitido;
            // Example: with PrazoDiasPagamento of 10, the cutoff is 10 days before now.
            DateTime data = DateTime.Now.AddDays(-config.PrazoDiasPagamento);
            // Keeps accepted applications whose state changed at or after the cutoff. Rows with no
            // state-change date are excluded.
            return CandidaturaService.GetAll(x => x.Estado == estado
                                               && x.DataAlteracaoEstado != null
                                               && x.DataAlteracaoEstado >= data);
        }
    }
}
