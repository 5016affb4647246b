// Stand-in for the maker's student services (InovarServices.EnsinoBasico): saving a student and its
// documents, and reading the students' classes, over the IdentAluno, AlunoDocumento and AlunoTurma
// tables of src/Schema.sql.
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using InovarDal;
using InovarDal.DALIDENT;
using ServiceStack.OrmLite;

namespace InovarServices.EnsinoBasico
{
    public class DTOAlunoIdentSimples
    {
        public int IdAluno { get; set; }
        public string Nome { get; set; }
        public int Processo { get; set; }
    }

    public class DTOAlunoTurma
    {
        public int IdAluno { get; set; }
        public string Ano { get; set; }
        public string Turma { get; set; }
    }

    public class AlunoService
    {
        /// <summary>
        /// Saves the student and returns it with its key. A new student whose process number may
        /// not be edited here, or has none, gets the next free process number.
        /// </summary>
        public IdentAluno GravaAlunoBasico(IdentAluno aluno, object foto, object extra, string user, string ip, string origem, int idUtilizador, bool editarNumeroProcesso)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                if (aluno.IsNew && (!editarNumeroProcesso || aluno.NumeroProcesso <= 0))
                    aluno.NumeroProcesso = db.ExecuteScalar<int>("SELECT COALESCE(MAX(NumeroProcesso), 0) + 1 FROM IdentAluno");
                db.Save(aluno);
            }
            return new IdentAluno(aluno.Pk_IdentAluno);
        }

        /// <summary>Stores a document of the student; its id, or 0 when it could not be stored.</summary>
        public int GravaDocumentoAluno(int id, int idAluno, DateTime data, string tipo, string nome, string ficheiro, byte[] conteudo,
            bool publico, object categoria, bool visivelEE, bool visivelAluno, string criadoPor)
        {
            if (conteudo == null || conteudo.Length == 0) return 0;
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.ExecuteScalar<int>(
                    "INSERT INTO AlunoDocumento (IdAluno, Data, Tipo, Nome, Ficheiro, Conteudo, CriadoPor) VALUES (@idAluno, @data, @tipo, @nome, @ficheiro, @conteudo, @criadoPor); SELECT last_insert_rowid()",
                    new { idAluno, data, tipo, nome, ficheiro, conteudo, criadoPor });
        }
    }

    public static class AlunoTurmaService
    {
        /// <summary>The class of each of the students in the school year; students with none are left out.</summary>
        public static Dictionary<int, DTOAlunoTurma> GetTurmasAlunos(List<int> idsAlunos, int anoLetivo, bool a, bool b, bool c)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.Query<DTOAlunoTurma>("SELECT IdAluno, Ano, Turma FROM AlunoTurma WHERE AnoLetivo = @anoLetivo AND IdAluno IN @idsAlunos",
                        new { anoLetivo, idsAlunos })
                    .GroupBy(t => t.IdAluno).ToDictionary(g => g.Key, g => g.First());
        }
    }
}
