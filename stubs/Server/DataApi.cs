// Stand-in for the HTTP data servers behind the app's data clients (news, financials, company profiles, corporate
// actions, spark lines and the composite chart, broker acc/dist and the broker list, stock notes, feedback and price
// alerts): one handler per address, answering from data/*.json, its own state and the simulated market.
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace POST.Server;

public static class DataApi
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly string[] Boards = { "RG", "NG", "TN", "ALL" };

    public static void Register(HttpServer http, Market market)
    {
        JToken Load(string file) => JToken.Parse(File.ReadAllText(Path.Combine(market.DataDir, file)));
        HttpAnswer Text(string body, int status = 200) => new(status, body, "text/plain");
        JObject Body(HttpRequestData r) => JObject.Parse(r.Body);
        string[] stockCodes;
        lock (market.Sync) stockCodes = market.Stocks.Keys.ToArray();

        // News: each internal category, the external list (without the article text) and each article.
        var news = Load("news.json");
        foreach (var category in ((JObject)news["internal"]).Properties())
        {
            http.Map("GET", "/api/v1/news/" + category.Name, _ => HttpAnswer.Json(new { Result = category.Value }));
            // Each item's document, at its FileName on every host the app names.
            foreach (var item in category.Value)
                http.Map("GET", (string)item["FileName"], _ => new HttpAnswer(200, $"<html><body><h1>{item["Title"]}</h1>{item["Notes"]}</body></html>", "text/html"));
        }
        var external = (JArray)news["external"];
        http.Map("GET", "/api/v1/news/newslist", _ => HttpAnswer.Json(new { Result = external.Select(n => new JObject(((JObject)n).Properties().Where(p => p.Name != "Content"))) }));
        foreach (var article in external)
            http.Map("GET", "/api/v1/news/newsdetail/" + article["MessageNo"], _ => HttpAnswer.Json(new { Result = new[] { article } }));

        // Financial reports, newest first: one quarter of each year (3m..12m), the most recent quarter's (auto) or all.
        var months = new Dictionary<string, int> { ["3m"] = 3, ["6m"] = 6, ["9m"] = 9, ["12m"] = 12, ["auto"] = -1, ["every"] = 0 };
        foreach (var stock in ((JObject)Load("financials.json")).Properties())
        {
            var reports = stock.Value["Reports"].Select(r => Report((JObject)r, (bool)stock.Value["IsFinanceCompany"])).OrderByDescending(PeriodKey).ToList();
            foreach (var (mode, month) in months)
                http.Map("GET", $"/api/v1/finance/newFR/{mode}/{stock.Name}", _ =>
                {
                    var m = month == -1 ? PeriodKey(reports[0]) % 100 : month;
                    return HttpAnswer.Json(new { Reports = reports.Where(r => m == 0 || PeriodKey(r) % 100 == m) });
                });
        }

        foreach (var profile in ((JObject)Load("profiles.json")).Properties())
            http.Map("GET", "/companyprofile/" + profile.Name, _ => HttpAnswer.Json(profile.Value));

        var actions = (JObject)Load("corporate-actions.json");
        foreach (var code in stockCodes.Union(actions.Properties().Select(p => p.Name), StringComparer.OrdinalIgnoreCase))
            http.Map("GET", "/api/v1/news/corpact/" + code.ToUpperInvariant(), _ => HttpAnswer.Json(actions[code.ToUpperInvariant()] ?? new JArray()));

        // Charts from the market's one-minute bars. The app adds 7 hours to the composite's UTC dates.
        http.Map("GET", "/api/v1/chart/mobile/1min/COMPOSITE", _ =>
        {
            lock (market.Sync)
                return HttpAnswer.Json(market.Indices["COMPOSITE"].MinuteBars.Select(b => new { Date = DateTime.SpecifyKind(b.Time.AddHours(-7), DateTimeKind.Utc), b.Open, b.High, b.Low, b.Close }));
        });
        HttpAnswer Spark(HttpRequestData req, int minutes)
        {
            var codes = (req.Query["code"] ?? "").Split(',');
            lock (market.Sync)
                return HttpAnswer.Json(codes.Where(market.Stocks.ContainsKey).Select(c => market.Stocks[c]).Select(s => new { StockCode = s.Code, s.Previous, Closes = Closes(s.MinuteBars, minutes) }));
        }
        http.Map("GET", "/chart/sparkline", r => Spark(r, 1));
        http.Map("GET", "/mobilex/v1/chart/spark10min", r => Spark(r, 10));

        // Each broker's bought and sold shares and value of one stock between two dates ("yyyy-MM-dd" or "yyyyMMdd"),
        // optionally of one investor type (fd: D or F) and board; records end with '#'.
        http.Map("GET", "/bdrD", req =>
        {
            var q = req.Query;
            var days = new[] { q["start"], q["end"] }.Select(d => DateTime.ParseExact(d ?? "", new[] { "yyyy-MM-dd", "yyyyMMdd" }, Inv, DateTimeStyles.None)).ToArray();
            var text = new StringBuilder();
            lock (market.Sync)
            {
                if (!market.Stocks.TryGetValue(q["stock"] ?? "", out var stock))
                    return Text("stock not found", 404);
                var trades = stock.Trades.Where(t => t.Time.Date >= days[0] && t.Time.Date <= days[1] && (q["board"] == null || t.Board == q["board"])).ToList();
                var buys = trades.Where(t => q["fd"] == null || t.BuyerType == q["fd"]).ToLookup(t => t.BuyerCode);
                var sells = trades.Where(t => q["fd"] == null || t.SellerType == q["fd"]).ToLookup(t => t.SellerCode);
                long Shares(IEnumerable<TradeRecord> ts) => ts.Sum(t => t.Lots * stock.SharesPerLot);
                string Value(IEnumerable<TradeRecord> ts) => ts.Sum(t => t.Price * t.Lots * stock.SharesPerLot).ToString(Inv);
                foreach (var code in buys.Select(g => g.Key).Union(sells.Select(g => g.Key)).OrderBy(c => c))
                {
                    var (b, s) = (buys[code], sells[code]);
                    text.Append(JsonConvert.SerializeObject(new { code, selltvol = Shares(s).ToString(Inv), selltval = Value(s), buytvol = Shares(b).ToString(Inv), buytval = Value(b),
                        netvol = (Shares(b) - Shares(s)).ToString(Inv) })).Append('#');
                }
            }
            return Text(text.ToString());
        });

        // The broker list, one record per broker and market, scanned by the client's pattern.
        http.Map("GET", "/mi2/marketInfoData", req =>
        {
            if (req.Query["request"] != "brokerInit")
                return Text("unknown request", 400);
            lock (market.Sync)
                return HttpAnswer.Json(market.Brokers.Values.OrderBy(b => b.Code).SelectMany(b => Boards.Select(m => new { data = new object[] { b.Code, b.Name, b.Type }, id = b.Code + "." + m })));
        });

        var notes = (JObject)Load("notes.json");
        http.Map("POST", "/p4/stocknote/", req =>
        {
            var code = (string)Body(req)["stockid"] ?? "";
            lock (market.Sync)
                if (!market.Stocks.ContainsKey(code))
                    return Text("stock not found", 404);
            return HttpAnswer.Json(new { stockid = code.ToUpperInvariant(), note = (string)notes[code.ToUpperInvariant()] ?? "" });
        });

        var feedback = new List<(string User, string Text, string Device)>();
        http.Map("POST", "/mobilex/v1/util/feedback", req =>
        {
            var form = req.Form;
            if (string.IsNullOrWhiteSpace(form["feedbackText"]))
                return Text("feedback is empty", 400);
            lock (feedback)
            {
                feedback.Add((form["userID"], form["feedbackText"], $"{form["deviceType"]} {form["os"]} {form["osVersion"]} {form["deviceID"]} app {form["appVersion"]}"));
                return Text($"Feedback {feedback.Count} received: {form["feedbackText"]}");
            }
        });

        // Price alerts per user: noticetype "1" is price at or above, "2" at or below.
        var alerts = new Dictionary<string, List<JObject>>();
        var devices = new Dictionary<string, (string FirebaseId, string BundleId)>();
        var lastNoticeId = 0;
        http.Map("POST", "/p4/regdevice/", req =>
        {
            var body = Body(req);
            if (string.IsNullOrEmpty((string)body["userid"]) || string.IsNullOrEmpty((string)body["firebaseid"]))
                return Text("false", 400);
            lock (alerts)
                devices[(string)body["userid"]] = ((string)body["firebaseid"], (string)body["bundleid"]);
            return Text("true");
        });
        http.Map("POST", "/p4/noticelist/", req =>
        {
            lock (alerts)
                return HttpAnswer.Json(new { notices = alerts.GetValueOrDefault((string)Body(req)["userid"] ?? "") ?? new List<JObject>() });
        });
        http.Map("POST", "/p4/addnotice/", req =>
        {
            var body = Body(req);
            var (user, code, type) = ((string)body["userid"], ((string)body["stockid"] ?? "").ToUpperInvariant(), (string)body["noticetype"]);
            var label = type == "1" ? "Price >=" : type == "2" ? "Price <=" : null;
            bool known;
            lock (market.Sync) known = market.Stocks.ContainsKey(code);
            if (string.IsNullOrEmpty(user) || !known || label == null || !decimal.TryParse((string)body["price"], NumberStyles.Number, Inv, out var price))
                return Text("false", 400);
            lock (alerts)
            {
                var notice = new JObject { ["noticeid"] = (++lastNoticeId).ToString(Inv), ["stockid"] = code, ["noticetype"] = type, ["price"] = price, ["ConditionLabel"] = label };
                (alerts.TryGetValue(user, out var list) ? list : alerts[user] = new List<JObject>()).Add(notice);
                return Text((string)notice["noticeid"]);
            }
        });
        // An alert is triggered by the first trade at or beyond its price; the list then marks it.
        market.Traded += trade =>
        {
            lock (alerts)
                foreach (var notice in alerts.Values.SelectMany(list => list).Where(n => (string)n["stockid"] == trade.StockCode && n["triggered"] == null))
                    if ((string)notice["noticetype"] == "1" ? trade.Price >= (decimal)notice["price"] : trade.Price <= (decimal)notice["price"])
                        notice["triggered"] = true;
        };
        http.Map("POST", "/p4/deletenotice/", req =>
        {
            var body = Body(req);
            lock (alerts)
                return Text(alerts.TryGetValue((string)body["userid"] ?? "", out var list) && list.RemoveAll(n => (string)n["noticeid"] == (string)body["noticeid"]) > 0 ? "true" : "false");
        });
    }

    static int PeriodKey(JObject report)
    {
        var parts = ((string)report["Period"]).Split('|');
        return int.Parse(parts[0], Inv) * 100 + int.Parse(parts[1], Inv);
    }

    /// <summary>A report from the data file's figures, adding the per-share figures and ratios they give.</summary>
    static JObject Report(JObject raw, bool isFinanceCompany)
    {
        var data = (JObject)raw.DeepClone();
        data.Remove("Period");
        decimal? Get(string key) => (decimal?)data[key];
        void Set(string key, decimal? value) { if (value != null) data[key] = Math.Round(value.Value, 2); }
        var (price, shares, equity) = (Get("LastPrice"), Get("OutstandingShares_Million"), Get("TotalEquity_Million"));
        var profit = Get("CumulativeNetProfit_Million");
        var yearProfit = profit * 12 / (PeriodKey(raw) % 100);
        Set("MarketCapitalization_Million", price * shares);
        Set("BookValuePerShare", equity / shares);
        Set("CumulativeEarningsPerShare", profit / shares);
        Set("EarningsPerShareAnnualized", yearProfit / shares);
        Set("PriceToEarningsRatio", price * shares / yearProfit);
        Set("PriceToBookValueRatio", price * shares / equity);
        Set("ReturnOnEquity_Percent", yearProfit / equity * 100);
        Set("ReturnOnAsset_Percent", yearProfit / Get("TotalAsset_Million") * 100);
        Set("DebtEquityRatio_Percent", Get("TotalLiabilities_Million") / equity * 100);
        return new JObject { ["Period"] = raw["Period"], ["IsFinanceCompany"] = isFinanceCompany, ["Data"] = data };
    }

    /// <summary>The last close of each slot of the given minutes since the first bar's slot; null where none traded.</summary>
    static decimal?[] Closes(List<Bar> bars, int minutes)
    {
        if (bars.Count == 0)
            return Array.Empty<decimal?>();
        int Slot(DateTime t) => (int)(t.TimeOfDay.TotalMinutes / minutes);
        var first = Slot(bars[0].Time);
        var closes = new decimal?[Slot(bars[^1].Time) - first + 1];
        foreach (var bar in bars)
            closes[Slot(bar.Time) - first] = bar.Close;
        return closes;
    }
}
