// Plain stand-in for the maker's report renderer (Relatorios.Alunos.HTML), which is not rebuilt:
// Export(Pdf) returns a minimal PDF holding the text of the given HTML content, one line per
// block, so the document is real and readable but without the renderer's layout. Also the
// vocational-school logo lookup (InovarProfissionalDAL.DAL.ImagensService), with no logo stored.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using InovarMais.Core.Shared;

namespace Relatorios.Alunos
{
    public class HTML
    {
        public class Formula
        {
            public string Id { get; set; }
            public string Content { get; set; }
        }

        Formula _formula;

        public void SetFormula(Formula formula, Image logo) { _formula = formula; }

        public byte[] Export(DownloadContentType tipo)
        {
            var texto = Regex.Replace(_formula?.Content ?? "", @"<(br|/div|/p|/tr|/h\d|/li)[^>]*>", "\n", RegexOptions.IgnoreCase);
            texto = WebUtility.HtmlDecode(Regex.Replace(texto, "<[^>]+>", ""));
            var linhas = texto.Split('\n').Select(l => Regex.Replace(l, @"\s+", " ").Trim()).Where(l => l.Length > 0).ToList();
            return Pdf(linhas);
        }

        /// <summary>A PDF of the lines in Helvetica, 50 lines a page.</summary>
        static byte[] Pdf(List<string> linhas)
        {
            var latin1 = Encoding.Latin1;
            var paginas = Enumerable.Range(0, Math.Max(1, (linhas.Count + 49) / 50)).Select(p => linhas.Skip(p * 50).Take(50).ToList()).ToList();
            var objetos = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", paginas.Select((_, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + paginas.Count + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica /Encoding /WinAnsiEncoding >>",
            };
            foreach (var pagina in paginas)
            {
                var sb = new StringBuilder("BT /F1 10 Tf 14 TL 40 800 Td\n");
                foreach (var l in pagina)
                    sb.Append('(').Append(l.Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)")).Append(") Tj T*\n");
                sb.Append("ET");
                objetos.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (objetos.Count + 2) + " 0 R >>");
                objetos.Add("<< /Length " + latin1.GetByteCount(sb.ToString()) + " >>\nstream\n" + sb + "\nendstream");
            }
            using (var ms = new MemoryStream())
            {
                void Write(string s) { var b = latin1.GetBytes(s); ms.Write(b, 0, b.Length); }
                Write("%PDF-1.4\n");
                var posicoes = new List<long>();
                for (int i = 0; i < objetos.Count; i++)
                {
                    posicoes.Add(ms.Position);
                    Write((i + 1) + " 0 obj\n" + objetos[i] + "\nendobj\n");
                }
                long xref = ms.Position;
                Write("xref\n0 " + (objetos.Count + 1) + "\n0000000000 65535 f \n" + string.Concat(posicoes.Select(p => p.ToString("D10") + " 00000 n \n")));
                Write("trailer\n<< /Size " + (objetos.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF");
                return ms.ToArray();
            }
        }
    }
}

namespace InovarProfissionalDAL.DAL
{
    public class DTOLogotipos
    {
        public byte[] Logotipo_FSE { get; set; }
    }

    public class ImagensService
    {
        /// <summary>The school's report logos; none are stored here.</summary>
        public DTOLogotipos DaLogotiposRelatoriosByte(int idEscola) => new DTOLogotipos();
    }
}

namespace InovarMais.Core.Shared
{
    public enum DownloadContentType { Pdf }
}
