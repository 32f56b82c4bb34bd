/*
 * Shows a popup currency converter that turns the amount typed in TxtBase from the base code
 * chosen in PickerBase into the target code chosen in PickerTarget, and writes the result to
 * TxtTarget. While the page is shown, it subscribes to Store.CurrencyByCode, and each emitted set
 * of pairs refills two rate tables (pairs whose Code contains "USD", and all other pairs) and adds
 * new codes to the shared picker list. CalculateRate reads these tables and runs after each rate
 * update, text edit or picker change. Subscriptions are made in OnAppearing and disposed in
 * OnDisappearing.
 */
using Redux;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using POST.Models;
using POST.Services;
using Rg.Plugins.Popup.Services;
using System.Collections.ObjectModel;

namespace POST.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrCalculatorDialog : PopupPage
    {

        /// <summary>
        /// Holds the Store subscriptions opened in OnAppearing so OnDisappearing can dispose them;
        /// clearing the list keeps a later re-show from disposing them twice.
        /// </summary>
        readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        /// <summary>
        /// Rates from pairs whose Code contains "USD", keyed by currency code and seeded with USD =
        /// 1.
        /// </summary>
        Dictionary<string, decimal> dictBaseUsd;
        /// <summary>
        /// Rates from all other pairs, seeded with IDR = 1.
        /// </summary>
        Dictionary<string, decimal> dictBaseIdr;
        /// <summary>
        /// One collection backs both pickers, so each code that UpdateDictBase appends appears in
        /// both lists.
        /// </summary>
        ObservableCollection<string> lstCurrCode;

        string strBaseCode;
        string strTargetCode;
       

        /// <summary>
        /// The two codes are only stored here and become the picker selections in OnAppearing.
        /// </summary>
        public CurrCalculatorDialog(string strBaseCode, string strTargetCode)
        {
            InitializeComponent();

            this.lstCurrCode = new ObservableCollection<string>{ "IDR", "USD" };
            this.dictBaseIdr = new Dictionary<string, decimal>();
            this.dictBaseIdr.Add("IDR", 1);
            this.dictBaseUsd = new Dictionary<string, decimal>();
            this.dictBaseUsd.Add("USD", 1);

            this.PickerBase.ItemsSource = lstCurrCode;
            this.PickerTarget.ItemsSource = lstCurrCode;

            this.strBaseCode = strBaseCode;
            this.strTargetCode = strTargetCode;
           
        }

        #region -- Overrides --

        protected override Task OnAppearingAnimationEnd()
        {
            // Fades the popup content to half opacity once the appearing animation ends.
            return Content.FadeTo(0.5, 250);
        }

        protected override Task OnDisappearingAnimationBegin()
        {
            // Restores full opacity before the popup starts to disappear.
            return Content.FadeTo(1, 250);
        }

        protected override bool OnBackButtonPressed()
        {
            return base.OnBackButtonPressed();
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false leaves closing to CloseAllPopup, which pops every open popup and not
            // only this one.
            CloseAllPopup();
            return false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The sort key rotates codes longer than three characters unless they start with
            // "USD": "ABCIDR" sorts as "IDRABC", which groups pairs by their last three letters.
            _observers.Add((Store.CurrencyByCode)
                .Select(currencyByCode => currencyByCode.Values
                .OrderBy(currency => currency.Code.StartsWith("USD") ? currency.Code : (currency.Code.Length <= 3 ? currency.Code : currency.Code.Substring(3) + currency.Code.Substring(0, 3)))
                .ToList())
                .Subscribe(currencies =>
                {
                    this.UpdateDictBase(currencies);
                    return;
                }));

            // These assignments raise the pickers' SelectedIndexChanged handlers, which copy the
            // selection back into the code fields and recalculate.
            this.PickerBase.SelectedItem = this.strBaseCode;
            this.PickerTarget.SelectedItem = this.strTargetCode;

            // Setting the text raises TxtBase_TextChanged, so a result is shown for an amount of
            // one.
            this.TxtBase.Text = "1";
        }

        protected override void OnDisappearing()
        {
            foreach (IDisposable observer in _observers)
                observer.Dispose();
            _observers.Clear();

            base.OnDisappearing();
        }

        #endregion -- Overrides --

        #region -- private Function --

        /// <summary>
        /// For each pair, stores 1/Last under NumeratorCode when the denominator is the table's own
        /// currency, and otherwise stores Last under DenominatorCode. For example, a
        /// USD-denominated pair with Last 4 stores 0.25. A repeated code overwrites the earlier
        /// rate, so the last pair in the list wins.
        /// </summary>
        private void UpdateDictBase(List<Models.Currency> lstCurr)
        {
            string base_Curr_Code = "";
            decimal base_Curr_Rate_to_IDR = 0;
            

            foreach (var kv in lstCurr)
            {
                // Any code containing "USD" goes to the USD table, even when the pair is also
                // quoted against IDR.
                if (kv.Code.Contains("USD"))
                {
                    if(kv.DenominatorCode == "USD")
                    {
                        base_Curr_Code = kv.NumeratorCode;
                        base_Curr_Rate_to_IDR = 1 / kv.Last;
                    } else
                    {
                        base_Curr_Code = kv.DenominatorCode;
                        base_Curr_Rate_to_IDR = kv.Last;
                    }


                    if (!dictBaseUsd.ContainsKey(base_Curr_Code))
                        dictBaseUsd.Add(base_Curr_Code, base_Curr_Rate_to_IDR);
                    else dictBaseUsd[base_Curr_Code] = base_Curr_Rate_to_IDR;
                    
                } else
                {
                    if (kv.DenominatorCode == "IDR")
                    {
                        base_Curr_Code = kv.NumeratorCode;
                        base_Curr_Rate_to_IDR = 1 / kv.Last;
                    }
                    else
                    {
                        base_Curr_Code = kv.DenominatorCode;
                        base_Curr_Rate_to_IDR = kv.Last;
                    }


                    if (!dictBaseIdr.ContainsKey(base_Curr_Code))
                        dictBaseIdr.Add(base_Curr_Code, base_Curr_Rate_to_IDR);
                    else dictBaseIdr[base_Curr_Code] = base_Curr_Rate_to_IDR;
                }


                // New codes are appended at the end of the picker list, after IDR and USD, in the
                // sorted order of the stream.
                if (!this.lstCurrCode.Contains(base_Curr_Code))
                    this.lstCurrCode.Add(base_Curr_Code);
            }

            // Recalculates once after all pairs are applied, so the shown result uses the complete
            // tables.
            this.CalculateRate();
        }
        #endregion -- private Function --

        void TxtBase_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
        {
            // Setting Text raises this handler again with the shortened text, so CalculateRate
            // runs for both values.
            if (e.NewTextValue.Length > 13)
                this.TxtBase.Text = this.TxtBase.Text.Remove(13);
            this.CalculateRate();
        }


        void PickerBase_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.strBaseCode = this.PickerBase.SelectedItem?.ToString();
            this.CalculateRate();
        }

        void PickerTarget_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.strTargetCode = this.PickerTarget.SelectedItem?.ToString();
            this.CalculateRate();
        }

        private async void CloseAllPopup()
        {
            if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                await PopupNavigation.Instance.PopAllAsync();
        }

        private void BtnClose_Clicked(object sender, EventArgs e)
        {
            this.CloseAllPopup();
        }

        private void BtnChange_Clicked(object sender, System.EventArgs e)
        {
            // Swapping needs both selections.
            if (this.PickerBase.SelectedItem == null || this.PickerTarget.SelectedItem == null)
                return;

            string strTempCode = this.PickerBase.SelectedItem.ToString();

            // Each assignment raises its picker handler, so CalculateRate runs after this line
            // with the base and target briefly equal; the next line's handler then overwrites that
            // result.
            this.PickerBase.SelectedItem = this.PickerTarget.SelectedItem.ToString();
            this.PickerTarget.SelectedItem = strTempCode;
        }

        private void CalculateRate()
        {
            // With no amount or no chosen code, the previous TxtTarget value stays as it was.
            if (string.IsNullOrEmpty(this.TxtBase.Text) || string.IsNullOrEmpty(this.strBaseCode) || string.IsNullOrEmpty(this.strTargetCode))
                return;

            decimal TRate = 0;
            decimal CalcBase;

            // When both codes are in one table, the factor is target rate over base rate: IDR
            // table entries IDR = 1 and ABC = 0.5 give 0.5 for IDR to ABC.
            if(dictBaseIdr.ContainsKey(this.strBaseCode) && dictBaseIdr.ContainsKey(this.strTargetCode))
            {
                TRate = dictBaseIdr[this.strTargetCode] / dictBaseIdr[this.strBaseCode];
            }
            else if (dictBaseUsd.ContainsKey(this.strBaseCode) && dictBaseUsd.ContainsKey(this.strTargetCode))
            {
                TRate = dictBaseUsd[this.strTargetCode] / dictBaseUsd[this.strBaseCode];
            } else
            {
                // Cross-table case: the base rate is converted into the target's table through an
                // IDR/USD factor, taken directly or derived from the other table's IDR and USD
                // entries.
                decimal IDR_TO_USD = 0;
                if (dictBaseUsd.ContainsKey(this.strTargetCode))
                {
                    if (!dictBaseIdr.TryGetValue("USD", out IDR_TO_USD))
                    {
                        decimal USD_RATE, IDR_RATE;
                        if (dictBaseUsd.TryGetValue("USD", out USD_RATE)  && dictBaseUsd.TryGetValue("IDR", out IDR_RATE)){
                            IDR_TO_USD = USD_RATE / IDR_RATE;
                        } else
                        {
                            this.TxtTarget.Text = "NaN";
                            return;
                        }
                    }

                    // Example: dictBaseIdr["USD"] = 2 and base rate 4 give CalcBase 2; a target
                    // rate of 3 then gives 3 / 2 = 1.5.
                    CalcBase = dictBaseIdr[this.strBaseCode] / IDR_TO_USD;

                    TRate = dictBaseUsd[this.strTargetCode] / CalcBase;
                } else
                {
                    decimal IDR_TO_USD_RATE;
                    if (!dictBaseUsd.TryGetValue("IDR", out IDR_TO_USD_RATE))
                    {
                        decimal IDR_RATE, USD_RATE;
                        if (dictBaseIdr.TryGetValue("IDR", out IDR_RATE) && dictBaseIdr.TryGetValue("USD", out USD_RATE))
                        {
                            IDR_TO_USD_RATE = IDR_RATE / USD_RATE;
                        } else
                        {
                            this.TxtTarget.Text = "NaN";
                            return;
                        }
                    }
                 
                    // Mirrors the branch above with the tables swapped, for a target found only in
                    // the IDR table.
                    CalcBase = dictBaseUsd[this.strBaseCode] / IDR_TO_USD_RATE;

                    TRate = dictBaseIdr[this.strTargetCode] / CalcBase;
                }
            }


            // An amount that cannot be parsed leaves Base at zero, so the result shows "0" and not
            // an error.
            decimal.TryParse(this.TxtBase.Text, out decimal Base);

            try
            {
                // Decimal multiplication throws OverflowException when the product is too large,
                // and the catch then shows "NaN".
                TRate = Base * TRate;

                // N4 always prints four decimals, so trimming zeros and then the decimal separator
                // touches only the fraction: 15000 gives "15,000.0000", then "15,000".
                this.TxtTarget.Text = TRate.ToString("N4").TrimEnd('0').TrimEnd(System.Globalization.NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.ToCharArray());

            } catch(Exception)
            {
                // "NaN" is also written when the IDR/USD factor cannot be found.
                this.TxtTarget.Text = "NaN";
            }

        }
    }
}
