// Stands in for the wallet's web service (the "<part>_<action>.asp" actions the app's request layer
// posts form fields to, answering JSON) and for the error-report service SimpleNetOutput posts to
// (".../Error/Add-Json"). Members, accounts, transactions, payees, tickets, e-vouchers, orders, code
// cards, PIN codes, captchas and sessions live in memory. What the real service would mail, text or
// show as an image it prints on stdout, one line each, and keeps in Printed:
// "captcha SID TEXT", "member ID", "codecard ID 1:CODE 2:CODE ...", "pin ID PIN", "error JSON".
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Web;

namespace WalletServer
{
	public class Server
	{
		// Currencies in AccountCurrency order (Usd, Eur, Gold, Btc): account letter, name, worth in Usd.
		private const string Letters = "UEGB";
		private static readonly string[] CurrencyNames = { "Usd", "Eur", "Gold", "Btc" };
		private static readonly decimal[] UsdValues = { 1m, 1.08m, 2350m, 64000m };
		// Payments and withdrawals worth more Usd than this ask for a codeword of the code card.
		private const decimal CodeCardLimit = 1000m;
		private const decimal PaymentFeeRate = 0.005m, EVoucherFeeRate = 0.01m, BankwireFeeRate = 0.015m;
		private const int CodeCardSize = 10, AdditionalAccounts = 3;

		private static readonly Dictionary<string, string> Countries = new Dictionary<string, string>
		{
			{ "36", "Australia" }, { "40", "Austria" }, { "76", "Brazil" }, { "124", "Canada" }, { "156", "China" },
			{ "250", "France" }, { "276", "Germany" }, { "356", "India" }, { "380", "Italy" }, { "392", "Japan" },
			{ "458", "Malaysia" }, { "484", "Mexico" }, { "616", "Poland" }, { "724", "Spain" }, { "756", "Switzerland" },
			{ "792", "Turkey" }, { "804", "Ukraine" }, { "826", "United Kingdom" }, { "840", "United States" },
		};
		private static readonly string[] Departments = { "General questions", "Payments", "Deposits and withdrawals", "Technical support" };
		private static readonly object[] Partners =
		{
			new { Name = "Harbor Exchange", Link = "https://harbor-exchange.example" },
			new { Name = "Northgate Money", Link = "https://northgate-money.example" },
			new { Name = "Silverline Trade", Link = "https://silverline-trade.example" },
		};
		private static readonly Exchanger[] Exchangers =
		{
			new Exchanger(1, "Harbor Exchange", 1.5m, 50000m, 2m, "https://harbor-exchange.example/logo.png"),
			new Exchanger(2, "Northgate Money", 2m, 20000m, 1m, "https://northgate-money.example/logo.png"),
			new Exchanger(3, "Silverline Trade", 1m, 100000m, 3m, "https://silverline-trade.example/logo.png"),
		};

		private readonly object _lock = new object();
		private readonly Random _random = new Random();
		private readonly Dictionary<string, string> _captchas = new Dictionary<string, string>();
		private readonly Dictionary<long, Member> _members = new Dictionary<long, Member>();
		private readonly Dictionary<string, Session> _sessions = new Dictionary<string, Session>();
		private readonly Dictionary<string, Operation> _operations = new Dictionary<string, Operation>();
		private readonly List<Voucher> _vouchers = new List<Voucher>();
		private long _nextId = 1000001;
		private HttpListener _listener;

		/// <summary>Every line printed on stdout, oldest first.</summary>
		public List<string> Printed { get; } = new List<string>();

		/// <summary>The server's clock, which answers get_time.</summary>
		public Func<DateTime> Clock { get; set; } = () => DateTime.UtcNow;

		/// <summary>What get_time's answer says after the time.</summary>
		public string ClockZone { get; set; } = ", UTC";

		public void Start(int port)
		{
			_listener = new HttpListener();
			_listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
			_listener.Start();
			Task.Run(async () =>
			{
				while (_listener.IsListening)
				{
					HttpListenerContext context;
					try { context = await _listener.GetContextAsync(); }
					catch (Exception) { return; }
					_ = Task.Run(() => Serve(context));
				}
			});
		}

		public void Stop()
		{
			_listener.Close();
		}

		private void Print(string line)
		{
			lock (Printed) Printed.Add(line);
			Console.WriteLine(line);
		}

		private void Serve(HttpListenerContext context)
		{
			var request = context.Request;
			var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
			var path = request.Url.AbsolutePath;
			var action = Path.GetFileNameWithoutExtension(path);
			var form = HttpUtility.ParseQueryString(request.Url.Query);
			form.Add(HttpUtility.ParseQueryString(body));
			var baseUrl = request.Url.GetLeftPart(UriPartial.Path);
			baseUrl = baseUrl.Substring(0, baseUrl.Length - Path.GetFileName(path).Length);
			object result;
			lock (_lock)
			{
				try
				{
					if (path.EndsWith("/Error/Add-Json", StringComparison.OrdinalIgnoreCase))
					{
						Print("error " + body.Replace("\r", " ").Replace("\n", " "));
						result = Ok();
					}
					else
						result = Handle(action, form, baseUrl);
				}
				catch (Answer answer)
				{
					result = new Dictionary<string, object> { { "StatusCode", answer.Code }, { "ErrorMessage", answer.Message } };
				}
				catch (Exception e)
				{
					result = new Dictionary<string, object> { { "StatusCode", 3 }, { "ErrorMessage", e.Message } };
				}
			}
			var response = context.Response;
			if (result == null)
				response.StatusCode = 404;
			else
			{
				response.ContentType = result is byte[] ? "image/png" : result is string ? "text/plain" : "application/json";
				response.OutputStream.Write(result as byte[] ?? Encoding.UTF8.GetBytes(result as string ?? JsonSerializer.Serialize(result)));
			}
			response.Close();
		}

		private object Handle(string action, NameValueCollection f, string baseUrl)
		{
			switch (action)
			{
				case "user_get_captcha":
					var captchaSid = NewSid();
					_captchas[captchaSid] = new string(Enumerable.Range(0, 5).Select(_ => "ABCDEFGHJKMNPQRSTUVWXYZ23456789"[_random.Next(31)]).ToArray());
					Print("captcha " + captchaSid + " " + _captchas[captchaSid]);
					return Ok("Sid", captchaSid, "CaptchaUrl", baseUrl + "user_captcha_image.asp");
				case "user_captcha_image":
					return _captchas.ContainsKey(f["sid"] ?? "") ? Png(80, 30) : null;
				case "user_get_time":
					return Clock().ToString("M/d/yy h:mm:ss tt", CultureInfo.InvariantCulture) + ClockZone;
				case "common_get_countries":
					return Countries;
				case "user_register":
					return Register(f);
				case "user_login":
					return Login(f);
			}

			var sid = f["sid"] ?? "";
			if (!_sessions.TryGetValue(sid, out var s) || !(s.Active || action == "user_confirm_pincodes" || action == "user_logoff"))
				throw new Answer(1, "Session expired, please log in again");
			var m = s.Member;
			switch (action)
			{
				case "user_confirm_pincodes":
					if (s.Pin == null || f["emailCode"] != s.Pin)
						throw Wrong("Wrong e-mail PIN code");
					s.Pin = null;
					s.Active = true;
					m.Devices.Add(s.Device);
					return Ok("Sid", sid, "User", m, "NeedSmsCode", false, "NeedEmailCode", false);
				case "user_logoff":
					_sessions.Remove(sid);
					return Ok();
				case "user_update_profile":
					if (f["country"] != null) m.Country = Country(f["country"]);
					m.UserAccountName = f["userAccountName"] ?? m.UserAccountName;
					m.Address = f["address"] ?? m.Address;
					m.PhoneOrFax = f["phoneFax"] ?? m.PhoneOrFax;
					m.UserName = string.IsNullOrEmpty(f["name"]) ? m.UserName : f["name"];
					m.City = string.IsNullOrEmpty(f["city"]) ? m.City : f["city"];
					m.ZipOrPostalCode = string.IsNullOrEmpty(f["zipCode"]) ? m.ZipOrPostalCode : f["zipCode"];
					m.Email = string.IsNullOrEmpty(f["email"]) ? m.Email : f["email"];
					m.Password = string.IsNullOrEmpty(f["password"]) ? m.Password : f["password"];
					return Ok();
				case "user_get_accounts":
					return Ok("Accounts", m.Accounts);
				case "user_add_account":
					var currency = Currency(f["currency"]);
					if (m.AdditionalAccountCount <= 0)
						throw Wrong("No more accounts can be opened");
					m.AdditionalAccountCount--;
					return Ok("NewAccount", NewAccount(m, currency));
				case "user_get_transactions":
					return Ok("Transactions", Page(m.Transactions, f));
				case "common_send_cardcode":
					var operationId = f["operationId"] ?? "";
					if (!_operations.TryGetValue(operationId, out var operation) || operation.Member != m)
						throw Wrong("Unknown operation " + operationId);
					if (f["cardCode"] != m.CodeCard[operation.Number - 1])
						throw Wrong("Wrong code for codeword " + operation.Number);
					_operations.Remove(operationId);
					return Ok("EVOucher", operation.Finish());
				case "exchange_get_rates":
					var rates = new Dictionary<string, double>();
					for (var i = 0; i < 4; i++)
						for (var j = 0; j < 4; j++)
							if (i != j) rates[(CurrencyNames[i] + "_" + CurrencyNames[j]).ToLowerInvariant()] = (double)Rate(i, j);
					return Ok("ExchangeRates", rates);
				case "exchange_process_exchange":
					var exchangeFrom = Own(m, f["from"]);
					var exchangeTo = Own(m, f["to"]);
					var exchanged = Amount(f["amount"]);
					var rate = Rate(exchangeFrom.Currency, exchangeTo.Currency);
					if (exchangeFrom.Currency == exchangeTo.Currency)
						throw Wrong("Both accounts hold " + CurrencyNames[exchangeFrom.Currency]);
					if (Math.Abs(Amount(f["rate"]) - rate) > rate / 10000)
						throw Wrong("The rate has changed, it is now " + rate.ToString(CultureInfo.InvariantCulture));
					Charge(exchangeFrom, exchanged, "Exchange to " + exchangeTo.AccountName);
					Book(exchangeTo, exchanged * rate, "Exchange from " + exchangeFrom.AccountName);
					return Ok();
				case "payment_get_payees":
					return Ok("Payees", m.Payees);
				case "payment_add_payee":
					if (string.IsNullOrWhiteSpace(f["name"]))
						throw Wrong("The payee needs a name");
					m.Payees.Add(new { Name = f["name"], Account = Find(f["account"]).AccountName, Email = f["email"], PhoneFax = f["phoneFax"] });
					return Ok();
				case "payment_get_payment_fee":
					return Ok("Fee", Fee(Amount(f["amount"]), PaymentFeeRate, Currency(f["currency"])));
				case "payment_send_payment":
					var payFrom = Own(m, f["fromAccount"]);
					var payTo = Find(f["toAccount"]);
					var paid = Amount(f["amount"]);
					// Between one's own accounts there is no fee, as the app's confirm screen shows.
					var fee = payTo.Owner == m ? 0m : Fee(paid, PaymentFeeRate, payFrom.Currency);
					if (payTo == payFrom || payTo.Currency != payFrom.Currency)
						throw Wrong("Payments go to another account of the same currency");
					Enough(payFrom, paid + fee);
					var place = ": " + f["description"];
					return Confirmed(m, payFrom, paid, () =>
					{
						Charge(payFrom, paid + fee, "Payment to " + payTo.AccountName + place);
						Book(payTo, paid, "Payment from " + payFrom.AccountName + place);
						return null;
					});
				case "support_get_departments":
					return Ok("Departments", Departments);
				case "support_send_message":
					if (!string.IsNullOrEmpty(f["department"]) && !Departments.Contains(f["department"]))
						throw Wrong("Unknown department " + f["department"]);
					if (string.IsNullOrWhiteSpace(f["subject"]) || string.IsNullOrWhiteSpace(f["text"]))
						throw Wrong("The ticket needs a subject and a text");
					var ticket = new Ticket { Id = _nextId++, Subject = f["subject"], Department = f["department"], Status = 1 };
					ticket.Messages.Add(Message(f["text"]));
					m.Tickets.Add(ticket);
					return Ok();
				case "support_get_tickets":
					return Ok("Messages", Page(m.Tickets, f));
				case "support_get_ticket_messages":
					return Ok("Messages", FindTicket(m, f).Messages);
				case "support_close_ticket":
					FindTicket(m, f).Status = 2;
					return Ok();
				case "support_send_answer":
					var answered = FindTicket(m, f);
					if (answered.Status == 2)
						throw Wrong("The ticket is closed");
					if (string.IsNullOrWhiteSpace(f["message"]))
						throw Wrong("The answer is empty");
					answered.Messages.Insert(0, Message(f["message"]));
					return Ok();
				case "transfer_get_certified_partners":
					return Ok("Partners", Partners);
				case "transfer_deposit_cashterminal_order":
					var orderAccount = Own(m, f["toAccount"]);
					var orderAmount = Amount(f["amount"]);
					if (string.IsNullOrWhiteSpace(f["mobilePhone"]))
						throw Wrong("The order needs a mobile phone number");
					var order = new { Id = _nextId++, Account = orderAccount.AccountName, MinAmount = orderAmount.ToString(CultureInfo.InvariantCulture), SendBefore = DateTime.UtcNow.AddDays(3), Phone = f["mobilePhone"] };
					return Ok("Order", order);
				case "transfer_withdraw_evoucher":
					var voucherFrom = Own(m, f["fromAccount"]);
					var voucherAmount = Amount(f["amount"]);
					var voucherFee = Fee(voucherAmount, EVoucherFeeRate, voucherFrom.Currency);
					Enough(voucherFrom, voucherAmount + voucherFee);
					Voucher issued = null;
					var withdrawn = Confirmed(m, voucherFrom, voucherAmount, () =>
					{
						issued = new Voucher { Num = Digits(12), Code = Digits(8), Amount = voucherAmount, Currency = voucherFrom.Currency, Ordered = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Owner = m };
						Charge(voucherFrom, voucherAmount + voucherFee, "E-voucher " + issued.Num);
						_vouchers.Add(issued);
						return issued;
					});
					withdrawn["Fee"] = voucherFee;
					withdrawn["EVoucher"] = issued;
					return withdrawn;
				case "transfer_get_evoucher_list":
					return Ok("EvoucherList", _vouchers.Where(v => v.Owner == m && !v.Used));
				case "transfer_deposit_evoucher":
					s.Voucher = _vouchers.Find(v => v.Num == f["evoucherNumber"] && v.Code == f["activationCode"] && !v.Used);
					if (s.Voucher == null)
						throw Wrong("Wrong e-voucher number or activation code");
					return Ok("Amount", s.Voucher.Amount, "Currency", s.Voucher.Currency, "EvoucherActivationId", NewSid());
				case "transfer_deposit_evoucher2":
					var depositTo = Own(m, f["account"]);
					if (s.Voucher == null || s.Voucher.Used)
						throw Wrong("No e-voucher is being activated");
					if (s.Voucher.Currency != depositTo.Currency)
						throw Wrong("The e-voucher holds " + CurrencyNames[s.Voucher.Currency]);
					s.Voucher.Used = true;
					Book(depositTo, s.Voucher.Amount, "E-voucher " + s.Voucher.Num);
					s.Voucher = null;
					return Ok();
				case "transfer_deposit_bankwire":
				case "transfer_withdraw_bankwire":
					var wire = new Bankwire { Deposit = action == "transfer_deposit_bankwire", Account = Own(m, f["AccountName"]), Amount = Amount(f["Amount"]) };
					Country(f["BankCountry"]);
					Country(f["UserCountry"]);
					if (wire.Account.Currency > 1)
						throw Wrong("Bank wires are made in Usd or Eur only");
					wire.Fee = Fee(wire.Amount, BankwireFeeRate, wire.Account.Currency);
					if (!wire.Deposit)
					{
						if (string.IsNullOrWhiteSpace(f["BankName"]) || string.IsNullOrWhiteSpace(f["Swift"]) || string.IsNullOrWhiteSpace(f["BankAccount"]))
							throw Wrong("The bank's name, SWIFT code and account are required");
						Enough(wire.Account, wire.Amount + wire.Fee);
						wire.Bank = f["BankName"] + " " + f["Swift"] + " " + f["BankAccount"];
					}
					s.Bankwire = wire;
					return Ok("Fee", wire.Fee, "Exchangers", Exchangers);
				case "transfer_deposit_bankwire2":
				case "transfer_withdraw_bankwire2":
					var chosen = s.Bankwire;
					if (chosen == null || chosen.Deposit != (action == "transfer_deposit_bankwire2"))
						throw Wrong("No bank wire is being prepared");
					var via = " via " + Chosen(chosen.Amount, f);
					s.Bankwire = null;
					if (chosen.Deposit)
					{
						Book(chosen.Account, chosen.Amount - chosen.Fee, "Bank wire deposit" + via);
						return Ok();
					}
					return Confirmed(m, chosen.Account, chosen.Amount, () =>
					{
						Charge(chosen.Account, chosen.Amount + chosen.Fee, "Bank wire to " + chosen.Bank + via);
						return null;
					});
			}
			return null;
		}

		private object Register(NameValueCollection f)
		{
			CheckCaptcha(f);
			if (string.IsNullOrWhiteSpace(f["userName"]) || string.IsNullOrWhiteSpace(f["email"]) || string.IsNullOrEmpty(f["password"]))
				throw Wrong("Name, e-mail and password are required");
			if (f["accountType"] != "Personal" && f["accountType"] != "Business")
				throw Wrong("Unknown account type " + f["accountType"]);
			var m = new Member
			{
				UserAccountName = f["userAccountName"], UserName = f["userName"], City = f["city"], Address = f["address"],
				Country = Country(f["country"]), ZipOrPostalCode = f["zipCode"], Email = f["email"], PhoneOrFax = f["phoneFax"],
				Password = f["password"], CodeCard = Enumerable.Range(0, CodeCardSize).Select(_ => Digits(4)).ToArray(),
			};
			do m.Id = _random.Next(1000000, 10000000); while (_members.ContainsKey(m.Id));
			for (var currency = 0; currency < Letters.Length; currency++)
				NewAccount(m, currency);
			_members[m.Id] = m;
			Print("member " + m.Id);
			Print("codecard " + m.Id + " " + string.Join(" ", m.CodeCard.Select((code, i) => (i + 1) + ":" + code)));
			return Ok();
		}

		private object Login(NameValueCollection f)
		{
			CheckCaptcha(f);
			long.TryParse(f["memberId"], out var id);
			if (!_members.TryGetValue(id, out var m) || m.Password != f["password"])
				throw Wrong("Wrong member ID or password");
			var s = new Session { Member = m, Device = f["deviceId"] ?? "" };
			s.Active = m.Devices.Contains(s.Device);
			var sid = NewSid();
			_sessions[sid] = s;
			if (!s.Active)
			{
				s.Pin = Digits(6);
				Print("pin " + m.Id + " " + s.Pin);
			}
			return Ok("Sid", sid, "User", s.Active ? m : null, "NeedSmsCode", false, "NeedEmailCode", !s.Active);
		}

		private void CheckCaptcha(NameValueCollection f)
		{
			var sid = f["captchaSid"] ?? "";
			var known = _captchas.TryGetValue(sid, out var text);
			_captchas.Remove(sid);
			if (!known || !string.Equals(text, f["captcha"], StringComparison.OrdinalIgnoreCase))
				throw Wrong("Wrong captcha");
		}

		/// <summary>
		/// Runs finish now, or, when amount is worth more than the limit, keeps it until the codeword
		/// the answer names comes with common_send_cardcode.
		/// </summary>
		private Dictionary<string, object> Confirmed(Member m, Acct from, decimal amount, Func<object> finish)
		{
			if (amount * UsdValues[from.Currency] <= CodeCardLimit)
			{
				finish();
				return Ok("CodeCardNumber", 0, "OperationId", null);
			}
			var operation = new Operation { Member = m, Number = _random.Next(1, CodeCardSize + 1), Finish = finish };
			var id = NewSid();
			_operations[id] = operation;
			return Ok("CodeCardNumber", operation.Number, "OperationId", id);
		}

		private string Chosen(decimal amount, NameValueCollection f)
		{
			var chosen = new[] { f["primaryId"], f["secondaryId"] }.Where(id => id != null)
				.Select(id => Exchangers.FirstOrDefault(e => e.Id.ToString(CultureInfo.InvariantCulture) == id) ?? throw Wrong("Unknown exchanger " + id)).ToList();
			if (f["primaryId"] == null || amount > chosen.Sum(e => e.MaxAmount))
				throw Wrong("The chosen exchangers do not take this amount");
			return string.Join(", ", chosen.Select(e => e.Name));
		}

		private Acct NewAccount(Member m, int currency)
		{
			var account = new Acct { AccountName = Letters[currency] + (_nextId++).ToString(CultureInfo.InvariantCulture), Owner = m };
			m.Accounts.Add(account);
			return account;
		}

		private Acct Own(Member m, string name)
		{
			return m.Accounts.Find(a => string.Equals(a.AccountName, name, StringComparison.OrdinalIgnoreCase)) ?? throw Wrong("Not your account: " + name);
		}

		private Acct Find(string name)
		{
			return _members.Values.SelectMany(m => m.Accounts).FirstOrDefault(a => string.Equals(a.AccountName, name, StringComparison.OrdinalIgnoreCase)) ?? throw Wrong("Unknown account " + name);
		}

		private static void Enough(Acct account, decimal total)
		{
			if (account.Amount < total)
				throw Wrong("Not enough money on " + account.AccountName);
		}

		private static void Charge(Acct account, decimal total, string place)
		{
			Enough(account, total);
			Book(account, -total, place);
		}

		private static void Book(Acct account, decimal amount, string place)
		{
			account.Amount += amount;
			account.Owner.Transactions.Add(new { Id = account.Owner.Transactions.Count + 1L, account.AccountName, Amount = (double)amount, Date = DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Place = place });
		}

		private static decimal Rate(int from, int to)
		{
			return Math.Round(UsdValues[from] / UsdValues[to], 10);
		}

		private static decimal Fee(decimal amount, decimal rate, int currency)
		{
			return Math.Round(amount * rate, currency < 2 ? 2 : 8, MidpointRounding.AwayFromZero);
		}

		private static List<T> Page<T>(List<T> items, NameValueCollection f)
		{
			if (!int.TryParse(f["index"], out var index) || !int.TryParse(f["count"], out var count) || index < 1 || count < 1)
				throw Wrong("Index and count must be positive numbers");
			return Enumerable.Reverse(items).Skip(index - 1).Take(count).ToList();
		}

		private static Ticket FindTicket(Member m, NameValueCollection f)
		{
			return m.Tickets.Find(t => t.Id.ToString(CultureInfo.InvariantCulture) == f["ticketId"]) ?? throw Wrong("No ticket " + f["ticketId"]);
		}

		private static object Message(string text)
		{
			return new { Sender = 0, Date = (DateTime.UtcNow - DateTime.UnixEpoch).Ticks.ToString(CultureInfo.InvariantCulture), Text = text, Answer = (string)null };
		}

		private static decimal Amount(string text)
		{
			if (!decimal.TryParse(text, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) || amount <= 0)
				throw Wrong("Not a positive amount: " + text);
			return amount;
		}

		private static int Currency(string name)
		{
			var currency = Array.IndexOf(CurrencyNames, name);
			return currency >= 0 ? currency : throw Wrong("Unknown currency " + name);
		}

		private static int Country(string code)
		{
			return code != null && Countries.ContainsKey(code) ? int.Parse(code, CultureInfo.InvariantCulture) : throw Wrong("Unknown country " + code);
		}

		private static Dictionary<string, object> Ok(params object[] fields)
		{
			var answer = new Dictionary<string, object> { { "StatusCode", 0 }, { "ErrorMessage", null } };
			for (var i = 0; i < fields.Length; i += 2)
				answer[(string)fields[i]] = fields[i + 1];
			return answer;
		}

		private static Exception Wrong(string message)
		{
			return new Answer(2, message);
		}

		private string NewSid()
		{
			return Guid.NewGuid().ToString("N");
		}

		private string Digits(int count)
		{
			return string.Concat(Enumerable.Range(0, count).Select(_ => _random.Next(10)));
		}

		/// <summary>A grey noise PNG standing for the captcha picture.</summary>
		private byte[] Png(int width, int height)
		{
			var rows = new byte[(width + 1) * height];
			for (var i = 0; i < rows.Length; i++)
				rows[i] = i % (width + 1) == 0 ? (byte)0 : (byte)_random.Next(160, 256);
			var pixels = new MemoryStream();
			using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true))
				zlib.Write(rows);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
			Chunk(png, "IHDR", BigEndian(width).Concat(BigEndian(height)).Concat(new byte[] { 8, 0, 0, 0, 0 }).ToArray());
			Chunk(png, "IDAT", pixels.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		private static void Chunk(Stream png, string type, byte[] data)
		{
			var body = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
			var crc = 0xFFFFFFFF;
			foreach (var b in body)
			{
				crc ^= b;
				for (var k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			png.Write(BigEndian(data.Length));
			png.Write(body);
			png.Write(BigEndian((int)~crc));
		}

		private static byte[] BigEndian(int value)
		{
			return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
		}

		private class Answer : Exception
		{
			public readonly int Code;
			public Answer(int code, string message) : base(message) { Code = code; }
		}

		// Public properties are what the answers show; fields stay on the server.
		private class Member
		{
			public string UserAccountName { get; set; }
			public string UserName { get; set; }
			public string City { get; set; }
			public string Address { get; set; }
			public int Country { get; set; }
			public string ZipOrPostalCode { get; set; }
			public string Email { get; set; }
			public string PhoneOrFax { get; set; }
			public List<Acct> Accounts { get; } = new List<Acct>();
			public int AdditionalAccountCount { get; set; } = AdditionalAccounts;
			public long Id;
			public string Password;
			public string[] CodeCard;
			public readonly HashSet<string> Devices = new HashSet<string>();
			public readonly List<object> Transactions = new List<object>();
			public readonly List<object> Payees = new List<object>();
			public readonly List<Ticket> Tickets = new List<Ticket>();
		}

		private class Acct
		{
			public string AccountName { get; set; }
			public decimal Amount { get; set; }
			public Member Owner;
			[JsonIgnore] public int Currency { get { return Letters.IndexOf(AccountName[0]); } }
		}

		private class Ticket
		{
			public int Sender { get; set; }
			public long Id { get; set; }
			public string Subject { get; set; }
			public string Department { get; set; }
			public int Status { get; set; }
			public readonly List<object> Messages = new List<object>();
		}

		private class Voucher
		{
			public string Id { get; set; }
			public string Num { get; set; }
			public string Code { get; set; }
			public decimal Amount { get; set; }
			public long Ordered { get; set; }
			public int Currency { get; set; }
			public Member Owner;
			public bool Used;
		}

		private record Exchanger(long Id, string Name, decimal Fee, decimal MaxAmount, decimal TS, string Img);

		private class Session
		{
			public Member Member;
			public bool Active;
			public string Device, Pin;
			public Voucher Voucher;
			public Bankwire Bankwire;
		}

		private class Bankwire
		{
			public bool Deposit;
			public Acct Account;
			public decimal Amount, Fee;
			public string Bank;
		}

		private class Operation
		{
			public Member Member;
			public int Number;
			public Func<object> Finish;
		}
	}
}
