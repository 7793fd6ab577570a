/*
 * Catalog product. Brand and scent are optional: the nullable ID_Marca and ID_Aroma sit behind the
 * Marca and Aroma navigations. Envase, size and category are required ints with no navigation.
 * Imagen keeps the picture's bytes in the row, and the catalog tests expect it rendered as a
 * base64 data URI.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Perfumeria.Models
{
    public class Producto
    {
        [Key]
        public int ID_Producto { get; set; }
        public string Nombre_Producto { get; set; } = string.Empty;
        public string Descripcion { get; set; } = string.Empty;
        public decimal Precio { get; set; }
        public int Stock { get; set; }
        public int? ID_Marca { get; set; }
        public int? ID_Aroma { get; set; }
        public int ID_Envase { get; set; }
        public int ID_Tamaño { get; set; }
        public int ID_Clasificacion { get; set; }
        public byte[]? Imagen { get; set; }

        [ForeignKey("ID_Marca")]
        public Marcas? Marca { get; set; }

        [ForeignKey("ID_Aroma")]
        public Aromas? Aroma { get; set; }
    }
}
