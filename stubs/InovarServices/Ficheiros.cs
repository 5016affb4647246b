// Stand-in for the maker's file store (InovarServices.FileManagerService): the files attached to
// applications, kept in the folder named by the CANDIDATURAS_FICHEIROS setting (by default
// "ficheiros" under the system's temporary folder), one file per id; and the maker's e-mail attachment
// (InovarServices.DALDTOs.DTOAnexoEmail).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InovarServices
{
    public static class FileManagerService
    {
        static readonly object Lock = new object();

        static string Pasta()
        {
            var pasta = Environment.GetEnvironmentVariable("CANDIDATURAS_FICHEIROS");
            if (string.IsNullOrWhiteSpace(pasta)) pasta = Path.Combine(Path.GetTempPath(), "ficheiros");
            Directory.CreateDirectory(pasta);
            return pasta;
        }

        /// <summary>Stores the content under the next free id and returns it; 0 when nothing was stored.</summary>
        public static long SaveFile(string nome, byte[] conteudo)
        {
            if (conteudo == null) return 0;
            lock (Lock)
            {
                var pasta = Pasta();
                long id = Directory.GetFiles(pasta).Select(f => long.TryParse(Path.GetFileName(f), out var n) ? n : 0).DefaultIfEmpty(0).Max() + 1;
                File.WriteAllBytes(Path.Combine(pasta, id.ToString()), conteudo);
                return id;
            }
        }

        /// <summary>The file's content; null when there is no file with that id.</summary>
        public static byte[] TryGetFile(long id)
        {
            var path = Path.Combine(Pasta(), id.ToString());
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }

        public static void DeleteFiles(IEnumerable<long> ids)
        {
            foreach (var id in ids)
                File.Delete(Path.Combine(Pasta(), id.ToString()));
        }
    }

    /// <summary>The maker's optional subsystems; each is on when the setting of its name is "true".</summary>
    public static class SubSistema
    {
        public static bool TemProfissional(bool recarregar)
            => ConfigInovarAlunosManager.Setting("TemProfissional");
    }
}

namespace InovarServices.DALDTOs
{
    public class DTOAnexoEmail
    {
        public string Nome { get; set; }
        public byte[] Conteudo { get; set; }
    }
}
