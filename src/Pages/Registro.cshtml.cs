/*
 * Handles public sign-up for role 1 users. The post handler adds two checks of its own to
 * ModelState, a duplicate email and a password confirmation mismatch, alongside the attribute
 * errors for email format, phone pattern and password length, so the form re-renders with every
 * error at once. When the form passes, it stores a user with a default profile image and a hashed
 * password, then redirects to Login.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Data;
using Perfumeria.Models;

namespace Perfumeria.Pages
{
    public class RegistroModel : PageModel
    {
        private readonly AppDbContext _context;

        /// <summary>
        /// The non-nullable strings start empty. Model binding replaces them on post.
        /// </summary>
        public RegistroModel(AppDbContext context)
        {
            _context = context;
            Nombre = string.Empty;
            Apellido_P = string.Empty;
            Correo = string.Empty;
            Telefono = string.Empty;
            Contraseña = string.Empty;
            ConfirmarContraseña = string.Empty;
        }


        [BindProperty]public string Nombre { get; set; }
        [BindProperty]public string Apellido_P { get; set; }
        [BindProperty]public string? Apellido_M { get; set; }
        [BindProperty]
        [EmailAddress(ErrorMessage = "El formato del correo electrónico no es válido.")]
        public string Correo { get; set; }
        /// <summary>
        /// "(555) 123-4567" matches this pattern. "5551234567" and "555-123-4567" don't.
        /// </summary>
        [BindProperty]
        [RegularExpression(@"^\(\d{3}\) \d{3}-\d{4}$", ErrorMessage = "El formato del teléfono no es válido. El formato debe ser (xxx) xxx-xxxx.")]
        public string Telefono { get; set; }
        /// <summary>
        /// MinLength counts characters, so an 11-character password fails.
        /// </summary>
        [BindProperty]
        [MinLength(12, ErrorMessage = "La contraseña debe tener al menos 12 caracteres.")]
        public string Contraseña { get; set; }
        [BindProperty] public string ConfirmarContraseña { get; set; }

        public async Task<IActionResult> OnPostRegistrar()
        {
            // This lookup runs before the IsValid check, so a taken email is reported together
            // with any format errors.
            var usuarioExistente = await _context.Usuarios.FirstOrDefaultAsync(u => u.Correo == Correo);
            if (usuarioExistente != null)
            {
                ModelState.AddModelError("Correo", "El correo ya está registrado.");
            }

            // The comparison is ordinal and case-sensitive, so "Clave" and "clave" don't match.
            if (Contraseña != ConfirmarContraseña)
            {
                ModelState.AddModelError("ConfirmarContraseña", "Las contraseñas no coinciden.");
            }

            // IsValid covers the attribute errors plus the two errors added just above.
            if (!ModelState.IsValid)
            {
                return Page();
            }

            var nuevoUsuario = new Usuario
            {
                Nombre = Nombre,
                Apellido_P = Apellido_P,
                Apellido_M = Apellido_M,
                Correo = Correo,
                Telefono = Telefono,
                ID_Rol = 1,
                ImagenPerfil = "/imagenes/usuario.png",  // Imagen predeterminada
            };
            // The hash is set after the initializer because HashPassword receives the user
            // instance.
            nuevoUsuario.Contraseña = new PasswordHasher<Usuario>().HashPassword(nuevoUsuario, Contraseña);

            _context.Usuarios.Add(nuevoUsuario);
            await _context.SaveChangesAsync();

            // "Login" is resolved relative to the current page's folder.
            return RedirectToPage("Login");
        }
    }
}
