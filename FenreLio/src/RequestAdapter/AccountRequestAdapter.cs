/*
 * Fetches a subscriber's account details with a session-bound GET request, parses the JSON reply
 * into a staging AccountInfo, and exposes the accepted values through read-only properties. Fill
 * writes only to tmpData, and the live data object changes only when ApplyParseData swaps it in.
 * After a refresh completes, the account's info is saved. GetSaveOperations and Load write and
 * read the same fields under a key built from the account Guid and the adapter id.
 */
using FenreLio.Store;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace FenreLio.RequestAdapter
{
	class AccountRequestAdapter : SessionRequestAdapter
	{
		/// <summary>
		/// Holds the result of the latest Fill until ApplyParseData promotes it; it is null before
		/// the first parse.
		/// </summary>
		AccountInfo tmpData;
		/// <summary>
		/// Starts as an empty AccountInfo so the properties return defaults before any Load or
		/// refresh.
		/// </summary>
		AccountInfo data = new AccountInfo();

		public AccountRequestAdapter(Account accaunt)
			: base(accaunt, ERequestType.get)
		{ }

		protected override string GetRequestName()
		{
			return "GetAbonentInfo";
		}

		protected override string GetRequestParams()
		{
			return null;
		}

		protected override string Fill(JObject root, CancellationToken cancellationToken)
		{
			// The base checks run first; a non-null string is an error message and stops parsing
			// before any field is read.
			string error = base.Fill(root, cancellationToken);
			if (error != null)
				return error;

			tmpData = new AccountInfo();
			// Each field is read by its JSON key, so these names must match the server's reply
			// exactly.
			tmpData.Name = root["Name"].ToObjectOrDefault<string>();
			tmpData.Address = root["Address"].ToObjectOrDefault<string>();
			tmpData.Email = root["Email"].ToObjectOrDefault<string>();
			tmpData.AccountingType = root["AccountingType"].ToObjectOrDefault<string>();
			tmpData.TenantCount = root["TenantCount"].ToObjectOrDefault<int>();
			tmpData.HeatedSquare = root["HeatedSquare"].ToObjectOrDefault<float>();
			tmpData.MainGasMeterId = root["MainGasMeterId"].ToObjectOrDefault<int>();
			tmpData.Phone = root["Phone"].ToObjectOrDefault<string>();
			tmpData.MainGasMeterName = root["MainGasMeterName"].ToObjectOrDefault<string>();

			// The extra account numbers are optional: a missing or non-array value leaves the
			// property null.
			var arr = root["AnotherAccountNumbers"];
			if (arr != null && arr.Type == JTokenType.Array)
			{
				var children = arr.Children<JValue>();

				List<uint> list = new List<uint>();
				foreach (var item in children)
				{
					var val = item.ToObject<uint>();
					list.Add(val);
				}

				// An empty array is treated like a missing one: [] leaves the field null, while
				// [123, 456] becomes a two-element array.
				if (list.Count > 0)
					tmpData.AnotherAccountNumbers = list.ToArray();
			}

			return null;
		}

		protected override void ApplyParseData()
		{
			base.ApplyParseData();
			// The whole object is replaced, so values from the previous response are not merged
			// in.
			data = tmpData;
		}

		/// <summary>
		/// Changes only the live object; it is stored on the next save, and a later refresh
		/// overwrites it with the server's value.
		/// </summary>
		public void SetEmail(string email)
		{
			data.Email = email;
		}

		public string Name { get { return data.Name; } }
		public string Address { get { return data.Address; } }
		public string Phone { get { return data.Phone; } }
		public string Email { get { return data.Email; } }
		public string AccountingType { get { return data.AccountingType; } }
		public int TenantCount { get { return data.TenantCount; } }
		public float HeatedSquare { get { return data.HeatedSquare; } }
		public int MainGasMeterId { get { return data.MainGasMeterId; } }
		public string MainGasMeterName { get { return data.MainGasMeterName; } }
		public uint[] AnotherAccountNumbers { get { return data.AnotherAccountNumbers; } }

		protected override void RefreshComplete()
		{
			base.RefreshComplete();
			// Persists the freshly applied data right after each completed refresh.
			Account.SaveAccountInfo();
		}

		public override List<SaveOperation> GetSaveOperations()
		{
			AccountRequestAdapterSave save = new AccountRequestAdapterSave();
			// The key joins Guid and adapter id with a space, e.g. Guid "abc" and id 3 give "abc
			// 3"; Load must build the same string.
			save.IdAccountAdapter = Account.Guid + " " + AdapterId;
			save.AccountingType = data.AccountingType;
			save.Address = data.Address;
			save.Email = data.Email;
			save.HeatedSquare = data.HeatedSquare;
			save.MainGasMeterId = data.MainGasMeterId;
			save.MainGasMeterName = data.MainGasMeterName;
			save.Name = data.Name;
			save.Phone = data.Phone;
			save.TenantCount = data.TenantCount;
			// The numbers go through SetAnotherAccountNumbers here and come back through
			// GetAnotherAccountNumbers in Load.
			save.SetAnotherAccountNumbers(data.AnotherAccountNumbers);

			// The base class's operations come first and this adapter's record is appended after
			// them.
			var operations = base.GetSaveOperations();
			operations.Add(new SaveElementOperation(save, typeof(AccountRequestAdapterSave)));
			return operations;
		}

		public override void Load()
		{
			base.Load();

			string key = Account.Guid + " " + AdapterId;
			var result = AppLk.Storage.Load<AccountRequestAdapterSave>(r => r.IdAccountAdapter == key);

			// If no record matches the key, data keeps its current values.
			if (result != null)
			{
				data.AccountingType = result.AccountingType;
				data.Address = result.Address;
				data.Email = result.Email;
				data.HeatedSquare = result.HeatedSquare;
				data.MainGasMeterId = result.MainGasMeterId;
				data.MainGasMeterName = result.MainGasMeterName;
				data.Name = result.Name;
				data.Phone = result.Phone;
				data.TenantCount = result.TenantCount;
				data.AnotherAccountNumbers = result.GetAnotherAccountNumbers();
			}
		}
	}
}
