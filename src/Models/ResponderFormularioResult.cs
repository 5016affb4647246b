/*
 * Extends Result with the outcome of answering a form: the application id, an optional state and
 * whether the email step failed.
 */
using galnevex.Services.Candidaturas.Enums;
using galnevex.Services.Responses;

namespace galnevex.Services.Candidaturas.Models
{
    public class ResponderFormularioResult : Result
    {
        public ResponderFormularioResult() { }
        public ResponderFormularioResult(bool ok, string msg)
             : base(ok, msg)
        {
        }

        /// <summary>
        /// The success constructor always passes ok as true with an empty message, and estado may
        /// be null.
        /// </summary>
        public ResponderFormularioResult(int idCandidatura, EstadoCandidaturaEnum? estado, bool falhouEmail)
             : base(true, "")
        {
            IdCandidatura = idCandidatura;
            Estado = estado;
            FalhouEmail = falhouEmail;
        }


        public int IdCandidatura { get; set; }
        public EstadoCandidaturaEnum? Estado { get; set; }
        public bool FalhouEmail { get; set; }
    }
}
