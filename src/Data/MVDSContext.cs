/*
 * Entity Framework context for measurement records stored in SQLite. While configuring, each
 * instance takes the DefaultConnection string from appsettings.json in the application base
 * directory, and the model maps records to the MarksmanMeasureDb table keyed by Id.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data.Models;
using System;

namespace Braroro.Elvovia.TC.Omnia.MVDSAdapter.Data
{
    public class MVDSContext : DbContext
    {
        public DbSet<MarksmanMeasureDb> MarksmanMeasures { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            // The file is read again for every new context, and because it is added as required, a
            // missing file makes Build throw.
            IConfigurationRoot configuration = new ConfigurationBuilder()
               .SetBasePath(AppDomain.CurrentDomain.BaseDirectory)
               .AddJsonFile("appsettings.json")                
               .Build();

            optionsBuilder.UseSqlite(configuration.GetConnectionString("DefaultConnection"));
        }

        protected override void OnModelCreating(ModelBuilder modelBuilder)
        {
            modelBuilder.Entity<MarksmanMeasureDb>().ToTable("MarksmanMeasureDb");

            modelBuilder.Entity<MarksmanMeasureDb>(entity =>
            {
                entity.HasKey(e => e.Id);
                // Properties not listed here, such as MeasurementTime, are still mapped by
                // convention.
                entity.Property(e => e.LaneIdentifier);
                entity.Property(e => e.Speed);
                entity.Property(e => e.TimeStamp);
                entity.Property(e => e.VehicleLength);                    
            });

            base.OnModelCreating(modelBuilder);
        }
    }
}
