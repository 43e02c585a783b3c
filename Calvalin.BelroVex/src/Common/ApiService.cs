/*
 * Wraps six remote API clients behind one object that holds the login session, caches lists
 * fetched from the server, and keeps the local account balances in step after successful money
 * operations. Most public methods take the session id from LoginProcess, forward the call with a
 * callback, and on an Ok response update a cache or the User's accounts before passing the
 * response on. LoginProcess must be set by Login or SetLoginProcess before any method that reads
 * LoginProcess.Sid. Countries are downloaded with a blocking web request. A one-minute timer
 * drives UpdateAccounts, which reloads accounts and the newest transactions and reports through
 * the events. AddTransactions counts local operations so that the next refresh asks for enough
 * rows to cover them.
 */
namespace Calvalin.BelroVex.Common
{
	using System;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Threading;
	using System.Threading.Tasks;
	using System.Timers;
	using Apis;
	using global::BelroVex.Common.Resources;
	using ApiDataModel.PaymentApiData;
	using ApiDataModel.SupportApiData;
	using ApiDataModel.TransferApiData;
	using ApiDataModel.UserApiData;
	using ApiDataModel.ExchangeApiData;
	using ApiDataModel.CommonApiData;
	using ApiDataModel;
	using Enums;
	using Logging;


	public class ApiService
	{
		/// <summary>
		/// All six clients are built around the same shared RequestExecutor instance, and only the
		/// user client also receives the API version string.
		/// </summary>
		private readonly UserApi _userApi;
		private readonly CommonApi _commonApi;
		private readonly ExchangeApi _exchangeApi;
		private readonly PaymentApi _paymentApi;
		private readonly SupportApi _supportApi;
		private readonly TransferApi _transferApi;

		/// <summary>
		/// Set only by GetCountries and never reset by Clear, so the country list outlives a
		/// logout.
		/// </summary>
		private CountryList _cachedCountryList;
		/// <summary>
		/// Transactions gathered across pages and refreshes, with duplicates removed by
		/// TransactionComparer. It is replaced by a new list on each successful fetch rather than
		/// changed in place, except by Clear.
		/// </summary>
		private List<Transaction> _cachedTransactions;
		/// <summary>
		/// Null means not loaded. A failed GetPayees sets it back to null, so the next call asks
		/// the server again.
		/// </summary>
		private PayeeList _cachedPayeeList;
		/// <summary>
		/// Kept across Clear, like the country and partner caches.
		/// </summary>
		private DepartmentList _cachedDepartments;
		/// <summary>
		/// Message threads keyed by ticket id. An entry is written only from an Ok response and is
		/// patched locally by SendAnswer.
		/// </summary>
		private Dictionary<long, TicketMessages> _cachedTicketMessages;
		private PartnerList _cachedCertifiedPartners;
		private List<Ticket> _cachedTickets;
		/// <summary>
		/// True once a ticket page came back with fewer rows than requested. It is handed to every
		/// GetTickets callback as the second argument.
		/// </summary>
		private bool _ticketDownloadingFinished;
		/// <summary>
		/// Sid of the last captcha fetched by GetCaptcha. Login and Register send it with the
		/// captcha text, so GetCaptcha has to run before them.
		/// </summary>
		private string _captchaSid;


		/// <summary>
		/// Created stopped, so UpdateAccounts refuses to run until SetAccountsAutoupdate(true)
		/// enables it.
		/// </summary>
		private System.Timers.Timer _updateTimer;

		/// <summary>
		/// Each event starts with an empty handler, so raising it needs no null check. Handlers may
		/// run on a thread-pool thread, because the timer and the API callbacks raise them.
		/// </summary>
		public event Action UserDataCleared = delegate { };
		public event Action UserDataUpdated = delegate { };
		public event Action UpdatingStarted = delegate { };
		public event Action UserAccountsUpdated = delegate { };
		public event Action UserAccountsUpdateFailed = delegate { };

		public LoginProcess LoginProcess { get; private set; }
		/// <summary>
		/// Null both before login and after Clear, since it reads through LoginProcess.
		/// </summary>
		public User User { get { return (LoginProcess != null) ? LoginProcess.User : null; } }
		public bool NeedUploadTickets { get; set; }
		/// <summary>
		/// Raised by one for each successful local money operation. A from-start transaction fetch
		/// uses it to enlarge its request and then resets it to zero.
		/// </summary>
		public int AddTransactions { get; private set; }

		public ApiService(string apiVersion)
		{
			var executor = Requests.RequestExecutor.Instance;
			_userApi = new UserApi(executor, apiVersion);
			_commonApi = new CommonApi(executor);
			_exchangeApi = new ExchangeApi(executor);
			_paymentApi = new PaymentApi(executor);
			_supportApi = new SupportApi(executor);
			_transferApi = new TransferApi(executor);
			_cachedTransactions = new List<Transaction>();
			_cachedTicketMessages = new Dictionary<long, TicketMessages>();
			_cachedTickets = new List<Ticket>();
			NeedUploadTickets = false;
			AddTransactions = 0;

			// Setup timer
			_updateTimer = new System.Timers.Timer();
			// Ticks every 60000 ms, and AutoReset makes the tick repeat while the timer is
			// enabled.
			_updateTimer.Interval = TimeSpan.FromMinutes(1).TotalMilliseconds;
			_updateTimer.AutoReset = true;
			_updateTimer.Elapsed += HandleElapsed;
			_updateTimer.Stop();
		}

		#region Helper functions

		/// <summary>
		/// The Conditional attribute removes calls to this method unless TEST is defined where it
		/// is called. It swaps the session id for a resource string and needs LoginProcess to be
		/// non-null.
		/// </summary>
		[Conditional("TEST")]
		public void CorruptSid()
		{
			LoginProcess.Sid = Strings.veryBadSid;
		}

		public void UpdateUserAgent()
		{
			Requests.RequestExecutor.Instance.UpdateUserAgent();
		}

		public void SetLoginProcess(LoginProcess loginProcess)
		{
			Log.Trace();
			LoginProcess = loginProcess;
		}

		/// <summary>
		/// The autoupdate state the caller asked for. UpdateAccounts turns the timer off for a
		/// round and restores it from this field, not from the timer.
		/// </summary>
		private bool _timerEnabled = true;
		public void SetAccountsAutoupdate(bool isEnabled)
		{
			_updateTimer.Enabled = isEnabled;
			_timerEnabled = isEnabled;
		}

		/// <summary>
		/// Runs on a thread-pool thread once a minute while the timer is enabled.
		/// </summary>
		private void HandleElapsed(object sender, ElapsedEventArgs e)
		{
			Log.Debug("Timer Elapsed");
			UpdateAccounts();
		}

		/// <summary>
		/// Drops session data and per-user caches. Countries, departments, certified partners and
		/// the timer settings are left as they are.
		/// </summary>
		public void Clear()
		{
			// Empties the existing list in place, so a read-only view returned earlier by
			// GetAllTransactions becomes empty too.
			_cachedTransactions.Clear();
			_cachedTicketMessages.Clear();
			_cachedTickets.Clear();

			_cachedPayeeList = null;

			NeedUploadTickets = false;
			AddTransactions = 0;

			_captchaSid = string.Empty;

			LoginProcess = null;

			_ticketDownloadingFinished = false;
		}

		#endregion

		#region User and Authentication methods

		/// <summary>
		/// LoginProcess is cleared before the request, so while it runs User is null and
		/// UpdateAccounts refuses. Only an Ok result becomes the current session, but the callback
		/// receives the result whatever its status.
		/// </summary>
		public void Login(string memberId, string password, string deviceId, string captcha, Action<LoginProcess> callback)
		{
			LoginProcess = null;
			_userApi.Login(memberId, password, deviceId, captcha, _captchaSid, loginProcess =>
									{
										if (loginProcess.Status == ResponseStatus.Ok)
										{
											LoginProcess = loginProcess;
											UserDataUpdated();
										}

										callback(loginProcess);
									});
		}

		/// <summary>
		/// Needs an existing LoginProcess for its Sid. On Ok only the User object is copied into
		/// the current LoginProcess, so the session id stays the same.
		/// </summary>
		public void ConfirmPincodes(Action<LoginProcess> callback, string smsCode = null, string emailCode = null)
		{
			_userApi.ConfirmPinCodes(LoginProcess.Sid, smsCode, emailCode, loginProcess =>
									{
										if (loginProcess.Status == ResponseStatus.Ok)
											LoginProcess.User = loginProcess.User;

										callback(loginProcess);
									});
		}

		/// <summary>
		/// UserDataCleared is raised whatever the response status. This method does not call Clear
		/// itself.
		/// </summary>
		public void Logout(Action<ApiResponse> callback)
		{
			_userApi.Logoff(LoginProcess.Sid, response =>
									{
										UserDataCleared();
										callback(response);
									});
		}

		public void Register(string userAccountName, string userName, string city,
							string address, int country, string zipCode, string email, string phoneFax,
							AccountType accountType, string password, string captcha, Action<ApiResponse> callback)
		{
			// Needs no session. It sends the stored captcha sid along with the captcha text.
			_userApi.Register(userAccountName, userName, city, address, country, zipCode, email, phoneFax, accountType, password, captcha, _captchaSid, callback);
		}

		/// <summary>
		/// Обновляет данные пользователя.
		/// </summary>
		/// <param name="callback">Обратный вызов.</param>
		/// <param name="userAccountName">Имя аккаунта пользователя.</param>
		/// <param name="name">Имя.</param>
		/// <param name="city">Город.</param>
		/// <param name="address">Улица.</param>
		/// <param name="country">Страна.</param>
		/// <param name="zipCode">Почтовый индекс.</param>
		/// <param name="email">Email.</param>
		/// <param name="phoneFax">Телефон.</param>
		/// <param name="password">Пароль.</param>
		public void UpdateProfile(Action<ApiResponse> callback, string userAccountName = null, string name = null, string city = null,
						  string address = null, int? country = null, string zipCode = null, string email = null,
						  string phoneFax = null, string password = null)
		{
			// On Ok the local User is patched so the UI shows the change without a reload. Account
			// name, address and phone are copied whenever they are non-null, so an empty string is
			// applied. Name, city, zip code and email are copied only when non-empty.
			_userApi.UpdateProfile(LoginProcess.Sid, userAccountName, name, city, address, country, zipCode, email, phoneFax, password, response =>
														    {
															    // User is read when the response arrives. If the
															    // session was cleared in the meantime, nothing is
															    // patched but the callback still runs.
															    var user = User;
																if(response.Status == ResponseStatus.Ok && user != null)
																{
																	if(userAccountName != null) user.UserAccountName = userAccountName;
																	if(!string.IsNullOrEmpty(name)) user.UserName = name;
																	if(!string.IsNullOrEmpty(city)) user.City = city;
																	if(address != null) user.Address = address;
																	if(country != null) user.Country = (int)country;
																	if(!string.IsNullOrEmpty(zipCode)) user.ZipOrPostalCode = zipCode;
																	if(phoneFax != null) user.PhoneOrFax = phoneFax;
																	if(!string.IsNullOrEmpty(email)) user.Email = email;
																}
															    callback(response);
														    });
		}
		#endregion

		#region Common API methods
		
		/// <summary>
		/// Reads the whole body as text. Disposing the reader also disposes the response stream.
		/// </summary>
		private string GetResponseAsString(WebResponse response)
		{
			using (var streamReader = new StreamReader(response.GetResponseStream()))
			{
				return streamReader.ReadToEnd();
			}
		}

		/// <summary>
		/// A blocking GET on the calling thread, limited by a 10-second timeout. The language
		/// parameter is the current culture name with hyphens turned into underscores, so "en-US"
		/// becomes "en_US".
		/// </summary>
		private Dictionary<string, string> GetCountriesFromBackend()
		{
			var uriString = Requests.ServerUrl.BaseUrl + Requests.ServerUrl.Common + "get_countries.asp?lang_id=";
			var getData = uriString + Thread.CurrentThread.CurrentCulture.Name.Replace('-', '_');
			var webRequest = WebRequest.Create(getData);
			webRequest.Timeout = 10000;

			var resultCollection = new Dictionary<string, string>();
			try
			{
				using (var webResponse = webRequest.GetResponse())
				{
					//получить строковый ответ
					var responseStr = GetResponseAsString(webResponse);

					// Parses a flat JSON object of string pairs by hand. For {"1":"A","2":"B"},
					// stripping the braces leaves 1":"A","2":"B, splitting on "," gives two items,
					// and each item splits on ":" into a key and a value. An empty body gives one
					// empty item, which is skipped.
					var tempArr = responseStr.Replace("{\"", "").Replace("\"}", "").Split(new[] { "\",\"" }, StringSplitOptions.None);
					foreach (var t in tempArr)
					{
						// A duplicate key makes Add throw, and so does an item without the ":"
						// separator. Neither is a WebException, so both reach the catch in
						// GetCountryList.
						var row = t.Split(new[] { "\":\"" }, StringSplitOptions.None);
						if (row[0] != "")
							resultCollection.Add(row[0], row[1]);
					}
				}
			}
			catch (WebException e)
			{
				Log.Debug(e.ToString());
			}
			return resultCollection;
		}

		/// <summary>
		/// Returns null for an empty result or for any exception, and GetCountries then caches null
		/// and downloads again on its next call.
		/// </summary>
		private CountryList GetCountryList()
		{
			try
			{
				var countries = GetCountriesFromBackend();
				var countryList = new CountryList { Countries = countries };
				return (countries.Count > 0) ? countryList : null;
			}
			catch (Exception e)
			{
				Log.Debug(e.ToString());
			}
			return null;
		}

		public void GetCountries(Action<CountryList> callback)
		{
			// The callback runs synchronously on the caller's thread, after the blocking download
			// when the list is not cached yet; a failed download caches nothing.
			if (!IsCountriesCached())
				_cachedCountryList = GetCountryList();
			callback(_cachedCountryList);
		}

		public bool IsCountriesCached()
		{
			// Counts as cached only when the list exists and its Status is Ok.
			return _cachedCountryList != null && _cachedCountryList.Status == ResponseStatus.Ok;
		}
		#endregion

		#region User transaction operations

		/// <summary>
		/// Получить список транзакций.
		/// Загруженные транзакции добавляются в кеш, в обратный вызов передается весь накопленный список.
		/// </summary>
		/// <param name="index">Начальное смещение, 1 - последняя транзакция.</param>
		/// <param name="count">Количество транзакций, которое нужно загрузить.</param>
		/// <param name="callback">Обратный вызов с новым списком транзакций.</param>
		public void GetTransactions(int index, int count, Action<TransactionListWrapper> callback)
		{
			GetTransactions(index, count, false, callback);
		}

		/// <summary>
		/// An index or count below 1 returns at once without calling the callback or raising any
		/// event, so the caller hears nothing back.
		/// </summary>
		private void GetTransactions(int index, int count, bool getFromStart, Action<TransactionListWrapper> callback)
		{
			if (index < 1 || count < 1)
				return;
			if(getFromStart)
				count = ((AddTransactions * 2 / count) + 1) * count;
			_userApi.GetTransactions(LoginProcess.Sid, index, count, response =>
																	      {
																		      var needUpdate = false;
																		      // A non-Ok response skips the callback and raises
																		      // UserAccountsUpdateFailed instead, even for a plain
																		      // paging call.
																		      if (response.Status == ResponseStatus.Ok)
																		      {
																			      //сохраняем транзакции для дальнейшего использования
																				    var tempList = new List<Transaction>();
																			      // Distinct keeps the first occurrence of equal
																			      // items, so putting the fresh rows first makes the
																			      // server copies win over cached ones.
																			      if(getFromStart)
																			      {
																				      //сбрасываем счетчик добавленных транзакций, новые ставим в начало
																						AddTransactions = 0;
																						tempList.AddRange(response.Transactions);
																						tempList.AddRange(_cachedTransactions);
																			      }
																				  else
																						{
																							// Paging appends the new page after the rows already
																							// cached.
																							tempList.AddRange(_cachedTransactions);
																							tempList.AddRange(response.Transactions);
																			  }
																		        _cachedTransactions = tempList.Distinct(new TransactionComparer()).ToList();
																        
																         // True when the page came back short, for example 4
																         // rows for a request of 10. The count compared is
																         // the enlarged one when getFromStart is set.
																         needUpdate = response.Transactions.Count < count;
																		          //передаем весь список сохраненных транзакций
																				TransactionListWrapper wrapper = new TransactionListWrapper(response.Status, response.ErrorMessage, _cachedTransactions, needUpdate);
																				callback(wrapper);
																				return;
																			      }

																		      //не удалось получить список транзакций, сообщаем об ошибке обновления
																		      UserAccountsUpdateFailed();
																	      });
		}

		/// <summary>
		/// On Ok the new account is added to the local User and one is taken from
		/// AdditionalAccountCount. Both steps need a logged-in User.
		/// </summary>
		public void AddAccount(AccountCurrency currency, Action<CreatedAccount> callback)
		{
			_userApi.AddAccount(LoginProcess.Sid, currency, response =>
			                                       {
				                                       if (response.Status == ResponseStatus.Ok)
				                                       {
					                                       User.Accounts.Add(response.NewAccount);
					                                       User.AdditionalAccountCount--;
				                                       }

				                                       callback(response);
			                                       });
		}
		/// <summary>
		/// A read-only view over the current list object. A later fetch replaces that object, so
		/// the view keeps showing the older rows.
		/// </summary>
		public ReadOnlyCollection<Transaction> GetAllTransactions()
		{
			return _cachedTransactions.AsReadOnly();
		}

		public void UpdateAccounts()
		{
			Log.Debug("Timer enabled {0}", _updateTimer.Enabled);
      // With autoupdate switched off, a manual refresh is refused too. The caller gets
      // UserAccountsUpdateFailed, not an update.
      if (LoginProcess == null || User == null || !_updateTimer.Enabled)
      {
        UserAccountsUpdateFailed();
	      return;
      }
			// Stops further ticks while the two requests are being issued.
			_updateTimer.Enabled = false;
      UpdatingStarted();
      {
        // The two completion callbacks may run on different threads, so passed is read and set
        // under this lock.
        var locker = new object();
        var passed = false;
        // Both the accounts request and the transactions request call this once on success. The
        // first call only sets passed. The second raises UserAccountsUpdated and restores the
        // timer. If either request fails, the second call never happens and UserAccountsUpdated
        // is not raised for this round.
        Action completeAction = () =>
                                        {
                                          lock (locker)
                                          {
                                            if (passed)
                                            {
	                                            UserAccountsUpdated();
	                                            _updateTimer.Enabled = _timerEnabled;
	                                            return;
                                            }
                                            passed = true;
                                          }
										  
                                        };
		try
		{
	        // Replaces the local account list outright, which discards the local balance changes
	        // made since the last refresh.
	        _userApi.GetAccounts(LoginProcess.Sid, accountsResponse =>
	        {
		        if (accountsResponse.Status == ResponseStatus.Ok)
		        {
			        User.Accounts = accountsResponse.Accounts;
			        completeAction();
			        return;
		        }

		        UserAccountsUpdateFailed();
	        });

	        // Fetches the newest rows, enlarged by AddTransactions, and puts them first. If it
	        // fails, GetTransactions raises UserAccountsUpdateFailed itself and completeAction is
	        // not called.
	        GetTransactions(1, 10, true, delegate(TransactionListWrapper transactionResponse)
	        {
		        completeAction();
	        });
		}
		finally
		{
			// Puts the timer back to the chosen state as soon as both calls return, whether or not
			// their callbacks have run. completeAction sets it again when the round finishes.
			_updateTimer.Enabled = _timerEnabled;
		}
      }
    }
		#endregion

		#region Exchange API methods

		public void GetRates(Action<ExchangeRatesData> callback)
		{
			_exchangeApi.GetRates(LoginProcess.Sid, callback);
		}

		/// <summary>
		/// On Ok both balances are adjusted locally, with accounts matched by AccountName. With
		/// amount 100 and rate 0.9 the source loses 100 and the target gains 90. An account that is
		/// not found is skipped, and the operation still counts in AddTransactions.
		/// </summary>
		public void ProcessExchange(string from, string to, decimal amount, decimal rate, Action<ApiResponse> callback)
		{
			_exchangeApi.ProcessExchange(LoginProcess.Sid, from, to, amount, rate, delegate(ApiResponse response)
			                                                {
				                                                if (response.Status == ResponseStatus.Ok)
				                                                {
															AddTransactions++;
					                                                //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
					                                                var accFrom = User.Accounts.FirstOrDefault(a => a.AccountName == from);
					                                                if (accFrom != null)
						                                                accFrom.Amount -= amount;

					                                                var accTo = User.Accounts.FirstOrDefault(a => a.AccountName == to);
					                                                if (accTo != null)
						                                                accTo.Amount += decimal.Multiply(amount, rate);
				                                                }

																callback(response);
			                                                });
		}

		#endregion

		#region Payment API methods

		/// <summary>
		/// From the cache, the callback runs at once on the caller's thread. Otherwise the server's
		/// response is passed on, and it is cached only when Ok.
		/// </summary>
		public void GetPayees(Action<PayeeList> callback)
		{
			if (!IsPayeesCached())
				_paymentApi.GetPayees(LoginProcess.Sid, response =>
														{
															if (response.Status == ResponseStatus.Ok)
															{
																_cachedPayeeList = response;
															}
															else
															{
																_cachedPayeeList = null;
															}
															callback(response);
														});
			else
				callback(_cachedPayeeList);
		}

		public bool IsPayeesCached()
		{
			return _cachedPayeeList != null && _cachedPayeeList.Status == ResponseStatus.Ok;
		}

		/// <summary>
		/// May return null when nothing is cached.
		/// </summary>
		public PayeeList GetCachedPayees()
		{
			return _cachedPayeeList;
		}

		/// <summary>
		/// The new payee is added locally only if the payee list is already cached and Ok. If it is
		/// not, the next GetPayees loads the full list from the server.
		/// </summary>
		public void AddPayee(string name, string account, string email, string phoneFax, Action<ApiResponse> callback)
		{
			_paymentApi.AddPayee(LoginProcess.Sid, name, account, email, phoneFax, response =>
														        {
																	if (_cachedPayeeList != null && _cachedPayeeList.Status == ResponseStatus.Ok && response.Status == ResponseStatus.Ok)
																	{
																		var newPayee = new Payee
																		{
																			Account = account,
																			Email = email,
																			Name = name,
																			PhoneFax = phoneFax,
																		};
																		_cachedPayeeList.Payees.Add(newPayee);
																	}
															        callback(response);
														        });
		}

		public void GetPaymentFee(decimal amount, AccountCurrency currency, Action<PaymentFee> callback)
		{
			_paymentApi.GetPaymentFee(LoginProcess.Sid, amount, currency, callback);
		}

		/// <summary>
		/// The fee is not part of the request and only sizes the local debit. With amount 50 and
		/// fee 1, the source loses 51 and the target gains 50. When CodeCardNumber is positive the
		/// balances stay unchanged here, and PaymentCardcode applies the same adjustment once the
		/// card code is accepted.
		/// </summary>
		public void SendPayment(string fromAccount, string toAccount, decimal amount,
									decimal fee, string description, Action<SendPaymentResponse> callback)
		{
			_paymentApi.SendPayment(LoginProcess.Sid, fromAccount, toAccount, amount, description, delegate(SendPaymentResponse response)
			                                                {
				                                                if(response.Status == ResponseStatus.Ok && response.CodeCardNumber <= 0)
				                                                {
															AddTransactions++;
					                                                //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
					                                                var accFrom = User.Accounts.FirstOrDefault(a => a.AccountName == fromAccount);
					                                                if (accFrom != null)
						                                                accFrom.Amount -= (amount + fee);

					                                                var accTo = User.Accounts.FirstOrDefault(a => a.AccountName == toAccount);
					                                                if (accTo != null)
						                                                accTo.Amount += amount;
				                                                }

				                                                callback(response);
			                                                });
		}

		/// <summary>
		/// Repeats the debit and credit of SendPayment after SendCardcode returns Ok, so it needs
		/// the same accounts, amount and fee that were sent there.
		/// </summary>
		public void PaymentCardcode(string cardCode, string operationId, string fromAccount, string toAccount, decimal amount, decimal fee,
														Action<SendCardCodeResponse> callback)
		{
			_commonApi.SendCardcode(LoginProcess.Sid, cardCode, operationId, delegate(SendCardCodeResponse response)
			                                                                 {
				                                                                 if (response.Status == ResponseStatus.Ok)
				                                                                 {
					                                                                 //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
					                                                                 var accFrom = User.Accounts.FirstOrDefault(a => a.AccountName == fromAccount);
					                                                                 if (accFrom != null)
						                                                                 accFrom.Amount -= (amount + fee);

					                                                                 var accTo = User.Accounts.FirstOrDefault(a => a.AccountName == toAccount);
					                                                                 if (accTo != null)
						                                                                 accTo.Amount += amount;
					                                                              AddTransactions++;
				                                                                 }

				                                                                 callback(response);
			                                                                 });
		}

		#endregion

		#region Support API methods

		public void GetDepartments(Action<DepartmentList> callback)
		{
			// Unlike the other caches, this one counts as cached when Departments is non-null,
			// whatever the Status.
			if (!IsDepartmentsCached())
				_supportApi.GetDepartments(LoginProcess.Sid, delegate(DepartmentList response)
				                                             {
					                                             if (response.Status == ResponseStatus.Ok)
					                                             {
						                                             _cachedDepartments = response;
					                                             }
					                                             else
					                                             {
						                                             _cachedDepartments = null;
					                                             }
					                                             callback(response);
				                                             });
			else
				callback(_cachedDepartments);
		}

		public bool IsDepartmentsCached()
		{
			return (_cachedDepartments != null) && (_cachedDepartments.Departments != null);
		}

		/// <summary>
		/// On Ok this marks the ticket list stale, so the next GetTickets with reload fetches the
		/// first page again.
		/// </summary>
		public void CreateTicket(string subject, string department, string text, Action<ApiResponse> callback)
		{
			_supportApi.SendMessage(LoginProcess.Sid, subject, department, text, response =>
			                                                       {
				                                                       if (response.Status == ResponseStatus.Ok)
					                                                       NeedUploadTickets = true;

				                                                       callback(response);
			                                                       });
		}

		/// <summary>
		/// Returns the live cached list, not a copy. Each ticket fetch replaces it with a new list.
		/// </summary>
		public List<Ticket> GetCachedTickets()
		{
			return (_cachedTickets != null) ? _cachedTickets : new List<Ticket>();
		}

		public void GetTickets(int index, int count, bool reload, Action<TicketList, bool> callback)
		{
			// Unlike GetTransactions, an invalid page here throws instead of returning silently.
			if (index < 1 || count < 1)
				throw new Exception(Strings.WrongTicketPage);

			if (reload)
			{
				// A reload goes to the server only when a ticket was created or the cache is
				// empty. Otherwise the cached tickets are returned synchronously with the stored
				// finished flag.
				if (NeedUploadTickets || !_cachedTickets.Any())
				{
					_supportApi.GetTickets(LoginProcess.Sid, 1, count, response =>
					                                           {
						                                           if (response.Status == ResponseStatus.Ok)
						                                           {
							                                           NeedUploadTickets = false;

																	// With count 10, a first page of 7 tickets sets the
																	// flag, and a page of 10 leaves it false.
																	_ticketDownloadingFinished = response.Messages.Count < count;
																	var tempList = new List<Ticket>();
																	tempList.AddRange(response.Messages);
																	tempList.AddRange(_cachedTickets);
																	_cachedTickets = tempList.Distinct(new TicketComparer()).ToList();
																    
						                                           var res = new TicketList
						                                                     {
							                                                     Status = ResponseStatus.Ok,
							                                                     Messages = _cachedTickets
						                                                     };
																   
						                                           callback(res, _ticketDownloadingFinished);
						                                           return;
					                                           }

					                                           // A failed request passes the server response
					                                           // through unchanged, together with the finished flag
					                                           // from the previous successful fetch.
					                                           callback(response, _ticketDownloadingFinished);
					                                           return;
					                                           });
				}
				else
				{
					var res = new TicketList
							{
								Status = ResponseStatus.Ok,
								Messages = _cachedTickets
							};
					callback(res, _ticketDownloadingFinished);
				}
			}
			else
			{
				_supportApi.GetTickets(LoginProcess.Sid, index, count, response =>
				                                           {
					                                           if (response.Status == ResponseStatus.Ok)
					                                           {
						                                           _ticketDownloadingFinished = response.Messages.Count < count;
						                                           // The server index is used as an insert position,
						                                           // capped at the cache size. With 20 tickets cached,
						                                           // index 21 appends at 20 and index 5 inserts before
						                                           // the sixth ticket. Distinct then drops later
						                                           // duplicates by Id.
						                                           var startIndex = index > _cachedTickets.Count ? _cachedTickets.Count : index;
						                                           // A copy takes the page: the UI thread may still read the cached list.
						                                           var tempList = new List<Ticket>(_cachedTickets);
						                                           tempList.InsertRange(startIndex, response.Messages); 
																   _cachedTickets = tempList.Distinct(new TicketComparer()).ToList();
						                                           var res = new TicketList
						                                                     {
							                                                     Status = ResponseStatus.Ok,
							                                                     Messages = _cachedTickets
						                                                     };
						                                           callback(res, _ticketDownloadingFinished);
						                                           return;
					                                           }

					                                           callback(response, _ticketDownloadingFinished);
					                                           return;
					                                           });
			}
		}

		public void GetTicketMessages(long ticketId, Action<TicketMessages> callback, bool serverRequest = false)
		{
			// Goes to the server when the ticket has no cached thread or serverRequest is set. A
			// failed response leaves any earlier cached entry as it was.
			if (!_cachedTicketMessages.ContainsKey(ticketId) | serverRequest)
				_supportApi.GetTicketMessages(LoginProcess.Sid, ticketId, delegate(TicketMessages response)
				                                                          {
					                                                          if (response.Status == ResponseStatus.Ok)
					                                                          {
						                                                          _cachedTicketMessages[ticketId] = response;
					                                                          }

					                                                          callback(response);
				                                                          });
			else
			{
				callback(_cachedTicketMessages[ticketId]);
			}
		}
		
		public void CloseTicket(long ticketId, Action<ApiResponse> callback)
		{
			_supportApi.CloseTicket(LoginProcess.Sid, ticketId, delegate(ApiResponse response)
			                                           {
				                                           if (response.Status == ResponseStatus.Ok)
				                                           {
					                                           // Only the cached copy is marked closed. Tickets not
					                                           // in the cache are left alone.
					                                           var ticket = _cachedTickets.Find(t => t.Id == ticketId);
					                                           if (ticket != null)
						                                           ticket.Status = TicketStatus.Close;
				                                           }

				                                           callback(response);
			                                           });
		}

		public void SendAnswer(long ticketId, string message, Action<ApiResponse> callback)
		{
			_supportApi.SendAnswer(LoginProcess.Sid, ticketId, message, delegate(ApiResponse response)
			                                                {
				                                                if (_cachedTicketMessages.ContainsKey(ticketId) && response.Status == ResponseStatus.Ok)
				                                                {
					                                                // The sent answer is put first in the cached thread,
					                                                // so it shows without a reload. The date string
					                                                // counts 100-nanosecond DateTime ticks since the
					                                                // Unix epoch, in UTC.
					                                                _cachedTicketMessages[ticketId].Messages.Insert(0,
					                                                                                                new TicketMessage
					                                                                                                {
						                                                                                                Date = (DateTime.UtcNow - new DateTime(1970, 1, 1)).Ticks.ToString(),
						                                                                                                Text = message,
						                                                                                                Answer = null
					                                                                                                });
				                                                }

				                                                callback(response);
			                                                });
		}
		
		#endregion

		#region Transfer API methods

		public void GetCertifiedPartners(Action<PartnerList> callback)
		{
			// Cached only from an Ok response, so a failure leads to a new request on the next
			// call.
			if (!IsCertifiedPartnersCached())
				_transferApi.GetCertifiedPartners(LoginProcess.Sid, delegate(PartnerList response)
				                                                    {
					                                                    if (response.Status == ResponseStatus.Ok)
					                                                    {
						                                                    _cachedCertifiedPartners = response;
					                                                    }
					                                                    else
					                                                    {
						                                                    _cachedCertifiedPartners = null;
					                                                    }
					                                                    callback(response);
				                                                    });
			else
			{
				callback(_cachedCertifiedPartners);
			}
		}

		public bool IsCertifiedPartnersCached()
		{
			return (_cachedCertifiedPartners != null) && (_cachedCertifiedPartners.Status == ResponseStatus.Ok);
		}

		public void DepositCashterminalOrder(string toAccount, decimal amount, string mobilePhone, Action<CashTerminalOrder> callback)
		{
			_transferApi.DepositCashterminalOrder(LoginProcess.Sid, toAccount, amount, mobilePhone, callback);
		}

		/// <summary>
		/// The local debit uses the fee from the response, not one supplied by the caller. With
		/// amount 30 and Fee 2, the account loses 32. A positive CodeCardNumber leaves the balance
		/// for EVoucherCardcode to adjust.
		/// </summary>
		public void WithdrawEVoucher(string fromAccount, decimal amount, Action<WithdrawedEVoucher> callback)
		{
			_transferApi.WithdrawEVoucher(LoginProcess.Sid, fromAccount, amount, delegate(WithdrawedEVoucher response)
			                                                                      {
				                                                                      if (response.Status == ResponseStatus.Ok && response.CodeCardNumber <= 0)
				                                                                      {
																					  AddTransactions++;
					                                                                      //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
					                                                                      var accFrom = User.Accounts.FirstOrDefault(a => a.AccountName == fromAccount);
					                                                                      if (accFrom != null)
						                                                                      accFrom.Amount -= (amount + response.Fee);
				                                                                      }

				                                                                      callback(response);
			                                                                      });
		}

		/// <summary>
		/// After SendCardcode returns Ok, only the amount is taken from the account, with no fee
		/// added.
		/// </summary>
		public void EVoucherCardcode(string cardCode, string operationId, string fromAccount, decimal amount,
										Action<SendCardCodeResponse> callback)
		{
			_commonApi.SendCardcode(LoginProcess.Sid, cardCode, operationId, delegate(SendCardCodeResponse response)
			                                                                 {
				                                                                 if (response.Status == ResponseStatus.Ok)
				                                                                 {
					                                                                 //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
					                                                                 var accFrom = User.Accounts.FirstOrDefault(a => a.AccountName == fromAccount);
					                                                                 if (accFrom != null)
						                                                                 accFrom.Amount -= amount;

					                                                              AddTransactions++;
				                                                                 }

				                                                                 callback(response);
			                                                                 });
		}

		public void GetEVoucherList(Action<OrderedEVouchers> callback)
		{
			_transferApi.GetEVoucherList(LoginProcess.Sid, callback);
		}

		public void DepositEvoucher(string evoucherNumber, string activationCode, Action<EvoucherActivation> callback)
		{
			_transferApi.DepositEvoucher(LoginProcess.Sid, evoucherNumber, activationCode, callback);
		}

		public void ConfirmDepositEvoucher(string account, decimal amount, Action<ApiResponse> callback)
		{
			// Unlike the other handlers, this one checks User for null before matching the
			// account, so a response that arrives after logout still counts the transaction.
			_transferApi.DepositEvoucher2(LoginProcess.Sid, account, response =>
			                                                         {
				                                                         if (response.Status == ResponseStatus.Ok)
				                                                         {
					                                                         var acc = User != null ? User.Accounts.FirstOrDefault(a => a.AccountName == account) : null;
					                                                         if (acc != null)
						                                                         acc.Amount += amount;
					                                                      AddTransactions++;
				                                                         }

				                                                         callback(response);
			                                                         });
		}

		/// <summary>
		/// Null data or a missing bank or user country returns without calling the callback.
		/// DepositBankwire follows the same rule.
		/// </summary>
		public void WithdrawBankwire(WithdrawBankwireData data, Action<PreWithdrawBankwireResponse> callback)
		{
			if (data == null || data.BankCountry == null || data.UserCountry == null)
				return;

			_transferApi.WithdrawBankwire(LoginProcess.Sid, data, callback);
		}

		public void DepositBankwire(DepositBankwireData data, Action<PreDepositBankwire> callback)
		{
			if (data == null || data.BankCountry == null || data.UserCountry == null)
				return;

			_transferApi.DepositBankwire(LoginProcess.Sid, data, callback);
		}

		public void DepositBankwire2(Exchanger primaryExchanger, Exchanger secondaryExchanger, Action<ApiResponse> callback)
		{
			if (primaryExchanger == null)
				return;

			// Sends null for the secondary exchanger when none is given. AddTransactions rises on
			// every response, whatever its status.
			_transferApi.DepositBankwire2(LoginProcess.Sid, primaryExchanger.Id, secondaryExchanger == null ? null : (long?)secondaryExchanger.Id,
									     response =>
									     {
										     //увеличиваем количество выполненных транзакций сразу
												AddTransactions++;
										     callback(response);
									     });
		}

		public void WithdrawBankwire2(Exchanger primary, Exchanger secondary, Account account, decimal amount,
										Action<WithdrawBankwireResponse> callback)
		{
			if (primary == null || account == null)
				return;

			// Debits the Account object passed in directly instead of looking it up by name. It
			// adds no fee, and it is skipped when a card code is requested.
			_transferApi.WithdrawBankwire2(LoginProcess.Sid, primary.Id, secondary == null ? null : (long?)secondary.Id, response =>
																	      {
																		      //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
																		      if (response.Status == ResponseStatus.Ok && response.CodeCardNumber <= 0)
																		      {
																				AddTransactions++;
																				account.Amount -= amount;
																		      }

																		      callback(response);
																	      });
		}

		public void WithdrawBankwireCardcode(string cardCode, string operationId, string fromAccount, decimal amount,
										Action<SendCardCodeResponse> callback)
		{
			// The same card-code step as EVoucherCardcode. On Ok the plain amount is debited from
			// the account found by name.
			_commonApi.SendCardcode(LoginProcess.Sid, cardCode, operationId, delegate(SendCardCodeResponse response)
			                                                                 {
				                                                                 if (response.Status == ResponseStatus.Ok)
				                                                                 {
					                                                                 //берем экаунты из House где хранится общая информация и вычитаем/прибавляем сумму
					                                                                 var accFrom = User.Accounts.FirstOrDefault(a => a.AccountName == fromAccount);
					                                                                 if (accFrom != null)
						                                                                 accFrom.Amount -= amount;

					                                                              AddTransactions++;
				                                                                 }

				                                                                 callback(response);
			                                                                 });
		}
		#endregion

		public void GetCaptcha(Action<UserCaptcha> callback)
		{
			_userApi.GetUserCaptcha(delegate(UserCaptcha response)
												{
													if (response.Status == ResponseStatus.Ok)
													{
														// Kept for the next Login or Register. A failed
														// captcha request leaves the previous sid in place.
														_captchaSid = response.Sid;
													}

													callback(response);
												});
		}

		public void GetDate(Action<string> callback)
		{
			_userApi.GetTime(callback);
		}

		public void RequestMockup(Action<ApiResponse> callback)
		{
			// Answers Ok on a thread-pool thread after a delay of 2 to 9 whole seconds, because
			// the upper bound of Random.Next is exclusive.
			Task.Factory.StartNew(() =>
			{
				Thread.Sleep(1000 * new Random(Environment.TickCount).Next(2, 10));
				callback(new ApiResponse { Status = ResponseStatus.Ok });
			});
		}

		#region Internal classes

		/// <summary>
		/// Treats tickets with the same Id as equal. The hash truncates the long Id to int, which
		/// still gives equal Ids equal hashes.
		/// </summary>
		private class TicketComparer : IEqualityComparer<Ticket>
		{
			public bool Equals(Ticket x, Ticket y)
			{
				if (ReferenceEquals(x, y)) return true;

				if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
					return false;

				return x.Id == y.Id;
			}

			public int GetHashCode(Ticket ticket)
			{
				if (ticket == null)
					return 0;

				return (int)ticket.Id;
			}
		}

		/// <summary>
		/// Two transactions are equal only when Id, account name, amount and date all match. The
		/// hash combines the same four fields with XOR, so equal items hash alike.
		/// </summary>
		private class TransactionComparer : IEqualityComparer<Transaction>
		{
			public bool Equals(Transaction x, Transaction y)
			{
				if (ReferenceEquals(x, y)) return true;

				if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
					return false;

				return x.Id == y.Id && x.AccountName == y.AccountName && x.Amount == y.Amount && x.Date == y.Date;
			}

			public int GetHashCode(Transaction obj)
			{
				if (obj == null)
					return 0;

				return obj.Id.GetHashCode() ^ obj.AccountName.GetHashCode() ^ obj.Amount.GetHashCode() ^ obj.Date.GetHashCode();
			}
		}
		#endregion
	}
}
