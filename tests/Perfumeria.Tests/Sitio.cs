/*
 * Hosts the real site in memory in the Development environment, on its own SQLite file, and gives
 * tests helpers that act like a browser. Enviar loads a page, copies its antiforgery token and
 * posts a multipart form to a named handler. Ver and Destino read pages and redirects. Cliente and
 * Administrador register and log in accounts through those same forms. Clients from Navegador keep
 * cookies but do not follow redirects, so a session lives in the client object that is passed
 * around.
 */
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Perfumeria.Data;
using Perfumeria.Pages;

namespace Perfumeria.Tests
{
    // El sitio real (Program) con la configuración de Development, sobre un archivo SQLite propio
    public class Sitio : WebApplicationFactory<IndexModel>
    {
        /// <summary>
        /// A new GUID for each factory instance gives each test class fixture a separate database
        /// file.
        /// </summary>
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
            // Razor encodes accented text as entities, so assertions containing accents need the
            // decoded form.
            return WebUtility.HtmlDecode(await respuesta.Content.ReadAsStringAsync());
        }

        public static async Task<string> Ver(HttpClient cliente, string url)
        {
            var respuesta = await cliente.GetAsync(url);
            // On a non-redirecting client a redirect fails here, so Ver also asserts the page is
            // reachable.
            Assert.Equal(HttpStatusCode.OK, respuesta.StatusCode);
            return await Texto(respuesta);
        }

        // Abre la página, toma su token antiforgery y envía el formulario al handler como lo haría un navegador
        public static async Task<HttpResponseMessage> Enviar(HttpClient cliente, string url, string? handler,
            Dictionary<string, string> campos, string? archivo = null, string nombreArchivo = "foto.png")
        {
            // The GET uses the same client, so the antiforgery cookie it receives matches the
            // token taken from the markup.
            var html = await cliente.GetStringAsync(url);
            campos["__RequestVerificationToken"] = Regex.Match(html, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
            // UTF-8 header encoding lets field names containing ñ, such as Contraseña, travel in
            // the part headers.
            var formulario = new MultipartFormDataContent { HeaderEncodingSelector = (_, _) => Encoding.UTF8 };
            foreach (var campo in campos)
            {
                var parte = new StringContent(campo.Value);
                parte.Headers.Add("Content-Disposition", $"form-data; name=\"{campo.Key}\"");
                formulario.Add(parte);
            }
            if (archivo != null)
            {
                formulario.Add(new ByteArrayContent(new byte[] { 137, 80, 78, 71 }), archivo, nombreArchivo);
            }
            // For example, /Perfil_Usuario with CambiarContraseña becomes
            // /Perfil_Usuario?handler=CambiarContrase%C3%B1a. A null handler posts to the page's
            // default handler.
            var destino = handler == null ? url : url + (url.Contains('?') ? "&" : "?") + "handler=" + Uri.EscapeDataString(handler);
            return await cliente.PostAsync(destino, formulario);
        }

        // La contraseña tal como quedó en la base
        public string ContraseñaGuardada(string correo)
        {
            // A new scope resolves the scoped DbContext. Single throws unless exactly one user has
            // that email.
            using var alcance = Services.CreateScope();
            return alcance.ServiceProvider.GetRequiredService<AppDbContext>().Usuarios.Single(u => u.Correo == correo).Contraseña;
        }

        // Un navegador que no sigue las redirecciones, para ver a dónde lleva cada respuesta
        public HttpClient Navegador()
        {
            return CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = false });
        }

        public static string Destino(HttpResponseMessage respuesta)
        {
            // Only 302 passes, so any other redirect code fails the test.
            Assert.Equal(HttpStatusCode.Redirect, respuesta.StatusCode);
            return respuesta.Headers.Location!.OriginalString;
        }

        public static Task<HttpResponseMessage> IniciarSesion(HttpClient cliente, string correo, string contraseña)
        {
            return Enviar(cliente, "/Login", "IniciarSesion", new() { ["Correo"] = correo, ["Contraseña"] = contraseña });
        }

        // Un cliente registrado en /Registro y con sesión iniciada
        public async Task<HttpClient> Cliente(string correo)
        {
            var cliente = Navegador();
            await Enviar(cliente, "/Registro", "Registrar", new()
            {
                ["Nombre"] = "Ana", ["Apellido_P"] = "López", ["Correo"] = correo, ["Telefono"] = "(333) 123-4567",
                ["Contraseña"] = "contraseña123", ["ConfirmarContraseña"] = "contraseña123"
            });
            // The registration response is not checked; this login assertion is what proves the
            // account exists.
            Assert.Equal("/Home_Usuario", Destino(await IniciarSesion(cliente, correo, "contraseña123")));
            return cliente;
        }

        private HttpClient? _primerAdministrador;

        // Un administrador registrado en /Registrar_Administrador por el primero (que se registra sin sesión) y con sesión iniciada
        public async Task<HttpClient> Administrador(string correo)
        {
            var administrador = Navegador();
            // The first call posts with the new client, which has no session. Later calls post
            // through the first administrator's session.
            Assert.Equal("/Home_Administrador", Destino(await Enviar(_primerAdministrador ?? administrador, "/Registrar_Administrador", null, new()
            {
                ["NombreRegistro"] = "Carla", ["Apellido_PRegistro"] = "Ruiz", ["CorreoRegistro"] = correo, ["TelefonoRegistro"] = "3331234567",
                ["ContraseñaRegistro"] = "clave-de-admin", ["ConfirmarContraseña"] = "clave-de-admin"
            })));
            Assert.Equal("/Home_Administrador", Destino(await IniciarSesion(administrador, correo, "clave-de-admin")));
            // This is set only once, so every later administrator is registered by the first one.
            _primerAdministrador ??= administrador;
            return administrador;
        }
    }
}
