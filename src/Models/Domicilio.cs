/*
 * Delivery address owned by a user through ID_Usuario and placed in a city through the required
 * ID_Ciudad. Numero_Ext is an int, so it holds only a number. Codigo_Postal is text, so leading
 * zeros such as in 04100 survive.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Domicilio
    {
        [Key]
        public int Id_Domicilio { get; set; }
        public int ID_Usuario { get; set; }
        public int ID_Ciudad { get; set; }
        public string Colonia { get; set; } = string.Empty;
        public string Calle { get; set; } = string.Empty;
        public int Numero_Ext { get; set; }
        public string Codigo_Postal { get; set; } = string.Empty;
        public string? Referencias_Adicionales { get; set; }

        [ForeignKey("ID_Ciudad")]
        public Ciudad Ciudad { get; set; } = null!;
    }
}
