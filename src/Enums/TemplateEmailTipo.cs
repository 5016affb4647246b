/*
 * Kinds of email template, each with an explicit number from 0 to 8, so reordering the members
 * keeps their values; marked serializable.
 */
using System;

namespace galnevex.Services.Candidaturas.Enums
{
    [Serializable]
    public enum TemplateEmailTipo
    {
        Geral = 0,
        PreInscricaoSemPagamento = 1,
        PreInscricaoComPagamento = 2,
        RenovacaoComPagamento = 3,
        EnvioFatura = 4,
        PreInscricaoFilhoFuncionario = 5,
        ValidacaoDados = 6,
        FaltaDePagamento = 7,
        SemVaga = 8
    }
}
