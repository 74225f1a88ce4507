/*
 * Streams CSV text from a reader and yields one record per logical row, each holding its fields
 * and the physical line where it began. A single character-by-character state machine keeps its
 * state across 4096-character reads. The states are inside quotes, just after a closing quote, or
 * in an unquoted field. At a row's end the code closes the last field, emits the record and then
 * starts a fresh field list, in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Dorvatix.CMS.AiAssistant.File.Csv
{
    /// <summary>
    /// RowNumber is the physical line, counted from 1, on which the record's first character
    /// appeared.
    /// </summary>
    internal readonly record struct CsvRecord(int RowNumber, IReadOnlyList<string> Fields);

    internal static class CsvImportParser
    {
        private static void StartRecord(ref bool recordStarted, ref int recordLineNumber, int physicalLineNumber)
        {
            // Only the first call for a record sets its line number, so later fields do not move
            // it.
            if (recordStarted)
            {
                return;
            }

            recordLineNumber = physicalLineNumber;
            recordStarted = true;
        }

        private static void AddField(ICollection<string> fields, StringBuilder field)
        {
            fields.Add(field.ToString());
            field.Clear();
        }

        private static CsvRecord CreateRecord(IReadOnlyList<string> fields, int recordLineNumber, ref bool recordStarted)
        {
            // The record gets its own copy of the fields, and clearing recordStarted lets the next
            // record capture its own line number.
            var record = new CsvRecord(recordLineNumber, [.. fields]);
            recordStarted = false;
            return record;
        }

        /// <summary>
        /// A token passed through WithCancellation reaches ReadAsync through
        /// EnumeratorCancellation, so cancelling stops the next read.
        /// </summary>
        public static async IAsyncEnumerable<CsvRecord> ReadRecordsAsync(
            TextReader reader,
            [EnumeratorCancellation] CancellationToken cancellationToken = default)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            var buffer = new char[4096];
            var lineNumber = 1;
            var recordLineNumber = 1;
            var inQuotes = false;
            var inOpenQuotedField = false;
            var fieldStarted = false;
            var recordStarted = false;
            // This flag lives outside the read loop, so a "\r\n" split across two buffers still
            // counts as one line break.
            var skipNextLineFeed = false;

            while (true)
            {
                CsvRecord records;
                var charsRead = await reader.ReadAsync(buffer.AsMemory(), cancellationToken);
                if (charsRead == 0)
                {
                    break;
                }

                for (var index = 0; index < charsRead; index++)
                {
                    var character = buffer[index];

                    if (skipNextLineFeed)
                    {
                        skipNextLineFeed = false;
                        if (character == '\n')
                        {
                            if (inQuotes)
                            {
                                field.Append(character);
                            }

                            continue;
                        }
                    }

                    // Line breaks are counted here, even inside quotes, so later row numbers match
                    // physical lines; blank lines add to the count too, so in "a\n\nb" the record
                    // "b" gets row 3.
                    if (character == '\n' || character == '\r')
                    {
                        if (character == '\r')
                        {
                            skipNextLineFeed = true;
                        }

                        lineNumber++;
                    }

                    if (inQuotes)
                    {
                        if (character == '"')
                        {
                            inQuotes = false;
                            inOpenQuotedField = true;
                        }
                        else
                        {
                            field.Append(character);
                        }

                        continue;
                    }

                    if (inOpenQuotedField)
                    {
                        // A doubled quote inside a quoted field, as in "a""b", yields a"b, and
                        // reading goes back into the quoted text.
                        if (character == '"')
                        {
                            field.Append('"');
                            inQuotes = true;
                            inOpenQuotedField = false;
                            continue;
                        }

                        if (character == ',')
                        {
                            AddField(fields, field);
                            fieldStarted = false;
                            inOpenQuotedField = false;
                            continue;
                        }

                        if (character == '\n' || character == '\r')
                        {
                            AddField(fields, field);
                            fieldStarted = false;
                            inOpenQuotedField = false;
                            records = CreateRecord(fields, recordLineNumber, ref recordStarted);
                            fields = [];
                            yield return records;
                            continue;
                        }

                        // Text after a closing quote is kept, so "ab"c gives abc, and the field
                        // goes on unquoted.
                        field.Append(character);
                        fieldStarted = true;
                        inOpenQuotedField = false;
                        continue;
                    }

                    // A quote opens a quoted field only at the start of a field; after other text,
                    // such as a leading space, it is kept as a literal character.
                    if (character == '"' && !fieldStarted)
                    {
                        inQuotes = true;
                        fieldStarted = true;
                        StartRecord(ref recordStarted, ref recordLineNumber, lineNumber);
                        continue;
                    }

                    if (character == ',')
                    {
                        AddField(fields, field);
                        fieldStarted = false;
                        StartRecord(ref recordStarted, ref recordLineNumber, lineNumber);
                        continue;
                    }

                    if (character == '\n' || character == '\r')
                    {
                        // A line break with nothing pending is a blank line and yields no record;
                        // a trailing comma still yields an empty last field, so "a,\n" gives "a"
                        // and "".
                        if (!recordStarted && fields.Count == 0 && !fieldStarted)
                        {
                            continue;
                        }

                        AddField(fields, field);
                        fieldStarted = false;
                        records = CreateRecord(fields, recordLineNumber, ref recordStarted);
                        fields = [];
                        yield return records;
                        continue;
                    }

                    field.Append(character);
                    fieldStarted = true;
                    StartRecord(ref recordStarted, ref recordLineNumber, lineNumber);
                }
            }

            // Input that ends without a final line break still yields its last record, and so does
            // an unclosed quoted field, holding whatever text followed its quote.
            if (recordStarted || fields.Count > 0 || fieldStarted || inOpenQuotedField)
            {
                AddField(fields, field);
                yield return CreateRecord(fields, recordLineNumber, ref recordStarted);
            }
        }
    }
}
