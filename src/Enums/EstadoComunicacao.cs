/*
 * Communication states, each with an explicit number; the enum is marked serializable.
 */
using System;

namespace galnevex.Services.Candidaturas.Enums
{
    [Serializable]
    public enum EstadoComunicacao
    {
        Enviada = 0,
        AguardaResposta = 1,
        Respondida = 2,
        Expirada = 3,
        Interna = 4
    }
}
