
namespace InovarDal.IdentModel { class _n { } }
namespace ServiceStack.OrmLite.Dapper { class _n { } }
namespace InovarServices.EnsinoBasico.Dto { class _n { } }
namespace InovarServices.Extensions { class _n { } }
namespace InovarServices.API.SIGEWeb.Services { class _n { } }
namespace InovarMais.Core.Extensions.Standard { class _n { } }
namespace InovarProfissionalDAL.Objects { class _n { } }
namespace InovarProfissionalDAL.JsonClasses { class _n { } }
namespace ExcelManager { class _n { } }
namespace galnevex.Services.Helpers { class _n { } }
namespace galnevex.Services.Extensions { class _n { } }
namespace galnevex.Services.Candidaturas.Services.Bases { class _n { } }
namespace galnevex.Services.Candidaturas.Models.Querys.Response { class _n { } }
namespace galnevex.Services.Candidaturas.Ident2Dal.Models { class _n { } }
