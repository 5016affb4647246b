// The library's one short example: builds an e-mail text from a template with the library's helpers.
using galnevex.Services.Candidaturas.Helpers;

var texto = TemplateFormatter.Format("Caro(a) ##NOME##, a referência MB ##REFMB## é para ##ANOLETIVO_DESTINO##.",
    "123 456 789", "Ana Silva", "2027/2028");
Console.WriteLine("Template: " + texto);
