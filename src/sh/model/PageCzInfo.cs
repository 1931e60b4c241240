/*
 * Backs a weighing page: it holds the entered gross, tare or single weight, the deduction ratio
 * and the price as strings, and recomputes tonnage, deducted weight, net weight, the 实计 text,
 * money and the handling-fee text whenever an input setter runs. Each input setter normalizes and
 * caps its value, stores it, runs one of the Calculate* methods and then raises PropertyChanged.
 * The derived properties only store and notify. IsOnCz and the attached Sh decide whether price
 * and ratio come from the order or from the page fields. The Init* setters load values without any
 * recalculation, and Reset or ResetData return the page to blank input.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using RenlaDex.Properties;
using RenlaDex.common.utils;
using RenlaDex.common;
using RenlaDex.tenant.model;
using RenlaDex.common.cache;

namespace RenlaDex.sh.model
{
    /// <summary>
    /// 计重页面Model类（注：里面的数据类型全为字符串类型，为考虑到界面空值时保存为NULL）
    /// </summary>
    public class PageCzInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// 重量最大值：999999.9 kg
        /// </summary>
        private const double MaxWeight = 999999.9;

        /// <summary>
        /// Volatile, so a read of the order-panel flag sees the latest write from any thread; the
        /// ShowOrder setter keeps it opposite to _showBack.
        /// </summary>
        private volatile bool _showOrder;

        private volatile bool _showBack;

        /// <summary>
        /// The order being weighed. GetPrice and GetWeightMinusRatio read it while IsOnCz is true,
        /// and the ratio recalculation stops early while it is null.
        /// </summary>
        private Sh _sh;

        /// <summary>
        /// Backing field for GrossWeight; InitGrossWeight writes it directly, skipping the cap and
        /// the recalculation.
        /// </summary>
        private string _grossWeight;

        private string _tareWeight;

        private string _netWeight;

        /// <summary>
        /// Weight in tonnes as text: weight in kg divided by 1000, to four places.
        /// CalculateHandingFee multiplies it by the unit fee.
        /// </summary>
        private string _wt;

        /// <summary>
        /// Single-measure weight in kg. CalculateAfterGrossWeightOrTareWeightChanged also fills it
        /// with gross minus tare, writing this field directly.
        /// </summary>
        private string _weight;

        /// <summary>
        /// Computed amount as text; every recalculation clears it first, so it stays blank when
        /// inputs are incomplete.
        /// </summary>
        private string _money;

        /// <summary>
        /// 扣重，单位：kg
        /// </summary>
        private string _minusWeight;

        /// <summary>
        /// 计重流水页面确定按钮名称
        /// </summary>
        private string _buttonName = "保存";

        /// <summary>
        /// 确定按钮是否显示
        /// </summary>
        private bool _isShowSaveButton = false;

        /// <summary>
        /// 单据是否是录入、修改过，但是还没执行保存
        /// </summary>
        private bool _isOnModifying;

        private string _description = "";

        /// <summary>
        /// 计重流水单的备注
        /// </summary>
        private string _czDesc;

        /// <summary>
        /// Display text for net weight, either "&lt;斤&gt;斤/&lt;t&gt;t" or "&lt;t&gt;t", depending
        /// on the tenant's pricing unit.
        /// </summary>
        private string _sj;


        /// <summary>
        /// 手提费
        /// </summary>
        private string _handingFee;

        /// <summary>
        /// Page-entered unit price. GetPrice reads it when IsOnCz is false, and
        /// CalculateAfterPriceChanged always reads it.
        /// </summary>
        private string _price;

        //扣水率，单位：% 如8.00表示8%
        private string _weightMinusRatio;

        private string _cjDesc;

        /// <summary>
        /// 手提费单价
        /// </summary>
        private string _handingUnitFee = TenantConfig.GetHandingCostUnitFeeSh();


        /// <summary>
        /// Hides the order panel first (the ShowOrder setter then shows the back control), then
        /// clears all page data.
        /// </summary>
        public void Reset()
        {
            ShowOrder = false;
            ResetData();
        }

        /// <summary>
        /// 重置数据
        /// </summary>
        public void ResetData()
        {
            // Cleared first so the WeightMinusRatio setter below finds no order and returns before
            // computing. While IsOnCz is true, GetPrice and GetWeightMinusRatio then yield null.
            Sh = null;

            ButtonName = "保存";
            IsShowSaveButton = false;

            // Each input setter runs its recalculation with an empty value, which blanks Wt, net
            // and deducted weight, 实计, money and handling fee. An empty TareWeight also returns
            // the button to 保存 and hides it.
            GrossWeight = "";
            TareWeight = "";
            Wt = "";
            NetWeight = "";
            MinusWeight = "";
            Sj = "";
            Weight = "";
            Money = "";

            Description = "";
            CzDesc = "";

            Price = "";
            WeightMinusRatio = "";
            //根据配置文件决定是否计算手提费
            HandingUnitFee = TenantConfig.GetHandingCostUnitFeeSh();
            
        }

        /// <summary>
        /// Raises change notifications for these six properties without changing any value, so
        /// bound views re-read them. The Init* setters do not raise these notifications themselves.
        /// </summary>
        public void ResetProperty()
        {
            OnPropertyChanged("Price");
            OnPropertyChanged("WeightMinusRatio");
            OnPropertyChanged("GrossWeight");
            OnPropertyChanged("TareWeight");
            OnPropertyChanged("Weight");
            OnPropertyChanged("NetWeight");
        }

        /// <summary>
        /// 手提费单价
        /// </summary>
        public string HandingUnitFee
        {
            get
            {

                return _handingUnitFee;
            }
            set
            {
                _handingUnitFee = value;
                OnPropertyChanged("HandingUnitFee");
            }
        }

        /// <summary>
        /// 手提费
        /// </summary>
        public string HandingFee
        {
            // Holds the formula text built by CalculateHandingFee, not a bare number.
            get
            {
                return _handingFee;
            }
            set
            {
                _handingFee = value;
                OnPropertyChanged("HandingFee");
            }
        }

        /// <summary>
        /// Replacing the order only notifies; it recomputes no derived value.
        /// </summary>
        public Sh Sh
        {
            get
            {
                return _sh;
            }
            set
            {
                _sh = value;
                OnPropertyChanged("Sh");
            }
        }

        /// <summary>
        /// Plain flag with no change notification. True makes price and ratio come from Sh instead
        /// of from the page fields.
        /// </summary>
        private bool _isOnCz;

        /// <summary>
        /// 是否正在计重
        /// </summary>
        public bool IsOnCz
        {
            get => _isOnCz;
            set => _isOnCz = value;
        }

        /// <summary>
        /// 返回销售单的单价，计算金额时若为出货销售单，应该使用单据的单价而不是这里的单价  ！！！！！
        /// </summary>
        /// <returns></returns>
        private double? GetPrice()
        {
            // While weighing, the order's price wins even if the page Price field holds a value;
            // with no order the result is null, and the calculators then leave Money blank.
            if (IsOnCz)
            {
                if(_sh == null) return null;
                return _sh.Price;
            }else if (!string.IsNullOrWhiteSpace(Price))
            {
                return Convert.ToDouble(Price);
            }
            return null;
        }

        /// <summary>
        /// Uses the same source rule as GetPrice: the order's ratio while weighing, otherwise the
        /// parsed page field, otherwise null, which the calculators treat as 0 %.
        /// </summary>
        private double? GetWeightMinusRatio()
        {
            if (IsOnCz)
            {
                if (_sh == null) return null;
                return _sh.WeightMinusRatio;
            }
            else if (!string.IsNullOrWhiteSpace(WeightMinusRatio))
            {
                return Convert.ToDouble(WeightMinusRatio);
            }
            return null;
        }

        /// <summary>
        /// Write-only loader: stores the price without the cap, recalculation or notification, so
        /// Money and every other field stay as they are.
        /// </summary>
        public string InitPrice
        {
            set
            {
                _price = value;
            }
        }

        /// <summary>
        /// 单价单位：元
        /// </summary>
        public string Price
        {
            get
            {
                return _price;
            }
            set
            {
                // MakeDoubleValue runs first; its result is what gets parsed, capped and stored.
                value = InputCheck.MakeDoubleValue(value);

                double p = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    p = Convert.ToDouble(value);
                    // Caps the price. For example, "12000" is stored as "9999.999"; values at or
                    // below the cap are kept as given.
                    if (p > 9999.999)
                    {
                        value = "9999.999";
                    }
                }

                // Stored before CalculateAfterPriceChanged runs, because that method reads the
                // Price getter.
                _price = value;

                CalculateAfterPriceChanged();

                OnPropertyChanged("Price");
            }
        }

        /// <summary>
        /// Stores the ratio as is, with no cap, recalculation or notification, unlike
        /// WeightMinusRatio.
        /// </summary>
        public string InitWeightMinusRatio
        {
            set
            {
                _weightMinusRatio = value;
            }
        }

        /// <summary>
        /// 扣水率，单位：% 如8.00表示8%
        /// </summary>
        public string WeightMinusRatio
        {
            get
            {
                return _weightMinusRatio;
            }
            set
            {
                value = InputCheck.MakeDoubleValue(value);

                double r = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    r = Convert.ToDouble(value);
                    // A ratio of 100 or more would deduct the whole weight or more, so "100" or
                    // "150" becomes "99.9".
                    if (r >= 100)
                    {
                        value = "99.9";
                    }
                }

                _weightMinusRatio = value;

                // Recomputes deducted and net weight, 实计 and money. Unlike the weight setters, it
                // leaves Wt and HandingFee as they were.
                CalculateAfterWeightMinusRatioChanged();

                OnPropertyChanged("WeightMinusRatio");
            }
        }

        /// <summary>
        /// 订单界面是否显示
        /// </summary>
        public bool ShowOrder
        {
            get
            {
                return _showOrder;
            }
            set
            {
                // Showing the order panel hides the way back, and hiding it shows the way back,
                // because ShowBack is set to the opposite.
                _showOrder = value;

                ShowBack = !_showOrder;

                OnPropertyChanged("ShowOrder");
            }
        }

        /// <summary>
        /// 是否可返回计重单功能页面
        /// </summary>
        public bool ShowBack
        {
            get
            {
                return _showBack;
            }
            set
            {
                _showBack = value;
                OnPropertyChanged("ShowBack");
            }
        }

        /// <summary>
        /// Loads gross weight without the cap, recalculation or notification.
        /// </summary>
        public string InitGrossWeight
        {
            set
            {
                _grossWeight = value;
            }
        }

        /// <summary>
        /// 毛重，单位：kg
        /// </summary>
        public string GrossWeight
        {
            get
            {
                return _grossWeight;
            }
            set
            {
                value = InputCheck.MakeDoubleValue(value);

                double g = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    g = Convert.ToDouble(value);
                    // Caps at MaxWeight: 1000000 is replaced by the text of 999999.9. An exact
                    // 999999.9 also takes this branch, with the same result.
                    if (g >= MaxWeight)
                    {
                        value = Convert.ToString(MaxWeight);
                    }
                }

                // Stored before the recalculation, which reads GrossWeight and TareWeight through
                // their getters.
                _grossWeight = value;

                CalculateAfterGrossWeightOrTareWeightChanged();

                OnPropertyChanged("GrossWeight");
            }
        }


        /// <summary>
        /// Loads tare weight without the cap, recalculation, button change or notification.
        /// </summary>
        public string InitTareWeight
        {
            set
            {
                _tareWeight = value;
            }
        }

        /// <summary>
        /// 皮重，单位：kg
        /// </summary>
        public string TareWeight
        {
            get
            {
                return _tareWeight;
            }
            set
            {
                value = InputCheck.MakeDoubleValue(value);

                double t = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    t = Convert.ToDouble(value);
                    if (t >= MaxWeight)
                    {
                        value = Convert.ToString(MaxWeight);
                    }
                }

                _tareWeight = value;

                CalculateAfterGrossWeightOrTareWeightChanged();

                // Button state follows the tare alone. Any non-empty tare switches the label to 确定
                // and shows the button; an empty tare returns it to 保存 and hides it, whatever the
                // gross weight is.
                if (string.IsNullOrWhiteSpace(value))
                {
                    ButtonName = "保存";
                    IsShowSaveButton = false;
                }
                else
                {
                    ButtonName = "确定";
                    IsShowSaveButton = true;
                }

                OnPropertyChanged("TareWeight");
            }
        }

        /// <summary>
        /// Tonnage text, set by the calculators and by InitWeight.
        /// </summary>
        public string Wt
        {
            get
            {
                return _wt;
            }
            set
            {
                _wt = value;
                OnPropertyChanged("Wt");
            }
        }

        /// <summary>
        /// Plain flag with no change notification.
        /// </summary>
        private bool _canCjUpdate;

        /// <summary>
        /// 是否可以重新采集数据
        /// </summary>
        public bool CanCjUpdate
        {
            get => _canCjUpdate;
            set => _canCjUpdate = value;
        }

        /// <summary>
        /// 根据单价的变化情况重新计算 销售金额
        /// </summary>
        private void CalculateAfterPriceChanged()
        {
            // Cleared first so that an empty price or net weight leaves no stale amount.
            Money = "";

            // Uses the Price text directly, not GetPrice, together with the NetWeight left by the
            // last weight recalculation.
            if (string.IsNullOrWhiteSpace(Price) || string.IsNullOrWhiteSpace(NetWeight)) return;

            double price = Convert.ToDouble(Price);
            double netWeight = Convert.ToDouble(NetWeight);

            // When the tenant prices per 斤, net kg is doubled first: 920 kg at 1.5 gives 1840 ×
            // 1.5 = 2760. Otherwise it is 920 × 1.5 = 1380.
            if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
            {
                double netWeightUnitAsCatty = MathCalculateUtil.Round(netWeight * 2, 2);
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(netWeightUnitAsCatty * price, 2);
            }
            else
            {
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(netWeight * price, 2);
            }
        }

        /// <summary>
        /// 根重量发生变化时重新计算各种参数
        /// </summary>
        private void CalculateAfterWeightChanged()
        {
            // All derived fields are blanked first, so an empty Weight leaves nothing stale.
            Wt = "";
            Money = "";
            HandingFee = "";
            NetWeight = "";
            MinusWeight = "";
            Sj = "";
            
            if (string.IsNullOrWhiteSpace(Weight)) return;

            //称重物的重量单位：kg
            double weight = Convert.ToDouble(Weight);
            



            // Converts to tonnes at four places; for example, 1234.5 kg gives 1.2345.
            Wt = MathCalculateUtil.RoundAsString(weight / 1000.0, 4);

            double? weightMinusRatio = GetWeightMinusRatio();
            // A null ratio counts as 0 %, so nothing is deducted.
            double r = (weightMinusRatio == null) ? 0.0 : weightMinusRatio.GetValueOrDefault();

            double minusWeight = 0;
            // With r = 8 and 1000 kg, the deduction is 1000 × 8 × 0.01 = 80 kg. A ratio of 0 or
            // less deducts nothing and leaves MinusWeight blank.
            if (r > 0.0)
            {
                minusWeight = MathCalculateUtil.Round(weight * r * 0.01, 2); //扣水
                MinusWeight = Convert.ToString(MathCalculateUtil.Round(weight * r * 0.01, 2)); //扣水
            }
            else
            {
                MinusWeight = "";
            }

            // Net weight is weight minus deduction, here 1000 − 80 = 920 kg.
            double netWeight = MathCalculateUtil.Round(weight - minusWeight, 2);    //净重
            NetWeight = Convert.ToString(netWeight); //净重

            double netWeightUnitAsCatty = 0.0;
            // Per-斤 pricing shows both units: 920 kg gives "1840斤/0.92t"; otherwise only "0.92t"
            // is shown.
            if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
            {
                netWeightUnitAsCatty = MathCalculateUtil.Round(netWeight * 2, 2);
                Sj = Convert.ToString(netWeightUnitAsCatty) + "斤/" + MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
            }
            else
            {
                Sj = MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
            }

            // Price comes from the order while weighing and from the page otherwise; with neither,
            // Money stays blank.
            double? price = GetPrice();
            if (price != null)
            {
                double m = 0.0;
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                {
                    m = MathCalculateUtil.Round(netWeightUnitAsCatty * price.GetValueOrDefault(), 2);
                }
                else
                {
                    m = MathCalculateUtil.Round(netWeight * price.GetValueOrDefault(), 2);
                }
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(m, 2);
            }

            // Called last so it reads the Wt set above. It writes HandingFee only when both Wt and
            // the unit fee are non-empty.
            CalculateHandingFee();

        }

        /// <summary>
        /// 根皮重、毛重的扣水率发生变化时重新计算各种参数
        /// </summary>
        private void CalculateAfterWeightMinusRatioChanged()
        {
            // Clears only the ratio-dependent fields; Wt, Weight and HandingFee keep their values.
            MinusWeight = "";
            NetWeight = "";
            Sj = "";
            Money = "";

            double? weightMinusRatio = GetWeightMinusRatio();
            double r = (weightMinusRatio == null) ? 0.0 : weightMinusRatio.GetValueOrDefault();

            // Returns before computing when no order is attached, even if the page fields are
            // filled, because the order's CzMode decides which weight to use.
            if (_sh == null) return;

            // In tare mode the base weight is gross minus tare, recomputed here rather than read
            // from Weight.
            if (_sh.CzMode == CzModeEnum.TareMode.Mode)
            {
                if (string.IsNullOrWhiteSpace(GrossWeight) || string.IsNullOrWhiteSpace(TareWeight))
                {
                    return;
                }
                
                //称重物的重量单位：kg
                double gross = Convert.ToDouble(GrossWeight);
                double tare = Convert.ToDouble(TareWeight);

                // A tare heavier than the gross yields no result, and the cleared fields stay
                // blank.
                if(tare > gross)
                {
                    return;
                }

                double weight = MathCalculateUtil.Round(gross - tare, 2);

                double minusWeight = MathCalculateUtil.Round(weight * r * 0.01, 2); //扣水
                // The deduction is always computed but shown only for a positive ratio. With r = 0
                // it is 0, and net weight equals the base weight.
                MinusWeight = r <= 0.0 ? "" : Convert.ToString(minusWeight);

                double netWeight = MathCalculateUtil.Round(weight - minusWeight, 2);    //净重
                NetWeight = Convert.ToString(netWeight); //净重

                double netWeightUnitAsCatty = 0.0;
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                {
                    netWeightUnitAsCatty = MathCalculateUtil.Round(netWeight * 2, 2);
                    Sj = Convert.ToString(netWeightUnitAsCatty) + "斤/" + MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
                }
                else
                {
                    Sj = MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
                }

                double? price = GetPrice();
                if (price != null)
                {
                    double m = 0.0;
                    if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                    {
                        m = MathCalculateUtil.Round(netWeightUnitAsCatty * price.GetValueOrDefault(), 2);
                    }
                    else
                    {
                        m = MathCalculateUtil.Round(netWeight * price.GetValueOrDefault(), 2);
                    }
                    Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(m, 2);
                }

            }
            else //单次计量模式
            {
                // Single-measure mode reads the Weight text; when it is empty nothing is computed.
                if (string.IsNullOrWhiteSpace(Weight)) return;  //称重物的重量单位：kg

                double weight = Convert.ToDouble(Weight);

                double minusWeight = 0;
                if (r > 0.0)
                {
                    minusWeight = MathCalculateUtil.Round(weight * r * 0.01, 2); //扣水
                    MinusWeight = Convert.ToString(MathCalculateUtil.Round(weight * r * 0.01, 2)); //扣水
                }
                else
                {
                    MinusWeight = "";
                }

                double netWeight = MathCalculateUtil.Round(weight - minusWeight, 2);    //净重
                NetWeight = Convert.ToString(netWeight); //净重

                double netWeightUnitAsCatty = 0.0;
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                {
                    netWeightUnitAsCatty = MathCalculateUtil.Round(netWeight * 2, 2);
                    Sj = Convert.ToString(netWeightUnitAsCatty) + "斤/" + MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
                }
                else
                {
                    Sj = MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
                }

                double? price = GetPrice();
                if (price != null)
                {
                    double m = 0.0;
                    if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                    {
                        m = MathCalculateUtil.Round(netWeightUnitAsCatty * price.GetValueOrDefault(), 2);
                    }
                    else
                    {
                        m = MathCalculateUtil.Round(netWeight * price.GetValueOrDefault(), 2);
                    }
                    Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(m, 2);
                }

            }

        }

        /// <summary>
        /// 根毛重、皮重发生变化时重新计算各种参数
        /// </summary>
        private void CalculateAfterGrossWeightOrTareWeightChanged()
        {
            // Uses the same clearing as the weight path, so a missing gross or tare, or a tare
            // above the gross, leaves every derived field blank.
            Wt = "";
            NetWeight = "";
            MinusWeight = "";
            Sj = "";
            Money = "";
            HandingFee = "";

            if (string.IsNullOrWhiteSpace(TareWeight) || string.IsNullOrWhiteSpace(GrossWeight)) return;

            //称重物的重量单位：kg
            double gross = Convert.ToDouble(GrossWeight);
            double tare = Convert.ToDouble(TareWeight);

            // For example, gross 500 and tare 600 return here with all results blank, while Weight
            // keeps its previous text.
            if (tare > gross)
            {
                return;
            }

            // Gross 1500 and tare 500 give 1000 kg.
            double weight = MathCalculateUtil.Round(gross - tare, 2);

            //重量
            _weight = Convert.ToString(weight);
            // The weight went into the field rather than through Weight, whose setter would run
            // CalculateAfterWeightChanged and repeat this work. The notification is therefore
            // raised by hand.
            OnPropertyChanged("Weight");

            Wt = MathCalculateUtil.RoundAsString(weight / 1000.0, 4);

            double? weightMinusRatio = GetWeightMinusRatio();
            double r = (weightMinusRatio == null) ? 0.0 : weightMinusRatio.GetValueOrDefault();

            double minusWeight = 0;
            if (r > 0.0)
            {
                minusWeight = MathCalculateUtil.Round(weight * r * 0.01, 2); //扣水
                MinusWeight = Convert.ToString(MathCalculateUtil.Round(weight * r * 0.01, 2)); //扣水
            }
            else
            {
                MinusWeight = "";
            }

            double netWeight = MathCalculateUtil.Round(weight - minusWeight, 2);    //净重
            NetWeight = Convert.ToString(netWeight); //净重

            double netWeightUnitAsCatty = 0.0;
            if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
            {
                netWeightUnitAsCatty = MathCalculateUtil.Round(netWeight * 2, 2);
                Sj = Convert.ToString(netWeightUnitAsCatty) + "斤/" + MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
            }
            else
            {
                Sj = MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
            }

            // Picks the price source through the IsOnCz rule in GetPrice; with no price, Money
            // stays blank.
            double? price = GetPrice();
            if (price != null)
            {
                double m = 0.0;
                if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                {
                    m = MathCalculateUtil.Round(netWeightUnitAsCatty * price.GetValueOrDefault(), 2);
                }
                else
                {
                    m = MathCalculateUtil.Round(netWeight * price.GetValueOrDefault(), 2);
                }
                Money = MathCalculateUtil.RoundAsStringWithDecimalExactly(m, 2);
            }

            // Called after Wt is set above, so the fee uses the new tonnage.
            CalculateHandingFee();

        }

        /// <summary>
        /// 重新计算手提费
        /// </summary>
        public void CalculateHandingFee()
        {

            // Builds a formula text, not a number: Wt as stored, "×", the unit fee, " = ", and the
            // product. Both fee numbers pass through RoundAsStringWithDecimalExactly with 2
            // digits. For example, Wt 0.92 and unit fee 30 give a product of 27.6. If either input
            // is empty, HandingFee is left as it was; the weight recalculations blank it before
            // calling.
            if (!string.IsNullOrWhiteSpace(this.HandingUnitFee) && !string.IsNullOrWhiteSpace(Wt))
            {
                double wt = Convert.ToDouble(Wt);
                HandingFee = Wt + "×" + MathCalculateUtil.RoundAsStringWithDecimalExactly(Convert.ToDouble(HandingUnitFee), 2) + " = " + MathCalculateUtil.RoundAsStringWithDecimalExactly(wt * Convert.ToDouble(HandingUnitFee), 2);
            }
        }


        public string InitNetWeight
        {
            set
            {
                _netWeight = value;
                if (!string.IsNullOrWhiteSpace(_netWeight))
                {
                    try
                    {
                        double netWeight = Convert.ToDouble(value);

                        if (TenantConfig.GetProductWeightUnit() == TenantConfig.WeightUnitSj) //斤计价
                        {
                            double netWeightUnitAsCatty = MathCalculateUtil.Round(netWeight * 2, 2);
                            Sj = netWeightUnitAsCatty + "斤/" + MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
                        }
                        else
                        {
                            Sj = MathCalculateUtil.Round(netWeight / 1000.0, 4) + "t";//实计
                        }

                    }
                    catch (Exception e)
                    {

                    }
                }
            }

        }


        /// <summary>
        /// 净重 单位：kg
        /// </summary>
        public string NetWeight
        {
            get
            {

                return _netWeight;
            }
            set
            {
                // Plain store and notify. The calculators write it, and CalculateAfterPriceChanged
                // reads it.
                _netWeight = value;
                OnPropertyChanged("NetWeight");
            }

        }

        public string MinusWeight
        {
            get
            {

                return _minusWeight;
            }
            set
            {
                _minusWeight = value;
                OnPropertyChanged("MinusWeight");
            }


        }


        /// <summary>
        /// 实计吨 单位：t
        /// </summary>
        public string Sj
        {
            get
            {
                return _sj;
            }
            set
            {
                _sj = value;
                OnPropertyChanged("Sj");
            }


        }


        public string Money
        {
            get
            {
                return _money;
            }
            set
            {
                _money = value;

                OnPropertyChanged("Money");
            }


        }


        /// <summary>
        /// Stores the weight without recalculation or notification and derives only Wt, weight/1000
        /// to four places. Unparsable text is caught and ignored, leaving Wt unchanged.
        /// </summary>
        public string InitWeight
        {
            set
            {
                _weight = value;
                if (!string.IsNullOrWhiteSpace(_weight))
                {
                    try
                    {
                        double weight = Convert.ToDouble(value);
                        Wt = MathCalculateUtil.RoundAsString(weight / 1000.0, 4);
                    }
                    catch (Exception e)
                    {

                    }
                }
            }
        }

        public string Weight
        {
            get
            {
                return _weight;
            }
            set
            {
                // Applies the same normalize-and-cap as the other weights, then the single-weight
                // recalculation.
                value = InputCheck.MakeDoubleValue(value);

                double w = 0;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    w = Convert.ToDouble(value);
                    if (w >= MaxWeight)
                    {
                        value = Convert.ToString(MaxWeight);
                    }
                }

                _weight = value;

                CalculateAfterWeightChanged();

                OnPropertyChanged("Weight");
            }


        }

        /// <summary>
        /// Label text; the TareWeight setter switches it and ResetData restores it.
        /// </summary>
        public string ButtonName
        {
            get
            {
                return _buttonName;
            }
            set
            {
                _buttonName = value;

                OnPropertyChanged("ButtonName");
            }
        }

        public bool IsShowSaveButton
        {
            get
            {
                return _isShowSaveButton;
            }
            set
            {
                _isShowSaveButton = value;
                OnPropertyChanged("IsShowSaveButton");
            }
        }

        /// <summary>
        /// Plain flag with no change notification.
        /// </summary>
        private bool _isZf = false;

        public bool IsZf
        {
            get => _isZf;
            set => _isZf = value;
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }


        }

        public string CjDesc
        {
            get
            {
                return _cjDesc;
            }
            set
            {
                _cjDesc = value;

                OnPropertyChanged("CjDesc");
            }
        }

        public bool IsOnModifying
        {
            get
            {
                return _isOnModifying;
            }
            set
            {
                _isOnModifying = value;
                OnPropertyChanged("IsOnModifying");
            }
        }

        public string CzDesc
        {
            get
            {
                return _czDesc;
            }
            set
            {
                _czDesc = value;
                OnPropertyChanged("CzDesc");
            }
        }



        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        private void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] String propertyName = null)
        {
            // The handler is copied to a local first, so an unsubscribe on another thread between
            // the null check and the call cannot leave a null delegate.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
