/*
 * Lets the signed-in user view and edit their own profile. Both handlers take the user id from the
 * session and send the browser to /Login when it is missing or no matching user exists. The POST
 * copies the bound name, surnames, email and phone onto the tracked database row and optionally
 * stores a new profile picture. It then saves and redirects to itself with a success message.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Data;
using Microsoft.AspNetCore.Http;
using System.IO;
using System.Threading.Tasks;
using Perfumeria.Models;
using System;

namespace Perfumeria.Pages
{
    public class Perfil_AdminModel : PageModel
    {
        private readonly AppDbContext _context;
        
        [BindProperty]
        public Usuario UsuarioActual { get; set; } = new Usuario();

        /// <summary>
        /// TempData keeps the message across the redirect after a save, so the following GET can
        /// show it.
        /// </summary>
        [TempData]
        public string? MensajeExito { get; set; }
        
        [BindProperty]
        public IFormFile? ImagenPerfil { get; set; }


        public Perfil_AdminModel(AppDbContext context)
        {
            _context = context;
        }

        public async Task<IActionResult> OnGet()
        {
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            if (idUsuario == null) return RedirectToPage("/Login");
            
            var usuario = await _context.Usuarios.FindAsync(idUsuario);
            if (usuario == null) return RedirectToPage("/Login");
            
            UsuarioActual = usuario;
            return Page();
        }

        public async Task<IActionResult> OnPost()
        {
            int? idUsuario = HttpContext.Session.GetInt32("ID_Usuario");
            if (idUsuario == null) return RedirectToPage("/Login");

            // The row is reloaded instead of attaching the bound UsuarioActual. As a result, only
            // the fields copied below change, and the rest, such as Contraseña and ID_Rol, keep
            // their stored values.
            var usuarioBD = await _context.Usuarios.FindAsync(idUsuario);
            if (usuarioBD == null) return RedirectToPage("/Login");

            usuarioBD.Nombre = UsuarioActual.Nombre;
            usuarioBD.Apellido_P = UsuarioActual.Apellido_P;
            usuarioBD.Apellido_M = UsuarioActual.Apellido_M;
            usuarioBD.Correo = UsuarioActual.Correo;
            usuarioBD.Telefono = UsuarioActual.Telefono;

            if (ImagenPerfil != null && ImagenPerfil.Length > 0 && Imagen.EsImagen(ImagenPerfil.FileName))
            {
                // A fresh Guid name keeps earlier uploads from being overwritten while keeping the
                // original extension. The relative path resolves against the process working
                // directory, and the stored URL starts with /img/.
                string nombreArchivo = Guid.NewGuid().ToString() + Path.GetExtension(ImagenPerfil.FileName);
                string rutaGuardado = Path.Combine("wwwroot/img", nombreArchivo);
                
                Directory.CreateDirectory(Path.GetDirectoryName(rutaGuardado)!);

                using (var stream = new FileStream(rutaGuardado, FileMode.Create))
                {
                    await ImagenPerfil.CopyToAsync(stream);
                    usuarioBD.ImagenPerfil = "/img/" + nombreArchivo;
                }
            }

            await _context.SaveChangesAsync();
            
            MensajeExito = "¡Perfil actualizado exitosamente!";
            return RedirectToPage();
        }
    }
}
