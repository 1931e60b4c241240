/*
 * Tests the Gh desk at two levels: model rules that need no server (GhStateEnum's codes and void
 * rules, the page models' weight, money and totals under both weight units, HsSummaryModel's
 * settlement sum) and server round trips made after Desk.EmployeeLogin(2) through ByHttpClient,
 * checked via GhSyncService.DoSync and GhCache or GhMqttClient messages. The class is in the "db"
 * collection, so xUnit runs its tests one at a time with DeskSmokeTests, on the databases
 * DbFixture recreates once. State left by one test stays for the next: TenantInfoCache.Employee,
 * SystemParam gh_hs_mode and the orders held by the server.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using RenlaDex.common;
using RenlaDex.common.byenum;
using RenlaDex.common.cache;
using RenlaDex.employee.model;
using RenlaDex.gh.cache;
using RenlaDex.gh.hs.model;
using RenlaDex.gh.model;
using RenlaDex.result;
using RenlaDex.sync.service;
using RenlaDex.tenant.model;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>
    /// Issue 5: the rules of the 代购 desk (states, the page models' weights, money and totals by weight
    /// unit, the settlement summary), GhCache fed by GhSyncService, and the desk's server round trips with
    /// the request models its windows build.
    /// </summary>
    [Collection("db")]
    public class GhDeskTests
    {
        /// <summary>
        /// Unwraps a server Result: any code but "1" fails the test with the code and message, so a
        /// refused call stops the test at that step instead of at a later null Data.
        /// </summary>
        private static T Ok<T>(Result<T> result)
        {
            Assert.True(result.Code == "1", result.Code + " " + result.Message);
            return result.Data;
        }

        /// <summary>Runs with the tenant's weight unit set ("1" 斤, "2" 公斤), then puts the seed's "2" back.</summary>
        private static void WithUnit(string unit, Action action)
        {
            TenantConfig.Set("PRODUCT_WEIGHT_UNIT", unit);
            try
            {
                action();
            }
            finally
            {
                // This is in finally so a failing assertion inside action still restores the unit
                // that the other tests share.
                TenantConfig.Set("PRODUCT_WEIGHT_UNIT", "2");
            }
        }

        [Fact]
        public void StatesMapTheirCodesAndEachVoidBelongsToOneState()
        {
            // Of codes 0 to 9, only 0, 1, 3, 4, 5 and 9 map to a state; 2, 6, 7 and 8 give null,
            // and so does JqState below.
            Assert.Equal(new[] { 0, 1, 3, 4, 5, 9 }, Enumerable.Range(0, 10).Where(s => GhStateEnum.GetState(s) != null));
            Assert.Null(GhStateEnum.GetState(GhStateEnum.JqState));
            Assert.Equal(GhStateEnum.Weighted.Desc(), GhStateEnum.Paid.Desc());
            // Editing is allowed at 1 and 3, and each void kind at exactly one state: CanKdZf at
            // 1, CanCzZf at 3, CanFkZf at 4; the server tests below meet the same split as
            // refusals.
            Assert.Equal(new[] { 1, 3 }, Enumerable.Range(0, 10).Where(GhStateEnum.CanEdit));
            Assert.Equal(new[] { 1 }, Enumerable.Range(0, 10).Where(GhStateEnum.CanKdZf));
            Assert.Equal(new[] { 3 }, Enumerable.Range(0, 10).Where(GhStateEnum.CanCzZf));
            Assert.Equal(new[] { 4 }, Enumerable.Range(0, 10).Where(GhStateEnum.CanFkZf));
        }

        /// <summary>
        /// Both rows: gross 1500 minus tare 300 is 1200 公斤 at price 1.5. Unit "1" prices per 斤
        /// (2400 斤, money 3600.00, shown with 1.2t); unit "2" prices per 公斤 (money 1800.00). The
        /// page total 1500 公斤 reads 3000 or 1500, with 1.5 t.
        /// </summary>
        [Theory]
        [InlineData("1", "2400斤/1.2t", "3600.00", 3000.0, "3000/1.5")]
        [InlineData("2", "1.2t", "1800.00", 1500.0, "1500/1.5")]
        public void WeightsMoneyAndTotalsFollowTheWeightUnit(string unit, string sj, string money, double byUnit, string withT)
        {
            WithUnit(unit, () =>
            {
                // weighing a ticket: gross minus the ticket's tare, priced per 斤 or per 公斤
                var cz = new PageCzInfo { Gh = new Gh { TareWeight = 300, Price = 1.5 }, IsOnCz = true };
                cz.GrossWeight = "1500";
                Assert.Equal(("1200", sj, money), (cz.Weight, cz.Sj, cz.Money));
                // Gross 200 is below the tare 300, so weight and money come out empty instead of
                // negative.
                cz.GrossWeight = "200";
                Assert.Equal(("", ""), (cz.Weight, cz.Money));

                // the order-entry panel in quantity mode
                TenantInfoCache.Employee = new Employee { EmployeeCode = "0000" };
                var kd = new PageKdInfo { ShowCarNo = false };
                kd.Weight = "1200";
                kd.Price = "1.5";
                Assert.Equal((sj, money), (kd.Sj, kd.Money));
                // A weight past the field's range is cut to 999999.9 as it is set.
                kd.Weight = "1000000";
                Assert.Equal("999999.9", kd.Weight);

                // the list windows' totals
                var page = new GhPageInfo { TotalWeight = 1500, TotalMoney = 10, TotalPaidMoney = 8 };
                Assert.Equal((byUnit, withT), (page.TotalWeightByWeightUnit, page.TotalWeightByWeightUnitWithT));
                page.Reset();
                Assert.Equal((0, 0.0, 0.0), (page.Count, page.TotalMoney, page.TotalWeight));
            });
        }

        [Fact]
        public void SettlementSummaryAddsGoodsExpensesAndDeliveryAndClearsFeesOnModeChange()
        {
            WithUnit("1", () =>
            {
                // WPF brushes (the name colour) cannot be made here, so the model is made without its
                // field initialisers and given its product list by hand.
                var summary = (HsSummaryModel)RuntimeHelpers.GetUninitializedObject(typeof(HsSummaryModel));
                // GetField by name alone finds only public fields; skipped initialisers leave this
                // collection null, so it must be set before Add.
                typeof(HsSummaryModel).GetField("ObservedHsProducts").SetValue(summary, new ObservableCollection<GhHsProduct>());
                summary.HsMode = 1;
                summary.ObservedHsProducts.Add(new GhHsProduct { DsFee = "0.5" });
                summary.TotalGhMoney = 100;
                summary.TotalSzMoney = 20;
                // The typed delivery 120000 is cut to 99999.99; HsMoney is goods 100 + expenses 20
                // + delivery 99999.99 = 100119.99.
                summary.TotalDsMoneyAsString = "120000";
                Assert.Equal(("99999.99", 99999.99, 100119.99), (summary.TotalDsMoneyAsString, summary.TotalDsMoney, summary.HsMoney));

                // Changing to mode 2 shows the per-product fee column, clears each product fee and
                // the typed total, and saves the mode as gh_hs_mode in SystemParam, which outlives
                // this test.
                summary.HsMode = 2;
                Assert.True(summary.ShowProductForFillDs);
                Assert.Equal(("", "", 0.0), (summary.ObservedHsProducts[0].DsFee, summary.TotalDsMoneyAsString, summary.TotalDsMoney));
                Assert.Equal("2", system.model.SystemParam.Get("gh_hs_mode"));
                // choosing the same mode again keeps the fees typed since
                summary.ObservedHsProducts[0].DsFee = "0.3";
                // Setting 2 while already 2 is no change, so the fee typed after the switch
                // survives.
                summary.HsMode = 2;
                Assert.Equal("0.3", summary.ObservedHsProducts[0].DsFee);
                // Under unit "1", 12.5 公斤 reads 25 斤, and 12.5 / 1000 = 0.0125 t.
                summary.TotalGhWeight = 12.5;
                Assert.Equal("25/0.0125", summary.TotalGhWeightWithT);
            });
        }

        [Fact]
        public void TicketIsOpenedWeighedReassignedPaidSettledAndVoided()
        {
            // The member and product ids below must match records the server holds, since the
            // asserts check the names it fills in from them.
            Desk.EmployeeLogin(2);

            // open a ticket by car (tare now, gross at weighing); the desk's dcz sync lists it
            var kd = Ok(ByHttpClient.Post<Gh>("/tenant/gh/kd", new PostGhKd
            {
                Uid = Guid.NewGuid().ToString("N"), VipId = "3001", ProductId = "2001", CarNo = "A12345", Seller = "张三",
                Price = 1.5, TareWeight = 300, Description = "kd"
            }));
            // A car ticket opened with only a tare waits at state 1; the remark comes back as
            // KdDesc.
            Assert.Equal((1, "王五", "大白菜", "kd"), (kd.State, kd.VipName, kd.ProductName, kd.KdDesc));
            Assert.Equal(1, GhSyncService.DoSync(false));
            Assert.Contains(GhCache.GetCachedDczs(), g => g.KdUid == kd.KdUid && g.State == 1);

            // weigh it as CzWindow does
            var cz = new PageCzInfo { Gh = kd, IsOnCz = true, GrossWeight = "1500" };
            var weighed = Ok(ByHttpClient.Post<Gh>("/tenant/gh/cz", new PostGhCz
            {
                KdUid = kd.KdUid, GrossWeight = 1500, Money = Convert.ToDouble(cz.Money)
            }));
            Assert.Equal((3, 1200.0, 1800.0, true), (weighed.State, weighed.Weight, weighed.Money, weighed.IsGross));

            // change the buyer, then edit the weighing as ModifyGhCzMode2Window does
            var moved = Ok(ByHttpClient.Patch<Gh>("/tenant/gh/kd/vip", new Gh { Uid = kd.KdUid, VipId = "3002" }));
            Assert.Equal("赵六", moved.VipName);
            Assert.NotNull(moved.VipModifiedTime);
            Assert.NotEmpty(Ok(ByHttpClient.Get<List<Gh>>("/tenant/gh/kd/vip/" + kd.KdUid + "/u/history")));
            // The weighing is edited by CzUid: (1600 − 300) × 2 = 2600, matching the Money sent,
            // and the ticket remark becomes kd2.
            var edited = Ok(ByHttpClient.Put<Gh>("/tenant/gh/cz", new PostGhCz
            {
                Uid = weighed.CzUid, Price = 2, TareWeight = 300, GrossWeight = 1600, KdDesc = "kd2", Money = 2600, Description = "cz"
            }));
            Assert.Equal((1300.0, 2600.0, "kd2"), (edited.Weight, edited.Money, edited.KdDesc));
            // each weighing row carries its own remark, never the order-entry one
            Assert.Equal(new[] { null, "cz" }, Ok(ByHttpClient.Get<List<Gh>>("/tenant/gh/cz/" + weighed.CzUid + "/u/history")).Select(g => g.Description));

            // pay, void the payment (a second void finds it voided: state 0, which FkOrderWindow counts as done), pay again
            var paid = Ok(ByHttpClient.Post<Gh>("/tenant/gh/fk", new PostGhFk
            {
                CzUid = weighed.Uid, Money = 2600, PayMoney = 2600, PayModes = PayModeEnum.XJ.Code
            }));
            Assert.Equal((4, 2600.0), (paid.State, paid.PayMoney));
            Ok(ByHttpClient.Delete<Gh>("/tenant/gh/fk", new PostGhFk { Id = paid.Id, Description = "zf" }));
            var again = ByHttpClient.Delete<Gh>("/tenant/gh/fk", new PostGhFk { Id = paid.Id });
            // The repeated void comes back as a sync error whose Others["state"] holds the
            // payment's current state, 0.
            Assert.True(ByHttpClient.IsSyncError(again));
            Assert.Equal(0, Convert.ToInt32(again.Others["state"]));
            // Paying only 2500 of 2600 still leaves the ticket at 4, and the next sync lists it
            // under the new payment's id.
            paid = Ok(ByHttpClient.Post<Gh>("/tenant/gh/fk", new PostGhFk { CzUid = weighed.Uid, Money = 2600, PayMoney = 2500, PayModes = "WZF" }));
            Assert.Equal(1, GhSyncService.DoSync(false));
            Assert.Contains(GhCache.GetCachedDczs(), g => g.KdUid == kd.KdUid && g.State == 4 && g.Id == paid.Id);

            // settle it as HsWindow does, with a delivery fee
            var hs = Ok(ByHttpClient.Post<GhHs>("/tenant/gh/hs", new PostHs
            {
                VipId = "3002", HsMode = 1, DsMoney = 10, SzMoney = 0, HsMoney = 2610,
                ProductList = new List<PostHsProduct> { new PostHsProduct { CzId = paid.CzUid } }, SzList = new List<PostHsSz>()
            }));
            // The settlement takes the ticket's Money 2600, not the 2500 paid, plus delivery 10
            // and expenses 0: HsMoney 2610.
            Assert.Equal((2600.0, 10.0, 2610.0), (hs.GhMoney, hs.DsMoney, hs.HsMoney));
            // the desk's open tickets no longer hold it
            Assert.Equal(1, GhSyncService.DoSync(false));
            Assert.DoesNotContain(GhCache.GetCachedDczs(), g => g.KdUid == kd.KdUid);
            Assert.Contains(Ok(ByHttpClient.Get<List<Gh>>("/tenant/gh/cz?state=5&vipId=3002&pageSize=100")), g => g.Uid == paid.CzUid && g.BatchCode == hs.BatchCode);

            // refusal: the payment of a settled ticket cannot be voided (FkOrderWindow blocks state 5 too)
            var refused = ByHttpClient.Delete<Gh>("/tenant/gh/fk", new PostGhFk { Id = paid.Id });
            Assert.True(ByHttpClient.IsSyncError(refused));
            Assert.Equal(GhStateEnum.HsState, Convert.ToInt32(refused.Others["state"]));

            // void the settlement: the ticket is paid again and unsettled; a second void finds it voided
            var voided = Ok(ByHttpClient.Delete<GhHs>("/tenant/gh/hs", new PostHs { Id = hs.Id, Description = "zf" }));
            // The voided settlement is Rejected; the fk list then shows the ticket back at 4 with
            // no batch code.
            Assert.Equal(OrderStateEnum.Rejected.Code, voided.State);
            var ticket = Ok(ByHttpClient.Get<List<Gh>>("/tenant/gh/fk?vipId=3002&pageSize=100")).Single(g => g.KdUid == kd.KdUid);
            Assert.Equal(4, ticket.State);
            Assert.Null(ticket.BatchCode);
            var voidedAgain = ByHttpClient.Delete<GhHs>("/tenant/gh/hs", new PostHs { Id = hs.Id });
            Assert.True(ByHttpClient.IsSyncError(voidedAgain));
            Assert.Equal(OrderStateEnum.Rejected.Code, Convert.ToInt32(voidedAgain.Others["state"]));
        }

        [Fact]
        public void GhMqttClientHandsANewTicketToTheDesk()
        {
            Desk.EmployeeLogin(2);
            // The dealer fills the queue as messages arrive while this thread polls it, hence a
            // ConcurrentQueue.
            var kds = new ConcurrentQueue<Gh>();
            GhMqttClient.MessageDealerEvent dealer = (key, o) =>
            {
                if (key == "Kd") foreach (Gh gh in (List<Gh>)o) kds.Enqueue(gh);
            };
            // The handler is attached before Connect so a message arriving right after the post is
            // not missed.
            GhMqttClient.MessageDealer += dealer;
            try
            {
                GhMqttClient.Connect(null);
                var kd = Ok(ByHttpClient.Post<Gh>("/tenant/gh/kd", new PostGhKd { Uid = Guid.NewGuid().ToString("N"), VipId = "3001", ProductId = "2003", TareWeight = 200 }));
                // Polls every 50 ms for up to 5 s; if the ticket never arrives, First below throws
                // and fails the test.
                var deadline = DateTime.Now.AddSeconds(5);
                while (!kds.Any(g => g.KdUid == kd.KdUid) && DateTime.Now < deadline)
                {
                    Thread.Sleep(50);
                }
                var pushed = kds.First(g => g.KdUid == kd.KdUid);
                Assert.Equal((1, 1, "王五"), (pushed.MqttOpt, pushed.State.Value, pushed.VipName));
            }
            finally
            {
                // Detaching and disconnecting in finally keeps this handler and connection away
                // from later tests.
                GhMqttClient.MessageDealer -= dealer;
                GhMqttClient.Disconnect();
            }
        }

        [Fact]
        public void QuantityTicketIsWeighedAsItIsOpenedAndAWaitingTicketCanBeVoided()
        {
            Desk.EmployeeLogin(2);
            // A ticket opened with Weight and Money instead of a tare counts as weighed at once:
            // state 3, IsGross false.
            var quantity = Ok(ByHttpClient.Post<Gh>("/tenant/gh/kd", new PostGhKd
            {
                Uid = Guid.NewGuid().ToString("N"), VipId = "3003", ProductId = "2002", Price = 2, Weight = 50, Money = 100
            }));
            Assert.Equal((3, 50.0, false), (quantity.State, quantity.Weight, quantity.IsGross));

            var waiting = Ok(ByHttpClient.Post<Gh>("/tenant/gh/kd", new PostGhKd { Uid = Guid.NewGuid().ToString("N"), VipId = "3003", ProductId = "2002", TareWeight = 100 }));
            Assert.Equal(0, Ok(ByHttpClient.Delete<Gh>("/tenant/gh/kd", new PostGhKd { Uid = waiting.KdUid, Description = "zf" })).State);
            // a weighed ticket is no longer voided as a ticket, but through its weighing
            var refused = ByHttpClient.Delete<Gh>("/tenant/gh/kd", new PostGhKd { Uid = quantity.KdUid });
            // The ticket void is refused with the quantity ticket's state 3; its weighing, voided
            // by Uid, goes to 0.
            Assert.Equal(3, Convert.ToInt32(refused.Others["state"]));
            Assert.Equal(0, Ok(ByHttpClient.Delete<Gh>("/tenant/gh/cz", new PostGhCz { Uid = quantity.Uid })).State);
        }
    }
}
