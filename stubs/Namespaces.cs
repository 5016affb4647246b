// Placeholders for namespaces (the maker's and a few of this project's) that files in the build
// name in `using` lines but from which they use no type; each holds one empty internal class.
namespace InovarDal.IdentModel { class NamespacePlaceholder { } }
namespace ServiceStack.OrmLite.Dapper { class NamespacePlaceholder { } }
namespace InovarServices.EnsinoBasico.Dto { class NamespacePlaceholder { } }
namespace InovarServices.Extensions { class NamespacePlaceholder { } }
namespace InovarServices.API.SIGEWeb.Services { class NamespacePlaceholder { } }
namespace InovarMais.Core.Extensions.Standard { class NamespacePlaceholder { } }
namespace InovarProfissionalDAL.Objects { class NamespacePlaceholder { } }
namespace InovarProfissionalDAL.JsonClasses { class NamespacePlaceholder { } }
namespace ExcelManager { class NamespacePlaceholder { } }
namespace galnevex.Services.Helpers { class NamespacePlaceholder { } }
namespace galnevex.Services.Extensions { class NamespacePlaceholder { } }
namespace galnevex.Services.Candidaturas.Services.Bases { class NamespacePlaceholder { } }
namespace galnevex.Services.Candidaturas.Models.Querys.Response { class NamespacePlaceholder { } }
namespace galnevex.Services.Candidaturas.Ident2Dal.Models { class NamespacePlaceholder { } }
