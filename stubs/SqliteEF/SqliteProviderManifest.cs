// Part of the EF6 provider stand-in for SQLite (see SqliteProviderServices.cs): the store types
// the project's model maps, with the SQL Server names that Schema.sql declares.
using System;
using System.Data.Entity.Core;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.IO;
using System.Xml;

namespace Stubs.SqliteEF
{
    class SqliteProviderManifest : DbXmlEnabledProviderManifest
    {
        const string Manifest = @"<?xml version='1.0' encoding='utf-8'?>
<ProviderManifest Namespace='SQLite' xmlns='http://schemas.microsoft.com/ado/2006/04/edm/providermanifest'>
  <Types>
    <Type Name='bit' PrimitiveTypeKind='Boolean' />
    <Type Name='tinyint' PrimitiveTypeKind='Byte' />
    <Type Name='smallint' PrimitiveTypeKind='Int16' />
    <Type Name='int' PrimitiveTypeKind='Int32' />
    <Type Name='bigint' PrimitiveTypeKind='Int64' />
    <Type Name='real' PrimitiveTypeKind='Single' />
    <Type Name='float' PrimitiveTypeKind='Double' />
    <Type Name='decimal' PrimitiveTypeKind='Decimal'>
      <FacetDescriptions>
        <Precision Minimum='1' Maximum='38' DefaultValue='18' Constant='false' />
        <Scale Minimum='0' Maximum='38' DefaultValue='0' Constant='false' />
      </FacetDescriptions>
    </Type>
    <Type Name='datetime' PrimitiveTypeKind='DateTime'>
      <FacetDescriptions>
        <Precision DefaultValue='3' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='uniqueidentifier' PrimitiveTypeKind='Guid' />
    <Type Name='varchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='8000' DefaultValue='8000' Constant='false' />
        <Unicode DefaultValue='false' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='nvarchar' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength Minimum='1' Maximum='4000' DefaultValue='4000' Constant='false' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='text' PrimitiveTypeKind='String'>
      <FacetDescriptions>
        <MaxLength DefaultValue='2147483647' Constant='true' />
        <Unicode DefaultValue='true' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
    <Type Name='varbinary' PrimitiveTypeKind='Binary'>
      <FacetDescriptions>
        <MaxLength DefaultValue='2147483647' Constant='true' />
        <FixedLength DefaultValue='false' Constant='true' />
      </FacetDescriptions>
    </Type>
  </Types>
  <Functions />
</ProviderManifest>";

        public SqliteProviderManifest() : base(XmlReader.Create(new StringReader(Manifest)))
        {
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            var kind = ((PrimitiveType)storeType.EdmType).PrimitiveTypeKind;
            PrimitiveType edm = PrimitiveType.GetEdmPrimitiveType(kind);
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    bool unicode = storeType.EdmType.Name != "varchar";
                    return storeType.Facets.TryGetValue("MaxLength", false, out Facet length) && !length.IsUnbounded && storeType.EdmType.Name != "text"
                        ? TypeUsage.CreateStringTypeUsage(edm, unicode, false, (int)length.Value)
                        : TypeUsage.CreateStringTypeUsage(edm, unicode, false);
                case PrimitiveTypeKind.Decimal:
                    return TypeUsage.CreateDecimalTypeUsage(edm, (byte)storeType.Facets["Precision"].Value, (byte)storeType.Facets["Scale"].Value);
                default:
                    return TypeUsage.CreateDefaultTypeUsage(edm);
            }
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var kind = ((PrimitiveType)edmType.EdmType).PrimitiveTypeKind;
            switch (kind)
            {
                case PrimitiveTypeKind.String:
                    bool unicode = !edmType.Facets.TryGetValue("Unicode", false, out Facet u) || u.Value == null || (bool)u.Value;
                    if (edmType.Facets.TryGetValue("MaxLength", false, out Facet length) && length.Value != null && !length.IsUnbounded
                        && (int)length.Value <= (unicode ? 4000 : 8000))
                        return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType[unicode ? "nvarchar" : "varchar"], unicode, false, (int)length.Value);
                    return TypeUsage.CreateStringTypeUsage(StoreTypeNameToStorePrimitiveType["text"], true, false);
                case PrimitiveTypeKind.Decimal:
                    byte precision = edmType.Facets.TryGetValue("Precision", false, out Facet p) && p.Value != null ? (byte)p.Value : (byte)18;
                    byte scale = edmType.Facets.TryGetValue("Scale", false, out Facet s) && s.Value != null ? (byte)s.Value : (byte)0;
                    return TypeUsage.CreateDecimalTypeUsage(StoreTypeNameToStorePrimitiveType["decimal"], precision, scale);
                case PrimitiveTypeKind.Boolean: return Store("bit");
                case PrimitiveTypeKind.Byte: return Store("tinyint");
                case PrimitiveTypeKind.Int16: return Store("smallint");
                case PrimitiveTypeKind.Int32: return Store("int");
                case PrimitiveTypeKind.Int64: return Store("bigint");
                case PrimitiveTypeKind.Single: return Store("real");
                case PrimitiveTypeKind.Double: return Store("float");
                case PrimitiveTypeKind.DateTime: return Store("datetime");
                case PrimitiveTypeKind.Guid: return Store("uniqueidentifier");
                case PrimitiveTypeKind.Binary: return Store("varbinary");
                default: throw new NotSupportedException("SQLite stand-in: type " + kind + " is not supported");
            }
        }

        TypeUsage Store(string name)
        {
            return TypeUsage.CreateDefaultTypeUsage(StoreTypeNameToStorePrimitiveType[name]);
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            // This stub throws for every information type, so it never supplies the store schema
            // definition or the store schema mapping. EF6 providers such as SqlClient's return
            // XmlReaders for StoreSchemaDefinition and StoreSchemaMapping here, and tools that
            // read a database's schema through the provider rely on them.
            throw new ProviderIncompatibleException("SQLite stand-in: no " + informationType);
        }
    }
}
