/*
 * Configures an ASP.NET Core host for a file upload API protected by JWT bearer tokens. The
 * constructor builds configuration from appsettings.json and environment variables.
 * ConfigureServices loads a PFX certificate whose RSA public key checks token signatures,
 * registers CORS for two local origins and sets up Swagger with a Bearer scheme. Configure then
 * orders the request pipeline, and LifetimeValidator decides token expiry on its own.
 */
using System;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.IdentityModel.Tokens;
using Microsoft.OpenApi.Models;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace devextreme_chunkUploadingCore {
    public class Startup {
        private IConfigurationRoot Configuration { get; }

        public Startup(IConfiguration configuration,IWebHostEnvironment env) {
            // The injected configuration is replaced by one built from appsettings.json, which
            // must exist. Environment variables are layered on top and win on equal keys, and the
            // result is kept only in _config.
            var builder = new ConfigurationBuilder().
                   SetBasePath(env.ContentRootPath).
                   AddJsonFile("appsettings.json", optional: false, reloadOnChange: true).
                    AddEnvironmentVariables();
            configuration = builder.Build();
                _config = configuration;
        }
        public IConfiguration _config {get;}
        static string rootPath;
        /// <summary>
        /// This policy name is used by both AddCors and UseCors; the two must match for the policy
        /// to apply.
        /// </summary>
        private static readonly string AllowedOrigins = "_allowedOrigins";
        public void ConfigureServices(IServiceCollection services) {
            services.AddControllers();
            string secretKey = Program.Configuration.secretKey;
            string pfxName = Program.Configuration.pfxName;
            string pfxPath = System.IO.Path.Combine(Program.Configuration.applicationDir, pfxName);
            X509KeyStorageFlags flags =  X509KeyStorageFlags.Exportable;
            // The PFX file is opened from applicationDir with secretKey as its password. A missing
            // file or a wrong password throws here and stops service registration.
            var cert = new X509Certificate2(pfxPath , secretKey, flags );
            // Only the public key is taken, which is enough to verify token signatures.
            RSA rsa = cert.GetRSAPublicKey();
            var key = new RsaSecurityKey(rsa);
            services.AddAuthentication
           (x =>
           {
               x.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
               x.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
           })
            .AddJwtBearer(x=>
            {
                x.RequireHttpsMetadata = false;
                // After validation the raw token is kept in the authentication properties.
                x.SaveToken = true;
                x.TokenValidationParameters = new Microsoft.IdentityModel.Tokens.TokenValidationParameters()
                {
                    ValidAudience = Program.Configuration.audience,
                    ValidIssuer = Program.Configuration.issuer,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    
                    LifetimeValidator = this.LifetimeValidator,
                    IssuerSigningKey = key
                };
            });
            services.AddCors(options => {
             options.AddPolicy(AllowedOrigins,
                builder => {
                    // Only these two origins are allowed, and for them any header and any method.
                    builder.WithOrigins("http://localhost:5000",
                                            "http://localhost:4200")
                                           .AllowAnyHeader()
                                           .AllowAnyMethod();
                });
            });
             services.AddSwaggerGen(c =>
                {
                    c.SwaggerDoc("v1", new OpenApiInfo { Title = "Upload files API", Version = "v1" });
                    // The definition name "Bearer" must match the Id in the requirement below.
                    // That requirement applies the header to every operation, so the Swagger UI
                    // sends the token it is given.
                    c.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme()
                    {
                        Name = "Authorization",
                        Type = SecuritySchemeType.ApiKey,
                        Scheme = "Bearer",
                        BearerFormat = "JWT",
                        In = ParameterLocation.Header,
                        Description = "Upload files API"
                    });
                    c.AddSecurityRequirement(new OpenApiSecurityRequirement
                    {
                        {
                            new OpenApiSecurityScheme
                            {
                                Reference = new OpenApiReference
                                {
                                    Type = ReferenceType.SecurityScheme,
                                    Id = "Bearer"
                                }
                            },
                            new string[]{}
                        }
                    });
                });

        }
        public bool LifetimeValidator(DateTime? notBefore,
            DateTime? expires,
            SecurityToken securityToken,
            TokenValidationParameters validationParameters)
        {
            // A token with no expiry is rejected, and so is one expiring at this very moment. A
            // token expiring one second from now passes. notBefore is not consulted.
            if (expires != null)
            {
                var now = DateTime.UtcNow;
                if (expires > now)
                {
                    return true;
                }
            }

            return false;
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env) {
            app.UseCors(AllowedOrigins);
            app.UseStaticFiles();
            app.UseRouting();
            // Authentication and authorization sit between UseRouting and UseEndpoints, so they
            // see the selected endpoint and run before any controller.
            app.UseAuthentication();
            app.UseAuthorization();
            app.UseEndpoints(e => e.MapControllers());
            // The Swagger JSON is served in every environment, but the UI is added only in
            // Development and Production.
            app.UseSwagger();
            if (env.IsDevelopment())
            {
                app.UseSwaggerUI(c =>
                {
                    c.SwaggerEndpoint("/swagger/v1/swagger.json", "My API V1");
                    c.RoutePrefix = "swagger";
                });
            }
            // In Production the UI reads the JSON under the /webaccessUploadAPI prefix. Under any
            // other environment name no UI is served.
            if (env.IsProduction())
            {
                app.UseSwaggerUI(c =>
                {
                    c.SwaggerEndpoint("/webaccessUploadAPI/swagger/v1/swagger.json", "My API V1");
                    c.RoutePrefix = "swagger";
                });
            }
        }
        private void AjouteDebug(string mes)
        {
            // Appends one line stamped with the local time to a fixed log file, creating the file
            // first if it is absent. Every failure is swallowed, so logging never throws to the
            // caller.
            try
            {
                string myPath = "c:\\braralin\\webaccessAPI\\LogUpload.txt";
                System.IO.StreamWriter monStream;
                if (System.IO.File.Exists(myPath))
                {
                    monStream = System.IO.File.AppendText(myPath);
                }
                else
                {
                    monStream = System.IO.File.CreateText(myPath);
                }
                monStream.WriteLine(DateTime.Now.ToString() + ":" + mes);
                monStream.Flush();
                monStream.Close();
            }
            catch
            {

            }
        }
    }
}
