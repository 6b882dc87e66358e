using System;
using DocumentFormat.OpenXml.Spreadsheet;
using Proxy.Common.Enums;

namespace BrineLio.Models.Misc
{
    public partial class ExpCell
    {
        /// <summary>A data cell: numbers and dates keep their type in an Excel export, a CSV export writes text.</summary>
        public ExpCell(string value, Type type, ExportTo expTo) : this(value ?? string.Empty)
        {
            if (expTo == ExportTo.CSV)
                return;
            if (type == typeof(DateTime))
                ValueType = CellValues.Date;
            else if (type == typeof(int) || type == typeof(long) || type == typeof(double) || type == typeof(decimal))
                ValueType = CellValues.Number;
        }
    }
}
