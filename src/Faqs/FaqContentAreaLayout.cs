/*
 * Rebuilds a content area's item list from its current slots and an ordered list of FAQ rows,
 * using one cursor over the current slots. Each row that stands for an existing FAQ takes the
 * place of the next FAQ slot, after the non-FAQ items before that slot are copied, and a repeated
 * non-empty row id is emitted only once.
 */
using System.Collections.Generic;
using System.Linq;
using EPiServer.Core;

namespace Dorvatix.CMS.AiAssistant.Faqs;

internal static class FaqContentAreaLayout
{
    public static List<ContentAreaItem> Arrange(IReadOnlyList<Slot> current, IReadOnlyList<Row> rows)
    {
        var retainedFaqIds = current.Where(slot => slot.FaqId != System.Guid.Empty).Select(slot => slot.FaqId)
                                                             .ToHashSet();
        var emittedRows = new HashSet<System.Guid>();
        var arranged = new List<ContentAreaItem>(current.Count + rows.Count);
        var cursor = 0;

        foreach (var row in rows)
        {
            // A row replaces a slot when its id is a current FAQ id, or when it is not new and a
            // FAQ slot remains; it takes the next FAQ slot in order. Example: A, F1, B, F2, C with
            // R1 (F1's id) and a new R2 gives A, R1, R2, B, C.
            if ((row.RowId != System.Guid.Empty && retainedFaqIds.Contains(row.RowId)) || (!row.IsNew && HasFaqSlotFrom(current, cursor)))
            {
                while (cursor < current.Count && !current[cursor].IsFaq)
                {
                    arranged.Add(current[cursor].Item);
                    cursor++;
                }

                if (cursor < current.Count)
                {
                    cursor++;
                }
            }

            if (row.RowId == System.Guid.Empty || emittedRows.Add(row.RowId))
            {
                arranged.Add(row.Item);
            }
        }

        // Leftover non-FAQ items keep their order, while FAQ slots never reached, like F2 above,
        // are dropped.
        arranged.AddRange(current.Skip(cursor).Where(slot => !slot.IsFaq).Select(slot => slot.Item));
        return arranged;
    }

    private static bool HasFaqSlotFrom(IReadOnlyList<Slot> current, int cursor)
    {
        for (var index = cursor; index < current.Count; index++)
        {
            if (current[index].IsFaq)
            {
                return true;
            }
        }

        return false;
    }

    internal sealed record Slot(ContentAreaItem Item, bool IsFaq, System.Guid FaqId);

    internal sealed record Row(System.Guid RowId, bool IsNew, ContentAreaItem Item);
}
