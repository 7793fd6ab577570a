/*
 * Account row for both customers and administrators, told apart by ID_Rol against the seeded Rol
 * keys. Apellido_M and ImagenPerfil are optional. ImagenPerfil is a path string, which the profile
 * test expects under /img/, unlike Producto's stored bytes.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Usuario
    {
        [Key]
        public int ID_Usuario { get; set; }
        public string Nombre { get; set; } = string.Empty;
        public string Apellido_P { get; set; } = string.Empty;
        public string? Apellido_M { get; set; }
        public string Correo { get; set; } = string.Empty;
        public string Telefono { get; set; } = string.Empty;
        public string Contraseña { get; set; } = string.Empty;
        public string? ImagenPerfil { get; set; }
        public int ID_Rol { get; set; }

        [ForeignKey("ID_Rol")]
        public Rol? RolUsuario { get; set; }
    }
}
