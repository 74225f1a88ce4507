/*
 * Gives each table repository a shared set of SQL Server operations over the one table named by
 * the subclass's TableName, turning rows into TEntity objects and objects back into parameterised
 * statements. Reads build SELECT text, turn dictionary parameters into database parameters with
 * BuildDbParameters, run the text on DbExecutor and map each DataRow with MapToObject. Inserts
 * reflect over TEntity's public properties and skip NotMapped ones, so column names must equal
 * property names. Bulk insert, update and delete split their input into batches; bulk insert and
 * update stream DataTables through SqlBulkCopy on one connection and commit or roll back one
 * transaction for all batches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dorvatix.CMS.AiAssistant.AiTools.Exceptions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Extensions;
using Dorvatix.CMS.AiAssistant.Models.Requests;
using Dorvatix.CMS.AiAssistant.Models.Responses;
using Microsoft.Data.SqlClient;

namespace Dorvatix.CMS.AiAssistant.Data;

/// <summary>
/// Generic over any BaseEntity and every statement targets TableName, so a subclass supplies only
/// the table name and inherits all operations.
/// </summary>
internal abstract class Repository<TEntity> : RepositoryBase, IRepository<TEntity>
    where TEntity : BaseEntity
{
    /// <summary>
    ///     Gets the name of the table.
    /// </summary>
    /// <value>
    ///     The name of the table.
    /// </value>
    public abstract string TableName { get; }

    /// <summary>
    ///     Constructor
    /// </summary>
    protected Repository(IDbExecutor dbExecutor)
        : base(dbExecutor)
    {
    }

    /// <summary>
    ///     Gets all records in the repository.
    /// </summary>
    /// <returns>The list of records.</returns>
    public async Task<List<TEntity>> GetAllAsync(CancellationToken cancellationToken = default)
    {
        var result = new List<TEntity>();
        // There is no WHERE and no ORDER BY, so this returns every row in whatever order the
        // server yields, and an empty list for an empty table.
        var sql = "SELECT * FROM " + TableName;
        var dt = await DbExecutor.ExecuteQueryAsync(sql, CommandType.Text, [], cancellationToken);
        foreach (DataRow dr in dt.Rows)
        {
            result.Add(MapToObject<TEntity>(dr));
        }

        return result;
    }

    /// <summary>
    ///     Gets all records matching query
    /// </summary>
    /// <param name="sqlQuery">Raw sqlquery including parameters.</param>
    /// <param name="parameters">Sql parameters.</param>
    /// <returns>List of records</returns>
    public async Task<List<TEntity>> GetManyRawSqlAsync(string sqlQuery, Dictionary<string, object> parameters,
        CancellationToken cancellationToken = default)
    {
        // The caller's text runs unchanged and only the values are bound, so every parameter named
        // in sqlQuery needs a matching dictionary entry.
        var dbParameters = BuildDbParameters(parameters);
        var result = new List<TEntity>();
        var dt = await DbExecutor.ExecuteQueryAsync(
            sqlQuery,
            CommandType.Text,
            dbParameters,
            cancellationToken)!;
        foreach (DataRow dr in dt.Rows)
        {
            result.Add(MapToObject<TEntity>(dr));
        }

        return result;
    }

    /// <summary>
    ///     Gets all records matching the query.
    /// </summary>
    /// <param name="sqlWhere">Sql query where clause.</param>
    /// <param name="parameters">Sql parameters.</param>
    /// <returns>The list of records matching the query.</returns>    
    public async Task<List<TEntity>> GetManyAsync(string sqlWhere, Dictionary<string, object> parameters,
        CancellationToken cancellationToken = default)
    {
        var result = new List<TEntity>();
        // The trailing space separates the table name from whatever AppendWhereIfNotNullOrEmpty
        // adds to the builder.
        var sql = new StringBuilder("SELECT * FROM " + TableName + " ");
        AppendWhereIfNotNullOrEmpty(sql, sqlWhere);
        var dbParameters = BuildDbParameters(parameters);
        var dt = await DbExecutor.ExecuteQueryAsync(sql.ToString(), CommandType.Text, dbParameters, cancellationToken);
        foreach (DataRow dr in dt.Rows)
        {
            result.Add(MapToObject<TEntity>(dr));
        }

        return result;
    }

    /// <summary>
    /// Blocking twin of GetManyAsync: same SQL text and row mapping, but it runs through
    /// DbExecutor.ExecuteQuery for callers that cannot await.
    /// </summary>
    public List<TEntity> GetMany(string sqlWhere, Dictionary<string, object> parameters)
    {
        var result = new List<TEntity>();
        var sql = new StringBuilder("SELECT * FROM " + TableName + " ");
        AppendWhereIfNotNullOrEmpty(sql, sqlWhere);
        var dbParameters = BuildDbParameters(parameters);
        var dt = DbExecutor.ExecuteQuery(sql.ToString(), CommandType.Text, dbParameters);
        foreach (DataRow dr in dt.Rows)
        {
            result.Add(MapToObject<TEntity>(dr));
        }

        return result;
    }

    /// <summary>
    ///     Gets a record matching the query.
    /// </summary>
    /// <param name="sqlQuery">Raw sql query including parameters.</param>
    /// <param name="parameters">Sql parameters.</param>
    /// <returns>A record.</returns>
    public async Task<TEntity> GetAsync(string sqlQuery, Dictionary<string, object> parameters,
        CancellationToken cancellationToken = default)
    {
        var dbParameters = BuildDbParameters(parameters);

        var dt = await DbExecutor.ExecuteQueryAsync(sqlQuery, CommandType.Text, dbParameters, cancellationToken);

        // Only the first row is mapped and any further rows are ignored. An empty result returns
        // null despite the non-nullable return type, so callers must check for it.
        return dt.Rows.Count > 0 ? MapToObject<TEntity>(dt.Rows[0]) : null!;
    }

    /// <summary>
    ///     Gets a record by Id.
    /// </summary>
    /// <param name="id">Identifier</param>
    /// <returns>A record.</returns>
    public async Task<TEntity> GetByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        // TOP 1 means at most one row comes back even if several rows share the Id; no match
        // yields null.
        var sql = "SELECT TOP 1 * FROM " + TableName + " WHERE Id = @Id; ";
        var dt = await DbExecutor.ExecuteQueryAsync(sql, CommandType.Text, [SqlParameterHelper.CreateGuidParameter("Id", id)], cancellationToken);

        return dt.Rows.Count > 0 ? MapToObject<TEntity>(dt.Rows[0]) : null!;
    }

    /// <summary>
    ///     Determines if there are any entities with the specified id.
    /// </summary>
    /// <param name="id">Identifier</param>
    /// <returns>True/false</returns>
    public async Task<bool> AnyByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var sql = new StringBuilder("SELECT COUNT(Id) FROM " + TableName + " WHERE Id = @Id");
        var parameters = new Dictionary<string, object>
        {
            { "Id", id }
        };
        var result = await DbExecutor.ExecuteScalarAsync(sql.ToString(), CommandType.Text, BuildDbParameters(parameters), cancellationToken);
        // The scalar arrives as an object and is parsed from its string form, so any integer type
        // works; a null or unparseable result gives false instead of throwing.
        return int.TryParse(result?.ToString(), out var count) && count > 0;
    }

    /// <summary>
    ///     Determines if there are any entities.
    /// </summary>
    /// <param name="sqlWhere">Sql <c>where</c> clause.</param>
    /// <returns>True/false</returns>
    public async Task<bool> AnyAsync(string sqlWhere = null, Dictionary<string, object> parameters = null,
        CancellationToken cancellationToken = default)
    {
        // nameof ties the counted column to BaseEntity.Id. When AppendWhereIfNotNullOrEmpty adds
        // nothing, this asks whether the table holds any row at all.
        var sql = new StringBuilder($"SELECT COUNT({nameof(BaseEntity.Id)}) FROM {TableName} ");
        AppendWhereIfNotNullOrEmpty(sql, sqlWhere);
        var result = await DbExecutor.ExecuteScalarAsync(sql.ToString(), CommandType.Text, BuildDbParameters(parameters), cancellationToken);
        return int.TryParse(result?.ToString(), out var count) && count > 0;
    }

    /// <summary>
    ///     Paginates (both items list and total count).
    /// </summary>
    /// <param name="sqlQuery">Raw sql query including WHERE clause and parameters.</param>
    /// <param name="pageIndex">Page number, starting at 1</param>
    /// <param name="pageSize">Items to take</param>
    /// <returns>Tuple with items and PaginationData for UI binding</returns>
    public async Task<(List<TEntity> Items, PaginationData Pagination)> PaginateAsync(string sqlQuery, string sqlOrderBy, Dictionary<string, object> parameters, int pageIndex = 1,
        int pageSize = 10, CancellationToken cancellationToken = default)
    {
        var dbParameters = BuildDbParameters(parameters);
        // Wrapping the caller's query as derived table tbl counts every matching row before
        // paging. The inner query must therefore expose an Id column and carry no ORDER BY, which
        // SQL Server rejects in a derived table without TOP or OFFSET.
        string rawCountQuery = $"SELECT COUNT({nameof(BaseEntity.Id)}) FROM ({sqlQuery}) tbl ";
        var totalCount = await DbExecutor.ExecuteScalarAsync(rawCountQuery, CommandType.Text, dbParameters, cancellationToken);
        // The offset is (pageIndex - 1) * pageSize: page 3 with size 10 skips 20 rows and fetches
        // 10. OFFSET/FETCH needs sqlOrderBy to be a real ORDER BY clause, and a pageIndex below 1
        // gives a negative offset that SQL Server rejects.
        string rawSqlQuery = $" {sqlQuery} {sqlOrderBy} OFFSET {(pageIndex - 1) * pageSize} ROWS FETCH NEXT {pageSize} ROWS ONLY; ";

        // The count and the page are separate round trips, so rows that change between them can
        // make TotalCount disagree with the items returned.
        var items = await GetManyRawSqlAsync(rawSqlQuery, parameters, cancellationToken);

        var paginationData = new PaginationData()
        {
            ItemsPerPage = pageSize,
            Page = pageIndex,
            TotalCount = long.TryParse(totalCount?.ToString(), out var v) ? v : 0
        };

        return (items, paginationData);
    }
    /// <summary>
    /// Like PaginateAsync, but rows map to any class T through ProjectManyAsync, and the caller may
    /// pass its own count query. When sqlCount is null, COUNT(*) over the wrapped query is used, so
    /// no Id column is needed.
    /// </summary>
    public async Task<(List<T> Items, PaginationData Pagination)> ProjectedPaginateAsync<T>(string sqlQuery, string sqlOrderBy, string? sqlCount, Dictionary<string, object>? parameters,
        int pageIndex = 1, int pageSize = 10, CancellationToken cancellationToken = default) where T : class
    {
        var dbParameters = BuildDbParameters(parameters);
        sqlCount ??= $"SELECT COUNT(*) FROM ({sqlQuery}) tbl ";
        var totalCount = await DbExecutor.ExecuteScalarAsync(sqlCount, CommandType.Text, dbParameters, cancellationToken);
        string rawSqlQuery = $" {sqlQuery} {sqlOrderBy} OFFSET {(pageIndex - 1) * pageSize} ROWS FETCH NEXT {pageSize} ROWS ONLY; ";

        var items = await ProjectManyAsync<T>(rawSqlQuery, parameters!, cancellationToken);
        var paginationData = new PaginationData()
        {
            ItemsPerPage = pageSize,
            Page = pageIndex,
            TotalCount = long.TryParse(totalCount?.ToString(), out var v) ? v : 0
        };

        return (items, paginationData);
    }

    /// <summary>
    /// Paginates the items and executes a dedicated summary query that supplies the total count.
    /// </summary>
    public async Task<(List<T> Items, PaginationData Pagination, TSummary Summary)> ProjectedPaginateAsync<T, TSummary>(
        string sqlQuery,
        string sqlOrderBy,
        string sqlSummary,
        Dictionary<string, object> parameters,
        Func<TSummary, long> totalCountSelector,
        int pageIndex = 1,
        int pageSize = 10,
        CancellationToken cancellationToken = default)
        where T : class
        where TSummary : class
    {
        // The summary query runs first and must return a row; if it does not, the method throws
        // before the page query runs. The total comes from totalCountSelector: a summary whose
        // selected property holds 42 gives TotalCount 42. This lets one query supply the count
        // along with other aggregates.
        var summary = await ProjectOneAsync<TSummary>(sqlSummary, parameters, cancellationToken)
            ?? throw new InvalidOperationException("The paginated query summary returned no row.");
        // Same offset arithmetic as PaginateAsync, so sqlOrderBy must again be an ORDER BY clause.
        string rawSqlQuery = $" {sqlQuery} {sqlOrderBy} OFFSET {(pageIndex - 1) * pageSize} ROWS FETCH NEXT {pageSize} ROWS ONLY; ";
        var items = await ProjectManyAsync<T>(rawSqlQuery, parameters, cancellationToken);
        var paginationData = new PaginationData
        {
            ItemsPerPage = pageSize,
            Page = pageIndex,
            TotalCount = totalCountSelector(summary)
        };

        return (items, paginationData, summary);
    }

    /// <summary>
    ///     Inserts a record.
    /// </summary>
    /// <param name="entity">Entity to insert</param>
    /// <param name="autoGenerateId">Whether or not the database generates the id. Defaults to true.</param>
    /// <returns>The identifier of the inserted row.</returns>
    public virtual Task<Guid> InsertAsync(TEntity entity, bool autoGenerateId = true, CancellationToken cancellationToken = default)
    {
        // Passes null for exceptColumns, so every mapped property is written.
        return InsertAsync(entity, autoGenerateId, exceptColumns: null, cancellationToken);
    }

    public async Task<Guid> InsertAsync(TEntity entity, bool autoGenerateId = true, List<string> exceptColumns = null,
        CancellationToken cancellationToken = default)
    {
        var (sql, parameters) = BuildInsertCommand(entity, autoGenerateId, exceptColumns);

        var result = await DbExecutor.ExecuteScalarAsync(sql, CommandType.Text, BuildDbParameters(parameters), cancellationToken);

        // With autoGenerateId the SQL carries OUTPUT INSERTED.Id, so the scalar is the new key,
        // and it is copied onto entity. Without it the scalar is ignored and the caller's Id is
        // returned.
        if (autoGenerateId)
        {
            if (!Guid.TryParse(result?.ToString(), out var id))
                throw new EntityOperationException("Cannot create the entity.");

            entity.Id = id;
        }

        return entity.Id;
    }

    /// <summary>
    /// Inserts a record using an active transaction.
    /// Automatic ID generation is not supported inside an explicit transaction;
    /// the caller must provide the entity Id.
    /// </summary>
    protected async Task<Guid> InsertAsync(
        TEntity entity,
        bool autoGenerateId,
        DbTransaction transaction,
        List<string> exceptColumns = null,
        CancellationToken cancellationToken = default)
    {
        // The generated key comes back only as a scalar, but this path runs ExecuteNonQueryAsync,
        // so generated ids are refused before any SQL runs.
        if (autoGenerateId)
            throw new NotSupportedException("Transaction insert with generated ids is not supported.");

        var (sql, parameters) = BuildInsertCommand(entity, autoGenerateId, exceptColumns);

        await DbExecutor.ExecuteNonQueryAsync(
            sql,
            CommandType.Text,
            transaction,
            BuildDbParameters(parameters),
            cancellationToken);

        return entity.Id;
    }

    private (string Sql, Dictionary<string, object> Parameters) BuildInsertCommand(
        TEntity entity,
        bool autoGenerateId,
        List<string> exceptColumns)
    {
        var properties = typeof(TEntity).GetProperties();
        var parameters = new Dictionary<string, object>();

        // A caller-supplied Id may not be Guid.Empty; an ArgumentNullException naming Id is thrown
        // for it.
        if (!autoGenerateId && entity.Id == Guid.Empty)
            throw new ArgumentNullException(nameof(entity.Id));

        if (properties.Length == 0)
            throw new ArgumentException("The entity must have at least one property.", nameof(entity));

        var sql = new StringBuilder($"INSERT INTO {TableName} (");

        foreach (var property in properties)
        {
            // With a generated key, Id is left out of both lists so the table supplies it.
            if (autoGenerateId && property.Name.Equals("Id"))
                continue;

            // NotMapped properties have no column, and the attribute is also found when it is
            // inherited.
            if (property.GetCustomAttributes(typeof(NotMappedAttribute), true).Any())
                continue;

            var columnName = property.Name;
            var value = property.GetValue(entity);

            // Property names are matched case-sensitively, and listed columns are left out of both
            // lists.
            if (exceptColumns is not null && exceptColumns.Contains(columnName))
                continue;

            parameters.Add(columnName, value);
            sql.Append($"[{columnName}]");
            sql.Append(',');
        }

        // Drops the comma after the last column.
        sql.Length--;
        sql.Append(')');

        // T-SQL requires OUTPUT between the column list and VALUES.
        if (autoGenerateId)
            sql.Append(" OUTPUT INSERTED.Id ");

        sql.Append(" VALUES (");
        sql.Append(string.Join(",", parameters.Keys.Select(k => "@" + k)));
        sql.Append(')');

        return (sql.ToString(), parameters);
    }

    /// <summary>
    ///     Update record by id
    /// </summary>
    /// <param name="entityId">Entity to update id</param>
    /// <returns>Number of affected rows</returns>
    public async Task<int> UpdateByIdAsync(Guid entityId, Dictionary<string, object> parameters,
        CancellationToken cancellationToken = default)
    {
        // An empty dictionary would leave SET with no assignment, so it is rejected up front.
        if (!parameters.Any())
            throw new ArgumentException("At least one field must be set for updating the entity.", nameof(parameters));

        var sql = new StringBuilder("UPDATE " + TableName + " SET ");

        foreach (var field in parameters)
        {
            // Each key is bracketed as a column and reused as a parameter name: an entry Title
            // gives [Title]=@Title followed by a comma.
            sql.Append($"[{field.Key}]=@{field.Key},");
        }

        // Id is added after the SET list is built, so it only feeds the WHERE clause. TryAdd keeps
        // an existing Id entry; it goes into a copy, so the caller's dictionary stays as it was and
        // can be reused for another id.
        var whereParameters = new Dictionary<string, object>(parameters);
        whereParameters.TryAdd(nameof(BaseEntity.Id), entityId);
        var dbParameters = BuildDbParameters(whereParameters);

        // Removes the comma after the last assignment.
        sql.Length--;
        sql.Append($" WHERE {nameof(BaseEntity.Id)}=@{nameof(BaseEntity.Id)}");

        return await DbExecutor.ExecuteNonQueryAsync(sql.ToString(), CommandType.Text, dbParameters, cancellationToken);
    }

    /// <summary>
    ///     Deletes a record by id.
    /// </summary>
    /// <returns>Number of affected rows</returns>
    public async Task<int> DeleteByIdAsync(Guid id, CancellationToken cancellationToken = default)
    {
        var sql = "DELETE FROM " + TableName + " WHERE Id = @id";
        // Returns the affected row count, which is 0 when no row has that Id.
        return await DbExecutor.ExecuteNonQueryAsync(sql, CommandType.Text, [SqlParameterHelper.CreateGuidParameter("id", id)], cancellationToken);
    }

    /// <summary>
      ///     Deletes a record matching the query.
      /// </summary>
      /// <param name="sqlWhere">Sql query where clause</param>
      /// <param name="parameters">Sql parameters</param>
      /// <returns>Number of affected rows</returns>
    public async Task<int> DeleteAsync(string sqlWhere, Dictionary<string, object> parameters,
        CancellationToken cancellationToken = default)
    {
        // sqlWhere is appended verbatim after WHERE, so it must be a complete condition; the
        // affected row count is returned.
        var sql = new StringBuilder(" DELETE FROM " + TableName + " WHERE ");
        sql.Append(sqlWhere);

        var dbParameters = BuildDbParameters(parameters);

        return await DbExecutor.ExecuteNonQueryAsync(sql.ToString(), CommandType.Text, dbParameters, cancellationToken);
    }

    /// <summary>
    /// Owns its connection and transaction, so all batches commit together or all roll back on any
    /// error. If CreateConnection does not yield a SqlConnection, nothing is inserted and no error
    /// is raised.
    /// </summary>
    public async Task BulkInsertAsync(IEnumerable<TEntity> entities, bool includeId = false,
        CancellationToken cancellationToken = default)
    {
        await using var connection = DbExecutor.CreateConnection() as SqlConnection;

        if (connection is not null)
        {
            await connection.OpenAsync(cancellationToken);
            await using var transaction = connection.BeginTransaction();
            try
            {
                await BulkInsertAsync(entities, includeId, transaction, cancellationToken);
                transaction.Commit();
            }
            catch
            {
                transaction.Rollback();
                throw;
            }
        }
    }

    public async Task BulkInsertAsync(IEnumerable<TEntity> entities, bool includeId, DbTransaction transaction,
        CancellationToken cancellationToken = default)
    {
        // SqlBulkCopy needs the concrete SqlClient types; with any other connection or transaction
        // type the method returns without writing anything.
        if (transaction.Connection is not SqlConnection connection ||
            transaction is not SqlTransaction sqlTransaction)
        {
            return;
        }

        // TableLock takes a bulk update lock for the copy, and passing sqlTransaction keeps the
        // copied rows inside the caller's transaction.
        using var bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.TableLock, sqlTransaction);
        bulkCopy.DestinationTableName = TableName;
        bulkCopy.BulkCopyTimeout = 300; // 5 minutes

        // Each batch from Split is built into a DataTable and written on its own, which bounds how
        // many rows sit in memory at once.
        var batches = entities.Split(5000);
        foreach (var batch in batches)
        {
            // With includeId false, the Id column is absent from the DataTable and so from the
            // mappings.
            var dataTable = BuildDatatableFromList(batch, includeId);

            // Mapping must happen before writing
            if (bulkCopy.ColumnMappings.Count == 0)
            {
                // Mappings are set by name once, from the first batch. Every batch has the same
                // columns because they come from TEntity's properties, and mapping by name stops
                // SqlBulkCopy from matching columns by position.
                foreach (DataColumn col in dataTable.Columns)
                {
                    bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                }
            }

            await bulkCopy.WriteToServerAsync(dataTable, cancellationToken);
        }
    }

    /// <summary>
    /// Turns selectors such as e =&gt; e.Title into property names. Value-type members arrive boxed
    /// inside a Convert node, which the second branch unwraps, and any other expression shape is
    /// skipped without error.
    /// </summary>
    private static List<string> GetPropertyNames(Expression<Func<TEntity, object>>[] expressions)
    {
        var propertyNames = new List<string>();

        // Loop through the expressions and get the property names
        foreach (var expression in expressions)
        {
            // Cast the expression to a MemberExpression
            if (expression.Body is MemberExpression memberExpression)
            {
                // For direct property access like person => person.FirstName
                propertyNames.Add(memberExpression.Member.Name);
            }
            else if (expression.Body is UnaryExpression unaryExpression && unaryExpression.Operand is MemberExpression operand)
            {
                // For nullable types, the expression is wrapped in a UnaryExpression like Convert like person => person.SomeNullableProperty
                propertyNames.Add(operand.Member.Name);
            }
        }

        return propertyNames;
    }


    /// <summary>
    /// Stages each batch in a connection-local temp table, then runs one set-based UPDATE join per
    /// batch, all inside one transaction. With no selectors, every mapped property including Id is
    /// copied back. Returns false only when no SqlConnection is available.
    /// </summary>
    public async Task<bool> BulkUpdateAsync(IEnumerable<TEntity> entities,
        Expression<Func<TEntity, object>>[] updatedColumns, CancellationToken cancellationToken = default)
    {
        var propertyNames = updatedColumns.Length == 0
            ? GetProperties(typeof(TEntity), true).Select(x => x.Name).ToList()
            : GetPropertyNames(updatedColumns);

        //ensure Id is included
        if (!propertyNames.Contains(nameof(BaseEntity.Id)))
            propertyNames.Insert(0, nameof(BaseEntity.Id));

        await using var connection = DbExecutor.CreateConnection() as SqlConnection;

        if (connection is null)
            return false;

        await connection.OpenAsync(cancellationToken);

        await using var transaction = connection.BeginTransaction();
        try
        {
            // The # prefix makes a local temp table seen only by this connection, and the Guid
            // suffix keeps its name unique.
            var tempTableName = $"#TempUpdate_{Guid.NewGuid():N}";

            // SELECT TOP 0 ... INTO copies the chosen columns' names and types from the real table
            // without copying any rows.
            var createTempTableSql = $"SELECT TOP 0 {string.Join(",", propertyNames)} " +
                                     $"INTO {tempTableName} FROM {TableName} WITH (NOLOCK);";

            await DbExecutor.ExecuteNonQueryAsync(
                createTempTableSql,
                CommandType.Text,
                transaction,
                [],
                cancellationToken);

            using var bulkCopy = new SqlBulkCopy(connection, SqlBulkCopyOptions.TableLock, transaction);
            bulkCopy.DestinationTableName = tempTableName;
            bulkCopy.BulkCopyTimeout = 300;
            var updateCmd = new StringBuilder($"UPDATE t SET ");
            // Id is the join key, so it is left out of SET. For Title and Status this gives UPDATE
            // t SET t.Title = temp.Title, t.Status = temp.Status FROM Table t INNER JOIN the temp
            // table ON t.Id = temp.Id.
            var assignments = propertyNames.Where(p => p != nameof(BaseEntity.Id)).Select(p => $"t.{p} = temp.{p}");
            updateCmd.Append(string.Join(", ", assignments));
            updateCmd.Append($" FROM {TableName} t INNER JOIN {tempTableName} temp ON t.Id = temp.Id;");

            var batches = entities.Split(5000);

            foreach (var batch in batches)
            {
                var inventory = BuildDatatableFromList(batch, true);
                // DefaultView.ToTable keeps only the propertyNames columns, in that order, and
                // these columns drive the mappings.
                var toAdd = inventory.DefaultView.ToTable(false, propertyNames.ToArray());

                if (bulkCopy.ColumnMappings.Count == 0)
                {
                    foreach (DataColumn col in toAdd.Columns)
                    {
                        bulkCopy.ColumnMappings.Add(col.ColumnName, col.ColumnName);
                    }
                }

                // The full DataTable is written, but once mappings exist SqlBulkCopy copies only
                // the mapped columns, so only the selected columns reach the temp table.
                await bulkCopy.WriteToServerAsync(inventory, cancellationToken);

                await DbExecutor.ExecuteNonQueryAsync(
                    updateCmd.ToString(),
                    CommandType.Text,
                    transaction,
                    [],
                    cancellationToken);

                // Emptying the temp table after each batch's UPDATE stops those rows from being
                // applied again with the next batch.
                await DbExecutor.ExecuteNonQueryAsync(
                    $"TRUNCATE TABLE {tempTableName}",
                    CommandType.Text,
                    transaction,
                    [],
                    cancellationToken);
            }

            await DbExecutor.ExecuteNonQueryAsync(
                $"DROP TABLE {tempTableName};",
                CommandType.Text,
                transaction,
                [],
                cancellationToken);

            transaction.Commit();
            return true;
        }
        catch (Exception)
        {
            // Rolling back undoes every batch already applied, then the exception is rethrown.
            transaction.Rollback();
            throw;
        }
    }

    public async Task<bool> BulkDeleteAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default)
    {
        // This is a lazy query, so entities is enumerated again by Any and again by Split. Empty
        // Guids and duplicate ids are dropped first.
        var entityIds = entities
            .Where(x => x.Id != Guid.Empty)
            .Select(x => x.Id)
            .Distinct()
            .Cast<object>();

        if (!entityIds.Any())
            return false;

        // Delete in chunks of 1000
        var batches = entityIds.Split(1000);
        var anyDeleted = false;

        foreach (var batch in batches)
        {
            // BuildParameters gives one placeholder per id, so a chunk of 1000 ids uses 1000
            // parameters, under SQL Server's limit of 2100 per command.
            var (paramNames, dbParameters) = BuildParameters(batch.ToArray());
            var idList = string.Join(",", paramNames);

            var sql = $"DELETE FROM {TableName} WHERE {nameof(BaseEntity.Id)} IN ({idList})";

            // Each chunk is its own statement with no shared transaction, so a failure partway
            // leaves earlier chunks deleted. The method returns true if any chunk removed a row.
            var rows = await DbExecutor.ExecuteNonQueryAsync(sql, CommandType.Text, dbParameters, cancellationToken);
            anyDeleted |= rows > 0;
        }

        return anyDeleted;
    }

    /// <summary>
    /// Returns public instance properties that are not NotMapped, minus Id unless includeId is set.
    /// BuildDatatableFromList and the no-selector path of BulkUpdateAsync share this filter, while
    /// BuildInsertCommand applies its own.
    /// </summary>
    private static IEnumerable<PropertyInfo> GetProperties(Type type, bool includeId)
    {
        return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.GetCustomAttribute<NotMappedAttribute>(true) == null &&
                        (includeId || p.Name != "Id"));
    }

    /// <summary>
    /// Builds DataTable from list of given type.
    /// </summary>
    /// <param name="entities">Collection the table should be built around.</param>
    /// <param name="includeId">Whether or not Id is included in the table.</param>
    protected static DataTable BuildDatatableFromList(List<TEntity> entities, bool includeId = false)
    {
        var type = typeof(TEntity);
        var properties = GetProperties(type, includeId).ToArray();

        // Columns and cells are keyed by property name, which the name-based bulk copy mappings
        // rely on.
        var dataTable = new DataTable(type.Name);

        foreach (var prop in properties)
        {
            // DataColumn cannot hold Nullable<T>, so an int? property becomes an int column and
            // its nulls are stored as DBNull below.
            var colType = Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType;
            dataTable.Columns.Add(prop.Name, colType);
        }

        foreach (var entity in entities)
        {
            var row = dataTable.NewRow();
            foreach (var prop in properties)
            {
                var value = prop.GetValue(entity);
                // A null property value is stored as DBNull, which the bulk copy writes as SQL
                // NULL.
                row[prop.Name] = value ?? DBNull.Value;
            }

            dataTable.Rows.Add(row);
        }

        return dataTable;
    }
}
