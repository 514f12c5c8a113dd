/*
 * Checks a stored serial-number setting against the store URLs to decide whether the plugin is
 * registered or expired, and holds the name and date constants that check uses. TestDataPlugin
 * runs the check from its constructor and again on each RefreshRegisterAsync call, which resets
 * the public results, reads the setting, stops early on two fixed values and otherwise hands over
 * to NeedRegister0. That method may read a date prefix from the serial, then tries each store's
 * normalized URL and finally the current host through IsSiteRegister, which compares DecodeString
 * output with the serial.
 */
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Stores;
using Nop.Core.Infrastructure;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Stores;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Misc.CustomerInterests.Logger
{
    public class TestDataPlugin
    {
        /// <summary>
        /// The trimmed serial-number setting as last read; it is empty when the setting is missing
        /// or blank.
        /// </summary>
        private string ResultData;
        /// <summary>
        /// The URL last tested: the raw first-store URL on the EF shortcut, otherwise a value
        /// normalized by GetTrimUrl.
        /// </summary>
        public string StoreUrl;
        public bool IsRegisted;
        public bool IsExpired;
        /// <summary>
        /// Set only on the failure branches of the date prefix; it stays empty when no URL matches.
        /// </summary>
        public string ErrorMessage = "";
        public TestDataPlugin()
        {
            // Blocks until the first check completes, so the result fields are filled as soon as
            // the object is built.
            this.RefreshRegisterAsync().Wait();
        }
        public async Task RefreshRegisterAsync()
        {
            // The results are reset so that a refresh never keeps a result from an earlier call.
            this.StoreUrl = "";
            this.IsRegisted = false;
            this.IsExpired = false;
            this.ErrorMessage = "";

            var _settingService = EngineContext.Current.Resolve<ISettingService>();
            // Without a setting service the method returns with every result at its reset value,
            // so the plugin counts as not registered.
            if (_settingService == null)
            {
                return;
            }
            var getOptions = await _settingService.GetSettingByKeyAsync<string>(PluginLog.SystemName3);
            // A missing or blank setting becomes an empty string, which matches neither fixed
            // value and goes on to the URL check.
            if (string.IsNullOrWhiteSpace(getOptions))
            {
                getOptions = "";
            }
            this.ResultData = getOptions.Trim();
            // Either of these two exact, case-sensitive values ends the check early; IsRegisted
            // stays false and no URL is examined.
            if (this.ResultData.Equals($"WK{PluginLog.SystemName4}596"))
            {
                //لا يحتاج الربط
                return;
            }
            if (this.ResultData.Equals($"NRE{PluginLog.SystemName2All}53596"))
            {
                //لا يحتاج الربط
                return;
            }
            await this.NeedRegister0();
        }
        private string GetTrimUrl(string Url)
        {
            Url = (Url ?? "").Trim().ToLower();
            if (Url.StartsWith("/"))
            {
                Url = Url.Substring(1);
            }
            Url = Url.Replace("http://", "").Replace("https://", "");
            if (Url.EndsWith("/"))
            {
                Url = Url.Substring(0, Url.Length - 1);
            }
            if (Url.StartsWith("www."))
            {
                Url = Url.Substring(4, Url.Length - 4);
            }
            if (string.IsNullOrEmpty(Url))
            {
                Url = "";
            }
            return Url.Trim();
        }
        private async Task NeedRegister0()
        {
            // The stores are loaded once and reused by the first-store shortcut and by the URL
            // loop.
            var getStorelist = await EngineContext.Current.Resolve<IStoreService>().GetAllStoresAsync();
            var InputData = this.ResultData;
            var CheckDateString = "";
            // A serial that starts with RY and is at least 12 characters long carries a prefix:
            // two characters of day at offset 2, two of month at 4, four of year at 6 and a
            // two-character marker at 10.
            if (!string.IsNullOrWhiteSpace(InputData) && InputData.StartsWith("RY") && InputData.Length >= 2 + 2 + 2 + 4 + 2)
            {
                var Xxx = InputData.Substring(2 + 2 + 2 + 4, 2);
                // Only the markers wT and EF turn on the date handling; any other marker leaves
                // the whole serial as the code string, with no date.
                if (Xxx.Equals("wT") || Xxx.Equals("EF"))
                {
                    var dayN = 0;
                    var monthN = 0;
                    var yearN = 0;
                    if (int.TryParse(InputData.Substring(2, 2), out dayN) && int.TryParse(InputData.Substring(2 + 2, 2), out monthN) && int.TryParse(InputData.Substring(2 + 2 + 2, 4), out yearN))
                    {
                        // A zero in any part is rejected as an invalid licence, but the URL loop
                        // still runs afterwards with the full serial and no date.
                        if (dayN == 0 || monthN == 0 || yearN == 0)
                        {
                            this.IsRegisted = false;
                            this.ErrorMessage = "Invalid license, try reinstalling the plugin";
                        }
                        else
                        {
                            // Fixed offsets are subtracted from each part before the date is
                            // built.
                            dayN = dayN - 36;
                            monthN = monthN - 32;
                            yearN = yearN - 4136;
                            DateTime? dateTimeStart = null;
                            // An out-of-range day, month or year makes the constructor throw; the
                            // catch turns that into a null date and a licence-period error.
                            try
                            {
                                dateTimeStart = new DateTime(yearN, monthN, dayN);
                            }
                            catch { dateTimeStart = null; }
                            if (dateTimeStart == null)
                            {
                                this.ErrorMessage = $"{PluginLog.SystemName2} : License period exceeded";
                                this.IsRegisted = false;
                            }
                            else
                            {
                                var OneYearDate = dateTimeStart.Value;
                                OneYearDate = OneYearDate.AddYears(1);
                                // The licence counts as expired when its start date plus one year
                                // and two days is still before NopCommerceReleaseDate; the method
                                // then returns at once and skips the URL check.
                                if (OneYearDate.AddDays(2) < PluginLog.NopCommerceReleaseDate)
                                {
                                    this.ErrorMessage = "Sorry, your plugin license has expired (1) ";
                                    this.IsRegisted = false;
                                    this.IsExpired = true;
                                    return;
                                }
                                // With the EF marker the plugin is registered without any URL
                                // match; it returns when the first store has a non-blank URL, and
                                // otherwise stays registered whatever the URL check finds.
                                if (Xxx.Equals("EF"))
                                {
                                    this.IsRegisted = true;
                                    var FirstStore = getStorelist.FirstOrDefault();
                                    if (FirstStore != null && !string.IsNullOrWhiteSpace(FirstStore.Url))
                                    {
                                        this.StoreUrl = FirstStore.Url;
                                        return;
                                    }

                                    }
                                    // The 12-character prefix is removed so that only the rest of
                                    // the serial is compared, and the start date in yyMMdd form
                                    // becomes the start of the key passed to DecodeString.
                                    InputData = InputData.Substring(2 + 2 + 2 + 4 + 2);
                                CheckDateString = dateTimeStart.Value.ToString("yyMMdd");
                            }
                        }
                    }
                    else
                    {
                        this.IsRegisted = false;
                        this.ErrorMessage = "Invalid license format, try reinstalling the plugin";
                    }
                }
            }

            // Each store with a non-blank URL is tried in turn; the first match sets IsRegisted
            // and stops the loop.
            foreach (var onSt in getStorelist)
            {
                if (!string.IsNullOrWhiteSpace(onSt.Url))
                {
                    this.StoreUrl = GetTrimUrl(onSt.Url);
                    if (this.IsSiteRegister(this.StoreUrl.ToCharArray(), InputData, CheckDateString))
                    {
                        this.IsRegisted = true;
                        break;
                    }
                }
            }
            // If no store URL matches, the current request host is normalized and tried last, and
            // StoreUrl holds that host whatever the outcome.
            if (!this.IsRegisted)
            {
                var fullUrl = EngineContext.Current.Resolve<IWebHelper>().GetStoreHost(false);
                this.StoreUrl = GetTrimUrl(fullUrl);
                if (this.IsSiteRegister(this.StoreUrl.ToCharArray(), InputData, CheckDateString))
                {
                    this.IsRegisted = true;
                    return;
                }
            }
        }
        /// <summary>
        /// Produces one digit per URL character by XORing the character's code with the key
        /// character at the same position, or with 'F' once the key runs out, and keeping only the
        /// last decimal digit; for example 'a' (97) XOR 'F' (70) is 39, giving "9". The output is
        /// as long as the URL.
        /// </summary>
        private string DecodeString(char[] Url, char[] CodeStr)
        {
            var resText = new StringBuilder();
            short i = 0;
            for (; i < Url.Length; i++)
            {
                string digit;
                if (i < CodeStr.Length)
                {
                    digit = (Url[i] ^ CodeStr[i]).ToString();
                }
                else
                {
                    digit = (Url[i] ^ 'F').ToString();
                }

                resText.Append(digit.Last());
            }
            return resText.ToString();
        }
        /// <summary>
        /// Accepts the URL when its digit string equals the code string, ignoring case, under
        /// either of two keys: the date string followed by SystemName2, or the date string followed
        /// by SystemName2All; with no date the keys are the product names alone.
        /// </summary>
        private bool IsSiteRegister(char[] Url, string CodeString, string InitialDate)
        {
            if (DecodeString(Url, (InitialDate + PluginLog.SystemName2).ToCharArray()).Equals(CodeString, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            if (DecodeString(Url, (InitialDate + PluginLog.SystemName2All).ToCharArray()).Equals(CodeString, StringComparison.InvariantCultureIgnoreCase))
            {
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The plug-in's names and dates
    /// </summary>
    public static class PluginLog
    {
        /// <summary>
        /// The plug-in's system name and folder
        /// </summary>
        public const string SystemName = "Misc.CustomerInterests";

        /// <summary>
        /// The product name in the licence
        /// </summary>
        public const string SystemName2 = "CustomerInterests";

        /// <summary>
        /// The company and product name in the licence
        /// </summary>
        public const string SystemName2All = "MelveVo.CustomerInterests";

        /// <summary>
        /// The setting key of the serial number (CustomerInterestsSettings.SerialNumber)
        /// </summary>
        public const string SystemName3 = "customerinterestssettings.serialnumber";

        /// <summary>
        /// The company name in the licence
        /// </summary>
        public const string SystemName4 = "MelveVo";

        /// <summary>
        /// The release date of the nopCommerce version the plug-in is built for
        /// </summary>
        public static readonly DateTime NopCommerceReleaseDate = new DateTime(2024, 3, 19);
    }
}
