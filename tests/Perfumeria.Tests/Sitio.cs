using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Perfumeria.Pages;

namespace Perfumeria.Tests
{
    // El sitio real (Program) con la configuración de Development, sobre un archivo SQLite propio
    public class Sitio : WebApplicationFactory<IndexModel>
    {
        private readonly string _archivo = Path.Combine(Path.GetTempPath(), $"perfumeria-{Guid.NewGuid():N}.db");

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            builder.UseEnvironment("Development");
            builder.ConfigureAppConfiguration((_, config) => config.AddInMemoryCollection(new Dictionary<string, string?>
            {
                ["ConnectionStrings:PerfumeriaConnection"] = $"Data Source={_archivo}"
            }));
        }

        // Lo que vería una persona: el HTML con sus entidades ya decodificadas
        public static async Task<string> Texto(HttpResponseMessage respuesta)
        {
            return WebUtility.HtmlDecode(await respuesta.Content.ReadAsStringAsync());
        }

        public static async Task<string> Ver(HttpClient cliente, string url)
        {
            var respuesta = await cliente.GetAsync(url);
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return await Texto(respuesta);
        }

        // Abre la página, toma su token antiforgery y envía el formulario al handler
        public static async Task<HttpResponseMessage> Enviar(HttpClient cliente, string url, string? handler,
            Dictionary<string, string> campos, string? archivo = null)
        {
            var html = await cliente.GetStringAsync(url);
            var token = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            var formulario = new MultipartFormDataContent { { new StringContent(token), "__RequestVerificationToken" } };
            foreach (var campo in campos)
            {
                formulario.Add(new StringContent(campo.Value), campo.Key);
            }
            if (archivo != null)
            {
                formulario.Add(new ByteArrayContent(new byte[] { 1, 2, 3 }), archivo, "foto.png");
            }
            var destino = handler == null ? url : url + (url.Contains('?') ? "&" : "?") + "handler=" + handler;
            return await cliente.PostAsync(destino, formulario);
        }
    }
}
