// Stand-in for an EF6 provider (the project's contexts were written for SQL Server, which can't be
// had here): a small EF6 provider that hands on to SQLite through Mono's own ADO.NET provider
// Mono.Data.Sqlite. It writes SQL only for what the project's queries and SaveChanges reach
// (select with filter, order by, LIMIT, projection; INSERT, UPDATE, DELETE without store-generated
// values); values go in as parameters, and any other expression throws NotSupportedException naming it.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;

namespace Stubs.SqliteEF
{
    /// <summary>
    /// EF6 provider services that turn each command tree into SQLite text.
    /// CreateDbCommandDefinition takes a new command from the Mono.Data.Sqlite factory and lets a
    /// fresh SqlGenerator write its text. It then adds one parameter per tree parameter, by name
    /// only, with no type or value set here. SqlGenerator walks the expression tree recursively.
    /// Each constant becomes a new parameter named p plus the count so far (p0, p1, ...). In
    /// INSERT, UPDATE and DELETE, the target variable's properties come out as bare column names.
    /// </summary>
    public sealed class SqliteProviderServices : DbProviderServices
    {
        public const string InvariantName = "Mono.Data.Sqlite";
        public static readonly SqliteProviderServices Instance = new SqliteProviderServices();

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "sqlite";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new SqliteProviderManifest();
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand command = DbProviderFactories.GetFactory(InvariantName).CreateCommand();
            command.CommandText = new SqlGenerator(command).Generate(commandTree);
            foreach (var parameter in commandTree.Parameters)
            {
                DbParameter p = command.CreateParameter();
                p.ParameterName = parameter.Key;
                command.Parameters.Add(p);
            }
            return CreateCommandDefinition(command);
        }
    }

    /// <summary>Writes the SQLite text of one command tree; constants become parameters of the command.</summary>
    class SqlGenerator
    {
        readonly DbCommand command;
        string dmlTarget;

        public SqlGenerator(DbCommand command)
        {
            this.command = command;
        }

        public string Generate(DbCommandTree tree)
        {
            switch (tree)
            {
                case DbQueryCommandTree q:
                    return Sql(q.Query);
                case DbInsertCommandTree i when i.Returning == null:
                    dmlTarget = i.Target.VariableName;
                    var sets = i.SetClauses.Cast<DbSetClause>().ToList();
                    return "INSERT INTO " + Sql(i.Target.Expression) + " (" + string.Join(", ", sets.Select(s => Sql(s.Property)))
                        + ") VALUES (" + string.Join(", ", sets.Select(s => Sql(s.Value))) + ")";
                case DbUpdateCommandTree u when u.Returning == null:
                    dmlTarget = u.Target.VariableName;
                    return "UPDATE " + Sql(u.Target.Expression) + " SET "
                        + string.Join(", ", u.SetClauses.Cast<DbSetClause>().Select(s => Sql(s.Property) + " = " + Sql(s.Value))) + " WHERE " + Sql(u.Predicate);
                case DbDeleteCommandTree d:
                    dmlTarget = d.Target.VariableName;
                    return "DELETE FROM " + Sql(d.Target.Expression) + " WHERE " + Sql(d.Predicate);
                default:
                    throw new NotSupportedException(tree.CommandTreeKind.ToString());
            }
        }

        string Sql(DbExpression e)
        {
            switch (e)
            {
                case DbScanExpression s:
                    return Quote((string)s.Target.MetadataProperties["Table"].Value ?? s.Target.Name);
                case DbFilterExpression f:
                    return "SELECT * FROM " + From(f.Input) + " WHERE " + Sql(f.Predicate);
                case DbProjectExpression p:
                    return "SELECT " + Columns(p.Projection) + " FROM " + From(p.Input);
                case DbSortExpression o:
                    return "SELECT * FROM " + From(o.Input) + " ORDER BY "
                        + string.Join(", ", o.SortOrder.Select(k => Sql(k.Expression) + (k.Ascending ? " ASC" : " DESC")));
                case DbLimitExpression l:
                    return "SELECT * FROM (" + Sql(l.Argument) + ") LIMIT " + Sql(l.Limit);
                case DbVariableReferenceExpression v:
                    return Quote(v.VariableName);
                case DbPropertyExpression pe:
                    if (pe.Instance is DbVariableReferenceExpression target && target.VariableName == dmlTarget)
                        return Quote(pe.Property.Name);
                    return Sql(pe.Instance) + "." + Quote(pe.Property.Name);
                case DbComparisonExpression c:
                    return "(" + Sql(c.Left) + Operators[c.ExpressionKind] + Sql(c.Right) + ")";
                case DbAndExpression a:
                    return "(" + Sql(a.Left) + " AND " + Sql(a.Right) + ")";
                case DbCastExpression cast:
                    return Sql(cast.Argument);
                case DbNullExpression _:
                    return "NULL";
                case DbParameterReferenceExpression pr:
                    return "@" + pr.ParameterName;
                case DbConstantExpression k:
                    DbParameter value = command.CreateParameter();
                    value.ParameterName = "p" + command.Parameters.Count;
                    value.Value = k.Value;
                    command.Parameters.Add(value);
                    return "@" + value.ParameterName;
                default:
                    throw new NotSupportedException("SQLite stand-in: expression " + e.ExpressionKind + " is not supported");
            }
        }

        string From(DbExpressionBinding b)
        {
            string source = b.Expression is DbScanExpression ? Sql(b.Expression) : "(" + Sql(b.Expression) + ")";
            return source + " AS " + Quote(b.VariableName);
        }

        string Columns(DbExpression projection)
        {
            if (projection is DbNewInstanceExpression row && row.ResultType.EdmType is RowType rowType)
                return string.Join(", ", row.Arguments.Select((a, i) => Sql(a) + " AS " + Quote(rowType.Properties[i].Name)));
            return Sql(projection) + " AS \"C1\"";
        }

        static string Quote(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        static readonly Dictionary<DbExpressionKind, string> Operators = new Dictionary<DbExpressionKind, string>
        {
            { DbExpressionKind.Equals, " = " }, { DbExpressionKind.NotEquals, " <> " },
            { DbExpressionKind.LessThan, " < " }, { DbExpressionKind.LessThanOrEquals, " <= " },
            { DbExpressionKind.GreaterThan, " > " }, { DbExpressionKind.GreaterThanOrEquals, " >= " },
        };
    }
}
