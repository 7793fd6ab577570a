/*
 * Entity Framework Core context for the shop. Each DbSet exposes one entity type, and by EF Core
 * convention the property name becomes the table name, not the class name: Marcas is stored as
 * Marca, and TicketDeCompra as Ticket. OnModelCreating adds fixed lookup rows with HasData. Those
 * rows are part of the model, so they reach the database through migrations or database creation
 * rather than through any page.
 */
using Microsoft.EntityFrameworkCore;
using Perfumeria.Models;

namespace Perfumeria.Data
{
    public class AppDbContext : DbContext
    {
        /// <summary>
        /// The provider and connection come entirely from the options passed in; the context
        /// configures neither.
        /// </summary>
        public AppDbContext(DbContextOptions<AppDbContext> options) : base(options)
        {
        }

        /// <summary>
        /// Rol and EstadoPedido have no DbSet here. They are still mapped, through the
        /// Entity&lt;T&gt;() calls below and through the navigation properties on Usuario and
        /// TicketDeCompra.
        /// </summary>
        public DbSet<Usuario> Usuarios { get; set; }
        public DbSet<Producto> Productos { get; set; }
        public DbSet<Carrito_Compras> Carrito_Compras { get; set; }
        public DbSet<Detalle_Carrito> Detalle_Carrito { get; set; }
        public DbSet<Marcas> Marca { get; set; }
        public DbSet<Clasificacion> Clasificaciones { get; set; }
        public DbSet<Tamaño> Tamaño { get; set; }
        public DbSet<UnidadDeMedida> Unidad_Medida { get; set; }
        public DbSet<Aromas> Aroma { get; set; }
        public DbSet<Envase> Envases { get; set; }
        public DbSet<Estado> Estado { get; set; }
        public DbSet<Ciudad> Ciudad { get; set; }
        public DbSet<Domicilio> Domicilio { get; set; }
        public DbSet<TicketDeCompra> Ticket { get; set; }
        public DbSet<Detalle_Ticket> Detalle_Ticket { get; set; }
        public DbSet<TipoDeEnvio> Tipo_de_Envio { get; set; }
        public DbSet<MetodosDePago> Metodo_de_Pago { get; set; }

        /// <summary>
        /// HasData needs explicit key values, so every seeded row sets its ID. The tests post these
        /// IDs directly: tipoEnvio 2 is Express at 199, metodoPago 3 is Efectivo, and
        /// Domicilio.ID_Ciudad 1 is Guadalajara.
        /// </summary>
        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            // Datos fijos que ninguna página da de alta
            modelBuilder.Entity<Rol>().HasData(
                new Rol { ID_Rol = 1, Nombre_Rol = "Cliente" },
                new Rol { ID_Rol = 2, Nombre_Rol = "Administrador" });

            // The purchase tests expect a new ticket to show status ID 2, "En preparación".
            modelBuilder.Entity<EstadoPedido>().HasData(
                new EstadoPedido { ID_EstadoPedido = 1, Estado = "Pendiente" },
                new EstadoPedido { ID_EstadoPedido = 2, Estado = "En preparación" },
                new EstadoPedido { ID_EstadoPedido = 3, Estado = "Enviado" },
                new EstadoPedido { ID_EstadoPedido = 4, Estado = "Entregado" });

            // Precio is the shipping charge added to a ticket's total. The tests expect 2400 of
            // products sent Express to total 2599.
            modelBuilder.Entity<TipoDeEnvio>().HasData(
                new TipoDeEnvio { Id_TipoEnvio = 1, Tipo = "Estándar", Precio = 99m },
                new TipoDeEnvio { Id_TipoEnvio = 2, Tipo = "Express", Precio = 199m });

            modelBuilder.Entity<MetodosDePago>().HasData(
                new MetodosDePago { Id_MetodoP = 1, Metodo = "Tarjeta de crédito" },
                new MetodosDePago { Id_MetodoP = 2, Metodo = "Tarjeta de débito" },
                new MetodosDePago { Id_MetodoP = 3, Metodo = "Efectivo" });

            modelBuilder.Entity<Estado>().HasData(
                new Estado { ID_Estado = 1, Nombre_Estado = "Jalisco" },
                new Estado { ID_Estado = 2, Nombre_Estado = "Nuevo León" },
                new Estado { ID_Estado = 3, Nombre_Estado = "Ciudad de México" });

            // Each city's ID_Estado must match a seeded Estado key above, or the seed insert
            // breaks the foreign key. Estado 3 owns cities 5 and 6, which is what the
            // CiudadesPorEstado test expects.
            modelBuilder.Entity<Ciudad>().HasData(
                new Ciudad { ID_Ciudad = 1, Nombre_Ciudad = "Guadalajara", ID_Estado = 1 },
                new Ciudad { ID_Ciudad = 2, Nombre_Ciudad = "Zapopan", ID_Estado = 1 },
                new Ciudad { ID_Ciudad = 3, Nombre_Ciudad = "Monterrey", ID_Estado = 2 },
                new Ciudad { ID_Ciudad = 4, Nombre_Ciudad = "San Nicolás de los Garza", ID_Estado = 2 },
                new Ciudad { ID_Ciudad = 5, Nombre_Ciudad = "Coyoacán", ID_Estado = 3 },
                new Ciudad { ID_Ciudad = 6, Nombre_Ciudad = "Benito Juárez", ID_Estado = 3 });
        }
    }
}
