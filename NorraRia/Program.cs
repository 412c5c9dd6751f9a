using NorraRia;

// NorraRia's start: the services the controllers need (NorraRiaServices.cs), then the controllers.
var builder = WebApplication.CreateBuilder(args);
builder.Services.AddNorraRiaServices(builder.Configuration);

var app = builder.Build();
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

public partial class Program
{
}
