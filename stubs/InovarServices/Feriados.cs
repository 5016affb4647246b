// Stand-in for the maker's holiday service (InovarServices.GLOBAL_.FeriadosService): the holidays
// saved for a school year, read from the Feriados table of src/Schema.sql, and the working-day
// arithmetic that skips weekends and those holidays.
using System;
using System.Collections.Generic;
using System.Linq;
using Dapper;
using InovarDal;

namespace InovarServices.GLOBAL_
{
    public static class FeriadosService
    {
        /// <summary>The holidays of the school year starting in anoLetivo: date to description.</summary>
        public static Dictionary<DateTime, string> DaFeriadosAnoLetivoGuardadosAsDictionary(int anoLetivo)
        {
            using (var db = IdentDataConnection.DBFactory.OpenDbConnection())
                return db.Query<(DateTime Data, string Descricao)>("SELECT Data, Descricao FROM Feriados WHERE AnoLetivo = @anoLetivo", new { anoLetivo })
                    .GroupBy(f => f.Data.Date).ToDictionary(g => g.Key, g => g.First().Descricao);
        }

        /// <summary>
        /// Moves the date by the given number of working days (back when negative), skipping
        /// Saturdays, Sundays and the given holidays; the time of day is kept.
        /// </summary>
        public static DateTime AddWorkDays(this DateTime d, int dias, Dictionary<DateTime, string> feriados)
        {
            int passo = dias < 0 ? -1 : 1;
            for (int falta = Math.Abs(dias); falta > 0;)
            {
                d = d.AddDays(passo);
                if (d.DayOfWeek != DayOfWeek.Saturday && d.DayOfWeek != DayOfWeek.Sunday && (feriados == null || !feriados.ContainsKey(d.Date)))
                    falta--;
            }
            return d;
        }
    }
}
