/*
 * Logging out empties the whole session, removing every stored key such as ID_Usuario, then sends
 * the browser to the login page.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.RazorPages;

namespace Perfumeria.Pages
{
    public class CerrarSesionModel : PageModel
        {
            public IActionResult OnGet()
            {
                HttpContext.Session.Clear(); // Borra la sesión

                return RedirectToPage("/Login"); // Redirige a login
            }
        }
}
