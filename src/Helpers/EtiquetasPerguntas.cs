/*
 * Turns a questionnaire's active, non-link questions into unique ##label## tags, then replaces
 * those tags in a message text with one applicant's answers as HTML-escaped readable text.
 * Calcular builds the ordered tag list. Substituir rebuilds that list for each call and matches
 * tags through Normalizar, so differences in case, accents, spacing and HTML entities are ignored.
 * Markers whose name is in Fixas are left untouched. RespostaComoTexto picks a rendering for each
 * answer type and falls back to the raw stored answer if reading fails.
 */
using InovarDal.QuestionariosCommonObjects;
using galnevex.Services.Candidaturas.Entities;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace galnevex.Services.Candidaturas.Helpers
{
    public static class EtiquetasPerguntas
    {
        // ##NOME_DA_PERGUNTA## - rótulo da pergunta
        private static readonly Regex Marcadores = new Regex(@"##([^#<>]+)##", RegexOptions.Compiled);

        // etiquetas já resolvidas noutro sítio (normalizadas) que não podem entrar no registo
        private static readonly HashSet<string> Fixas = new HashSet<string>(new[] { "NOME", "NOME_EE", "ANOLETIVO_DESTINO", "ANOESCOLAR_DESTINO", "PRAZO_DIAS_PAGAMENTO", "MONTANTE", "REFMB", "PRAZO_DIAS_RESPONDER", "LOGO", "LINK_FORMULARIO" }.Select(Normalizar));

        // EtiquetasPerguntas.Calcular: secções por ordem, perguntas por ordem (só ativas e que não sejam link);
        // rótulos repetidos do mesmo formulário levam " (1)", " (2)", etc. Devolve a etiqueta (com ##) e a pergunta.
        public static List<KeyValuePair<string, QPergunta>> Calcular(QQuestionario q)
        {
            var res = new List<KeyValuePair<string, QPergunta>>();
            if (q == null || q.Seccoes == null) return res;
            // A question is kept only if it is active, is not Link, and has a non-empty cleaned
            // label with no '#'. A label containing '#' could not be matched back by Marcadores.
            var brutos = q.Seccoes.Where(s => s != null).OrderBy(s => s.Ordem)
                .SelectMany(s => (s.Perguntas ?? new List<QPergunta>()).Where(p => p != null).OrderBy(p => p.Ordem)
                    .Select(p => new { Seccao = Limpar(s.Nome), Texto = Limpar(p.Texto), Pergunta = p }))
                .Where(x => x.Pergunta.Ativo && x.Pergunta.TipoDeResposta != QTipoDeResposta.Link && x.Texto.Length > 0 && x.Texto.IndexOf('#') < 0)
                .ToList();

            // quando o rótulo bruto não identificar a pergunta (já há noutra secção, ou o rótulo é fixo), o registo leva o nome da secção à frente
            var precisamSeccao = new HashSet<string>(brutos.GroupBy(x => Normalizar(x.Texto)).Where(g => g.Count() > 1 || Fixas.Contains(g.Key)).Select(g => g.Key));
            // A normalized label that repeats anywhere, or that is reserved, gets its section name
            // in front: "Idade" in sections "Aluno" and "Pai" becomes "Aluno: Idade" and "Pai:
            // Idade". Any question labelled "Nome" becomes "<section>: Nome".
            var ok = brutos.Select(x => new { Nome = precisamSeccao.Contains(Normalizar(x.Texto)) ? (x.Seccao + ": " + x.Texto) : x.Texto, x.Pergunta }).ToList();
            // duplicados que sobram numeram-se (1), (2), ...
            var dup = new HashSet<string>(ok.GroupBy(x => Normalizar(x.Nome)).Where(g => g.Count() > 1).Select(g => g.Key));
            var usados = new Dictionary<string, int>();
            foreach (var x in ok)
            {
                var nome = x.Nome;
                var chave = Normalizar(nome);
                // Numbering is counted per key in list order: two "Idade" questions in the same
                // section "Aluno" both become "Aluno: Idade", then "Aluno: Idade (1)" and "Aluno:
                // Idade (2)".
                if (dup.Contains(chave)) { int n; usados.TryGetValue(chave, out n); usados[chave] = ++n; nome = nome + " (" + n + ")"; }
                res.Add(new KeyValuePair<string, QPergunta>("##" + nome + "##", x.Pergunta));
            }
            return res;
        }


        // o texto usa dados dos formulários (##...##)?
        public static bool TemMarcadoresDePerguntas(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return false;
            foreach (Match m in Marcadores.Matches(texto))
            {
                // Only a marker outside Fixas counts, so a text with reserved markers only makes
                // Substituir return at once.
                if (!Fixas.Contains(Normalizar(m.Groups[1].Value))) return true;
            }
            return false;
        }


        // troca ##nome## pelas respostas do candidato
        public static string Substituir(string texto, QQuestionario q, CandidaturaComRespostas c)
        {
            if (!TemMarcadoresDePerguntas(texto) || c == null) return texto;
            var porEtiqueta = new Dictionary<string, QPergunta>();
            foreach (var kv in Calcular(q))
            {
                // Drops the two '#' on each side before normalizing; if two tags normalize alike,
                // the first in Calcular's order wins.
                var n = Normalizar(kv.Key.Substring(2, kv.Key.Length - 4));
                if (!porEtiqueta.ContainsKey(n)) porEtiqueta.Add(n, kv.Value);
            }
            return Marcadores.Replace(texto, m =>
            {
                var nome = Normalizar(m.Groups[1].Value);
                if (Fixas.Contains(nome)) return m.Value; // (estes não são marcadores; se aparecer, deixa-se)
                QPergunta p;
                // Unknown markers stay as written, and answers are escaped because the text is
                // used as HTML.
                return porEtiqueta.TryGetValue(nome, out p) ? Escapar(RespostaComoTexto(c, p)) : m.Value;
            });
        }
        public static string RespostaComoTexto(CandidaturaComRespostas c, QPergunta p)
        {
            if (c == null || p == null) return "";
            // Any failure, such as a multi answer that is not a JSON array, falls back to the raw
            // stored answer.
            try
            {
                switch (p.TipoDeResposta)
                {
                    case QTipoDeResposta.NaturalidadeResidenciaCombobox:
                        var nat = c.GetDistritoConcelhoFreguesia(p.ID); if (nat == null) return "";
                        // Parts go smallest first and blank ones are dropped, so an empty
                        // Freguesia gives "Concelho, Distrito".
                        return string.Join(", ", new[] { nat.Freguesia, nat.Concelho, nat.Distrito }.Where(x => !string.IsNullOrWhiteSpace(x)));
                    case QTipoDeResposta.FileUpload: return c.GetFicheiroNome(p.ID) ?? "";
                    case QTipoDeResposta.Multichecklistitems:
                    case QTipoDeResposta.Multicombobox: return c.GetRespostasMulti(p.ID) ?? "";
                    case QTipoDeResposta.Data: return FormatarData(c.GetResposta(p.ID));
                    default:
                        var v = c.GetResposta(p.ID) ?? "";
                        // Answers stored as true/false, in any case, are shown as Sim/Não;
                        // anything else passes through unchanged.
                        if (v.Equals("true", StringComparison.OrdinalIgnoreCase)) return "Sim";
                        if (v.Equals("false", StringComparison.OrdinalIgnoreCase)) return "Não";
                        return v;
                }
            }
            catch { return c.GetResposta(p.ID) ?? ""; }
        }
        private static string FormatarData(string valor)
        {
            if (string.IsNullOrWhiteSpace(valor)) return "";
            DateTime d;
            var formatos = new[] { "dd-MM-yyyy", "dd/MM/yyyy", "yyyy-MM-dd", "yyyy-MM-ddTHH:mm:ss" };
            // Exact formats are tried first, then a pt-PT parse: "2015-03-07" becomes
            // "07-03-2015", and an unparseable value is returned unchanged.
            if (DateTime.TryParseExact(valor.Trim(), formatos, CultureInfo.InvariantCulture, DateTimeStyles.None, out d)) return d.ToString("dd-MM-yyyy");
            if (DateTime.TryParse(valor, new CultureInfo("pt-PT"), DateTimeStyles.None, out d)) return d.ToString("dd-MM-yyyy");
            return valor;
        }
        private static string Limpar(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            return Regex.Replace(s, @"\s+", " ").Trim();
        }
        // sem HTML, sem acentos, sem maiúsculas
        internal static string Normalizar(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            s = Limpar(WebUtility.HtmlDecode(s));
            // FormD splits accented letters into base letter plus mark, and the loop drops the
            // marks, so "Ação" ends as "acao".
            var nfd = s.Normalize(NormalizationForm.FormD);
            var sb = new StringBuilder(nfd.Length);
            foreach (var ch in nfd)
                if (CharUnicodeInfo.GetUnicodeCategory(ch) != UnicodeCategory.NonSpacingMark) sb.Append(ch);
            return sb.ToString().Normalize(NormalizationForm.FormC).ToLowerInvariant();
        }
        private static string Escapar(string s)
        {
            if (string.IsNullOrEmpty(s)) return "";
            // '&' goes first so the entities added later are not encoded again, and "\r\n" goes
            // before "\n" so a Windows line break yields one <br/>.
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("\r\n", "<br/>").Replace("\n", "<br/>");
        }
    }
}
