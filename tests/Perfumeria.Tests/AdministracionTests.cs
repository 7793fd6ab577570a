/*
 * End-to-end tests of the administrator pages, driven through HttpClient instances from the Sitio
 * fixture. Each test gets a signed-in admin client from Sitio.Administrador, posts forms with
 * Sitio.Enviar and reads pages back with Sitio.Ver or Sitio.Texto. xUnit shares one Sitio across
 * the whole class, so each test registers under its own e-mail address to keep registrations from
 * colliding. The checks cover anonymous access, validation messages, uploads under non-image file
 * names, and what each page lists afterward.
 */
using System.Text.RegularExpressions;

namespace Perfumeria.Tests
{
    public class AdministracionTests : IClassFixture<Sitio>
    {
        private readonly Sitio _sitio;

        public AdministracionTests(Sitio sitio)
        {
            _sitio = sitio;
        }

        /// <summary>
        /// Builds the /Registrar_Administrador form with a fixed name and phone, no second surname
        /// and no photo. Passing a confirmacion that differs from contraseña lets a test trigger
        /// the mismatch message.
        /// </summary>
        private static Dictionary<string, string> Administrador(string correo, string contraseña, string confirmacion)
        {
            return new()
            {
                ["NombreRegistro"] = "Raúl", ["Apellido_PRegistro"] = "Soto", ["CorreoRegistro"] = correo,
                ["TelefonoRegistro"] = "3331234567", ["ContraseñaRegistro"] = contraseña, ["ConfirmarContraseña"] = confirmacion
            };
        }

        [Fact]
        public async Task Registrar_Administrador_sin_segundo_apellido_ni_foto_y_luego_inicia_sesion()
        {
            // Only this admin client may register others; navegador starts with no session.
            var administrador = await _sitio.Administrador("alta@perfumeria.mx");
            var navegador = _sitio.Navegador();

            // Sin la sesión de un administrador no se registra a otro
            Assert.Equal("/Login", Sitio.Destino(await Sitio.Enviar(navegador, "/Registrar_Administrador", null, Administrador("intruso@perfumeria.mx", "clave-de-admin", "clave-de-admin"))));
            // Shows the rejected post created nothing: the intruder's address cannot log in.
            Assert.Contains("El correo no está registrado.", await Sitio.Texto(await Sitio.IniciarSesion(navegador, "intruso@perfumeria.mx", "clave-de-admin")));
            // The photo goes up under an .html name; registration still succeeds, and the new
            // admin's home later shows no photo.
            var respuesta = await Sitio.Enviar(administrador, "/Registrar_Administrador", null, Administrador("raul@perfumeria.mx", "clave-de-admin", "clave-de-admin"), archivo: "ImagenRegistro", nombreArchivo: "malo.html");

            Assert.Equal("/Home_Administrador", Sitio.Destino(respuesta));
            // The new admin must be the first list item, directly after the opening ul.
            Assert.Matches("<ul>\\s*<li>Administrador registrado: Raúl Soto</li>", await Sitio.Ver(administrador, "/Home_Administrador"));
            // Logging the new account in on the previously anonymous client must land on the admin
            // home.
            Assert.Equal("/Home_Administrador", Sitio.Destino(await Sitio.IniciarSesion(navegador, "raul@perfumeria.mx", "clave-de-admin")));
            var inicio = await Sitio.Ver(navegador, "/Home_Administrador");
            Assert.Contains("Bienvenido, Raúl Soto", inicio);
            Assert.DoesNotContain("Foto del administrador", inicio);
            // A fresh client keeps the wrong-password attempt outside the session opened above.
            Assert.Contains("La contraseña es incorrecta.", await Sitio.Texto(await Sitio.IniciarSesion(_sitio.Navegador(), "raul@perfumeria.mx", "otra-clave")));
        }

        [Fact]
        public async Task Registrar_Administrador_muestra_sus_mensajes()
        {
            var navegador = await _sitio.Administrador("tomado@perfumeria.mx");

            // An empty form yields the default DataAnnotations messages, in English, naming each
            // bound property.
            var vacio = await Sitio.Texto(await Sitio.Enviar(navegador, "/Registrar_Administrador", null, new()));
            // One post with a bad address and a mismatched confirmation must report both errors
            // together.
            var malos = await Sitio.Texto(await Sitio.Enviar(navegador, "/Registrar_Administrador", null, Administrador("sin-arroba", "clave-de-admin", "otra")));
            // Reusing the signed-in admin's own address triggers the duplicate check.
            var tomado = await Sitio.Texto(await Sitio.Enviar(navegador, "/Registrar_Administrador", null, Administrador("tomado@perfumeria.mx", "clave-de-admin", "clave-de-admin")));

            Assert.Contains("The NombreRegistro field is required.", vacio);
            Assert.Contains("The CorreoRegistro field is not a valid e-mail address.", malos);
            Assert.Contains("Las contraseñas no coinciden.", malos);
            Assert.Contains("El correo ya está registrado.", tomado);
        }

        [Fact]
        public async Task Home_Administrador_muestra_sus_datos_y_listas()
        {
            var administrador = await _sitio.Administrador("panel@perfumeria.mx");
            // Without nombreArchivo the upload keeps its default name, which is accepted: the
            // first brand's image URL later answers 200.
            await Sitio.Enviar(administrador, "/Agregaciones", "AgregarMarca", new() { ["NombreMarca"] = "Guerlain" }, archivo: "ImagenMarca");
            // The second brand goes up with an .svg name, so the test expects it listed as plain
            // text with no img tag.
            await Sitio.Enviar(administrador, "/Agregaciones", "AgregarMarca", new() { ["NombreMarca"] = "Chanel" }, archivo: "ImagenMarca", nombreArchivo: "malo.svg");

            var inicio = await Sitio.Ver(administrador, "/Home_Administrador");

            Assert.Contains("Bienvenido, Carla Ruiz", inicio);
            Assert.Contains("Fragancias: 156 · Productos: 89 · Administradores: 5", inicio);
            Assert.Contains("href=\"/Inventario\"", inicio);
            // Takes the src of the image whose alt is the first brand and fetches it, proving the
            // saved file is really served.
            var imagen = Regex.Match(inicio, "<img src=\"([^\"]+)\" alt=\"Guerlain\"").Groups[1].Value;
            Assert.Equal(System.Net.HttpStatusCode.OK, (await administrador.GetAsync(imagen)).StatusCode);
            Assert.Contains("<li> Chanel</li>", inicio);
        }

        [Fact]
        public async Task Agregaciones_da_de_alta_marca_categoria_unidad_aroma_y_envase()
        {
            var administrador = await _sitio.Administrador("altas@perfumeria.mx");
            // Each tuple holds the handler, the form field, the value and the success message
            // expected after the redirect.
            var altas = new[]
            {
                ("AgregarMarca", "NombreMarca", "Lancôme", "Marca registrada correctamente."),
                ("AgregarCategoria", "NombreCategoria", "Unisex", "Categoría registrada correctamente."),
                ("AgregarUnidad", "UnidadTipo", "oz", "Unidad de medida registrada correctamente."),
                ("AgregarAroma", "NombreAroma", "Cítrico", "Aroma registrado correctamente."),
                ("AgregarEnvase", "TipoEnvase", "Atomizador", "Envase registrado correctamente.")
            };

            foreach (var (handler, campo, valor, mensaje) in altas)
            {
                // TamañoML=3 is sent with every post; the unit post is what should produce the "3
                // oz" entry checked below.
                var respuesta = await Sitio.Enviar(administrador, "/Agregaciones", handler, new() { [campo] = valor, ["TamañoML"] = "3" });
                Assert.Equal("/Agregaciones", Sitio.Destino(respuesta));
                // The message is read from a fresh GET after the redirect, so it has to survive
                // that redirect.
                Assert.Contains(mensaje, await Sitio.Ver(administrador, "/Agregaciones"));
            }

            // Brand, category and size are checked on the admin home, while aroma and envase are
            // checked as options in the Inventario form.
            var inicio = await Sitio.Ver(administrador, "/Home_Administrador");
            Assert.Contains("Lancôme</li>", inicio);
            Assert.Contains("Unisex</li>", inicio);
            Assert.Contains("<li>3 oz</li>", inicio);
            var inventario = await Sitio.Ver(administrador, "/Inventario");
            Assert.Contains(">Cítrico</option>", inventario);
            Assert.Contains(">Atomizador</option>", inventario);
        }

        [Fact]
        public async Task Agregaciones_muestra_los_errores()
        {
            var administrador = await _sitio.Administrador("errores@perfumeria.mx");
            var casos = new[]
            {
                ("AgregarMarca", "NombreMarca", "Nombre de la marca requerido."),
                ("AgregarCategoria", "NombreCategoria", "Nombre de la categoría requerido."),
                ("AgregarUnidad", "UnidadTipo", "Ambos campos son obligatorios."),
                ("AgregarAroma", "NombreAroma", "Nombre del aroma requerido."),
                ("AgregarEnvase", "TipoEnvase", "Tipo de envase requerido.")
            };

            foreach (var (handler, campo, mensaje) in casos)
            {
                // A single space is posted, so whitespace must count as empty. The message is read
                // from this response's body. The unit case sends no TamañoML at all, hence its
                // message about both fields.
                var respuesta = await Sitio.Enviar(administrador, "/Agregaciones", handler, new() { [campo] = " " });
                Assert.Contains(mensaje, await Sitio.Texto(respuesta));
            }
        }

        [Fact]
        public async Task Inventario_agrega_con_su_categoria_lista_y_elimina()
        {
            var administrador = await _sitio.Administrador("inventario@perfumeria.mx");
            // The category, brand and aroma are created first so the Inventario form offers them
            // as options.
            await Sitio.Enviar(administrador, "/Agregaciones", "AgregarCategoria", new() { ["NombreCategoria"] = "Dama" });
            await Sitio.Enviar(administrador, "/Agregaciones", "AgregarMarca", new() { ["NombreMarca"] = "Carolina Herrera" });
            await Sitio.Enviar(administrador, "/Agregaciones", "AgregarAroma", new() { ["NombreAroma"] = "Floral" });
            var formulario = await Sitio.Ver(administrador, "/Inventario");
            // Maps an option's visible text to its value. Regex.Match takes the first match, so
            // the texts must be distinct among the form's options.
            string Opcion(string texto) => Regex.Match(formulario, $"<option value=\"(\\d+)\">{texto}</option>").Groups[1].Value;
            var categoria = Opcion("Dama");

            await Sitio.Enviar(administrador, "/Inventario", "Agregar", new()
            {
                ["Nombre_Producto"] = "Rosa Eterna", ["Descripcion"] = "Floral", ["Precio"] = "850", ["Stock"] = "4",
                ["ID_Clasificacion"] = categoria, ["ID_Marca"] = Opcion("Carolina Herrera"), ["ID_Aroma"] = Opcion("Floral")
            }, archivo: "ImagenArchivo");

            var inventario = await Sitio.Ver(administrador, "/Inventario");
            // Precio 850 must render as $850.00, with the name, price and stock cells adjacent.
            Assert.Contains("<td>Rosa Eterna</td><td>$850.00</td><td>4</td>", inventario);
            // The product must also appear on its category's page, found by the same category id.
            Assert.Contains("<h3>Rosa Eterna</h3>", await Sitio.Ver(administrador, $"/ProductosCategoria?categoriaId={categoria}"));

            // Takes the first hidden ID_Producto after the new product's cell; the lazy [\s\S]*?
            // stops it from jumping to a later row.
            var id = Regex.Match(inventario, "Rosa Eterna</td>[\\s\\S]*?name=\"ID_Producto\" value=\"(\\d+)\"").Groups[1].Value;
            var anonimo = _sitio.Navegador();
            // A client with no session must be sent to /Login for both delete and add, and the
            // product must still be listed afterward.
            Assert.Equal("/Login", Sitio.Destino(await Sitio.Enviar(anonimo, "/Inventario", "Eliminar", new() { ["ID_Producto"] = id })));
            Assert.Equal("/Login", Sitio.Destino(await Sitio.Enviar(anonimo, "/Inventario", "Agregar", new() { ["Nombre_Producto"] = "Pirata" })));
            Assert.Contains("Rosa Eterna", await Sitio.Ver(administrador, "/Inventario"));
            // Only the admin's delete removes the product.
            await Sitio.Enviar(administrador, "/Inventario", "Eliminar", new() { ["ID_Producto"] = id });
            Assert.DoesNotContain("Rosa Eterna", await Sitio.Ver(administrador, "/Inventario"));
        }

        [Fact]
        public async Task Perfil_Admin_edita_datos_y_foto()
        {
            var administrador = await _sitio.Administrador("perfil@perfumeria.mx");
            // The form opens prefilled with the admin's own e-mail.
            Assert.Contains("value=\"perfil@perfumeria.mx\"", await Sitio.Ver(administrador, "/Perfil_Admin"));

            // The UsuarioActual. prefix binds the fields to the nested model. The e-mail stays the
            // same, while the name, surnames and phone change.
            var datos = new Dictionary<string, string>
            {
                ["UsuarioActual.Nombre"] = "Carolina", ["UsuarioActual.Apellido_P"] = "Ruiz", ["UsuarioActual.Apellido_M"] = "Díaz",
                ["UsuarioActual.Correo"] = "perfil@perfumeria.mx", ["UsuarioActual.Telefono"] = "3330001111"
            };
            var respuesta = await Sitio.Enviar(administrador, "/Perfil_Admin", null, datos, archivo: "ImagenPerfil");

            // Saving redirects back to the profile, and the success message appears on the next
            // GET.
            Assert.Equal("/Perfil_Admin", Sitio.Destino(respuesta));
            var perfil = await Sitio.Ver(administrador, "/Perfil_Admin");
            Assert.Contains("¡Perfil actualizado exitosamente!", perfil);
            Assert.Contains("value=\"Carolina\"", perfil);
            // The saved photo path is /img/ followed by lowercase hex digits and dashes and .png;
            // an empty match fails the next assert.
            var foto = Regex.Match(perfil, "<img src=\"(/img/[0-9a-f-]+\\.png)\"").Groups[1].Value;
            Assert.NotEmpty(foto);
            // Saving again with an .html file name must leave the earlier photo in place.
            await Sitio.Enviar(administrador, "/Perfil_Admin", null, datos, archivo: "ImagenPerfil", nombreArchivo: "malo.html");
            Assert.Contains($"<img src=\"{foto}\"", await Sitio.Ver(administrador, "/Perfil_Admin"));
            // Without a session the profile redirects to /Login.
            Assert.Equal("/Login", Sitio.Destino(await _sitio.Navegador().GetAsync("/Perfil_Admin")));
        }
    }
}
