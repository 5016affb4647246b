/*
 * Tests StringFormatter's chained parameters and TemplateFormatter's fixed ##…## markers.
 */
using galnevex.Services.Candidaturas.Helpers;
using Xunit;

namespace galnevex.Services.Candidaturas.Tests
{
    public class HelpersTests
    {
        [Fact]
        public void StringFormatter_KeepsFirstValueAndReplacesInKeyOrder()
        {
            // The first value given for #A# is kept and "ignorado" is dropped. #A# is replaced
            // before #B#, so the #A# brought in by the value stays literal: "Olá Ana e #A#".
            var texto = StringFormatter.StartNew("Olá #A#")
                .AddParameter("#A#", "#B# e #A#")
                .AddParameter("#A#", "ignorado")
                .AddParameter("#B#", "Ana")
                .ToString();

            Assert.Equal("Olá Ana e #A#", texto);
        }

        [Fact]
        public void TemplateFormatter_FillsMarkersAndLeavesTextWithoutMarkers()
        {
            Assert.Equal("Ref 123 para Rui em 2026/2027",
                TemplateFormatter.Format("Ref ##REFMB## para ##NOME## em ##ANOLETIVO_DESTINO##", "123", "Rui", "2026/2027"));
            // Text with no markers comes back unchanged, and the values are ignored.
            Assert.Equal("sem marcas", TemplateFormatter.Format("sem marcas", "1", "x", "y"));
        }
    }
}
