/*
 * Defines the Entity Framework 6 context that exposes the REGPROP table as the dsREGPROP set and
 * maps eight of its text columns as non-Unicode strings.
 */
namespace AcciseAuto.ModelDB
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class ARCPROCDB : DbContext
    {
        /// <summary>
        /// Passing "name=ARCPROCDB" makes EF require a connection string of that name in the
        /// application configuration.
        /// </summary>
        public ARCPROCDB()
            : base("name=ARCPROCDB")
        {
        }
        /// <summary>
        /// The argument goes straight to DbContext, so it may be a full connection string or a
        /// "name=..." lookup.
        /// </summary>
        public ARCPROCDB(string connectionstring)
            : base(connectionstring)
        {
        }

        /// <summary>
        /// IsUnicode(false) maps these properties to single-byte (varchar-style) columns rather
        /// than nvarchar.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_liv1)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_liv2)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_liv3)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_idut)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_idaz)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_idtdoc)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_nomprop)
                .IsUnicode(false);

            modelBuilder.Entity<REGPROP>()
                .Property(e => e.rp_valprop)
                .IsUnicode(false);
        }

        public virtual DbSet<REGPROP> dsREGPROP { get; set; }
    }
}
