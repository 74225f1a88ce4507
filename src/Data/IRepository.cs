/*
 * Generic repository over one table of BaseEntity rows. It exposes its table name and IDbExecutor
 * so callers can run raw statements. Queries are SQL text with named values passed in a
 * dictionary. The interface covers reads, projection into other classes, paging, insert, update
 * and delete by id or condition, bulk operations, and non-queries that can join a caller's
 * transaction.
 */
using System.Data;
using System.Data.Common;
using System.Linq.Expressions;
using Dorvatix.CMS.AiAssistant.Data.Entities;
using Dorvatix.CMS.AiAssistant.Models.Responses;

namespace Dorvatix.CMS.AiAssistant.Data;

public interface IRepository<TEntity> where TEntity : BaseEntity
{
    string TableName { get; }

    IDbExecutor DbExecutor { get; }

    Task<List<TEntity>> GetAllAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Maps results to any class TModel instead of TEntity.
    /// </summary>
    Task<List<TModel>> ProjectManyAsync<TModel>(string sqlQuery, Dictionary<string, object> parameters = null, CancellationToken cancellationToken = default) where TModel : class;

    /// <summary>
    /// Takes a full query, while GetManyAsync takes only a WHERE fragment.
    /// </summary>
    Task<List<TEntity>> GetManyRawSqlAsync(string sqlQuery, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);

    Task<List<TEntity>> GetManyAsync(string sqlWhere, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);

    Task<TEntity> GetByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<bool> AnyByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<bool> AnyAsync(string sqlWhere = null, Dictionary<string, object> parameters = null, CancellationToken cancellationToken = default);

    /// <summary>
    /// The order clause is passed apart from the query. pageIndex defaults to 1, not 0, and
    /// pageSize to 10.
    /// </summary>
    Task<(List<TEntity> Items, PaginationData Pagination)> PaginateAsync(
        string sqlQuery,
        string sqlOrderBy,
        Dictionary<string, object> parameters,
        int pageIndex = 1, 
        int pageSize = 10,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the row's Guid. With autoGenerateId false the entity must already carry its id.
    /// </summary>
    Task<Guid> InsertAsync(TEntity entity, bool autoGenerateId = true, CancellationToken cancellationToken = default);

    /// <summary>
    /// Columns to change are passed as a dictionary, and an int comes back.
    /// </summary>
    Task<int> UpdateByIdAsync(Guid entityId, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);

    Task<int> DeleteByIdAsync(Guid id, CancellationToken cancellationToken = default);

    Task<int> DeleteAsync(string sqlWhere, Dictionary<string, object> parameters, CancellationToken cancellationToken = default);

    /// <summary>
    /// includeId defaults to false, while the transaction overload requires it to be stated.
    /// </summary>
    Task BulkInsertAsync(IEnumerable<TEntity> entities, bool includeId = false, CancellationToken cancellationToken = default);

    Task BulkInsertAsync(IEnumerable<TEntity> entities, bool includeId, DbTransaction transaction, CancellationToken cancellationToken = default);

    /// <summary>
    /// Expressions pick which columns the bulk update writes.
    /// </summary>
    Task<bool> BulkUpdateAsync(IEnumerable<TEntity> entities, Expression<Func<TEntity, object>>[] updatedColumns, CancellationToken cancellationToken = default);

    Task<bool> BulkDeleteAsync(IEnumerable<TEntity> entities, CancellationToken cancellationToken = default);

    Task<int> ExecuteNonQueryAsync(string commandText, IDbDataParameter[] parameters, CancellationToken cancellationToken = default);

    Task<int> ExecuteNonQueryAsync(string commandText, DbTransaction transaction, IDbDataParameter[] parameters, CancellationToken cancellationToken = default);
}
