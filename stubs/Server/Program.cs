// Stands in for the company's server (the back end of the FenreLio app): the 27 requests of
// gaps/server-protocol.md, answered from state kept in memory and seeded from data.json.
// Start: dotnet run --project stubs/Server [--urls http://host:port]  (default http://localhost:5080)
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using FenreLio.Server;

var opts = new JsonSerializerOptions { IncludeFields = true, Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping, Converters = { new DateConverter() } };
var data = JsonSerializer.Deserialize<Seed>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "data.json")), opts);
var sessions = new Dictionary<string, Acc>();
var onlinePays = new List<OnlinePay>();
var regs = new List<Reg>();
int lastPayId = 0, lastFeedbackId = 0;
var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(1 - data.Months);
string[] payStates = { "Ожидает оплаты", "Оплата прошла успешно", "Оплата отменена", "Платёж отклонён банком", "Платёж зачислен на лицевой счёт" };

// Начисления, оплаты и показания за последние Months месяцев из тарифа и расхода
foreach (var a in data.Accounts)
{
	var bal = a.Debt;
	var used = new decimal[a.Meters.Count];
	for (int i = 0; i < data.Months; i++)
	{
		var m = first.AddMonths(i);
		var paidAt = m.AddDays(9).AddHours(10 + i % 7).AddMinutes(i * 7 % 60);
		if (i > 0 && bal > 0 && paidAt <= DateTime.Now)
		{
			var sum = Math.Round(bal * a.PayShare, 2);
			a.Payments.Add(new Pay { Id = ++lastPayId, Date = paidAt, Location = data.PayPlaces[i % data.PayPlaces.Length], Amount = sum });
			bal -= sum;
		}
		var use = Math.Round(data.Use[m.Month - 1] * a.Factor, 3);
		a.Charges.Add(new[] { Math.Round(use * a.Tariff, 2), a.VdgoFee });
		bal += a.Charges[i].Sum();
		for (int k = 0; k < a.Meters.Count; k++)
		{
			used[k] += use * a.Meters[k].Share;
			var at = m.AddDays(24);
			if (at <= DateTime.Now)
				a.Meters[k].Readings.Add(new Reading { Period = at, Reg = at.AddHours(12), Value = Math.Round(a.Meters[k].Start + used[k], 3), Status = 1 });
		}
	}
	foreach (var f in a.Feedback)
	{
		f.Id = ++lastFeedbackId;
		f.Created = DateTime.Now.AddDays(-f.Days).AddMinutes(-f.Days * 37 % 600);
		if (f.Answer != null)
			f.Answered = f.Created.AddHours(f.Hours);
	}
}

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null)
	builder.WebHost.UseUrls("http://localhost:5080");
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var app = builder.Build();

Acc Find(string number) => uint.TryParse(number, out var n) ? data.Accounts.Find(x => x.Number == n) : null;
IEnumerable<Acc> Group(Acc a) => a.Group == 0 ? new[] { a } : data.Accounts.Where(x => x.Group == a.Group);
Reg FindReg(string guid) => regs.Find(r => r.Guid.ToString() == guid?.ToLowerInvariant());
string Md5(string s) => Convert.ToHexStringLower(MD5.HashData(Encoding.UTF8.GetBytes(s)));
string Norm(string s) => Regex.Replace(s ?? "", @"\s+", " ").Trim().ToLowerInvariant().Replace('ё', 'е');
string Digits(string s) => Regex.Replace(s ?? "", @"\D", "") is var d && d.Length > 10 ? d[^10..] : d;
string Address(int city, int street, string house, string building, string flat)
{
	data.Streets.TryGetValue(city, out var streets);
	return $"{data.Cities.GetValueOrDefault(city)}, {streets?.GetValueOrDefault(street)}, д. {house}"
		+ (string.IsNullOrEmpty(building) ? "" : $", корп. {building}") + (string.IsNullOrEmpty(flat) ? "" : $", кв. {flat}");
}

// Взаиморасчёты по месяцам и услугам: оплата месяца гасит сначала долг прочих услуг, остаток идёт на газ
List<Row> Ledger(Acc a)
{
	var rows = new List<Row>();
	var bal = new decimal[data.Services.Length];
	bal[0] = a.Debt;
	for (int i = 0; i < data.Months; i++)
	{
		var m = first.AddMonths(i);
		var left = a.Payments.Where(p => p.Date >= m && p.Date < m.AddMonths(1)).Sum(p => p.Amount);
		var paid = new decimal[bal.Length];
		for (int s = bal.Length - 1; s > 0; s--)
			left -= paid[s] = Math.Min(left, Math.Max(0, bal[s]));
		paid[0] = left;
		for (int s = 0; s < bal.Length; s++)
		{
			var end = bal[s] + a.Charges[i][s] - paid[s];
			rows.Add(new Row(m, data.Services[s], bal[s], a.Charges[i][s], paid[s], end));
			bal[s] = end;
		}
	}
	return rows;
}

// Новые сверху, даты startDate/endDate включительно, затем skip/take
IEnumerable<T> Page<T>(IEnumerable<T> items, Func<T, DateTime> date, IQueryCollection q)
{
	DateTime? from = DateTime.TryParse(q["startDate"], CultureInfo.InvariantCulture, out var f) ? f.Date : null;
	DateTime? to = DateTime.TryParse(q["endDate"], CultureInfo.InvariantCulture, out var t) ? t.Date : null;
	return items.Where(x => !(date(x).Date < from) && !(date(x).Date > to)).OrderByDescending(date)
		.Skip(I(q["skip"]) ?? 0).Take(I(q["take"]) ?? int.MaxValue);
}

IResult Run(HttpContext c, Func<object> handler, string rId)
{
	JsonObject o;
	lock (data)
	{
		var r = handler();
		var e = r as Err;
		o = e == null ? JsonSerializer.SerializeToNode(r, opts).AsObject() : new JsonObject();
		o.Insert(0, "ErrorCode", e?.Code ?? 0);
		o.Insert(1, "ErrorMessage", e?.Msg);
		if (I(rId) is int id)
			o.Insert(2, "rId", id);
	}
	Console.WriteLine($"{DateTime.Now:HH:mm:ss} {c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {o["ErrorCode"]}");
	return Results.Content(o.ToJsonString(opts), "application/json; charset=utf-8");
}

async Task<JsonObject> Body(HttpContext c)
{
	try { return JsonNode.Parse(await new StreamReader(c.Request.Body).ReadToEndAsync(), null, new JsonDocumentOptions { AllowTrailingCommas = true }) as JsonObject; }
	catch (JsonException) { return null; }
}

object Session(string sid, Func<Acc, object> f) => sid != null && sessions.TryGetValue(sid, out var a) ? f(a) : new Err(101, "Сеанс истёк, войдите заново");
var badBody = new Err(400, "Неверный формат запроса");
void Get(string name, Func<HttpRequest, object> f) => app.MapGet("/" + name, (HttpContext c) => Run(c, () => f(c.Request), null));
void SessionGet(string name, Func<Acc, HttpRequest, object> f) =>
	app.MapGet("/" + name, (HttpContext c) => Run(c, () => Session(c.Request.Query["sessionId"], a => f(a, c.Request)), c.Request.Query["rId"]));
void Post(string name, Func<JsonObject, object> f) => app.MapPost("/" + name, async (HttpContext c) =>
{
	var b = await Body(c);
	return Run(c, () => b == null ? badBody : f(b), null);
});
void SessionPost(string name, Func<Acc, JsonObject, object> f) => app.MapPost("/" + name, async (HttpContext c) =>
{
	var b = await Body(c);
	return Run(c, () => b == null ? badBody : Session(Str(b, "sessionId"), a => f(a, b)), Str(b, "rId"));
});

// Вход, пароль, профиль
Get("Authentificate", q =>
{
	var a = Find(q.Query["login"]);
	if (a?.Md5 == null || !a.Md5.Equals(q.Query["password"], StringComparison.OrdinalIgnoreCase))
		return new Err(301, "Неверный номер лицевого счёта или пароль");
	var sid = Guid.NewGuid().ToString("N");
	sessions[sid] = a;
	return new { SessionId = sid };
});

Get("RestorePassword", q =>
{
	var a = Find(q.Query["login"]);
	if (a == null)
		return new Err(201, "Лицевой счёт не найден");
	if (a.Md5 == null)
		return new Err(203, "Лицевой счёт не зарегистрирован в личном кабинете");
	var password = RandomNumberGenerator.GetString("abcdefghkmnpqrstuvwxyz23456789", 8);
	foreach (var x in Group(a))
		x.Md5 = Md5(password);
	// This stub sends no e-mail: the generated password is only printed to this console together
	// with the address it would be mailed to, so a tester reads it from here.
	Console.WriteLine($"RestorePassword: лицевой счёт {a.Number}, письмо на {a.Email}: новый пароль {password}");
	return new { };
});

SessionPost("ChangePassword", (a, b) =>
{
	var hash = Str(b, "newPasswordHash");
	if (hash == null || !Regex.IsMatch(hash, "^[0-9a-fA-F]{32}$"))
		return new Err(400, "Неверный формат пароля");
	foreach (var x in Group(a))
		x.Md5 = hash.ToLowerInvariant();
	return new { };
});

SessionGet("ChangeEmail", (a, q) =>
{
	string email = q.Query["newEmail"];
	if (email == null || !Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
		return new Err(400, "Неверный адрес электронной почты");
	foreach (var x in Group(a))
		x.Email = email;
	return new { };
});

SessionGet("GetAbonentInfo", (a, q) => new
{
	a.Name, Address = Address(a.CityId, a.StreetId, a.House, null, a.Flat), a.Phone, a.Email, a.AccountingType, a.TenantCount, a.HeatedSquare,
	MainGasMeterId = a.Meters[0].Id, MainGasMeterName = a.Meters[0].Name,
	AnotherAccountNumbers = Group(a).Where(x => x != a).Select(x => x.Number)
});

SessionGet("GetAbonentOneCInfo", (a, q) =>
{
	var m = a.Meters[0];
	var last = m.Readings.LastOrDefault(r => r.Status != 2);
	return new
	{
		MainGasMeterLastInspectionDate = m.Last, MainGasMeterNextInspectionDate = m.Next,
		MainGasMeterLastIndicationValue = last?.Value, MainGasMeterLastIndicationDate = last?.Period, LastInventoryDate = a.Inventory
	};
});

SessionGet("GetAbonentVDGOInfo", (a, q) =>
{
	var last = DateTime.Today.AddDays(-a.VdgoDaysAgo);
	return new { LastVDGODateStr = last.ToString("dd.MM.yyyy"), NextVDGODateStr = last.AddYears(1).ToString("dd.MM.yyyy"), InfoText = data.VdgoInfo };
});

// Баланс, история, оплаты
SessionGet("GetAbonentCalculationState", (a, q) =>
{
	var rows = Ledger(a).Where(r => r.Month == first.AddMonths(data.Months - 1)).ToList();
	var initial = rows.Sum(r => r.StartBalance);
	return new
	{
		CalculationMonth = rows[0].Month, InitialBalance = initial, Charged = rows.Sum(r => r.ChargedAmount),
		Paid = rows.Sum(r => r.PaidAmount), Recalculated = 0m, FinalBalance = rows.Sum(r => r.EndBalance)
	};
});

SessionGet("GetMutualSettlementsInfo", (a, q) => new
{
	Data = Page(Ledger(a), r => r.Month, q.Query).Select(r => new
	{
		r.Month, r.Service, r.StartBalance, r.ChargedAmount, r.PaidAmount, ChargedBenefitAmont = 0m, ChargedBenefitVolume = 0m,
		ChargedVolume = r.Service == data.Services[0] ? Math.Round(r.ChargedAmount / a.Tariff, 3) : (decimal?)null,
		PaymentBalanceCorrection = 0m, ForgivenDebt = 0m, RestoredDebt = 0m, r.EndBalance
	})
});

SessionGet("GetPaymentsInfo", (a, q) => new
{
	Payments = Page(Enumerable.Reverse(a.Payments), p => p.Date, q.Query).Select(p => new { p.Date, p.Location, p.Amount })
});

SessionGet("GetNewPaymentLink", (a, q) =>
{
	if (!(I(q.Query["amount"]) is int kop && kop > 0))
		return new Err(400, "Сумма платежа должна быть больше нуля");
	var p = new OnlinePay { Id = 5001 + onlinePays.Count, Acc = a, Kop = kop };
	var home = $"{q.Scheme}://{q.Host}/";
	p.Ok = $"{home}PaymentResult?paymentId={p.Id}&result=success";
	p.Fail = $"{home}PaymentResult?paymentId={p.Id}&result=fail";
	onlinePays.Add(p);
	return new
	{
		PaymentId = p.Id,
		Link = $"{home}PaymentPage?paymentId={p.Id}&back_url_s={Uri.EscapeDataString(p.Ok)}&back_url_f={Uri.EscapeDataString(p.Fail)}"
	};
});

SessionGet("GetPaymentState", (a, q) =>
{
	var p = onlinePays.Find(x => x.Acc == a && x.Id == I(q.Query["paymentId"]));
	if (p == null)
		return new Err(404, "Платёж не найден");
	var reply = new { p.State, StateDescription = payStates[p.State] };
	if (p.State == 1)
		p.State = 4; // после сообщения об успехе платёж проведён в 1С
	return reply;
});

// Страница оплаты (вместо платёжного шлюза банка)
IResult Html(string title, string body) =>
	Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>{title}</title></head><body><h1>{title}</h1>{body}</body></html>", "text/html; charset=utf-8");
OnlinePay PayOf(HttpRequest q) => onlinePays.Find(x => x.Id == I(q.Query["paymentId"]));
app.MapGet("/PaymentPage", (HttpRequest q) =>
{
	lock (data)
	{
		var p = PayOf(q);
		if (p == null)
			return Html("Платёж не найден", "");
		return Html("Оплата услуг газоснабжения", $"<p>Лицевой счёт № {p.Acc.Number}, сумма {p.Kop / 100m:0.00} руб.</p><p>{payStates[p.State]}</p>"
			+ (p.State != 0 ? "" : $"<p><a href=\"/PaymentPage/Pay?paymentId={p.Id}\">Оплатить</a> <a href=\"/PaymentPage/Cancel?paymentId={p.Id}\">Отменить</a></p>"));
	}
});
app.MapGet("/PaymentPage/{action}", (HttpRequest q, string action) =>
{
	lock (data)
	{
		var p = PayOf(q);
		if (p == null)
			return Html("Платёж не найден", "");
		if (p.State == 0 && action == "Pay")
		{
			// No bank is involved here. A payment over 10000000 kopecks (100000.00 rubles) gets
			// state 3, declined. Any smaller one succeeds at once and is added to the account's
			// payments with the current time.
			p.State = p.Kop > 10000000 ? 3 : 1;
			if (p.State == 1)
				p.Acc.Payments.Add(new Pay { Id = ++lastPayId, Date = DateTime.Now, Location = "Онлайн-оплата (приложение)", Amount = p.Kop / 100m });
		}
		else if (p.State == 0 && action == "Cancel")
			p.State = 2;
		Console.WriteLine($"{DateTime.Now:HH:mm:ss} платёж {p.Id}: {payStates[p.State]}");
		return Results.Redirect(p.State is 1 or 4 ? p.Ok : p.Fail);
	}
});
app.MapGet("/PaymentResult", (HttpRequest q) =>
{
	lock (data)
		return Html(PayOf(q) is OnlinePay p ? payStates[p.State] : "Платёж не найден", "<p>Вернитесь в приложение.</p>");
});

// Счётчики и показания
SessionGet("GetGasMetersInfo", (a, q) => new
{
	GasMeters = a.Meters.Select(m => new
	{
		m.Id, m.Name, SerialNumber = m.Serial, NextInspectionDate = m.Next, LastInspectionDate = m.Last, InstallationPlace = m.Place,
		SealsString = string.Join(";", m.Seals.Where(s => s.Active).Select(s => s.Number)),
		Seals = m.Seals.Select(s => new { InstallationRemovalDate = s.Date, IsActive = s.Active, s.Number }),
		// поданные показания принимаются на следующий день
		MeterIndications = m.Readings.Select(r => new
		{
			r.Period, r.Value, ChangeRegistationDate = r.Reg, IsControlValue = false, NotUseInAccount = r.Status == 2,
			Status = r.Status == 0 && r.Reg.Date < DateTime.Today ? 1 : r.Status
		})
	})
});

SessionPost("RegisterGasMeterIndication", (a, b) =>
{
	var m = a.Meters.Find(x => x.Id == I(Str(b, "meterId")));
	if (m == null)
		return new Err(404, "Счётчик не найден");
	if (!decimal.TryParse(Str(b, "value"), NumberStyles.Number, CultureInfo.InvariantCulture, out var value) || value < 0)
		return new Err(400, "Неверное значение показаний");
	var last = m.Readings.LastOrDefault(r => r.Status != 2);
	if (last != null && value < last.Value)
		return new Err(400, $"Показания меньше предыдущих ({last.Value:0.###})");
	// расход больше 1000 куб.м за раз считается ошибкой ввода: показание отклоняется
	m.Readings.Add(new Reading { Period = DateTime.Today, Reg = DateTime.Now, Value = value, Status = last != null && value - last.Value > 1000 ? 2 : 0 });
	return new { };
});

// Обратная связь
SessionGet("GetFeedback", (a, q) => new
{
	Messages = Page(Enumerable.Reverse(a.Feedback), f => f.Created, q.Query).Select(f => new
	{
		FeedbackId = f.Id, CreationDateTime = f.Created, f.Text, IsAnswered = f.Answer != null, OperatorAnswerDateTime = f.Answered, OperatorAnswerText = f.Answer
	})
});

SessionPost("RegisterNewFeedback", (a, b) =>
{
	var f = new Fb { Id = ++lastFeedbackId, Created = DateTime.Now, Text = Str(b, "text") ?? "" };
	a.Feedback.Add(f);
	return new { FeedbackId = f.Id };
});

// Доставка квитанций
SessionGet("GetDeliverySettings", (a, q) => new { a.SendHardCopy, SendSoftCopy = a.Email == null ? null : a.SendSoftCopy });

SessionPost("UpdateDeliverySettings", (a, b) =>
{
	if (bool.TryParse(Str(b, "sendSoftCopy"), out var soft))
	{
		if (soft && a.Email == null)
			return new Err(400, "Для отправки квитанций по e-mail укажите адрес электронной почты");
		a.SendSoftCopy = soft;
	}
	if (bool.TryParse(Str(b, "sendHardCopy"), out var hard))
		a.SendHardCopy = hard;
	return new { };
});

// Регистрация по заявке: данные совпали с лицевым счётом - одобрена сразу; нет - уточнить, после уточнения - приглашение в офис
Err Fill(Reg r, JsonObject b)
{
	if (!(I(Str(b, "cityId")) is int city && I(Str(b, "streetId")) is int street) || string.IsNullOrWhiteSpace(Str(b, "accountNumber")))
		return new Err(400, "Укажите номер лицевого счёта, населённый пункт и улицу");
	(r.CityId, r.StreetId, r.AccountNumber, r.Name, r.Email, r.Phone) = (city, street, Str(b, "accountNumber"), Str(b, "name"), Str(b, "email"), Str(b, "phone"));
	(r.House, r.Building, r.Apartment, r.AbonentComment) = (Str(b, "house"), Str(b, "building"), Str(b, "appartment"), Str(b, "abonentComment"));
	(r.PassSeries, r.PassNumber, r.PassIssueManagement) = (Str(b, "passportSeries"), Str(b, "passportNumber"), Str(b, "passportIssueManagement"));
	r.PassIssueDate = DateTime.TryParse(Str(b, "passportIssueDateAsStr"), CultureInfo.InvariantCulture, out var d) ? d : null;
	return null;
}

object Review(Reg r, bool specify)
{
	var a = Find(r.AccountNumber);
	var diff = new List<string>();
	if (a != null && Norm(r.Name) != Norm(a.Name))
		diff.Add("ФИО");
	if (a != null && (r.CityId != a.CityId || r.StreetId != a.StreetId || Norm(r.House) != Norm(a.House) || Norm(r.Building) != "" || Norm(r.Apartment) != Norm(a.Flat)))
		diff.Add("адрес");
	r.IsAutomaticApproved = a != null && a.Md5 == null && diff.Count == 0;
	(r.Status, r.OperatorComment) = a == null ? (5, $"Лицевой счёт {r.AccountNumber} не найден")
		: a.Md5 != null ? (5, "Лицевой счёт уже зарегистрирован в личном кабинете")
		: r.IsAutomaticApproved ? (4, null)
		: specify ? (6, $"Не совпадают с данными лицевого счёта: {string.Join(", ", diff)}. Приглашаем в абонентский отдел с паспортом.")
		: (3, $"Не совпадают с данными лицевого счёта: {string.Join(", ", diff)}. Уточните данные заявки.");
	return new { Data = new { Guid = r.Guid.ToString(), r.IsAutomaticApproved } };
}

Post("CreateRegistrationRequest", b =>
{
	var r = new Reg { Guid = Guid.NewGuid(), Id = regs.Count + 1, CreationDate = DateTime.Now };
	if (Fill(r, b) is Err e)
		return e;
	regs.Add(r);
	return Review(r, false);
});

Post("SpecifyRegistrationRequest", b =>
{
	var r = FindReg(Str(b, "requestGuid"));
	if (r == null)
		return new Err(404, "Заявка не найдена");
	if (r.Status is 4 or 7)
		return new Err(400, "Заявка уже одобрена");
	return Fill(r, b) ?? Review(r, true);
});

Get("GetRegistrationRequestStatus", q => FindReg(q.Query["requestGuid"]) is Reg r ? new { Data = r.Status } : new Err(404, "Заявка не найдена"));

Get("GetRegistrationRequest", q => FindReg(q.Query["requestGuid"]) is not Reg r ? new Err(404, "Заявка не найдена") : new
{
	Data = new
	{
		r.Id, AbonentName = r.Name, r.AccountNumber, r.CreationDate, r.Email,
		Address = new
		{
			CityOrSettlementId = r.CityId, CityOrSettlementName = data.Cities.GetValueOrDefault(r.CityId), r.StreetId,
			StreetName = data.Streets.GetValueOrDefault(r.CityId)?.GetValueOrDefault(r.StreetId), r.House, r.Building, Appartment = r.Apartment
		},
		AddressStr = Address(r.CityId, r.StreetId, r.House, r.Building, r.Apartment),
		Passport = new { SeriesPart = r.PassSeries, NumberPart = r.PassNumber, IssueDate = r.PassIssueDate, IssueManagement = r.PassIssueManagement },
		r.Status, r.IsAutomaticApproved, r.AbonentComment, IsMobileRequest = true, r.OperatorComment
	}
});

Err BadPassword(string p) => p == null || p.Length < 6 ? new Err(212, "Пароль должен содержать не менее 6 символов") : null;

Post("CompleteRegistrationRequest", b =>
{
	var r = FindReg(Str(b, "requestGuid"));
	if (r == null)
		return new Err(404, "Заявка не найдена");
	if (r.Status != 4)
		return new Err(400, "Заявка не одобрена");
	var a = Find(r.AccountNumber);
	if (a.Md5 != null)
		return new Err(202, "Лицевой счёт уже зарегистрирован в личном кабинете");
	if (BadPassword(Str(b, "password")) is Err e)
		return e;
	(a.Md5, a.Email, a.Phone, r.Status) = (Md5(Str(b, "password")), r.Email, r.Phone ?? a.Phone, 7);
	return new { };
});

// Быстрая регистрация: e-mail и телефон должны совпасть с данными лицевого счёта
Err Quick(JsonObject b, out Acc a)
{
	a = Find(Str(b, "accountNumber"));
	if (a == null)
		return new Err(201, "Лицевой счёт не найден");
	if (a.Md5 != null)
		return new Err(202, "Лицевой счёт уже зарегистрирован в личном кабинете");
	if (a.Email == null || a.Phone == null)
		return new Err(214, "В данных лицевого счёта нет телефона или e-mail. Подайте заявку на регистрацию.");
	if (Norm(Str(b, "email")) != Norm(a.Email))
		return new Err(211, "E-mail не совпадает с указанным в лицевом счёте");
	if (Digits(Str(b, "phone")) != Digits(a.Phone))
		return new Err(213, "Телефон не совпадает с указанным в лицевом счёте");
	return null;
}

Post("StartQuickRegistration", b => (object)Quick(b, out _) ?? new { });

Post("CompleteQuickRegistration", b =>
{
	if ((Quick(b, out var a) ?? BadPassword(Str(b, "password"))) is Err e)
		return e;
	a.Md5 = Md5(Str(b, "password"));
	return new { };
});

// Справочники для формы регистрации
object Lines(IEnumerable<KeyValuePair<int, string>> items, HttpRequest q)
{
	string text = q.Query["text"];
	return new
	{
		Lines = (items ?? []).Where(x => x.Value.Contains(text ?? "", StringComparison.OrdinalIgnoreCase))
			.OrderBy(x => !x.Value.StartsWith(text ?? "", StringComparison.OrdinalIgnoreCase)).ThenBy(x => x.Value)
			.Take(Math.Max(1, I(q.Query["Take"]) ?? 30)).Select(x => new { Id = x.Key, Name = x.Value })
	};
}

Get("GetCities", q => Lines(data.Cities, q));
Get("GetStreets", q => Lines(data.Streets.GetValueOrDefault(I(q.Query["cityId"]) ?? 0), q));

app.Run();

static int? I(string s) => int.TryParse(s, NumberStyles.Integer, CultureInfo.InvariantCulture, out var v) ? v : null;
static string Str(JsonObject b, string key) => b?[key] is JsonValue v ? v.ToString() : null;

namespace FenreLio.Server
{
	record Err(int Code, string Msg);
	record Row(DateTime Month, string Service, decimal StartBalance, decimal ChargedAmount, decimal PaidAmount, decimal EndBalance);

	/// <summary>Содержимое data.json</summary>
	class Seed
	{
		public int Months;
		public string[] Services, PayPlaces;
		public decimal[] Use;
		public string VdgoInfo;
		public Dictionary<int, string> Cities;
		public Dictionary<int, Dictionary<int, string>> Streets;
		public List<Acc> Accounts;
	}

	/// <summary>Лицевой счёт; счета с одинаковым Group (не 0) связаны и входят с одним паролем</summary>
	class Acc
	{
		public uint Number;
		public int Group, CityId, StreetId, TenantCount, VdgoDaysAgo;
		public string Md5, Name, House, Flat, Email, Phone, AccountingType;
		public float HeatedSquare;
		public DateTime? Inventory;
		public bool SendHardCopy;
		public bool? SendSoftCopy;
		public decimal Tariff, VdgoFee, Debt, PayShare, Factor;
		public List<Meter> Meters;
		public List<Fb> Feedback;
		public List<decimal[]> Charges = new();
		public List<Pay> Payments = new();
	}

	class Meter
	{
		public int Id;
		public string Name, Serial, Place;
		public DateTime? Last, Next;
		public decimal Start, Share;
		public List<Seal> Seals;
		public List<Reading> Readings = new();
	}

	class Seal { public string Number; public DateTime Date; public bool Active; }

	/// <summary>Показание: Status 0 - на проверке, 1 - принято, 2 - отклонено</summary>
	class Reading { public DateTime Period, Reg; public decimal Value; public int Status; }

	class Fb { public int Id, Days, Hours; public string Text, Answer; public DateTime Created; public DateTime? Answered; }

	class Pay { public int Id; public DateTime Date; public string Location; public decimal Amount; }

	/// <summary>Онлайн-платёж: State 0 новый, 1 оплачен, 2 отменён, 3 отклонён, 4 зачислен</summary>
	class OnlinePay { public int Id, Kop, State; public Acc Acc; public string Ok, Fail; }

	/// <summary>Заявка на регистрацию: Status 3 уточнить, 4 одобрена, 5 отклонена, 6 приглашение в офис, 7 завершена</summary>
	class Reg
	{
		public Guid Guid;
		public int Id, CityId, StreetId, Status;
		public bool IsAutomaticApproved;
		public DateTime CreationDate;
		public DateTime? PassIssueDate;
		public string AccountNumber, Name, Email, Phone, House, Building, Apartment, PassSeries, PassNumber, PassIssueManagement, AbonentComment, OperatorComment;
	}

	class DateConverter : JsonConverter<DateTime>
	{
		public override DateTime Read(ref Utf8JsonReader reader, Type type, JsonSerializerOptions options) =>
			DateTime.Parse(reader.GetString(), CultureInfo.InvariantCulture);

		public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options) =>
			writer.WriteStringValue(value.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
	}
}
