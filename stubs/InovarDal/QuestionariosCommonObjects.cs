// Stand-in for the maker's InovarDal.QuestionariosCommonObjects: the question/answer model that the
// forms are built from (questionnaire, sections, questions, options, answers) and the JSON forms in
// which file and place answers are stored.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace InovarDal.QuestionariosCommonObjects
{
    public enum QTipoDeResposta
    {
        Texto, Text, ShortText, TextoRespostaLonga, TxtMultiLine, Multilinha, Numero, Numeric, Data, Date,
        Telefone, PostalCode, Localidade, Link, Escolha, Radio, RespostaUnica, SelectOne, Combo, Lista,
        CaixaDeSeleção, Multipla, MultiplaEscolha, MultiplaEscolhaComChecks, Multichecklistitems, Multicombobox,
        selecionamultiplaOpcao, MultiAnos, Semaforica, SemafInt, Ficheiro, File, FileUpload, AnexoResposta,
        FicheiroAvaliacoes, MultiplosFicheiros, Naturalidade, NaturalidadeResidencia,
        NaturalidadeResidenciaCombobox, DistritoConcelho, ListaConcelhoFreguesia, Freguesia, Navegacao,
        NifCandidatura, NifsIrmaosCandidatura
    }

    public enum QPerguntaTipoValidacao { Nenhuma, Number, Email, Mail, Nif, NIF }

    public class QOpcaoResposta
    {
        public string Texto { get; set; }
        public string Valor { get; set; }
        public double? Pontuacao { get; set; }

        /// <summary>One option per text, its value the text itself.</summary>
        public static List<QOpcaoResposta> GetOpcoesFromTexto(IEnumerable<string> textos)
            => textos.Select(t => new QOpcaoResposta { Texto = t, Valor = t }).ToList();
    }

    public class QPergunta
    {
        public string ID { get; set; }
        public string Seccao { get; set; }
        public string Texto { get; set; }
        public int Ordem { get; set; }
        public bool RespostaObrigatoria { get; set; }
        public QTipoDeResposta TipoDeResposta { get; set; }
        public List<QOpcaoResposta> OpcoesDeResposta { get; set; } = new List<QOpcaoResposta>();
        public string PerguntaDaQualDependoId { get; set; }
        public string PerguntaDaQualDependoResposta { get; set; }
        public bool Ativo { get; set; }
        public bool PodeSerApagado { get; set; }
        public bool PodeSerEditada { get; set; }
        public bool Interna { get; set; }
        public int? MaxLength { get; set; }
        public QPerguntaTipoValidacao TipoValidacao { get; set; }
        public string ToolTip { get; set; }
        public bool UsaPontuacao { get; set; }
    }

    public class QSeccao
    {
        public string Nome { get; set; }
        public int Ordem { get; set; }
        public List<QPergunta> Perguntas { get; set; } = new List<QPergunta>();
    }

    public class QQuestionario
    {
        public string ID { get; set; }
        public string Titulo { get; set; }
        public DateTime DataCriacao { get; set; }
        public List<QSeccao> Seccoes { get; set; } = new List<QSeccao>();

        public QSeccao GetSeccao(string nome) => Seccoes.FirstOrDefault(s => s.Nome == nome);

        /// <summary>Every question of every section, in section order; the questions themselves, not copies.</summary>
        public List<QPergunta> GetPerguntas() => Seccoes.SelectMany(s => s.Perguntas).ToList();

        /// <summary>The question with that id, in any section; null when there is none.</summary>
        public QPergunta GetPergunta(string id) => GetPerguntas().FirstOrDefault(p => p.ID == id);
    }

    public class QRespostaSimples
    {
        public string IdPergunta { get; set; }
        public string Resposta { get; set; }
        public QTipoDeResposta TipoResposta { get; set; }
        public NaturalidadeResidencia DistritoConcelhoFreguesia { get; set; }
        public QRespostaFile Ficheiro { get; set; }
        public double? Pontuacao { get; set; }
        public bool PontuacaoValidada { get; set; }
    }

    /// <summary>A file answer, stored as JSON in the answer's text.</summary>
    public class QRespostaFile
    {
        public long Id { get; set; }
        public string Name { get; set; }

        public static string Serialize(QRespostaFile f) => JsonConvert.SerializeObject(f);

        public static QRespostaFile Deserialize(string s)
            => string.IsNullOrWhiteSpace(s) ? null : JsonConvert.DeserializeObject<QRespostaFile>(s);
    }

    /// <summary>District, municipality and parish answer, stored as JSON in the answer's text.</summary>
    public class NaturalidadeResidencia
    {
        public int IdDistrito { get; set; }
        public int IdConcelho { get; set; }
        public int IdFreguesia { get; set; }
        public string Distrito { get; set; }
        public string Concelho { get; set; }
        public string Freguesia { get; set; }

        public static string Serialize(NaturalidadeResidencia n) => JsonConvert.SerializeObject(n);

        public static NaturalidadeResidencia Deserialize(string s)
            => string.IsNullOrWhiteSpace(s) ? null : JsonConvert.DeserializeObject<NaturalidadeResidencia>(s);
    }

    /// <summary>The same answer with the codes of the district, municipality and parish beside the names.</summary>
    public class NaturalidadeResidenciaComCodigos : NaturalidadeResidencia
    {
        public NaturalidadeResidenciaComCodigos() { }

        public NaturalidadeResidenciaComCodigos(NaturalidadeResidencia n)
        {
            IdDistrito = n?.IdDistrito ?? 0; IdConcelho = n?.IdConcelho ?? 0; IdFreguesia = n?.IdFreguesia ?? 0;
            Distrito = n?.Distrito; Concelho = n?.Concelho; Freguesia = n?.Freguesia;
        }

        public string CodDistrito { get; set; }
        public string CodConcelho { get; set; }
        public string CodFreguesia { get; set; }
    }

    /// <summary>The answer as codes only.</summary>
    public class NaturalidadeResidenciaCods
    {
        public string CodDistrito { get; set; }
        public string CodConcelho { get; set; }
        public string CodFreguesia { get; set; }

        public static NaturalidadeResidenciaCods Deserialize(string s)
            => string.IsNullOrWhiteSpace(s) ? null : JsonConvert.DeserializeObject<NaturalidadeResidenciaCods>(s);
    }
}
