using Perfumeria.Data;
using Microsoft.AspNetCore.Session;
using Microsoft.EntityFrameworkCore;
class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // ✅ Configurar la conexión SQL Server con EF Core
        // SQLite sustituye a SQL Server cuando "UsarSqlite" está activo (appsettings.Development.json)
        builder.Services.AddDbContext<AppDbContext>(options =>
            _ = builder.Configuration.GetValue<bool>("UsarSqlite")
            ? options.UseSqlite(builder.Configuration.GetConnectionString("PerfumeriaConnection"))
            : options.UseSqlServer(
                builder.Configuration.GetConnectionString("PerfumeriaConnection")
            ),
            ServiceLifetime.Scoped, ServiceLifetime.Scoped
        );
        builder.Services.AddRazorPages();

        // Servicios normales
        builder.Services.AddControllersWithViews();
        builder.Services.AddSession();
        builder.Services.AddHttpContextAccessor();

var app = builder.Build();

// Crea el esquema y los datos fijos si la base no existe
using (var scope = app.Services.CreateScope())
{
    // EnsureCreated only builds a missing database; it never changes an existing schema or applies
    // migrations.
    scope.ServiceProvider.GetRequiredService<AppDbContext>().Database.EnsureCreated();
}

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error");
    app.UseHsts();
}

app.UseHttpsRedirection();
app.UseStaticFiles();
app.UseRouting();
// Placed before the mapped endpoints so pages and controllers can read HttpContext.Session.
app.UseSession();   
app.UseAuthorization();

app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Home_Usuario}/{action=Home_Usuario}/{id?}");

app.MapRazorPages(); // ✅ Para Login.cshtml y Register.cshtml

app.Run();
    }
}
