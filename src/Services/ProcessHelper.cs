/*
 * Turns scrip-master CSV text into ScripMasterRecord objects, one per usable data row, by
 * splitting each line on commas and reading fixed column positions.
 */
using MktProApi.Models;

namespace MktProApi.Services
{
    public static class ProcessHelper
    {
        public static List<ScripMasterRecord> ParseCsv(string csvContent)
        {
            var records = new List<ScripMasterRecord>();

            using var reader = new StringReader(csvContent);

            // The first line is discarded; on empty input it is null and the loop ends at once.
            string header = reader.ReadLine(); // Skip header

            string line;
            while ((line = reader.ReadLine()) != null)
            {
                var columns = line.Split(',');

                // Rows with fewer than 13 columns are skipped, since index 12 is the highest read.
                if (columns.Length >= 13)
                {
                    // int.Parse throws on a non-numeric scrip code, while an unparsable expiry
                    // becomes null and an unparsable strike becomes 0.
                    records.Add(new ScripMasterRecord
                    {
                        Exch = columns[0],
                        ExchType = columns[1],
                        ScripCode = int.Parse(columns[2]),
                        SymbolRoot = columns[12],
                        Expiry = DateTime.TryParse(columns[4], out var expiry) ? expiry : null,
                        StrikeRate = decimal.TryParse(columns[6], out var strike) ? strike : 0,
                        ScriptType = columns[5],
                    });
                }
            }

            return records;
        }
    }
}
