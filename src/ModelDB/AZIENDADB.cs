/*
 * Defines the Entity Framework 6 context that maps fourteen entity types to a database. The
 * database is reached through a configuration entry named AZIENDADB or through a connection string
 * passed in by the caller. Each entity is exposed as a DbSet, and OnModelCreating refines the
 * conventional mapping in three ways: the listed string properties become non-Unicode columns, the
 * listed decimal properties get precision 27 and scale 9, and two required relationships tie
 * movmag rows to artico and to testmag through composite keys that both start with codditt. EF
 * builds this model once, on first use of the context type, and reuses it for every later
 * instance.
 */
namespace AcciseAuto.ModelDB
{
    using System.Data.Entity;
    using System.ComponentModel.DataAnnotations.Schema;

    /// <summary>
    /// An instance tracks every entity it loads or adds until SaveChanges writes the changes, so
    /// its change tracker grows for as long as it is kept. DbContext is not thread-safe, so one
    /// instance should serve one thread at a time and be disposed when its piece of work is done,
    /// which releases its connection.
    /// </summary>
    public class AZIENDADB : DbContext
    {
        /// <summary>
        /// The "name=AZIENDADB" form makes EF look the connection string up only in the application
        /// configuration file. If no entry with that name exists, the first use of the context
        /// throws instead of falling back to a database created by convention.
        /// </summary>
        public AZIENDADB()
            : base("name=AZIENDADB")
        {
        }

        /// <summary>
        /// The argument goes to DbContext unchanged, so it may be a full connection string or a
        /// configuration entry name in any form the base constructor accepts. The model is cached
        /// per context type, so every database opened through this class shares the same mapping
        /// and must have columns that match it.
        /// </summary>
        public AZIENDADB(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Each set is virtual so that test doubles or proxies can replace it. Queries on a set are
        /// translated to SQL and run only when enumerated, and entities added to a set are inserted
        /// at the next SaveChanges. The ds prefix on the property names plays no part in the table
        /// mapping, which EF derives from the entity type.
        /// </summary>
        public virtual DbSet<anagra> dsAnagra { get; set; }
        public virtual DbSet<artico> dsArtico { get; set; }
        public virtual DbSet<destdiv> dsDestdiv { get; set; }
        /// <summary>
        /// OnModelCreating declares no relationship for MOVHHACC or MOVHHDAA, so reaching other
        /// sets from them relies on explicit joins on matching columns.
        /// </summary>
        public virtual DbSet<MOVHHACC> dsMOVHHACC { get; set; }
        public virtual DbSet<MOVHHDAA> dsMOVHHDAA { get; set; }
        /// <summary>
        /// movmag rows can be reached both through this set and through the dsMovmag collections on
        /// artico and testmag that are configured below. Adding a new row to either collection and
        /// then calling SaveChanges inserts it into the same table as adding it here.
        /// </summary>
        public virtual DbSet<movmag> dsMovmag { get; set; }
        public virtual DbSet<TABHHAL> dsTABHHAL { get; set; }
        public virtual DbSet<TABHHDI> dsTABHHDI { get; set; }
        public virtual DbSet<TABHHCN> dsTABHHCN { get; set; }
        public virtual DbSet<TABHHDIBE> dsTABHHDIBE { get; set; }
        public virtual DbSet<tabstat> dsTabstat { get; set; }
        public virtual DbSet<tabvett> dsTabvett { get; set; }
        public virtual DbSet<TESTHHDAA> dsTESTHHDAA { get; set; }
        public virtual DbSet<testmag> dsTestmag { get; set; }

        /// <summary>
        /// EF calls this once per context type, when it first builds the model, and not on every
        /// construction, so edits take effect only after the process restarts. Fluent settings made
        /// here take precedence over data annotations on the entity classes. Properties that are
        /// not mentioned keep the EF conventions, which map strings to Unicode columns and decimals
        /// to precision 18, scale 2.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Each IsUnicode(false) call maps a string property to a non-Unicode column (varchar
            // rather than nvarchar on SQL Server). EF also sends query parameters for that
            // property as non-Unicode, so comparing them with the column does not force a type
            // conversion. Characters outside the column's code page cannot be stored faithfully.
            // The anagra block configures text properties only.
            modelBuilder.Entity<anagra>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_tipo)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_descr1)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_descr2)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_indir)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_cap)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_citta)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_prov)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_codfis)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_pariva)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_stato)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_hhaccisa)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_hhaccisa2)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_hhcertificatoesenzione)
                .IsUnicode(false);

            modelBuilder.Entity<anagra>()
                .Property(e => e.an_hhufficiodestinazione)
                .IsUnicode(false);

            // artico mixes text columns marked non-Unicode with numeric columns given precision
            // 27, scale 9. Each property's type decides which call compiles: the string overload
            // of Property returns a configuration that offers IsUnicode, and the decimal overload
            // returns one that offers HasPrecision. Changing one of these properties to another
            // type therefore breaks this method at compile time.
            modelBuilder.Entity<artico>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_codart)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_codalt)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_descr)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_desint)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_tipo)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_unmis)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_unmis2)
                .IsUnicode(false);

            // Precision 27 with scale 9 leaves 18 digits before the decimal point and 9 after it.
            // For example, 1234.123456789 fits exactly, while the default decimal(18,2) would keep
            // only two decimals, 1234.12. A value with ten decimals, such as 0.1234567891, keeps
            // only its first nine. Every HasPrecision call in this method uses the same pair, so
            // all these columns share one range.
            modelBuilder.Entity<artico>()
                .Property(e => e.ar_conver)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_confez2)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_qtacon2)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_codnomc)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_pesolor)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_pesonet)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhtipoart)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhgradalc)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodconf)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhvalorizz)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhstarmaf)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhlitri)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhtipovino)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhvuoto)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhstarimb)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhgradomin)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhgruppouva)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhartsupero)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhzonadoc)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhalboiscrizione)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhtipovinificazione)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhstampaDAA)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhseriedocgini)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhnumerodocgini)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhseriedocgfin)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhnumerodocgfin)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhgradalcpot)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhstarMCR)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhmetodospu)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhnaturaspu)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhtaric)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcadd)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcpa)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodcategoria)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhattocert)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodclassificazione)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodDOPIGP)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhpercIGP)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhprovenienza)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhorigineuve)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhaltrevarieta)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodsottozona)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodvigna)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodbiologico)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodtenorezucchero)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhgradalctot)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhmassavolumica)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodstatofisico)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhnumcertDOP)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhpercannata)
                .HasPrecision(27, 9);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodEbacchus)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodzonaviticola)
                .IsUnicode(false);

            modelBuilder.Entity<artico>()
                .Property(e => e.ar_hhcodcolore)
                .IsUnicode(false);

            // Declares a one-to-many link in which each movmag belongs to exactly one artico. EF
            // pairs the properties in the anonymous type with artico's key properties by position,
            // so artico's key must have exactly two parts, in the order codditt then the one
            // paired with mm_codart. With cascade delete off, deleting an artico that still has
            // movmag rows does not remove those rows, and SaveChanges fails instead.
            modelBuilder.Entity<artico>()
                .HasMany(e => e.dsMovmag)
                .WithRequired(e => e.artico)
                .HasForeignKey(e => new { e.codditt, e.mm_codart })
                .WillCascadeOnDelete(false);

            // destdiv receives only non-Unicode text settings, and this method declares no
            // relationship for it.
            modelBuilder.Entity<destdiv>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_nomdest)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_inddest)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_capdest)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_locdest)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_prodest)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_nomdest2)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_stato)
                .IsUnicode(false);

            modelBuilder.Entity<destdiv>()
                .Property(e => e.dd_hhaccisa)
                .IsUnicode(false);

            // MOVHHACC combines text columns with five amount columns, ma_impegnato through
            // ma_disponibile, all at 27,9. Because they share one precision, a value copied from
            // one of these columns to another is stored with the same digits.
            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_tiporecord)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_tiporichiesta)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_tipogaranzia)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_impegnato)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_svincolato)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_accettato)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_scaduto)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_disponibile)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_cogarante)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_note)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHACC>()
                .Property(e => e.ma_nomefile)
                .IsUnicode(false);

            // MOVHHDAA is configured the same way as the other entities: its codes and document
            // references are non-Unicode text and its numeric properties are decimals at 27,9. The
            // mm_ prefix is shared with movmag, but the two entities have separate mappings and no
            // link between them is declared here.
            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_hhtipork)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_hhserie)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_hhnumdaa)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_tiporecord)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_tiporichiesta)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_tiporegistro)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_codiceufficio)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_numeroprotocollo)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_descr1)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_codfis)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_accisaintestatario)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_siglacee)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_note)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_tipomovimentazione)
                .IsUnicode(false);

            // Here mm_codart is configured only as a column. Unlike the movmag property of the
            // same name, this method gives it no foreign key to artico, so no navigation or
            // relationship constraint comes from this configuration.
            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_codart)
                .IsUnicode(false);

            // With 18 integer digits available, a quantity such as 123456789012345678.5 fits, but
            // a value with one more integer digit overflows the column when saved.
            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_quant)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_prodotto_cpa)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_prodotto_nc)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_prodotto_taric)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_prodotto_cadd)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_qta_kg)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_qta_lt_anidri)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_qta_lt_idrati)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_gradoalcolico)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_tipostoccaggio)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_volumeconfezioni)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_tipodocumento)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_numerodocumento)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_mostolitriiniziale)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_mostolitrifinale)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_ettogrado)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_numerodas)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_posizionefiscale)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_accisaerariale)
                .HasPrecision(27, 9);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_sezioneregistro)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_descrizione)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_numlocaledaa)
                .IsUnicode(false);

            modelBuilder.Entity<MOVHHDAA>()
                .Property(e => e.mm_nomefile)
                .IsUnicode(false);

            // movmag is the dependent side of both relationships in this method, and its codditt
            // takes part in both composite foreign keys. Because one column feeds both keys, a
            // movmag row can only point at an artico and a testmag that have the same codditt
            // value.
            modelBuilder.Entity<movmag>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            // mm_tipork is part of the foreign key to testmag. Keeping it non-Unicode, like
            // tm_tipork, gives the two key columns the same character type, which a database
            // foreign key between them needs.
            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_tipork)
                .IsUnicode(false);

            // mm_serie is paired with tm_serie in the testmag key and is kept non-Unicode for the
            // same reason as mm_tipork.
            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_serie)
                .IsUnicode(false);

            // mm_codart is the second part of the artico foreign key. Keeping it non-Unicode like
            // ar_codart gives both key columns the same character type.
            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_codart)
                .IsUnicode(false);

            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_unmis)
                .IsUnicode(false);

            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_descr)
                .IsUnicode(false);

            // mm_colli and mm_quant are the only decimal settings on movmag, and both use 27,9.
            // Any other numeric property on movmag keeps the default mapping.
            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_colli)
                .HasPrecision(27, 9);

            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_quant)
                .HasPrecision(27, 9);

            modelBuilder.Entity<movmag>()
                .Property(e => e.mm_note)
                .IsUnicode(false);

            // Besides two text columns, TABHHAL holds four families of decimal columns: tb_alvt,
            // tb_alvs, tb_alet and tb_alpi. Each family has one unnumbered column and sixteen
            // numbered ones, all at 27,9. A further numbered column added to the entity gets the
            // default decimal(18,2) unless a matching call is added here.
            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_codstat)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_desstat)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt1)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt2)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt3)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt4)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt5)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt6)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt7)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt8)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt9)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt10)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt11)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt12)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt13)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt14)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt15)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvt16)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs1)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs2)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs3)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs4)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs5)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs6)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs7)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs8)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs9)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs10)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs11)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs12)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs13)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs14)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs15)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alvs16)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet1)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet2)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet3)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet4)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet5)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet6)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet7)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet8)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet9)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet10)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet11)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet12)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet13)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet14)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet15)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alet16)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi1)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi2)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi3)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi4)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi5)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi6)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi7)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi8)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi9)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi10)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi11)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi12)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi13)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi14)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi15)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHAL>()
                .Property(e => e.tb_alpi16)
                .HasPrecision(27, 9);

            // TABHHDI, like tabstat further down, has no codditt setting in this method; its three
            // text columns are all that is configured for it.
            modelBuilder.Entity<TABHHDI>()
                .Property(e => e.tb_codhhdi)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDI>()
                .Property(e => e.tb_deshhdi)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDI>()
                .Property(e => e.tb_codalt)
                .IsUnicode(false);

            // TABHHCN pairs text columns with one decimal, tb_peso, at 27,9. Its tb_codart is
            // configured only as text, and no relationship to artico is declared for it.
            modelBuilder.Entity<TABHHCN>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHCN>()
                .Property(e => e.tb_deshhcn)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHCN>()
                .Property(e => e.tb_codart)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHCN>()
                .Property(e => e.tb_scamag)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHCN>()
                .Property(e => e.tb_peso)
                .HasPrecision(27, 9);

            // TABHHDIBE has five decimal columns at 27,9: tb_cauzione and the four tb_saldo
            // variants. All of its other configured properties are non-Unicode text.
            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_codacc)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_cauzione)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_UTF1)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_UTF2)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_UTF3)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_garanzia1)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_garanzia2)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_garanzia3)
                .IsUnicode(false);

            // tb_saldoprecS, tb_saldoprecC, tb_saldo and tb_saldoPrec are four separate
            // properties, each mapped to its own column with the same precision.
            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_saldoprecS)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_saldoprecC)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_saldo)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_saldoPrec)
                .HasPrecision(27, 9);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditoredenominazione)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditorelocalita)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditorecap)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditorenumerocivico)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditoreindirizzo)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditorecontogaranzia)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_speditoretipologiagaranzia)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_luogospedlocalita)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_luogospedcap)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_luogospednumerocivico)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_luogospedindirizzo)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_luogospedaccisa)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_luogospeddenominazione)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_progressivosede)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_codiceua)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_utentetelematico)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_passwordkeystore)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_passwordtelematico)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_tipoimballaggio)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_filecertificato)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_cartelladestinazione)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_ufficiodoganale)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_sezionedoganale)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_codfiscpariva)
                .IsUnicode(false);

            modelBuilder.Entity<TABHHDIBE>()
                .Property(e => e.tb_tipodeposito)
                .IsUnicode(false);

            // tabstat configures only non-Unicode text. Its tb_codstat and tb_desstat share names
            // with TABHHAL columns, but no relationship between the two entities is declared here.
            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_codstat)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_desstat)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_siglacee)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_ue)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_siglaiso)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_codpercf)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_codnaz)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_soppresso)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_isstato)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_descriso)
                .IsUnicode(false);

            modelBuilder.Entity<tabstat>()
                .Property(e => e.tb_codisoa3)
                .IsUnicode(false);

            // tabvett receives only non-Unicode text settings and no relationship configuration.
            modelBuilder.Entity<tabvett>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<tabvett>()
                .Property(e => e.tb_desvett)
                .IsUnicode(false);

            modelBuilder.Entity<tabvett>()
                .Property(e => e.tb_desvet2)
                .IsUnicode(false);

            modelBuilder.Entity<tabvett>()
                .Property(e => e.tb_ntelef)
                .IsUnicode(false);

            modelBuilder.Entity<tabvett>()
                .Property(e => e.tb_nfax)
                .IsUnicode(false);

            modelBuilder.Entity<tabvett>()
                .Property(e => e.tb_vettemail)
                .IsUnicode(false);

            modelBuilder.Entity<tabvett>()
                .Property(e => e.tb_iscralb)
                .IsUnicode(false);

            // TESTHHDAA is configured with text columns only. Its tm_hhtipork, tm_hhserie and
            // tm_hhnumdaa match mm_hhtipork, mm_hhserie and mm_hhnumdaa on MOVHHDAA by name, but
            // no relationship between the two is declared, so loading one from the other takes an
            // explicit query.
            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtipork)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhserie)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhnumdaa)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhalffat)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhcons1)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhcons2)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhcons3)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhdurata)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhfirma)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhcittasped)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhaltridati)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhnumeroarc)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhumtrasporto)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportopiva)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportodenominazione)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportoindirizzo)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportoncivico)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportocap)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportocitta)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportolingua)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportotarga)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportoinfo)
                .IsUnicode(false);

            modelBuilder.Entity<TESTHHDAA>()
                .Property(e => e.tm_hhtrasportoinfolingua)
                .IsUnicode(false);

            // testmag is the principal for movmag rows. tm_tipork and tm_serie are non-Unicode,
            // like mm_tipork and mm_serie, which form part of the foreign key below.
            modelBuilder.Entity<testmag>()
                .Property(e => e.codditt)
                .IsUnicode(false);

            modelBuilder.Entity<testmag>()
                .Property(e => e.tm_tipork)
                .IsUnicode(false);

            modelBuilder.Entity<testmag>()
                .Property(e => e.tm_serie)
                .IsUnicode(false);

            // tm_oriniz is the only decimal configured on testmag. It uses the same 27,9 range as
            // every other decimal here.
            modelBuilder.Entity<testmag>()
                .Property(e => e.tm_oriniz)
                .HasPrecision(27, 9);

            // Each movmag must belong to exactly one testmag, found through five properties in
            // this order: codditt, mm_tipork, mm_anno, mm_serie and mm_numdoc. EF pairs them by
            // position with testmag's key, which must have five parts in the same order. For
            // example, a row with mm_numdoc 15 belongs to the testmag whose fifth key value is 15
            // and whose other four key values match the row's. Changing it to 16 moves the row
            // under the header numbered 16; if no such header exists, the required relationship
            // has no principal. Cascade delete is off here too.
            modelBuilder.Entity<testmag>()
                .HasMany(e => e.dsMovmag)
                .WithRequired(e => e.testmag)
                .HasForeignKey(e => new { e.codditt, e.mm_tipork, e.mm_anno, e.mm_serie, e.mm_numdoc })
                .WillCascadeOnDelete(false);
        }
    }
}
