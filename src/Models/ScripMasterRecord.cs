/*
 * Holds one scrip master row: exchange, exchange type, symbol root, optional expiry, strike and
 * script type, mapped to the numeric ScripCode.
 */
using System;

namespace MktProApi.Models
{
    public class ScripMasterRecord
    {
        public string Exch { get; set; }
        public string ExchType { get; set; }
        public string SymbolRoot { get; set; }
        public DateTime? Expiry { get; set; }
        public decimal StrikeRate { get; set; }
        public string ScriptType { get; set; }
        public int ScripCode { get; set; }
    }
}
