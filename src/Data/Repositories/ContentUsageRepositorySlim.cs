/*
 * Runs one recursive SQL query that finds which content items refer to a set of target IDs, then
 * turns each row into a ReferenceInformation whose language IDs are resolved to cultures.
 * GetReferencesAsync builds the culture map first, packs the target IDs into a table-valued
 * parameter, and runs the query on a connection from the executor. Rows are mapped one at a time
 * in the order SQL Server returns them. The only state kept between calls is the injected language
 * branch repository; nothing is cached.
 */
using EPiServer.DataAbstraction;
using EPiServer.Logging;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Data.Common;

namespace Dorvatix.CMS.AiAssistant.Data.Repositories;

internal class ContentUsageRepositorySlim : RepositoryBase, IContentUsageRepositorySlim
{
    private readonly ILanguageBranchRepository _languageBranchRepository;

    public ContentUsageRepositorySlim(IDbExecutor dbExecutor, ILanguageBranchRepository languageBranchRepository) : base(dbExecutor)
    {
        _languageBranchRepository = languageBranchRepository;
    }

    public async Task<List<ReferenceInformation>> GetReferencesAsync(IEnumerable<int> contentIds, int ownerLanguageId, CancellationToken cancellationToken = default)
    {
        // Edges merges every kind of reference into owner/referenced/type rows. RecursiveRefs then
        // walks upward from the targets, only through the given owner language. For example, if
        // target 10 is used by block 20 and block 20 is used by page 30, this yields 20→10 at
        // Level 1 with Path ",20," and 30→20 at Level 2 with Path ",20,30,". The Path test stops
        // cycles. The climb only continues past owners whose type is not ContentType 0.
        // MAXRECURSION 10 makes SQL Server fail the statement if the climb goes deeper than that.
        const string sqlQuery = @"
WITH Edges AS
(
    -- ContentProperty (Type 0)
    SELECT
        cl.fkLanguageBranchID AS OwnerLanguageID,
        NULL AS ReferencedLanguageID,
        cl.fkContentID AS OwnerID,
        cp.ContentLink AS ReferencedID,
        0 AS ReferenceType
    FROM tblContentProperty cp
    INNER JOIN tblContent c ON cp.fkContentID = c.pkID
    INNER JOIN tblContentLanguage cl ON cl.fkContentID = c.pkID
    INNER JOIN tblContent tp ON cp.ContentLink = tp.pkID
    INNER JOIN tblContentLanguage tpl ON tpl.fkContentID = tp.pkID
    WHERE
        cp.ContentLink IS NOT NULL AND
        cl.fkLanguageBranchID = cp.fkLanguageBranchID AND
        tpl.fkLanguageBranchID = tp.fkMasterLanguageBranchID

    UNION ALL

    -- ContentLinkGUID (Type 1)
    SELECT
        cl.fkLanguageBranchID,
        NULL,
        cl.fkContentID,
        tp.pkID,
        1
    FROM tblContentLanguage cl
    INNER JOIN tblContent c ON c.pkID = cl.fkContentID
    INNER JOIN tblContent tp ON cl.ContentLinkGUID = tp.ContentGUID
    INNER JOIN tblContentLanguage tpl ON tpl.fkContentID = tp.pkID
    WHERE
        cl.ContentLinkGUID IS NOT NULL AND
        tpl.fkLanguageBranchID = tp.fkMasterLanguageBranchID

    UNION ALL

    -- Softlink (Type 1)
    SELECT
        sl.OwnerLanguageID,
        sl.ReferencedLanguageID,
        pf.pkID,
        pt.pkID,
        1
    FROM tblContentSoftlink sl
    INNER JOIN tblContent pf ON pf.pkID = sl.fkOwnerContentID
    INNER JOIN tblContentLanguage pfl ON pfl.fkContentID = pf.pkID
    INNER JOIN tblContent pt ON pt.ContentGUID = sl.fkReferencedContentGUID
    INNER JOIN tblContentLanguage ptl ON ptl.fkContentID = pt.pkID
    WHERE
        pfl.fkLanguageBranchID = pf.fkMasterLanguageBranchID AND
        ptl.fkLanguageBranchID = pt.fkMasterLanguageBranchID

    UNION ALL

    -- Archive relation (Type 2)
    SELECT
        cl.fkLanguageBranchID,
        NULL,
        c.pkID,
        tp.pkID,
        2
    FROM tblContent c
    INNER JOIN tblContentLanguage cl ON cl.fkContentID = c.pkID
    INNER JOIN tblContent tp ON c.ArchiveContentGUID = tp.ContentGUID
    INNER JOIN tblContentLanguage tpl ON tpl.fkContentID = tp.pkID
    WHERE
        c.ArchiveContentGUID IS NOT NULL AND
        tpl.fkLanguageBranchID = tp.fkMasterLanguageBranchID AND
        cl.fkLanguageBranchID = c.fkMasterLanguageBranchID

    UNION ALL

    -- ContentType default (Type 3)
    SELECT
        cl.fkLanguageBranchID,
        NULL,
        c.pkID,
        ctd.fkArchiveContentID,
        3
    FROM tblContentTypeDefault ctd
    INNER JOIN tblContentType ct ON ctd.fkContentTypeID = ct.pkID
    INNER JOIN tblContent c ON ctd.fkArchiveContentID = c.pkID
    INNER JOIN tblContentLanguage cl ON cl.fkContentID = c.pkID
    WHERE
        cl.fkLanguageBranchID = c.fkMasterLanguageBranchID
),

RecursiveRefs AS
(
    -- Level 1 (direct)
    SELECT
        e.OwnerLanguageID,
        e.ReferencedLanguageID,
        e.OwnerID,
        e.ReferencedID,
        e.ReferenceType,
        1 AS Level,
        CAST(',' + CAST(e.OwnerID AS VARCHAR(MAX)) + ',' AS VARCHAR(MAX)) AS Path
    FROM Edges e
    WHERE e.ReferencedID IN (SELECT ID FROM @contentIds)
      AND e.OwnerLanguageID = @ownerLanguageId

    UNION ALL

    -- Level N
    SELECT
        e.OwnerLanguageID,
        e.ReferencedLanguageID,
        e.OwnerID,
        e.ReferencedID,
        e.ReferenceType,
        r.Level + 1,
        r.Path + CAST(e.OwnerID AS VARCHAR) + ','
    FROM Edges e
    INNER JOIN RecursiveRefs r
        ON e.ReferencedID = r.OwnerID
    INNER JOIN tblContent c ON c.pkID = r.OwnerID
    WHERE
        r.Path NOT LIKE '%,' + CAST(e.OwnerID AS VARCHAR) + ',%'
        AND c.fkContentTypeID NOT IN (SELECT pkID FROM tblContentType WHERE ContentType = 0)
        AND e.OwnerLanguageID = @ownerLanguageId
)

SELECT DISTINCT
    r.OwnerLanguageID,
    r.ReferencedLanguageID,
    r.OwnerID,
    r.ReferencedID,
    r.ReferenceType,
    r.Level
FROM RecursiveRefs r
WHERE
    r.OwnerID NOT IN (SELECT ID FROM @contentIds)
    AND EXISTS (
        SELECT 1
        FROM tblContent c
        WHERE c.pkID = r.OwnerID
          AND c.Deleted = 0
    )
ORDER BY
    r.Level,
    r.ReferenceType
OPTION (MAXRECURSION 10);
";
        // Only enabled branches are loaded, so rows carrying a disabled branch's language ID map
        // to a null culture.
        Dictionary<int, System.Globalization.CultureInfo> languages = LoadLanguages();

        // An empty ID list yields an empty table, so no Level 1 rows match and the method returns
        // an empty list.
        DataTable contentIdsTable = CreateIdTable(contentIds);

        await using DbConnection connection = DbExecutor.CreateConnection();
        await connection.OpenAsync(cancellationToken);

        // The cast is needed to set SqlDbType and TypeName below. It throws if the executor hands
        // back a command from another provider.
        await using SqlCommand command = (SqlCommand)DbExecutor.CreateCommand(sqlQuery, CommandType.Text, connection);

        // The parameter names match @contentIds and @ownerLanguageId in the query. The single ID
        // column must fit the dbo.IDTable type, because the query reads it as SELECT ID.
        SqlParameter contentIdsParameter = command.Parameters.AddWithValue("contentIds", contentIdsTable);
        contentIdsParameter.SqlDbType = SqlDbType.Structured;
        contentIdsParameter.TypeName = "dbo.IDTable";

        SqlParameter ownerLanguageParameter = command.Parameters.AddWithValue("ownerLanguageId", ownerLanguageId);
        ownerLanguageParameter.SqlDbType = SqlDbType.Int;

        List<ReferenceInformation> result = [];

        await using var reader = await command.ExecuteReaderAsync(cancellationToken);

        // Rows are already ordered by Level and then ReferenceType. SELECT DISTINCT includes
        // Level, so an owner reached at two depths appears twice.
        while (await reader.ReadAsync(cancellationToken))
        {
            result.Add(Map(reader, languages));
        }

        return result;
    }

    /// <summary>
    /// Duplicates are removed here so the same target does not enter the recursion's anchor twice.
    /// </summary>
    private static DataTable CreateIdTable(IEnumerable<int> ids)
    {
        DataTable table = new DataTable();
        table.Columns.Add("ID", typeof(int));

        foreach (int id in ids.Distinct())
        {
            table.Rows.Add(id);
        }

        return table;
    }


    private static ReferenceInformation Map(SqlDataReader reader, IReadOnlyDictionary<int, System.Globalization.CultureInfo> languages)
    {
        // The "as int?" pattern turns DBNull into null. ReferencedLanguageID is only non-null for
        // softlink rows; every other branch of Edges selects NULL for it.
        int? ownerLanguageId = reader["OwnerLanguageID"] as int?;
        int? refLanguageId = reader["ReferencedLanguageID"] as int?;

        return new ReferenceInformation
        {
            OwnerID = new EPiServer.Core.ContentReference((int)reader["OwnerID"]),
            OwnerLanguage = ownerLanguageId is { } ownerId && languages.TryGetValue(ownerId, out System.Globalization.CultureInfo? ownerLanguage)
                ? ownerLanguage
                : null,
            ReferencedID = new EPiServer.Core.ContentReference((int)reader["ReferencedID"]),
            ReferencedLanguage = refLanguageId is { } referencedLanguageId && languages.TryGetValue(referencedLanguageId, out System.Globalization.CultureInfo? referencedLanguage)
                ? referencedLanguage
                : null,
            ReferenceType = (int)reader["ReferenceType"]
        };
    }

    
    private Dictionary<int, System.Globalization.CultureInfo> LoadLanguages()
    {
        Dictionary<int, System.Globalization.CultureInfo> dict = [];
        // The map is keyed by branch ID because the query returns numeric language IDs. Add throws
        // if two enabled branches share an ID.
        foreach (LanguageBranch? branch in _languageBranchRepository.ListEnabled())
        {
            dict.Add(branch.ID, branch.Culture);
        }

        return dict;
    }
}
