/*
 * Checks that the home, privacy and error pages return 200 with their text on a client that
 * follows redirects, and that the home page links to /Login.
 */
namespace Perfumeria.Tests
{
    public class InicioTests : IClassFixture<Sitio>
    {
        private readonly Sitio _sitio;

        public InicioTests(Sitio sitio)
        {
            _sitio = sitio;
        }

        [Fact]
        public async Task Inicio_privacidad_y_error_se_muestran_con_la_navegacion()
        {
            var cliente = _sitio.CreateClient();

            var inicio = await Sitio.Ver(cliente, "/");
            Assert.Contains("Bienvenido a nuestra tienda de perfumes", inicio);
            Assert.Contains("href=\"/Login\"", inicio);
            Assert.Contains("Política de privacidad", await Sitio.Ver(cliente, "/Privacy"));
            Assert.Contains("Ocurrió un error", await Sitio.Ver(cliente, "/Error"));
        }
    }
}
