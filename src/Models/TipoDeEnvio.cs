/*
 * Shipping option; Precio is added to a ticket's Total, 99 for Estándar and 199 for Express as
 * seeded.
 */
using System.ComponentModel.DataAnnotations;

namespace Perfumeria.Models
{
    public class TipoDeEnvio
    {
        [Key]
        public int Id_TipoEnvio { get; set; }
        public string Tipo { get; set; } = string.Empty;
        public decimal Precio { get; set; }
    }
}
