using Perfumeria.Data;
using Microsoft.AspNetCore.Session;
using Microsoft.EntityFrameworkCore;
class Program
{
    static void Main(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);

        // ✅ Configurar la conexión SQL Server con EF Core
        builder.Services.AddDbContext<AppDbContext>(options =>
            options.UseSqlServer(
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

if (!app.Environment.IsDevelopment())
{
    app.UseExceptionHandler("/Error");
    app.UseHsts();
}

app.UseHttpsRedirection();
app.UseStaticFiles();
app.UseRouting();
app.UseSession();   
app.UseAuthorization();

app.MapControllerRoute(
    name: "default",
    pattern: "{controller=Home_Usuario}/{action=Home_Usuario}/{id?}");

app.MapRazorPages(); // ✅ Para Login.cshtml y Register.cshtml

app.Run();
    }
}
