/*
 * Applies requested status, sub-status and destination changes to a Candidatura held in memory and
 * reports whether anything actually changed, so the caller only has to save when needed. Each
 * requested value is compared with the current one before it is written. Only status and
 * sub-status changes stamp the caller-supplied time.
 */
using galnevex.Services.Candidaturas.Enums;
using InovarDal.IdentOrmModel;
using System;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Regras das alterações que actuam sobre uma candidatura já existente, sem acesso à base de dados.
    /// </summary>
    public static class AlteracaoCandidatura
    {
        /// <summary>
        /// Aplica ao registo da candidatura as alterações pedidas e devolve <see langword="true"/> se
        /// houve alguma que exija gravar.
        /// </summary>
        public static bool Aplicar(Candidatura c, EstadoCandidaturaEnum? estado, int? idSubEstado,
            bool limparSubEstado, int? anoLetivoDestino, int? anoEscolarDestino, DateTime agora)
        {
            // This is set only by a change that really differs. A request that repeats the current
            // values returns false and touches no dates.
            bool guardar = false;

            if (estado.HasValue && (int)estado.Value != c.Estado)
            {
                c.Estado = (int)estado.Value;
                c.DataAlteracaoEstado = agora;
                guardar = true;
            }

            // Clearing takes priority, so idSubEstado is ignored when limparSubEstado is true.
            // Clearing a sub-status that is already empty leaves DataAlteracaoSubEstado unchanged.
            if (limparSubEstado)
            {
                if (c.IdSubEstado.HasValue)
                {
                    c.IdSubEstado = null;
                    c.DataAlteracaoSubEstado = agora;
                    guardar = true;
                }
            }
            else if (idSubEstado.HasValue && c.IdSubEstado != idSubEstado)
            {
                c.IdSubEstado = idSubEstado;
                c.DataAlteracaoSubEstado = agora;
                guardar = true;
            }

            // Destination years get no change date, and null means "keep", so this method cannot
            // clear them. Example: if estado equals the current status and anoLetivoDestino is 5
            // while the record holds 4, the method returns true and DataAlteracaoEstado stays as
            // it was.
            if (anoLetivoDestino.HasValue && anoLetivoDestino.Value != c.AnoLetivoDestino)
            {
                c.AnoLetivoDestino = anoLetivoDestino.Value;
                guardar = true;
            }

            if (anoEscolarDestino.HasValue && anoEscolarDestino.Value != c.AnoEscolarDestino)
            {
                c.AnoEscolarDestino = anoEscolarDestino.Value;
                guardar = true;
            }

            return guardar;
        }
    }
}
