/*
 * Purchase-flow tests run through HttpClient. Tienda extends Sitio with a catalog that an
 * administrator builds once through the admin pages, and returns a map from visible names to their
 * ids. CompraTests shares one Tienda across its tests, so each test signs in its own customer. The
 * stock test compares before and after rather than a fixed number. Helpers add products by AJAX
 * post, read cart line ids and stock from the HTML, and run the address-then-checkout sequence.
 */
using System.Net;
using System.Text.RegularExpressions;

namespace Perfumeria.Tests
{
    // El sitio con un catálogo dado de alta por un administrador en Agregaciones e Inventario
    public class Tienda : Sitio
    {
        /// <summary>
        /// The single catalog-building task, null until Catalogo is first called.
        /// </summary>
        private Task<Dictionary<string, string>>? _catalogo;

        /// <summary>
        /// The first call starts CrearCatalogo and caches its Task, so every later caller awaits
        /// the same build. A failed build stays cached, and every later await rethrows its error.
        /// </summary>
        public Task<Dictionary<string, string>> Catalogo()
        {
            return _catalogo ??= CrearCatalogo();
        }

        /// <summary>
        /// Creates two categories, two brands and two aromas. It then reads their ids back from the
        /// Inventario form's options, adds four products with those ids, and finally reads the
        /// product ids from the inventory table. All names share one dictionary, so a repeated name
        /// would overwrite the earlier id.
        /// </summary>
        private async Task<Dictionary<string, string>> CrearCatalogo()
        {
            var administrador = await Administrador("catalogo@perfumeria.mx");
            foreach (var (handler, campo, valor) in new[]
            {
                ("AgregarCategoria", "NombreCategoria", "Caballero"), ("AgregarCategoria", "NombreCategoria", "Dama"),
                ("AgregarMarca", "NombreMarca", "Dior"), ("AgregarMarca", "NombreMarca", "Carolina Herrera"),
                ("AgregarAroma", "NombreAroma", "Amaderado"), ("AgregarAroma", "NombreAroma", "Floral")
            })
            {
                await Enviar(administrador, "/Agregaciones", handler, new() { [campo] = valor });
            }
            var ids = new Dictionary<string, string>();
            var formulario = await Ver(administrador, "/Inventario");
            // Each option on the Inventario form is recorded by its text; when two options share a
            // text, the later one wins.
            foreach (Match opcion in Regex.Matches(formulario, "<option value=\"(\\d+)\">([^<]+)</option>"))
            {
                ids[opcion.Groups[2].Value] = opcion.Groups[1].Value;
            }
            // The product named Escaso gets stock 1 so the out-of-stock test can ask for 2; the
            // others get 50.
            foreach (var (nombre, precio, stock, categoria, marca, aroma) in new[]
            {
                ("Sauvage", "1500", "50", "Caballero", "Dior", "Amaderado"), ("Fahrenheit", "1200", "50", "Caballero", "Dior", "Amaderado"),
                ("Escaso", "300", "1", "Caballero", "Dior", "Amaderado"), ("Good Girl", "2100", "50", "Dama", "Carolina Herrera", "Floral")
            })
            {
                // Without nombreArchivo the default image goes up, which the category page test
                // expects back as a base64 data URI.
                await Enviar(administrador, "/Inventario", "Agregar", new()
                {
                    ["Nombre_Producto"] = nombre, ["Precio"] = precio, ["Stock"] = stock,
                    ["ID_Clasificacion"] = ids[categoria], ["ID_Marca"] = ids[marca], ["ID_Aroma"] = ids[aroma]
                }, archivo: "ImagenArchivo");
            }
            // For each inventory row, the first cell's text, the product name, is paired with the
            // next hidden ID_Producto after it.
            foreach (Match fila in Regex.Matches(await Ver(administrador, "/Inventario"), "<td>([^<]+)</td>[\\s\\S]*?name=\"ID_Producto\" value=\"(\\d+)\""))
            {
                ids[fila.Groups[1].Value] = fila.Groups[2].Value;
            }
            return ids;
        }
    }

    public class CompraTests : IClassFixture<Tienda>
    {
        private readonly Tienda _tienda;

        public CompraTests(Tienda tienda)
        {
            _tienda = tienda;
        }

        /// <summary>
        /// Adds one unit through AgregarAlCarritoAjax on the Caballero category page and returns
        /// the response text. The same page is used for every product, because idProducto alone
        /// names it.
        /// </summary>
        private async Task<string> Agregar(HttpClient cliente, string producto)
        {
            var ids = await _tienda.Catalogo();
            var respuesta = await Sitio.Enviar(cliente, $"/ProductosCategoria?categoriaId={ids["Caballero"]}", "AgregarAlCarritoAjax",
                new() { ["idProducto"] = ids[producto] });
            return await Sitio.Texto(respuesta);
        }

        /// <summary>
        /// Returns the value of the checked input just before the product's name in the cart HTML,
        /// which is the line id the handlers take as idDetalle. Empty when nothing matches.
        /// </summary>
        private static string Linea(string carrito, string producto)
        {
            return Regex.Match(carrito, $"value=\"(\\d+)\" checked />\\s*{producto} ").Groups[1].Value;
        }

        /// <summary>
        /// Reads the third cell of the product's inventory row, its stock, as text; callers parse
        /// it.
        /// </summary>
        private static async Task<string> Stock(HttpClient administrador, string producto)
        {
            return Regex.Match(await Sitio.Ver(administrador, "/Inventario"), $"<td>{producto}</td><td>[^<]+</td><td>(\\d+)</td>").Groups[1].Value;
        }

        // Guarda un domicilio nuevo y compra las líneas dadas; devuelve a dónde lleva la compra
        private static async Task<string> Comprar(HttpClient cliente, string lineas)
        {
            // Step one saves a new address in seeded city 1 and must redirect to part 3 of the
            // cart. Each post carries IdsSeleccionados itself.
            Assert.Equal("/VerCarrito?parte=3", Sitio.Destino(await Sitio.Enviar(cliente, "/VerCarrito", "GuardarDomicilio", new()
            {
                ["IdsSeleccionados"] = lineas, ["Domicilio.ID_Ciudad"] = "1", ["Domicilio.Colonia"] = "Centro",
                ["Domicilio.Calle"] = "Hidalgo", ["Domicilio.Numero_Ext"] = "10", ["Domicilio.Codigo_Postal"] = "44100"
            })));
            // Step two checks out with tipoEnvio 2 (Express, 199) and metodoPago 3 (Efectivo) from
            // the seeded rows. It returns the redirect target: a /VerTicket URL on success, or
            // /VerCarrito when the purchase fails, as the tests expect.
            return Sitio.Destino(await Sitio.Enviar(cliente, "/VerCarrito?parte=3", "FinalizarCompra",
                new() { ["IdsSeleccionados"] = lineas, ["tipoEnvio"] = "2", ["metodoPago"] = "3" }));
        }

        [Fact]
        public async Task Home_Usuario_muestra_las_lineas_del_carrito()
        {
            // Each test signs in its own customer so carts do not mix across tests.
            var cliente = await _tienda.Cliente("inicio@correo.mx");
            await Agregar(cliente, "Sauvage");

            var inicio = await Sitio.Ver(cliente, "/Home_Usuario");

            // A line renders as name · quantity × unit price with two decimals, and the same list
            // must also appear at the site root.
            Assert.Contains("<li>Sauvage · 1 × $1500.00</li>", inicio);
            Assert.Contains("<li>Sauvage · 1 × $1500.00</li>", await Sitio.Ver(cliente, "/"));
            Assert.Contains("href=\"/VerCarrito\"", inicio);
            Assert.Contains(">Caballero</a>", inicio);
        }

        [Fact]
        public async Task ProductosCategoria_muestra_solo_los_productos_de_la_categoria()
        {
            var ids = await _tienda.Catalogo();

            // A client with no session can browse a category.
            var pagina = await Sitio.Ver(_tienda.CreateClient(), $"/ProductosCategoria?categoriaId={ids["Dama"]}");

            Assert.Contains("<h1>Dama</h1>", pagina);
            Assert.Contains("<h3>Good Girl</h3>", pagina);
            Assert.Contains("Carolina Herrera · Floral · $2100.00", pagina);
            // The image is rendered inline as a data URI, matching the bytes Producto.Imagen
            // stores.
            Assert.Contains("src=\"data:image;base64,iVBORw==\"", pagina);
            // That product belongs to Caballero, so it must not appear on the Dama page.
            Assert.DoesNotContain("Sauvage", pagina);
        }

        [Fact]
        public async Task ProductosCategoria_busca_por_nombre_marca_o_aroma()
        {
            // Only the catalog's existence is needed here; the ids are not used.
            await _tienda.Catalogo();
            var navegador = _tienda.CreateClient();

            // The three queries check a case-insensitive partial match on the product name, the
            // brand name and the aroma name in turn.
            var nombre = await Sitio.Ver(navegador, "/ProductosCategoria?Query=FAHREN");
            var marca = await Sitio.Ver(navegador, "/ProductosCategoria?Query=herrera");
            var aroma = await Sitio.Ver(navegador, "/ProductosCategoria?Query=amader");

            Assert.Contains("Resultados para \"FAHREN\"", nombre);
            Assert.Contains("<h3>Fahrenheit</h3>", nombre);
            Assert.DoesNotContain("<h3>Sauvage</h3>", nombre);
            Assert.Contains("<h3>Good Girl</h3>", marca);
            Assert.DoesNotContain("<h3>Fahrenheit</h3>", marca);
            // "amader" matches the Amaderado aroma of the Caballero products, not the Dama
            // product's Floral.
            Assert.Contains("<h3>Sauvage</h3>", aroma);
            Assert.DoesNotContain("<h3>Good Girl</h3>", aroma);
        }

        [Fact]
        public async Task Agregar_al_carrito_con_sesion_y_como_invitado_a_traves_de_Login()
        {
            var cliente = await _tienda.Cliente("agrega@correo.mx");
            Assert.Contains("Producto agregado al carrito.", await Agregar(cliente, "Sauvage"));
            var ids = await _tienda.Catalogo();
            // A second add of the same product through another page's handler must raise the
            // existing line to 2, not create a new line.
            Assert.Contains("Producto agregado al carrito.", await Sitio.Texto(await Sitio.Enviar(cliente, "/Home_Usuario", "AgregarAlCarritoAjax", new() { ["idProducto"] = ids["Sauvage"] })));
            Assert.Contains("Sauvage · 2 × $1500.00", await Sitio.Ver(cliente, "/VerCarrito"));

            // After signing out, the same client acts as a guest.
            await cliente.GetAsync("/CerrarSesion");
            var invitado = await Agregar(cliente, "Fahrenheit");
            // The guest's add answers with JSON asking for login instead of adding the product.
            Assert.Contains("\"requireLogin\":true,\"redirect\":\"/Login\"", invitado);
            var destino = Sitio.Destino(await Sitio.IniciarSesion(cliente, "agrega@correo.mx", "contraseña123"));
            // Logging in sends the guest to /VerCarrito with the pending product id in the query.
            // That URL adds the product and redirects to plain /VerCarrito.
            Assert.Equal($"/VerCarrito?idProducto={ids["Fahrenheit"]}", destino);
            Assert.Equal("/VerCarrito", Sitio.Destino(await cliente.GetAsync(destino)));
            Assert.Contains("Fahrenheit · 1 × $1200.00", await Sitio.Ver(cliente, "/VerCarrito"));
        }

        [Fact]
        public async Task VerCarrito_aumenta_disminuye_y_elimina()
        {
            var cliente = await _tienda.Cliente("cambia@correo.mx");
            await Agregar(cliente, "Sauvage");
            await Agregar(cliente, "Fahrenheit");
            var linea = Linea(await Sitio.Ver(cliente, "/VerCarrito"), "Sauvage");

            // The quantity goes 1, 2, 3 and back to 2.
            await Sitio.Enviar(cliente, "/VerCarrito", "AumentarCantidad", new() { ["idDetalle"] = linea });
            await Sitio.Enviar(cliente, "/VerCarrito", "AumentarCantidad", new() { ["idDetalle"] = linea });
            await Sitio.Enviar(cliente, "/VerCarrito", "DisminuirCantidad", new() { ["idDetalle"] = linea });
            Assert.Contains("Sauvage · 2 × $1500.00", await Sitio.Ver(cliente, "/VerCarrito"));
            // Another customer posts every quantity handler and a delete against this line id, and
            // the test expects the line to stay at 2.
            var otro = await _tienda.Cliente("ajeno@correo.mx");
            foreach (var handler in new[] { "DisminuirCantidad", "AumentarCantidad", "AumentarCantidad", "EliminarProducto" })
            {
                await Sitio.Enviar(otro, "/VerCarrito", handler, new() { ["idDetalle"] = linea });
            }
            Assert.Contains("Sauvage · 2 × $1500.00", await Sitio.Ver(cliente, "/VerCarrito"));
            // From 2, two decreases give 1 rather than 0: the quantity stops at one and the line
            // is not deleted.
            await Sitio.Enviar(cliente, "/VerCarrito", "DisminuirCantidad", new() { ["idDetalle"] = linea });
            await Sitio.Enviar(cliente, "/VerCarrito", "DisminuirCantidad", new() { ["idDetalle"] = linea });
            Assert.Contains("Sauvage · 1 × $1500.00", await Sitio.Ver(cliente, "/VerCarrito"));

            // Deleting redirects back to the cart and removes only that line; the other product
            // stays.
            Assert.Equal("/VerCarrito", Sitio.Destino(await Sitio.Enviar(cliente, "/VerCarrito", "EliminarProducto", new() { ["idDetalle"] = linea })));
            var carrito = await Sitio.Ver(cliente, "/VerCarrito");
            Assert.DoesNotContain("Sauvage ·", carrito);
            Assert.Contains("Fahrenheit · 1", carrito);
        }

        [Fact]
        public async Task VerCarrito_toma_un_domicilio_nuevo_o_uno_guardado()
        {
            var cliente = await _tienda.Cliente("domicilio@correo.mx");
            await Agregar(cliente, "Sauvage");
            var linea = Linea(await Sitio.Ver(cliente, "/VerCarrito"), "Sauvage");
            Assert.Equal("[{\"id\":5,\"nombre\":\"Coyoac\\u00E1n\"},{\"id\":6,\"nombre\":\"Benito Ju\\u00E1rez\"}]",
                await cliente.GetStringAsync("/VerCarrito?handler=CiudadesPorEstado&estadoId=3"));

            // Saves an address in city 5, with a postal code that starts with zero.
            await Sitio.Enviar(cliente, "/VerCarrito", "GuardarDomicilio", new()
            {
                ["IdsSeleccionados"] = linea, ["Domicilio.ID_Ciudad"] = "5", ["Domicilio.Colonia"] = "Del Carmen",
                ["Domicilio.Calle"] = "Francisco Sosa", ["Domicilio.Numero_Ext"] = "38", ["Domicilio.Codigo_Postal"] = "04100"
            });
            // Part 3 carries the selected line in a hidden IdsSeleccionados field and lists the
            // saved address as a required option.
            var parte3 = await Sitio.Ver(cliente, "/VerCarrito?parte=3");
            Assert.Contains($"name=\"IdsSeleccionados\" value=\"{linea}\"", parte3);
            Assert.Contains("<section id=\"parte3\">", parte3);
            // The saved address's id is read from its option text: street and number, colonia,
            // then C.P.
            var domicilio = Regex.Match(parte3, "value=\"(\\d+)\" required /> Francisco Sosa 38, Del Carmen, C.P. 04100").Groups[1].Value;

            // Choosing the saved address also leads to part 3, and checkout with Estándar and
            // credit card then reaches a ticket.
            Assert.Equal("/VerCarrito?parte=3", Sitio.Destino(await Sitio.Enviar(cliente, "/VerCarrito", "SeleccionarDireccion",
                new() { ["IdsSeleccionados"] = linea, ["ID_DomicilioSeleccionado"] = domicilio })));
            Assert.StartsWith("/VerTicket?id=", Sitio.Destino(await Sitio.Enviar(cliente, "/VerCarrito?parte=3", "FinalizarCompra",
                new() { ["IdsSeleccionados"] = linea, ["tipoEnvio"] = "1", ["metodoPago"] = "1" })));
        }

        [Fact]
        public async Task FinalizarCompra_crea_el_ticket_baja_el_stock_y_saca_las_lineas()
        {
            // The admin client serves only to read stock from Inventario.
            var administrador = await _tienda.Administrador("stock@perfumeria.mx");
            var cliente = await _tienda.Cliente("compra@correo.mx");
            await Agregar(cliente, "Sauvage");
            await Agregar(cliente, "Sauvage");
            await Agregar(cliente, "Fahrenheit");
            var carrito = await Sitio.Ver(cliente, "/VerCarrito");
            // Stock is read before buying, because other tests in the shared fixture may already
            // have bought the same product.
            var antes = int.Parse(await Stock(administrador, "Sauvage"));

            // Only the selected line, at quantity 2, is bought.
            var ticket = await Comprar(cliente, Linea(carrito, "Sauvage"));

            Assert.StartsWith("/VerTicket?id=", ticket);
            // Stock drops by the quantity bought, for example from 50 to 48 if no earlier test
            // bought any.
            Assert.Equal((antes - 2).ToString(), await Stock(administrador, "Sauvage"));
            carrito = await Sitio.Ver(cliente, "/VerCarrito");
            Assert.DoesNotContain("Sauvage ·", carrito);
            // The unselected product stays in the cart.
            Assert.Contains("Fahrenheit · 1", carrito);
        }

        [Fact]
        public async Task FinalizarCompra_sin_stock_muestra_el_error_y_no_compra()
        {
            var cliente = await _tienda.Cliente("escaso@correo.mx");
            // Escaso has stock 1, and two adds make a line of 2.
            await Agregar(cliente, "Escaso");
            await Agregar(cliente, "Escaso");
            var linea = Linea(await Sitio.Ver(cliente, "/VerCarrito"), "Escaso");

            // The checkout fails back to /VerCarrito instead of reaching a ticket.
            Assert.Equal("/VerCarrito", await Comprar(cliente, linea));

            var carrito = await Sitio.Ver(cliente, "/VerCarrito");
            Assert.Contains("No hay suficiente stock para el producto 'Escaso'.", carrito);
            // The error names the product, and the line is left untouched at 2 × $300.00.
            Assert.Contains("Escaso · 2 × $300.00", carrito);
        }

        [Fact]
        public async Task VerTicket_muestra_el_ticket_y_responde_404_si_no_existe()
        {
            var cliente = await _tienda.Cliente("ticket@correo.mx");
            await Agregar(cliente, "Fahrenheit");
            await Agregar(cliente, "Fahrenheit");

            // Buys a line of 2 and opens the ticket page the purchase redirects to.
            var ticket = await Sitio.Ver(cliente, await Comprar(cliente, Linea(await Sitio.Ver(cliente, "/VerCarrito"), "Fahrenheit")));

            Assert.Matches("Orden: <strong>[0-9A-F]{12}</strong>", ticket);
            Assert.Contains("Cliente: Ana López", ticket);
            // Payment 3 and shipping 2 from Comprar resolve to their seeded names and the 199
            // Express charge.
            Assert.Contains("Pago: Efectivo · Envío: Express ($199.00)", ticket);
            Assert.Contains("Estado: En preparación", ticket);
            // The line is 2 × 1200 = 2400, and the total adds shipping: 2400 + 199 = 2599.
            Assert.Contains("<td>Fahrenheit</td><td>2</td><td>$1200.00</td><td>$2400.00</td>", ticket);
            Assert.Contains("Total: <strong>$2599.00</strong>", ticket);
            // A ticket id that no purchase produced must return 404.
            Assert.Equal(HttpStatusCode.NotFound, (await cliente.GetAsync("/VerTicket?id=9999")).StatusCode);
        }

        [Fact]
        public async Task Perfil_Usuario_busca_un_pedido_por_su_numero()
        {
            var cliente = await _tienda.Cliente("pedido@correo.mx");
            await Agregar(cliente, "Fahrenheit");
            var ticket = await Sitio.Ver(cliente, await Comprar(cliente, Linea(await Sitio.Ver(cliente, "/VerCarrito"), "Fahrenheit")));
            // Reads the order number off the ticket page.
            var orden = Regex.Match(ticket, "Orden: <strong>([0-9A-F]+)</strong>").Groups[1].Value;

            // The profile page looks up an order by numeroOrden in the query string.
            var pedido = await Sitio.Ver(cliente, $"/Perfil_Usuario?numeroOrden={orden}");
            var otro = await Sitio.Ver(cliente, "/Perfil_Usuario?numeroOrden=NOEXISTE");

            Assert.Contains("<td>Fahrenheit</td><td>1</td><td>$1200.00</td><td>$1200.00</td>", pedido);
            // One unit at 1200 plus Express 199 gives a total of 1399.
            Assert.Contains("Envío: $199.00 · Total: $1399.00", pedido);
            Assert.Contains("Estado: En preparación", pedido);
            // An unknown number shows a message instead of an order.
            Assert.Contains("No se encontró ningún pedido con ese número.", otro);
        }
    }
}
