/*
 * Registers the services the controllers depend on and builds the HTTP pipeline. Each request gets
 * its own MySQL-backed DBContext, while a single Cache instance is shared by all requests.
 */
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Pomelo.EntityFrameworkCore.MySql.Infrastructure;
using Primitiva.Cache;
using Primitiva.Model;

namespace PrimitivaOperaciones
{
    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The property is static so that code outside dependency injection can read settings. It
        /// is set only once the runtime constructs Startup.
        /// </summary>
        public static IConfiguration Configuration { get; private set; }

        // This method gets called by the runtime. Use this method to add services to the container.
        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllers();
            // With NoTracking, entities loaded by queries aren't tracked, so changes made to them
            // aren't saved unless they are attached again.
            services.AddDbContext<DBContext>(dbContextOptions => dbContextOptions
                .UseMySql(Configuration.GetConnectionString("Database"), ServerVersion.Create(new Version(8, 0, 27), ServerType.MySql))
                .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking), 
                ServiceLifetime.Scoped,
                ServiceLifetime.Scoped);
            // As a singleton, one cache instance lives for the whole process and is reached by
            // concurrent requests.
            services.AddSingleton<ICache, Cache>();
            services.AddCors(options =>
            {
                options.AddPolicy("AllowAll", builder =>
                {
                    // Under the AllowAll policy, which Configure applies, any origin, method and
                    // header is accepted.
                    builder.AllowAnyOrigin().AllowAnyMethod().AllowAnyHeader();
                });
            });
        }

        // This method gets called by the runtime. Use this method to configure the HTTP request pipeline.
        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }

            app.UseCors("AllowAll");

            // Routing must run before UseEndpoints so that MapControllers can dispatch to the
            // matched action.
            app.UseRouting();

            app.UseAuthorization();

            app.UseEndpoints(endpoints =>
            {
                endpoints.MapControllers();
            });
        }
    }
}
