/*
 * Drives the customer account pages over HTTP: registration, login, logout, and the profile
 * handlers for name, phone, photo, email, password and saved addresses. Every test in the class
 * shares one Sitio fixture, and so one SQLite file, which is why each test registers its own email
 * address. Redirects are read on clients that do not follow them, so each assertion sees where a
 * response sends the browser.
 */
namespace Perfumeria.Tests
{
    public class CuentaTests : IClassFixture<Sitio>
    {
        private readonly Sitio _sitio;

        public CuentaTests(Sitio sitio)
        {
            _sitio = sitio;
        }

        private static Dictionary<string, string> Registro(string correo, string telefono, string contraseña, string confirmacion)
        {
            return new()
            {
                ["Nombre"] = "Luis", ["Apellido_P"] = "Pérez", ["Apellido_M"] = "", ["Correo"] = correo,
                ["Telefono"] = telefono, ["Contraseña"] = contraseña, ["ConfirmarContraseña"] = confirmacion
            };
        }

        [Fact]
        public async Task Registro_crea_al_cliente_y_lleva_a_Login()
        {
            // A non-redirecting client still keeps its cookies, so the login below creates the
            // session that the Home_Usuario read uses.
            var navegador = _sitio.Navegador();

            var respuesta = await Sitio.Enviar(navegador, "/Registro", "Registrar",
                Registro("luis@correo.mx", "(333) 123-4567", "contraseña123", "contraseña123"));

            // A successful registration redirects to /Login rather than logging the customer in.
            Assert.Equal("/Login", Sitio.Destino(respuesta));
            // The stored value must differ from the typed text, so the password is not kept as
            // entered.
            Assert.NotEqual("contraseña123", _sitio.ContraseñaGuardada("luis@correo.mx"));
            Assert.Equal("/Home_Usuario", Sitio.Destino(await Sitio.IniciarSesion(navegador, "luis@correo.mx", "contraseña123")));
            Assert.Contains("Hola, Luis Pérez", await Sitio.Ver(navegador, "/Home_Usuario"));
        }

        [Fact]
        public async Task Registro_muestra_los_mensajes_de_validacion()
        {
            // Registering this address first makes the second post below hit the duplicate-email
            // rule.
            await _sitio.Cliente("repetido@correo.mx");
            var navegador = _sitio.Navegador();

            // One post breaks four rules at once: an email without an at sign, digits without the
            // (xxx) xxx-xxxx mask, a 5-character password against the 12 minimum, and a
            // confirmation that differs. All four messages must appear on the same returned page.
            var malos = await Sitio.Texto(await Sitio.Enviar(navegador, "/Registro", "Registrar",
                Registro("sin-arroba", "3331234567", "corta", "distinta")));
            var repetido = await Sitio.Texto(await Sitio.Enviar(navegador, "/Registro", "Registrar",
                Registro("repetido@correo.mx", "(333) 123-4567", "contraseña123", "contraseña123")));

            Assert.Contains("El formato del correo electrónico no es válido.", malos);
            Assert.Contains("El formato debe ser (xxx) xxx-xxxx.", malos);
            Assert.Contains("La contraseña debe tener al menos 12 caracteres.", malos);
            Assert.Contains("Las contraseñas no coinciden.", malos);
            Assert.Contains("El correo ya está registrado.", repetido);
        }

        [Fact]
        public async Task Login_lleva_al_cliente_a_su_inicio_o_muestra_sus_mensajes()
        {
            await _sitio.Cliente("mensajes@correo.mx");
            var navegador = _sitio.Navegador();

            // Failed attempts return the login page with a message instead of a redirect, so Texto
            // reads the body.
            Assert.Contains("El correo y la contraseña son obligatorios.", await Sitio.Texto(await Sitio.IniciarSesion(navegador, "", "")));
            Assert.Contains("El correo no está registrado.", await Sitio.Texto(await Sitio.IniciarSesion(navegador, "nadie@correo.mx", "x")));
            // Otra contraseña, aunque tenga forma de hash, se rechaza con su mensaje
            Assert.Contains("La contraseña es incorrecta.", await Sitio.Texto(await Sitio.IniciarSesion(navegador, "mensajes@correo.mx", "otra-contraseña")));
            Assert.Contains("La contraseña es incorrecta.", await Sitio.Texto(await Sitio.IniciarSesion(navegador, "mensajes@correo.mx", "YWJjZGVmZ2hpamts")));
            // The correct password still works after three failed attempts on the same account.
            Assert.Equal("/Home_Usuario", Sitio.Destino(await Sitio.IniciarSesion(navegador, "mensajes@correo.mx", "contraseña123")));
        }

        [Fact]
        public async Task CerrarSesion_borra_la_sesion()
        {
            var cliente = await _sitio.Cliente("sale@correo.mx");

            Assert.Equal("/Login", Sitio.Destino(await cliente.GetAsync("/CerrarSesion")));
            // After logout the protected profile redirects to /Login, so the session cookie no
            // longer authenticates.
            Assert.Equal("/Login", Sitio.Destino(await cliente.GetAsync("/Perfil_Usuario")));
        }

        [Fact]
        public async Task Perfil_edita_nombre_telefono_y_foto()
        {
            var cliente = await _sitio.Cliente("perfil@correo.mx");

            // Sends the new name and phone plus a file field named Foto with the default name
            // foto.png.
            var respuesta = await Sitio.Enviar(cliente, "/Perfil_Usuario", "EditarPerfil",
                new() { ["NombreUsuario"] = "Anabel", ["Telefono"] = "(333) 999-0000" }, archivo: "Foto");

            Assert.Equal("/Perfil_Usuario", Sitio.Destino(respuesta));
            var perfil = await Sitio.Ver(cliente, "/Perfil_Usuario");
            // Only the first name changed; the surname López comes from the registration in
            // Sitio.Cliente.
            Assert.Contains("Anabel López · (333) 999-0000", perfil);
            // Captures the saved image path, a .png under /imagenes whose name is hex digits and
            // dashes, to compare after the rejected upload.
            var foto = System.Text.RegularExpressions.Regex.Match(perfil, "src=\"(/imagenes/[0-9a-f-]+\\.png)\"").Groups[1].Value;
            Assert.NotEmpty(foto);
            // Posts the same bytes under an .html file name with no other fields. The response is
            // not checked; the test only checks that the profile still shows the earlier image.
            await Sitio.Enviar(cliente, "/Perfil_Usuario", "EditarPerfil", new(), archivo: "Foto", nombreArchivo: "malo.html");
            Assert.Contains($"src=\"{foto}\"", await Sitio.Ver(cliente, "/Perfil_Usuario"));
        }

        [Fact]
        public async Task Perfil_cambia_el_correo()
        {
            var cliente = await _sitio.Cliente("viejo@correo.mx");

            var incorrecto = await Sitio.Enviar(cliente, "/Perfil_Usuario", "ModificarCorreo",
                new() { ["CorreoActual"] = "otro@correo.mx", ["CorreoNuevo"] = "nuevo@correo.mx" });
            // A current email that does not match the account is rejected on the returned page.
            Assert.Contains("Correo actual no encontrado.", await Sitio.Texto(incorrecto));

            await Sitio.Enviar(cliente, "/Perfil_Usuario", "ModificarCorreo",
                new() { ["CorreoActual"] = "viejo@correo.mx", ["CorreoNuevo"] = "nuevo@correo.mx" });
            // The success message appears on the next GET of the profile.
            Assert.Contains("Correo actualizado correctamente.", await Sitio.Ver(cliente, "/Perfil_Usuario"));
            // A fresh client shows the new address logs in with the unchanged password.
            Assert.Equal("/Home_Usuario", Sitio.Destino(await Sitio.IniciarSesion(_sitio.Navegador(), "nuevo@correo.mx", "contraseña123")));
        }

        [Fact]
        public async Task Perfil_cambia_la_contraseña()
        {
            var cliente = await _sitio.Cliente("clave@correo.mx");

            var respuesta = await Sitio.Enviar(cliente, "/Perfil_Usuario", "CambiarContraseña", new()
            {
                ["CorreoActual"] = "clave@correo.mx", ["ContraseñaActual"] = "contraseña123",
                ["NuevaContraseña"] = "nueva-contraseña", ["ConfirmarContraseña"] = "nueva-contraseña"
            });

            Assert.Equal("/Perfil_Usuario", Sitio.Destino(respuesta));
            Assert.Contains("Contraseña actualizada correctamente.", await Sitio.Ver(cliente, "/Perfil_Usuario"));
            Assert.NotEqual("nueva-contraseña", _sitio.ContraseñaGuardada("clave@correo.mx"));
            // A new client logging in with the new password confirms the change reached the
            // database.
            Assert.Equal("/Home_Usuario", Sitio.Destino(await Sitio.IniciarSesion(_sitio.Navegador(), "clave@correo.mx", "nueva-contraseña")));
        }

        [Fact]
        public async Task Perfil_rechaza_el_cambio_de_contraseña_con_su_mensaje()
        {
            var cliente = await _sitio.Cliente("rechazo@correo.mx");
            // Each tuple holds the current email, current password, new password, confirmation and
            // expected message. Each case breaks one rule: an unknown email, a wrong current
            // password, a 5-character new password, or a confirmation that does not match.
            var casos = new[]
            {
                ("nadie@correo.mx", "contraseña123", "nueva-contraseña", "nueva-contraseña", "El correo no está registrado."),
                ("rechazo@correo.mx", "equivocada", "nueva-contraseña", "nueva-contraseña", "La contraseña actual no es válida."),
                ("rechazo@correo.mx", "contraseña123", "corta", "corta", "La contraseña debe tener al menos 12 caracteres."),
                ("rechazo@correo.mx", "contraseña123", "nueva-contraseña", "otra-contraseña", "Las contraseñas nuevas no coinciden.")
            };

            foreach (var (correo, actual, nueva, confirmacion, mensaje) in casos)
            {
                var respuesta = await Sitio.Enviar(cliente, "/Perfil_Usuario", "CambiarContraseña", new()
                {
                    ["CorreoActual"] = correo, ["ContraseñaActual"] = actual, ["NuevaContraseña"] = nueva, ["ConfirmarContraseña"] = confirmacion
                });
                Assert.Contains(mensaje, await Sitio.Texto(respuesta));
            }
            // The original password still logs in, so none of the rejected attempts changed it.
            Assert.Equal("/Home_Usuario", Sitio.Destino(await Sitio.IniciarSesion(_sitio.Navegador(), "rechazo@correo.mx", "contraseña123")));
        }

        [Fact]
        public async Task Perfil_edita_una_direccion_guardada()
        {
            var cliente = await _sitio.Cliente("direccion@correo.mx");
            // Creates the address through the cart page's GuardarDomicilio handler with city 3.
            await Sitio.Enviar(cliente, "/VerCarrito", "GuardarDomicilio", new()
            {
                ["Domicilio.ID_Ciudad"] = "3", ["Domicilio.Colonia"] = "Centro", ["Domicilio.Calle"] = "Morelos",
                ["Domicilio.Numero_Ext"] = "12", ["Domicilio.Codigo_Postal"] = "64000"
            });
            var perfil = await Sitio.Ver(cliente, "/Perfil_Usuario");
            // Saved addresses are listed as options whose value is the address id and whose text
            // is street, number and colonia. The regex takes that id.
            var id = System.Text.RegularExpressions.Regex.Match(perfil, "<option value=\"(\\d+)\">Morelos 12, Centro</option>").Groups[1].Value;

            // For its owner, ObtenerDireccion returns JSON in which city 3 comes back with state
            // 2.
            Assert.Contains("\"id_estado\":2,\"id_ciudad\":3,\"colonia\":\"Centro\"", await cliente.GetStringAsync($"/Perfil_Usuario?handler=ObtenerDireccion&id={id}"));
            // A client with no session gets the literal JSON null for the same id.
            Assert.Equal("null", await _sitio.CreateClient().GetStringAsync($"/Perfil_Usuario?handler=ObtenerDireccion&id={id}"));
            // State 1 lists exactly two cities in id order, and city 2 from this list is used in
            // the edit below.
            Assert.Equal("[{\"id\":1,\"nombre\":\"Guadalajara\"},{\"id\":2,\"nombre\":\"Zapopan\"}]", await cliente.GetStringAsync("/Perfil_Usuario?handler=CiudadesPorEstado&estadoId=1"));
            // A non-numeric exterior number and missing colonia, street and postal code produce
            // one combined message.
            Assert.Contains("Elige la ciudad y escribe el número exterior con cifras.", await Sitio.Texto(await Sitio.Enviar(cliente, "/Perfil_Usuario", "GuardarDireccion",
                new() { ["Id_Domicilio"] = id, ["DomicilioCiudad"] = "2", ["DomicilioNumeroExt"] = "S/N" })));
            await Sitio.Enviar(cliente, "/Perfil_Usuario", "GuardarDireccion", new()
            {
                ["Id_Domicilio"] = id, ["DomicilioCiudad"] = "2", ["DomicilioColonia"] = "Providencia", ["DomicilioCalle"] = "Américas",
                ["DomicilioNumeroExt"] = "1500", ["DomicilioCP"] = "44630", ["DomicilioReferencias"] = "Frente al parque"
            });

            perfil = await Sitio.Ver(cliente, "/Perfil_Usuario");
            Assert.Contains("Dirección actualizada correctamente", perfil);
            Assert.Contains("Américas 1500, Providencia", perfil);
            // Only the city was posted, yet the state is now 1, so the state follows the new city.
            Assert.Contains("\"id_estado\":1,\"id_ciudad\":2", await cliente.GetStringAsync($"/Perfil_Usuario?handler=ObtenerDireccion&id={id}"));
        }
    }
}
