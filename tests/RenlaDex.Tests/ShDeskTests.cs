/*
 * Feeds set values into the 代收 desk's page models and checks the figures they derive. It then runs
 * lots through the server by chaining helpers the way the desk windows do: NewLot creates a lot,
 * WeighByQuantity weighs it with money worked out by PageCzInfo, Pay pays it, and Ok fails on any
 * code other than 1. Units first writes the weight unit and the Sh handling fee into TenantConfig,
 * because the page models price and format by them. Every server test logs in as employee 1 before
 * making its own lots.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using RenlaDex.common;
using RenlaDex.common.cache;
using RenlaDex.employee.model;
using RenlaDex.result;
using RenlaDex.sh.cache;
using RenlaDex.sh.hs.model;
using RenlaDex.sh.model;
using RenlaDex.sync.service;
using RenlaDex.sz.model;
using RenlaDex.system.model;
using RenlaDex.tenant.model;
using Xunit;

namespace RenlaDex.Tests
{
    /// <summary>
    /// Issue 6: the rules of the 代收 desk (states, weighing and payment page models, settlement
    /// summaries), ShCache2 fed by SyncService, ShMqttClient's lot pushes and the desk's server round trips
    /// with the request models its windows build.
    /// </summary>
    [Collection("db")]
    public class ShDeskTests
    {
        /// <summary>
        /// Unit "2" prices and shows weight in kg. Unit "1" prices by 斤 and shows kg and t
        /// alongside. The handling fee is charged per tonne of weighed weight.
        /// </summary>
        private static void Units(string weightUnit, string handingUnitFee = "0")
        {
            TenantConfig.Set("PRODUCT_WEIGHT_UNIT", weightUnit);
            TenantConfig.Set(TenantConfig.HandingCostUnitFeeSh, handingUnitFee);
        }

        [Fact]
        public void StatesConvertToTheirCodesAndOnlyAPaidLotsPaymentCanBeVoided()
        {
            // CanFkZf is checked over codes 0 to 5 and holds only for 4, the state a paid lot is
            // in.
            Assert.Equal((0, 1, 3), ((int) ShStateEnum.Exception, (int) ShStateEnum.WaitWeigh, (int) ShStateEnum.WaitPay));
            Assert.Equal(new[] { 4 }, Enumerable.Range(0, 6).Where(ShStateEnum.CanFkZf));
        }

        [Theory]
        [InlineData("2", "2760.00", "1.104t")]
        [InlineData("1", "5520.00", "2208斤/1.104t")]
        public void TareWeighingDeductsMoistureChargesHandlingPerTonneAndPricesByTheWeightUnit(string unit, string money, string sj)
        {
            // Gross 1500 and tare 300 give weight 1200. Taking 8% moisture off removes 96, leaving
            // net 1104, and at price 2.5 that is 2760.00 in kg. In 斤 the same net is 2208, so the
            // money doubles to 5520.00. Handling uses the 1.2 t before the deduction: 1.2 × 15 =
            // 18.00.
            Units(unit, "15");
            var page = new PageCzInfo { Sh = new Sh { CzMode = CzModeEnum.TareMode.Mode, Price = 2.5, WeightMinusRatio = 8 }, IsOnCz = true };
            page.GrossWeight = "1500";
            // Net stays empty until both weights have been entered.
            Assert.Equal("", page.NetWeight);
            page.TareWeight = "300";
            Assert.Equal(("1200", "96", "1104", money, sj, "1.2×15.00 = 18.00"),
                (page.Weight, page.MinusWeight, page.NetWeight, page.Money, page.Sj, page.HandingFee));
            // A tare above the gross clears net and money instead of letting them go negative.
            page.TareWeight = "1600";
            Assert.Equal(("", ""), (page.NetWeight, page.Money));
        }

        [Fact]
        public void QuantityWeighingCapsPriceAndRatioAndRepricesOnAPriceChange()
        {
            Units("2");
            var page = new PageCzInfo { Sh = new Sh { CzMode = CzModeEnum.NetMode.Mode } };
            // Price is capped at 9999.999 and the ratio at 99.9. So 1000 kg loses 999 and leaves 1
            // net, which at 9999.999 rounds to 10000.00. Handling is empty because its unit fee is
            // 0.
            page.Price = "12345";
            page.WeightMinusRatio = "120";
            page.Weight = "1000";
            Assert.Equal(("9999.999", "99.9", "999", "1", "10000.00", ""), (page.Price, page.WeightMinusRatio, page.MinusWeight, page.NetWeight, page.Money, page.HandingFee));
            // Changing only the price reprices the stored net: 1 × 2 = 2.00.
            page.Price = "2";
            Assert.Equal("2.00", page.Money);
        }

        [Fact]
        public void PaymentDiscountIsCappedAtTheAmountAndLowersWhatIsPaid()
        {
            // A current employee is placed in TenantInfoCache before the payment page model is
            // built.
            TenantInfoCache.Employee = new Employee { EmployeeCode = "0000" };
            var page = new PageFkInfo { Sh = new Sh { Money = 1234.56 } };
            // 1234.56 − 4.56 = 1230.00. A discount above the amount is cut back to 1234.56, which
            // leaves 0.00 to pay.
            page.PayDiscountMoney = "4.56";
            Assert.Equal("1230.00", page.PayMoney);
            page.PayDiscountMoney = "2000";
            Assert.Equal(("1234.56", "0.00"), (page.PayDiscountMoney, page.PayMoney));
        }

        [Fact]
        public void SettlementSummaryAddsGoodsExpensesAndCollectionAndKeepsTheChosenMode()
        {
            // WPF brushes (the customer name colour) cannot be made here, so the model is made without
            // its field initialisers and given its line list by hand.
            var model = (HsSummaryModel) RuntimeHelpers.GetUninitializedObject(typeof(HsSummaryModel));
            typeof(HsSummaryModel).GetField("ObservedHsProducts").SetValue(model, new ObservableCollection<ShHsProduct>());
            model.ObservedHsProducts.Add(new ShHsProduct { ProductName = "土豆", DsFee = "0.1" });
            model.TotalShPayMoney = 120.5;
            model.TotalSzMoney = 30.25;
            // Collection text is reduced to digits and a point, so "x12.3" becomes 12.3 and the
            // total is 120.5 + 30.25 + 12.3 = 163.05. An entry of 123456 is capped to 99999.99,
            // giving 150.75 + 99999.99 = 100150.74.
            model.TotalDsMoneyAsString = "x12.3";
            Assert.Equal(("12.3", 163.05), (model.TotalDsMoneyAsString, model.HsMoney));
            model.TotalDsMoneyAsString = "123456";
            Assert.Equal(("99999.99", 100150.74), (model.TotalDsMoneyAsString, model.HsMoney));

            // Mode 2 clears the line's collection fee and takes the collection out of the sum,
            // which goes back to 150.75. It also shows the lines for filling in and saves the mode
            // as sh_hs_mode.
            model.HsMode = 2;
            Assert.Equal(("", 150.75, true, "2"), (model.ObservedHsProducts[0].DsFee, model.HsMoney, model.ShowProductForFillDs, SystemParam.Get("sh_hs_mode")));
        }

        [Fact]
        public void SettlementSelectionSummaryAndLinesFollowTheWeightUnit()
        {
            Units("1");
            // 12.5 kg with 100 paid is 25 斤, so 4 per 斤, and a 20 kg line reads 40 斤 at 2.5. With
            // unit kg the same values give 8 and 5.
            var selected = new HsSelectSummaryModel { Weight = 12.5, PayMoney = 100 };
            var line = new ShHsProduct { Weight = 20, PayMoney = 100 };
            Assert.Equal(("12.5kg/25斤/0.0125t", 4d, "40斤", 2.5), (selected.WeightAsString, selected.AveragePrice, line.WeightByWeightUnit, line.AveragePrice));
            Units("2");
            Assert.Equal(("12.5kg/0.0125t", 8d, "20kg", 5d), (selected.WeightAsString, selected.AveragePrice, line.WeightByWeightUnit, line.AveragePrice));
        }

        /// <summary>
        /// Fails with the answer's code and message unless the code is "1", then returns the lot.
        /// </summary>
        private static Sh Ok(Result<Sh> result)
        {
            Assert.True(result.Code == "1", result.Code + " " + result.Message);
            return result.Data;
        }

        /// <summary>A new lot through the intake panel's request, by car (tare mode) or not (quantity mode).</summary>
        private static Sh NewLot(string carNo, string vipId = null)
        {
            // A fresh Uid on each call makes every call create a new lot. Without a car, a seller
            // name is given instead. Price 2.5 and 8% moisture are the values that the later
            // weighings compute from.
            return Ok(ByHttpClient.Post<Sh>("/tenant/sh/cj", new PostShCj
            {
                Uid = Guid.NewGuid().ToString("N"),
                ProductId = "2002",
                VipId = vipId,
                CarNo = carNo,
                Seller = carNo == null ? "老李" : null,
                Price = 2.5,
                WeightMinusRatio = 8
            }));
        }

        /// <summary>What CzWindow posts on 确认 in quantity mode, money from its page model.</summary>
        private static Sh WeighByQuantity(Sh lot, string weight)
        {
            // The page model works out money from the lot's price 2.5 and ratio 8. Weight 1000
            // gives net 920 and 2300.00; weight 100 gives net 92 and 230.00.
            var page = new PageCzInfo { Sh = lot, IsOnCz = true };
            page.Weight = weight;
            return Ok(ByHttpClient.Post<Sh>("/tenant/sh/cz", new PostShCz
            {
                CjUid = lot.CjUid,
                Weight = Convert.ToDouble(page.Weight),
                Money = Convert.ToDouble(page.Money)
            }));
        }

        private static Sh Pay(Sh weighed, double discount)
        {
            // The amount paid is the weighed money minus the discount, all paid in cash.
            return Ok(ByHttpClient.Post<Sh>("/tenant/sh/fk", new PostShFk
            {
                CzUid = weighed.CzUid,
                PayMoney = weighed.Money - discount,
                PayDiscountMoney = discount,
                PayModes = "XJ"
            }));
        }

        [Fact]
        public void SyncServiceCachesTheLotsWaitingToBeWeighedOrPaidAndReadersGetACopy()
        {
            Desk.EmployeeLogin(1);
            Units("2");
            Sh waiting = NewLot(null);
            // One lot is left as created and one is taken all the way to payment, so the cache can
            // be shown to keep the first and drop the second.
            Sh paid = Pay(WeighByQuantity(NewLot(null), "100"), 0);

            Assert.Equal(1, SyncService.DoSync(false));
            List<Sh> cached = ShCache2.GetCachedShList();
            Assert.Equal(1, cached.Single(sh => sh.CjUid == waiting.CjUid).State);
            Assert.DoesNotContain(cached, sh => sh.CjUid == paid.CjUid);
            // Only states 1 to 3 are cached, so the paid lot in state 4 is absent.
            Assert.All(cached, sh => Assert.InRange(sh.State.Value, 1, 3));
            // Emptying the cache after reading leaves the list already returned untouched, so
            // callers get a copy.
            ShCache2.RemoveAll();
            Assert.Contains(cached, sh => sh.CjUid == waiting.CjUid);
        }

        [Fact]
        public void ShMqttClientHandsAChangedLotToTheDesk()
        {
            Desk.EmployeeLogin(1);
            // The queue is concurrent because the dealer may run off the test's thread while the
            // loop below reads it.
            var lots = new ConcurrentQueue<Sh>();
            ShMqttClient.MessageDealerEvent dealer = (key, o) =>
            {
                // Only "Cj" messages are taken, and their payload is a list of lots.
                if (key == "Cj") foreach (Sh sh in (List<Sh>) o) lots.Enqueue(sh);
            };
            ShMqttClient.MessageDealer += dealer;
            try
            {
                ShMqttClient.Connect(null);
                Sh lot = NewLot("京A12345", "3001");
                // Polls every 50 ms for up to 5 seconds. If the push never comes, First throws and
                // the test fails.
                var deadline = DateTime.Now.AddSeconds(5);
                while (!lots.Any(sh => sh.CjUid == lot.CjUid) && DateTime.Now < deadline)
                {
                    Thread.Sleep(50);
                }
                Sh pushed = lots.First(sh => sh.CjUid == lot.CjUid);
                Assert.Equal((1, "王五", CzModeEnum.TareMode.Mode), (pushed.State.Value, pushed.VipName, pushed.CzMode.Value));
            }
            finally
            {
                // Unhooking the dealer and disconnecting keep later tests from receiving this
                // client's messages.
                ShMqttClient.MessageDealer -= dealer;
                ShMqttClient.Disconnect();
            }
        }

        [Fact]
        public void ACarLotIsWeighedGrossThenTareAndKeepsItsHistories()
        {
            Desk.EmployeeLogin(1);
            Units("2", "0.05");
            Sh lot = NewLot("京A12345");
            // A car lot starts out waiting to be weighed, with its gross weight still to be taken.
            Assert.Equal((1, true), (lot.State.Value, lot.IsGross));

            // GrossConfirmButton_OnClick: the lot id goes in Uid
            Assert.Equal(2, Ok(ByHttpClient.Post<Sh>("/tenant/sh/cz/gross", new PostShCz { Uid = lot.CjUid, GrossWeight = 1500 })).State);

            // ConfirmButton_OnClick in tare mode
            var page = new PageCzInfo { Sh = lot, IsOnCz = true };
            page.GrossWeight = "1500";
            page.TareWeight = "300";
            Sh weighed = Ok(ByHttpClient.Post<Sh>("/tenant/sh/cz", new PostShCz
            {
                CjUid = lot.CjUid,
                GrossWeight = 1500,
                TareWeight = 300,
                Money = Convert.ToDouble(page.Money),
                HandingCostUnitFee = Convert.ToDouble(page.HandingUnitFee)
            }));
            // State 3 means waiting for payment. 1104 × 2.5 = 2760, and handling is 1.2 t × 0.05 =
            // 0.06.
            Assert.Equal((3, 1104d, 2760d, 0.06), (weighed.State.Value, weighed.NetWeight.Value, weighed.Money.Value, weighed.HandingCost.Value));
            Assert.Equal("1.2×0.05 = 0.06", page.HandingFee);

            // Each step leaves one history entry: the gross weighing under the lot id, and the
            // weighing under its own id.
            Assert.Single(ByHttpClient.Get<List<Sh>>("/tenant/sh/gw/" + lot.CjUid + "/u/history").Data);
            Assert.Single(ByHttpClient.Get<List<Sh>>("/tenant/sh/cz/" + weighed.CzUid + "/u/history").Data);
        }

        [Fact]
        public void ChangingTheBuyerAndEditingTheWeighingAreRecorded()
        {
            Desk.EmployeeLogin(1);
            Units("2");
            // The lot for member 3001 is weighed at 1000 so there is a weighing to edit.
            Sh weighed = WeighByQuantity(NewLot(null, "3001"), "1000");

            // CzWindow.DoSelectVip
            Sh changed = Ok(ByHttpClient.Patch<Sh>("/tenant/sh/cj/vip", new Sh { Uid = weighed.CjUid, VipId = "3002" }));
            Assert.Equal(("赵六", true), (changed.VipName, changed.VipModifiedTime != null));
            Assert.Single(ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/vip/" + weighed.CjUid + "/u/history").Data);

            // ModifyCzOrderWindow2.ConfirmButton_OnClick in quantity mode: the weighing's id goes in Uid
            var page = new PageCzInfo { Sh = weighed, InitWeightMinusRatio = "8", InitPrice = "2.5" };
            page.Price = "3";
            page.Weight = "500";
            Sh modified = Ok(ByHttpClient.Put<Sh>("/tenant/sh/cz", new PostShCz
            {
                Uid = weighed.CzUid,
                Price = 3,
                WeightMinusRatio = 8,
                Weight = 500,
                Money = Convert.ToDouble(page.Money)
            }));
            Assert.Equal((460d, 1380d, true), (modified.NetWeight.Value, modified.Money.Value, modified.ModifiedTime != null));
            // After one edit, both the weighing and the lot have two history entries.
            Assert.Equal(2, ByHttpClient.Get<List<Sh>>("/tenant/sh/cz/" + weighed.CzUid + "/u/history").Data.Count);
            Assert.Equal(2, ByHttpClient.Get<List<Sh>>("/tenant/sh/cj/" + weighed.CjUid + "/u/history").Data.Count);
        }

        [Fact]
        public void APaymentIsRefusedTwiceAndItsVoidReturnsTheLotToWaitForPayment()
        {
            Desk.EmployeeLogin(1);
            Units("2");
            Sh weighed = WeighByQuantity(NewLot(null), "1000");
            // Weighing 1000 gives 2300, and a 0.5 discount leaves 2299.5 paid. The payment also
            // gets an id, which is later used to void it.
            Sh paid = Pay(weighed, 0.5);
            Assert.Equal((4, 2299.5, true), (paid.State.Value, paid.PayMoney.Value, paid.Id != null));

            // the refusal FkWindow.DoFk reads: a sync error carrying the lot's state
            Result<Sh> again = ByHttpClient.Post<Sh>("/tenant/sh/fk", new PostShFk { CzUid = weighed.CzUid, PayMoney = 1, PayModes = "XJ" });
            Assert.True(ByHttpClient.IsSyncError(again));
            // The refusal carries state 4, which tells the desk the lot is already paid.
            Assert.Equal(4, Convert.ToInt32(Convert.ToString(again.Others["state"])));

            // FkOrderWindow.DoZf
            Sh voided = Ok(ByHttpClient.Delete<Sh>("/tenant/sh/fk", new PostShFk { Id = paid.Id, Description = "退回" }));
            // A voided payment comes back with state 0 and the reason that was given.
            Assert.Equal((0, "退回"), (voided.State.Value, voided.RejectedDesc));
            // Listing states 1, 2 and 3 shows the lot back at state 3 with no pay money.
            Sh waiting = ByHttpClient.Get<List<Sh>>("/tenant/sh/d/1-2-3?sortType=desc").Data.Single(sh => sh.CjUid == weighed.CjUid);
            Assert.Equal((3, (double?) null), (waiting.State.Value, waiting.PayMoney));

            // voiding it again is the state-0 answer DoZf takes as done
            Result<Sh> twice = ByHttpClient.Delete<Sh>("/tenant/sh/fk", new PostShFk { Id = paid.Id });
            Assert.Equal(0, Convert.ToInt32(Convert.ToString(twice.Others["state"])));
        }

        [Fact]
        public void ASettlementTakesTheSelectedPaidLotsAndTheExpensesAndItsVoidReleasesThem()
        {
            Desk.EmployeeLogin(1);
            Units("2");
            // Two paid lots for the same member, 92 and 184 net, so one can be settled while the
            // other stays open.
            Sh kept = Pay(WeighByQuantity(NewLot(null, "3003"), "100"), 0);
            Sh settled = Pay(WeighByQuantity(NewLot(null, "3003"), "200"), 0);
            // A member expense of 20, type 4001, which the settlement will pull in.
            SzOrder sz = ByHttpClient.Post<SzOrder>("/tenant/sz", new PostSz { VipId = "3003", SzTypeId = "4001", PayMoney = 20, PayModes = "XJ" }).Data;

            // HsWindow.CalculateHs in 合计代收 mode with only the second lot selected
            Result<ShHs> result = ByHttpClient.Post<ShHs>("/tenant/sh/hs", new PostHs
            {
                VipId = "3003",
                HsMode = 1,
                DsMoney = 10,
                ShIds = new List<string> { settled.CzUid },
                ProductList = new List<PostHsProduct>(),
                SzList = new List<PostHsSz> { new PostHsSz { SzId = sz.Id } }
            });
            Assert.Equal("1", result.Code);
            ShHs hs = result.Data;
            // The settlement adds the selected lot's payment, the collection of 10 and the expense
            // of 20.
            Assert.Equal((settled.PayMoney, (double?) 10, (double?) 20, settled.PayMoney + 30), (hs.ShPayMoney, hs.DsMoney, hs.SzMoney, hs.HsMoney));
            Assert.Equal(("运费", 20d), (hs.SzList.Single().SzTypeName, hs.SzList.Single().Money));

            // Among paid lots still awaiting settlement, the unselected lot remains and the
            // settled lot is gone.
            Result<List<Sh>> dhs = ByHttpClient.Get<List<Sh>>("/tenant/sh/dhs?state=4&vipId=3003&pageNum=1&pageSize=500");
            Assert.Contains(dhs.Data, sh => sh.CzUid == kept.CzUid);
            Assert.DoesNotContain(dhs.Data, sh => sh.CzUid == settled.CzUid);

            Result<List<ShHs>> page = ByHttpClient.Get<List<ShHs>>("/tenant/sh/hs?pageNum=1&pageSize=50");
            Assert.Contains(page.Data, h => h.Id == hs.Id);
            // The total in Others["count"] is expected to equal the rows returned, so all
            // settlements fit in this one page.
            Assert.Equal(page.Data.Count, Convert.ToInt32(page.Others["count"]));

            // HsOrderWindow.DoZf
            Assert.Equal(0, ByHttpClient.Delete<ShHs>("/tenant/sh/hs", new PostHs { Id = hs.Id, Description = "重算" }).Data.State);
            dhs = ByHttpClient.Get<List<Sh>>("/tenant/sh/dhs?state=4&vipId=3003&pageNum=1&pageSize=500");
            Assert.Contains(dhs.Data, sh => sh.CzUid == settled.CzUid);
            Assert.Contains(ByHttpClient.Get<List<SzOrder>>("/tenant/sz?state=1&vipId=3003").Data, s => s.Id == sz.Id);
        }
    }
}
