/*
 * Checks the pay-mode and document-type code tables. Against synced desk data, it then checks how
 * VipService reads members. It also checks that a member prepayment and its void reach the local
 * balance only through SyncService.DoSync.
 */
using System;
using System.Linq;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.sync.service;
using RenlaDex.vip.model;
using RenlaDex.vip.service;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>Issue 8: members (t_vip through sync), pay-mode and document-type codes, member payments and their voiding.</summary>
    public class VipSzCodeTests
    {
        /// <summary>
        /// Codes must match exactly: lower case, a comma list or null give no mode. Of the known
        /// codes, only the first four move cash.
        /// </summary>
        [Theory]
        [InlineData("XJ", "现金", true)]
        [InlineData("WZF", "微支付", true)]
        [InlineData("ZFB", "支付宝", true)]
        [InlineData("YLK", "银联卡", true)]
        [InlineData("SZ", "赊账", false)]
        [InlineData("YE", "充值卡", false)]
        [InlineData("YH", "优惠", false)]
        [InlineData("xj", null, false)]
        [InlineData("XJ,WZF", null, false)]
        [InlineData(null, null, false)]
        public void PayModeCodesGiveTheirNameAndWhetherCashMoves(string code, string name, bool cash)
        {
            Assert.Equal(name, PayModeEnum.FromCode(code)?.Name);
            Assert.Equal(cash, PayModeEnum.IsXJL(code));
        }

        [Theory]
        [InlineData("HYJS", "结算")]
        [InlineData("HYYF", "预付")]
        [InlineData("HYTK", "退款")]
        [InlineData("ZCFJ", "支出作废")]
        [InlineData("hyyf", null)]
        [InlineData(null, null)]
        public void DocumentTypeCodesGiveTheSameInstance(string code, string name)
        {
            // FromCode hands back a shared instance, so the same code always yields the same
            // object.
            DocumentTypeEnum type = DocumentTypeEnum.FromCode(code);
            Assert.Equal(name, type?.Name);
            if (type != null)
            {
                Assert.Same(type, DocumentTypeEnum.FromCode(type.Code));
            }
        }
    }

    [Collection("db")]
    public class VipSzTests
    {
        [Fact]
        public void VipServiceReadsTheMembersThatSyncBrought()
        {
            // Logs in with mode 2 so that the members come from that sync.
            Assert.Equal("1", Desk.EmployeeLogin(2).Code);

            var vips = VipService.SelectAll();
            // The first three ids are the synced members, and the whole list is in ascending Px
            // order.
            Assert.Equal(new[] { "3001", "3002", "3003" }, vips.Take(3).Select(v => v.Id));
            Assert.Equal(vips.Select(v => v.Px).OrderBy(p => p), vips.Select(v => v.Px));

            Vip vip = VipService.SelectVipById("3002");
            Assert.Equal(("赵六", "V0002", "13900000002"), (vip.VipName, vip.VipCode, vip.MobilePhone));
            Assert.Equal(500d, VipService.SelectAccountBalance("3002"));

            // A blank or unknown id gives null, and the balance falls back to 0 for a null or
            // unknown id.
            Assert.Null(VipService.SelectVipById(" "));
            Assert.Null(VipService.SelectVipById("nobody"));
            Assert.Equal(0d, VipService.SelectAccountBalance(null));
            Assert.Equal(0d, VipService.SelectAccountBalance("nobody"));
        }

        [Fact]
        public void PrepaymentRaisesTheSyncedBalanceAndItsVoidUndoesIt()
        {
            Assert.Equal("1", Desk.EmployeeLogin(1).Code);
            // The starting balance is read from the local table, so the check holds whatever
            // earlier tests left behind.
            double before = VipService.SelectAccountBalance("3003");

            var pay = ByHttpClient.Post<VipPay>("/tenant/vips/pay", new PostVipPay
            {
                VipId = "3003",
                DocumentType = DocumentTypeEnum.HYYF.Code,
                PayModes = PayModeEnum.XJ.Code,
                PayMoney = 120.5
            });
            Assert.Equal("1", pay.Code);
            Assert.Equal(("孙七", "现金"), (pay.Data.VipName, pay.Data.ZFFS));
            // The payment reaches the local balance only after a sync, which raises it by 120.5.
            Assert.Equal(1, SyncService.DoSync(false));
            Assert.Equal(before + 120.5, VipService.SelectAccountBalance("3003"));

            var voided = ByHttpClient.Delete<VipPay>("/tenant/vips/pay", new PostVipPay { Id = pay.Data.Id, Description = "录错" }, null, true);
            Assert.Equal("1", voided.Code);
            // The void returns the payment in the rejected state, and the next sync brings the
            // balance back down.
            Assert.Equal(OrderStateEnum.Rejected.Code, voided.Data.State);
            Assert.Equal(1, SyncService.DoSync(false));
            Assert.Equal(before, VipService.SelectAccountBalance("3003"));

            // A second void is a sync error carrying the rejected state, which the receipt windows take as done.
            var again = ByHttpClient.Delete<VipPay>("/tenant/vips/pay", new PostVipPay { Id = pay.Data.Id }, null, true);
            Assert.True(ByHttpClient.IsSyncError(again));
            Assert.Equal(OrderStateEnum.Rejected.Code, Convert.ToInt32(Convert.ToString(again.Others["state"])));
            // Syncing after the refused second void leaves the balance where the first void put
            // it.
            Assert.Equal(1, SyncService.DoSync(false));
            Assert.Equal(before, VipService.SelectAccountBalance("3003"));
        }
    }
}
