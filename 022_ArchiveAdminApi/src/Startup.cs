/*
 * Configures the admin web API: it registers controllers, a custom certificate authentication
 * scheme, client certificates forwarded in a header, CORS, Swagger and HSTS, then builds the
 * request pipeline. The web host calls ConfigureServices before Configure. Requests pass through
 * forwarded-header handling, routing, certificate forwarding and authentication before
 * authorization, and every mapped controller requires authorization.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Archive.AdminApi.Controllers;
using Archive.Configuration;
using Archive.Web.Common;
using Archive.Web.Common.Authentication;
using Archive.Web.Common.Authentication.Logging;
using Archive.Web.Common.DefaultResponses;
using Archive.Web.Common.MiddleWares;
using Archive.Web.Common.SchemaFilters;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;

namespace Archive.AdminApi;

public class Startup(Microsoft.Extensions.Configuration.IConfiguration configuration)
{
    public Microsoft.Extensions.Configuration.IConfiguration Configuration { get; } = configuration;

    /// <summary>
    /// This policy name is shared by AddCors and UseCors; both must use the same string for the
    /// policy to apply.
    /// </summary>
    private readonly string MyAllowSpecificOrigins = "testLocalhostPolicy";

    public void ConfigureServices(Microsoft.Extensions.DependencyInjection.IServiceCollection services)
    {
        services.ConfigureAdminApi(Configuration).AddControllers();

        services.Configure<Microsoft.AspNetCore.Mvc.ApiBehaviorOptions>(apiBehaviorOptions =>
        {
            // Replaces the default response produced when model validation fails before an action
            // runs.
            apiBehaviorOptions.InvalidModelStateResponseFactory = DefaultResponses.InvalidModelStateDefaultResponse;
        });

        // Registers the custom handler under the scheme "Certificate" and makes that the default
        // authentication scheme.
        services.AddSingleton<ICertificateAuthenticationHandlerLogger, CertificateAuthenticationHandlerLogger>()
                .AddAuthentication("Certificate")
                .AddScheme<Microsoft.AspNetCore.Authentication.AuthenticationSchemeOptions, CertificateAuthenticationHandler>("Certificate", options => { });

        services.AddCertificateForwarding(options =>
        {
            options.CertificateHeader = "X-SSL-CERT";
            // Turns the header value into a certificate: it URL-decodes the value, drops newlines,
            // takes the base64 body between the PEM markers and loads those bytes. For example,
            // "-----BEGIN CERTIFICATE-----%0AMIIB...%0A-----END CERTIFICATE-----" decodes, loses
            // its line breaks and yields the group "MIIB...". A blank header returns null, which
            // leaves the request without a client certificate.
            options.HeaderConverter = headerValue =>
            {
                X509Certificate2 clientCerificate = null;

                if (!String.IsNullOrWhiteSpace(headerValue))
                {
                    var urlDecoded = WebUtility.UrlDecode(headerValue)!;
                    urlDecoded = urlDecoded.Replace("\n", "");
                    var clientPem =
                        Regex.Match(urlDecoded, @"-----.+?-----(.+?)-----.+?-----")
                            .Groups[1]
                            .Value;

                    clientCerificate = new X509Certificate2(Convert.FromBase64String(clientPem));
                }

                return clientCerificate;
            };
        });

        services.AddAuthorization();

        services.AddCors(context => context.AddPolicy(MyAllowSpecificOrigins, builder =>
        {
            builder.AllowAnyOrigin()
                   .AllowAnyMethod()
                   .AllowAnyHeader();
        }));

        services.AddSwaggerGen(options =>
        {
            options.SchemaFilter<EnumSchemaFilter>();
            options.SwaggerDoc("v1", new Microsoft.OpenApi.Models.OpenApiInfo { Title = "AdminApi.Archive.NortaVio", Version = "v1" });
            IncludeDoc(options, "Archive.AdminApi.xml");
            IncludeDoc(options, "Archive.Web.Model.xml");
            IncludeDoc(options, "Archive.BE.xml");
            IncludeDoc(options, "Archive.Web.Common.xml");
        });

        services.AddHsts(options =>
        {
            options.Preload = true;
            options.IncludeSubDomains = true;
            options.MaxAge = TimeSpan.FromDays(365);
        });

        services.AddControllerLoggers();
    }

    private void IncludeDoc(Swashbuckle.AspNetCore.SwaggerGen.SwaggerGenOptions options, string xmlDoc)
    {
        var xmlFile = Path.Combine(AppContext.BaseDirectory, xmlDoc);
        try
        {
            // A missing XML file only prints the exception, so Swagger still starts without those
            // descriptions.
            options.IncludeXmlComments(xmlFile, includeControllerXmlComments: false);
        }
        catch (FileNotFoundException ex)
        {
            Console.WriteLine(ex);
        }
    }

    public void Configure(Microsoft.AspNetCore.Builder.IApplicationBuilder app, Microsoft.AspNetCore.Hosting.IWebHostEnvironment env)
    {
        if (env.IsDevelopment())
        {
            app.UseDeveloperExceptionPage();
        }
        else
        {
            app.UseExceptionMiddleware();
        }

        // This runs before HSTS and authentication so that the scheme and client address from the
        // forwarded headers are applied first.
        app.UseForwardedHeaders(new Microsoft.AspNetCore.Builder.ForwardedHeadersOptions
        {
            ForwardedHeaders = Microsoft.AspNetCore.HttpOverrides.ForwardedHeaders.All
        });
        if (!env.IsDevelopment())
        {
            app.UseHsts();
        }
        app.UseRouting();
        // This must come before UseAuthentication so that the certificate handler sees the
        // certificate taken from X-SSL-CERT.
        app.UseCertificateForwarding();

        app.UseAuthentication();
        app.UseCors(MyAllowSpecificOrigins);

        app.UseAuthorization();

        app.UseSwagger();
        app.UseSwaggerUI(c =>
        {
            c.SwaggerEndpoint("/swagger/v1/swagger.json", "My API V1");
        });

        app.UseEndpoints(endpoints =>
        {
            // RequireAuthorization applies the default policy to all controller endpoints, so
            // every action needs an authenticated user.
            endpoints.MapControllers().RequireAuthorization();
        });
    }
}
