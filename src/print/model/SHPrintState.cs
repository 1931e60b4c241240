/*
 * Lists the print states of collection receipts as an enum with fixed numbers 1 to 16. Most
 * documents come as a pair: a number, then the number of its voided form.
 */
namespace RenlaDex.print.model
{
    /// <summary>
    /// 代收小票的打印状态，编号同 gh.model.PrintStateConstants
    /// </summary>
    public class SHPrintState
    {
        /// <summary>
        /// Every member is numbered explicitly, so casts to int and stored values do not change if
        /// members are reordered. Example: sz is 4 and its void is 5.
        /// </summary>
        public enum EnumState
        {
            /// <summary>开单</summary>
            cj = 1,
            /// <summary>开单作废</summary>
            zf = 2,
            /// <summary>待去皮（称毛重）</summary>
            cz = 3,
            /// <summary>称重单</summary>
            sz = 4,
            /// <summary>称重单作废</summary>
            sz_zf = 5,
            /// <summary>付款单</summary>
            fk = 6,
            /// <summary>付款单作废</summary>
            fk_zf = 7,
            /// <summary>核算单</summary>
            hs = 8,
            /// <summary>核算单作废</summary>
            hs_zf = 9,
            /// <summary>支出单</summary>
            zx = 10,
            /// <summary>支出单作废</summary>
            zx_zf = 11,
            /// <summary>结算单</summary>
            js = 12,
            /// <summary>结算单作废</summary>
            js_zf = 13,
            /// <summary>预付单</summary>
            yfyj = 14,
            /// <summary>预付单作废</summary>
            yfyj_zf = 15,
            /// <summary>退款单</summary>
            tk = 16
        }
    }
}
