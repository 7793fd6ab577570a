/*
 * Handles sign-in. The posted Correo and Contraseña are checked, the user is loaded with its role,
 * and the password is tested by ContraseñaValida. On success the email, role id, user id and full
 * name are written to the session, where other pages read ID_Rol and ID_Usuario. A product id left
 * in TempData under ProductoPendiente sends the user to /VerCarrito with that product. Otherwise
 * role 1 goes to /Home_Usuario and role 2 goes to /Home_Administrador.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;
using Microsoft.EntityFrameworkCore;
using Perfumeria.Data;
using Perfumeria.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Perfumeria.Pages
{
    public class LoginModel : PageModel
    {
        private readonly AppDbContext _context;

        [BindProperty]
        public string Correo { get; set; }
        
        [BindProperty]
        public string Contraseña { get; set; }

        public LoginModel(AppDbContext context)
        {
            _context = context;
            Correo = string.Empty;
            Contraseña = string.Empty;
        }

        public async Task<IActionResult> OnPostIniciarSesion()
        {
            // Empty fields are rejected before any database query. The single error is attached to
            // Correo even when only the password is missing.
            if (string.IsNullOrEmpty(Correo) || string.IsNullOrEmpty(Contraseña))
            {
                ModelState.AddModelError("Correo", "El correo y la contraseña son obligatorios.");
                return Page();
            }

            // Busco el usuario y LE PIDO QUE TRAIGA SU ROL
            var usuario = await _context.Usuarios
                                        .Include(u => u.RolUsuario)
                                        .FirstOrDefaultAsync(u => u.Correo == Correo);

            if (usuario == null)
            {
                ModelState.AddModelError("Correo", "El correo no está registrado.");
                return Page();
            }

            if (!ContraseñaValida(usuario, Contraseña))
            {
                ModelState.AddModelError("Contraseña", "La contraseña es incorrecta.");
                return Page();
            }

            HttpContext.Session.SetString("Usuario", usuario.Correo);
            HttpContext.Session.SetInt32("ID_Rol", usuario.ID_Rol);
            HttpContext.Session.SetInt32("ID_Usuario", usuario.ID_Usuario);
            HttpContext.Session.SetString("NombreUsuario", usuario.Nombre + " " + usuario.Apellido_P);

            // 1. VERIFICAMOS SI VENÍA DE UN CARRITO INVITADO
            if (TempData.ContainsKey("ProductoPendiente"))
            {
                // A pending product takes priority over the role-based redirect. Removing the key
                // stops a later sign-in from reusing it.
                int idProd = Convert.ToInt32(TempData["ProductoPendiente"]);
                TempData.Remove("ProductoPendiente"); // Lo borramos para que no estorbe luego
                return RedirectToPage("/VerCarrito", new { idProducto = idProd });
            }

            // 2. SI NO TENÍA NADA PENDIENTE, LO MANDAMOS A SU DASHBOARD
            if (usuario.ID_Rol == 1)
            {
                return RedirectToPage("/Home_Usuario");
            }
            else if (usuario.ID_Rol == 2)
            {
                return RedirectToPage("/Home_Administrador");
            }

            // A role other than 1 or 2 re-renders the login page, even though the session values
            // above are already stored.
            return Page();
        }

        // Las contraseñas se guardan cifradas con PasswordHasher; las de cuentas anteriores, tal cual
        public static bool ContraseñaValida(Usuario usuario, string contraseña)
        {
            // For example, a stored abc and a typed abc return true here without hashing.
            // Otherwise the stored value is treated as a PasswordHasher hash. Both Success and
            // SuccessRehashNeeded count as valid, since only Failed is rejected.
            if (usuario.Contraseña == contraseña)
            {
                return true;
            }

            try
            {
                return new PasswordHasher<Usuario>().VerifyHashedPassword(usuario, usuario.Contraseña, contraseña) != PasswordVerificationResult.Failed;
            }
            catch (FormatException)
            {
                return false; // Una contraseña guardada en texto plano no es un hash válido
            }
        }
    }
}
