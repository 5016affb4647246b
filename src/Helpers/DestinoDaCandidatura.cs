/*
 * Finds a candidacy's destination (ano letivo and ano escolar) among its forms and merges an edit
 * into the stored answers. Answers are grouped by form ID and the forms are walked newest first.
 * The first form with a non-blank ano letivo answer supplies both values. ComRespostasEditadas
 * returns an answer list of the same kind that DoFormularioMaisRecente takes.
 */
using galnevex.Services.Candidaturas.PerguntasBuilder;
using InovarDal.IdentOrmModel;
using InovarDal.QuestionariosCommonObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace galnevex.Services.Candidaturas.Helpers
{
    /// <summary>
    /// Regras do destino de uma candidatura (ano letivo e ano escolar).
    /// </summary>
    public static class DestinoDaCandidatura
    {
        /// <summary>
        /// Destino no formulário mais recente (por data e depois por identificador) que responde ao ano letivo.
        /// <para>
        /// Devolve <see langword="null"/> quando nenhum formulário o respondeu.
        /// </para>
        /// </summary>
        public static Destino DoFormularioMaisRecente(IEnumerable<CandidaturaFormulario> formularios, IEnumerable<CandidaturaResposta> respostas)
        {
            // A lookup returns an empty sequence for a form with no answers, so no key check is
            // needed. Null inputs are treated as empty.
            ILookup<int, CandidaturaResposta> respostasPorFormulario = (respostas ?? Enumerable.Empty<CandidaturaResposta>()).ToLookup(x => x.IdFormulario);

            // When two forms share the same Data, the higher Id is tried first, so the choice is
            // deterministic. Example: forms 7 and 9 share a date and only form 7 answers the ano
            // letivo. Form 9 is tried first and skipped, and form 7 decides.
            foreach (CandidaturaFormulario formulario in (formularios ?? Enumerable.Empty<CandidaturaFormulario>()).OrderByDescending(x => x.Data).ThenByDescending(x => x.Id))
            {
                string anoLetivo = Resposta(respostasPorFormulario[formulario.Id], "72f67bdb-7132-4f76-8553-f387bff7c33a");

                if (anoLetivo == null)
                {
                    continue;
                }

                // The ano escolar is read only from this same form and may be null even though the
                // ano letivo is set.
                return new Destino(anoLetivo, Resposta(respostasPorFormulario[formulario.Id], "e7dee2e8-a1d7-4a5d-9665-6d02e3b41f61"));
            }

            return null;
        }

        /// <summary>
        /// As respostas gravadas com a edição aplicada: as do formulário editado são substituídas, pergunta a
        /// pergunta, pelas editadas.
        /// </summary>
        public static List<CandidaturaResposta> ComRespostasEditadas(IEnumerable<CandidaturaResposta> gravadas, int idFormularioEditado, IEnumerable<CandidaturaResposta> editadas)
        {
            List<CandidaturaResposta> editadasLista = (editadas ?? Enumerable.Empty<CandidaturaResposta>()).ToList();
            // Replacement works per question ID: a stored answer is kept unless it belongs to the
            // edited form and its question appears among the edited answers.
            HashSet<string> perguntasEditadas = new HashSet<string>(editadasLista.Select(x => x.IdPergunta));

            // Answers from other forms stay even for edited questions. Every edited answer is
            // appended whatever its IdFormulario, including duplicates within the edit.
            return (gravadas ?? Enumerable.Empty<CandidaturaResposta>())
                .Where(x => x.IdFormulario != idFormularioEditado || !perguntasEditadas.Contains(x.IdPergunta))
                .Concat(editadasLista)
                .ToList();
        }

        private static string Resposta(IEnumerable<CandidaturaResposta> respostas, string idPergunta)
        {
            // Blank or whitespace answers count as missing. If a question has several non-blank
            // answers, the first one wins.
            return respostas.FirstOrDefault(x => x.IdPergunta == idPergunta && string.IsNullOrWhiteSpace(x.Resposta) == false)?.Resposta;
        }

        /// <summary>Ano letivo e ano escolar de destino.</summary>
        public sealed class Destino
        {
            public Destino(string anoLetivo, string anoEscolar)
            {
                AnoLetivo = anoLetivo;
                AnoEscolar = anoEscolar;
            }

            public string AnoLetivo { get; }
            public string AnoEscolar { get; }
        }
    }
}
