namespace Perfumeria.Pages
{
    // Las subidas que se guardan en wwwroot: solo imágenes, pues un .html o .svg se serviría como contenido activo
    public static class Imagen
    {
        public static bool EsImagen(string nombreArchivo)
        {
            return Path.GetExtension(nombreArchivo).ToLowerInvariant() is ".jpg" or ".jpeg" or ".png" or ".gif" or ".webp";
        }
    }
}
