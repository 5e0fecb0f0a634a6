using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Archive.BE.Auth;
using Archive.BL.AuthLogic;
using Archive.DAL;
using Archive.DAL.UsersRepository;
using Archive.Logger.TimeTracer;
using Archive.Tests.Migrator;
using Archive.Web.Common.Authentication;
using Archive.Web.Common.Authentication.Logging;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NortaVio.DbMigrator;

namespace Archive.Tests.Web;

// The certificate authentication handler with the admin API's validation logic and the DAL, on a deployed database.
public sealed class CertificateAuthenticationTests : IDisposable
{
    private readonly string _db = "auth_" + Guid.NewGuid().ToString("N");
    private readonly ServiceProvider _provider;

    public CertificateAuthenticationTests()
    {
        TestSettings.Deploy(_db);
        var services = TestSettings.DalServices(_db);
        services.AddScoped<ICertificateValidationBl, CertificateValidationBlAdmin>()
            .AddSingleton<ICertificateAuthenticationHandlerLogger, CertificateAuthenticationHandlerLogger>()
            .AddAuthentication(CertificateAuthenticationDefaults.AuthenticationScheme)
            .AddScheme<AuthenticationSchemeOptions, CertificateAuthenticationHandler>(CertificateAuthenticationDefaults.AuthenticationScheme, _ => { });
        _provider = services.BuildServiceProvider();
    }

    public void Dispose()
    {
        _provider.Dispose();
        MigratorTests.DropDatabase(_db);
    }

    private static X509Certificate2 NewCertificate() =>
        new CertificateRequest("CN=test", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));

    private async Task<AuthenticateResult> AuthenticateAsync(X509Certificate2 certificate)
    {
        using var scope = _provider.CreateScope();
        var context = new DefaultHttpContext { RequestServices = scope.ServiceProvider };
        context.Connection.ClientCertificate = certificate;
        return await context.AuthenticateAsync();
    }

    [Fact]
    public async Task Handler_AdmitsRegisteredThumbprints_AndRefusesUnknown()
    {
        var superuser = NewCertificate();
        var system = NewCertificate();
        using (var scope = _provider.CreateScope())
        {
            var users = scope.ServiceProvider.GetRequiredService<IUserRepository>();
            await users.AddSuperuserAsync("admin", superuser.Thumbprint.ToLower());
            await users.AddSourceSystemAsync(new SourceSystem
            {
                Name = "ss1",
                NotificationAddress = "http://127.0.0.1:9/notify",
                Certificate = new Certificate(system.Thumbprint.ToLower(), null, system.RawData),
                StorageClaims = []
            });
        }

        var asSuperuser = await AuthenticateAsync(superuser);
        Assert.True(Assert.IsType<ArchivePrincipal>(asSuperuser.Principal).IsSuperUser);

        var asSystem = Assert.IsType<ArchivePrincipal>((await AuthenticateAsync(system)).Principal);
        Assert.False(asSystem.IsSuperUser);
        Assert.Equal("ss1", asSystem.SourceSystem.Name);

        var unknown = await AuthenticateAsync(NewCertificate());
        Assert.False(unknown.Succeeded);
        Assert.NotNull(unknown.Failure);
        Assert.True((await AuthenticateAsync(null)).None);
    }
}
