/*
 * Holds one spreadsheet column's settings as settable properties without logic: header text, field
 * name, NPOI alignment, and type and converter strings.
 */
using NPOI.SS.UserModel;
using System;


namespace RenlaDex.common.utils
{
    class ExcelFieldModel
    {
        public string HeaderName { get; set; }
        public string Field { get; set; }
        public HorizontalAlignment Align { get; set; }
        public string Type { get; set; }
        public string Converter { get; set; }
    }
}
