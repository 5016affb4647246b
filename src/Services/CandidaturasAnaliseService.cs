/*
 * Computes application statistics with one grouped SQL query and then labels each row's
 * destination school year. GetGeral builds the query text and parameters step by step, runs it on
 * a connection it opens and disposes, and passes the rows to FillAnos for the year names. The
 * not-admitted count is derived from the other counts rather than read from the database.
 */
using galnevex.Services.Candidaturas.Enums;
using InovarDal;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace galnevex.Services.Candidaturas.Services
{
    public class CandidaturasAnaliseService
    {
        /// <summary>
        /// Counts applications per registration year, school year and academic year, leaving out
        /// cancelled ones. Both filters are optional; a null filter is not applied.
        /// </summary>
        public static List<CandidaturasAnaliseModel> GetGeral(DateTime? dataMax, int? anoletivoDestino)
        {
            // States in this array are excluded from every count; they are written into the NOT IN
            // list as literal numbers through string.Format, not passed as parameters.
            int[] estDesist = new int[] { (int)EstadoCandidaturaEnum.Anulada };

            using (IDbConnection db = IdentDataConnection.DBFactory.OpenDbConnection())
            {
                Dictionary<string, object> paramSql = new Dictionary<string, object>();
                paramSql.Add("estAdmitidos", (int)EstadoCandidaturaEnum.Admitido);
                paramSql.Add("estDesistencias", (int)EstadoCandidaturaEnum.Desistiu);
                paramSql.Add("estNaoAdmitidos", (int)EstadoCandidaturaEnum.NaoAdmitido);

                string sql = @"select YEAR(Data) AnoDaInscricao, AnoEscolarDestino, AnoLetivoDestino, 
                            COUNT(*) Total , 
                            Sum(Case When Estado = @estAdmitidos Then 1 else 0 END) Admitidos,
                            Sum(Case When Estado = @estDesistencias Then 1 else 0 END) Desistencias 
                            from candidatura 
                            Where Estado NOT in ({0}) ";

                // Optional filters are appended before the group by clause, which has to stay last
                // in the text.
                if (dataMax != null)
                {
                    sql += " AND [Data] <= @data ";
                    paramSql.Add("data", dataMax.Value);
                }

                if (anoletivoDestino != null)
                {
                    sql += " AND AnoLetivoDestino = @anoL ";
                    paramSql.Add("anoL", anoletivoDestino.Value);
                }

                // Grouped by the year of Data, as shown in the select, so one row holds a whole
                // year's registrations for each destination.
                sql += " group by YEAR(Data), AnoEscolarDestino, AnoLetivoDestino";

                // Runs after all text is appended, so the {0} placeholder gets the comma-joined
                // excluded states; with only Anulada the list holds a single value.
                sql = string.Format(sql, string.Join(",", estDesist.Select(x => x.ToString()).ToList()));


                var ret = db.SqlList<CandidaturasAnaliseModel>(sql, paramSql);
                return FillAnos(ret);
            }
        }

        /// <summary>
        /// Sets AnoEscolarDestinoDescricao on the given rows in place and returns the same list;
        /// rows whose school year id is not configured keep a null description.
        /// </summary>
        private static List<CandidaturasAnaliseModel> FillAnos(List<CandidaturasAnaliseModel> ret)
        {
            Dictionary<int, string> anosLetivos = CandidaturasConfigService.GetAllAnos().ToDictionary(x => x.Id, z => z.Name);

            // Grouping by school year id means one dictionary lookup per distinct year instead of
            // one per row.
            foreach (var grp in ret.GroupBy(x => x.AnoEscolarDestino))
            {
                if (anosLetivos.ContainsKey(grp.Key))
                {
                    string anoDest = anosLetivos[grp.Key];
                    foreach (var item in grp)
                    {
                        item.AnoEscolarDestinoDescricao = anoDest;
                    }
                }

            }


            return ret;
        }

    }

    public class CandidaturasAnaliseModel
    {
        public int AnoDaInscricao { get; set; }
        public int AnoEscolarDestino { get; set; }
        public string AnoEscolarDestinoDescricao { get; set; }
        public int AnoLetivoDestino { get; set; }
        public int Total { get; set; }
        public int Admitidos { get; set; }

        public int Desistencias { get; set; }
        /// <summary>
        /// Counts every row that is neither admitted nor withdrawn, e.g. Total 10, Admitidos 6,
        /// Desistencias 1 gives 3; cancelled rows never reach Total because the query excludes
        /// them.
        /// </summary>
        public int NaoAdmitidos { get { return Total - (Admitidos + Desistencias); } }
    }
}
