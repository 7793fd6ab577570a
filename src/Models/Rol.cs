/*
 * Role lookup, seeded in AppDbContext and referenced by Usuario.ID_Rol.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    // 1 = Cliente, 2 = Administrador
    public class Rol
    {
        [Key]
        public int ID_Rol { get; set; }
        public string Nombre_Rol { get; set; } = string.Empty;
    }
}
