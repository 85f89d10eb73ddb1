/*
 * Keeps the account's gas meters, each with its seals and meter readings, and persists them. Fill
 * parses the response into a temporary list. ApplyParseData merges that list into listMeterInfo
 * and rebuilds dictMeterInfo, and both must always hold the same meters. GetSaveOperations writes
 * meters, readings and seals as separate lists linked by string keys. Load rebuilds the objects
 * from those lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Threading;
using System;
using FenreLio.Store;
using System.Linq;

namespace FenreLio.RequestAdapter
{
	internal class GasMetersInfoRequestAdapter : SessionRequestAdapter
	{

		/// <summary>
		/// This is the staging list filled by Fill and consumed by ApplyParseData. It is set to
		/// null after apply or cancellation.
		/// </summary>
		private List<MeterInfo> tmpListMeters = new List<MeterInfo> ();

		/// <summary>
		/// This ordered list is what GetListMeterInfo exposes. dictMeterInfo indexes the same
		/// objects by Id for GetMeterInfo.
		/// </summary>
		List<MeterInfo> listMeterInfo = new List<MeterInfo> ();
		Dictionary<int, MeterInfo> dictMeterInfo = new Dictionary<int, MeterInfo> ();

		public GasMetersInfoRequestAdapter (Account accaunt)
			: base (accaunt, RequestAdapter.ERequestType.get)
		{
		}

		protected override string GetRequestName ()
		{
			return "GetGasMetersInfo";
		}

		protected override string GetRequestParams ()
		{
			return null;
		}

		protected override string Fill (JObject root, CancellationToken cancellationToken)
		{
			string statusText = base.Fill (root, cancellationToken);
			if (statusText != null) {
				return statusText;
			}

			// A fresh list is created on every parse, so meters from an earlier response cannot
			// leak into this one.
			tmpListMeters = new List<MeterInfo> ();

			JToken gasMetersToken = root ["GasMeters"];
			if (gasMetersToken != null && gasMetersToken.Type == JTokenType.Array) {
				IEnumerable<JObject> children = gasMetersToken.Children<JObject> ();
				foreach (JObject jOjb in children) {
					cancellationToken.ThrowIfCancellationRequested ();
					tmpListMeters.Add (ParseGasMeter (jOjb));
				}
			}

			return null;
		}

		/// <summary>
		/// Seals and readings are attached only when their tokens are JSON arrays. Any other shape
		/// leaves the meter with no seals or readings.
		/// </summary>
		private MeterInfo ParseGasMeter (JObject jObj)
		{
			MeterInfo mi = new MeterInfo ();
			mi.Id = jObj ["Id"].ToObjectOrDefault<int> ();
			mi.Name = jObj ["Name"].ToObjectOrDefault<string> ();
			mi.SerialNumber = jObj ["SerialNumber"].ToObjectOrDefault<string> ();
			mi.DateNextInspection = jObj ["NextInspectionDate"].ToObjectOrDefault<DateTime?> ();
			mi.DateLastInspection = jObj ["LastInspectionDate"].ToObjectOrDefault<DateTime?> ();
			mi.InstallationPlace = jObj ["InstallationPlace"].ToObjectOrDefault<string> ();
			mi.SealsString = jObj ["SealsString"].ToObjectOrDefault<string> ();
			JToken sealsToken = jObj ["Seals"];
			JToken mdToken = jObj ["MeterIndications"];

			if (sealsToken != null && sealsToken.Type == JTokenType.Array) {
				IEnumerable<JObject> children = sealsToken.Children<JObject> ();
				foreach (JObject jOjb in children) {
					ParseSeal (mi, jOjb);
				}
			}
			if (mdToken != null && mdToken.Type == JTokenType.Array) {
				IEnumerable<JObject> children = mdToken.Children<JObject> ();
				foreach (JObject jOjb in children) {
					ParseMeterData (mi, jOjb);
				}
			}
			return mi;
		}

		private void ParseSeal (MeterInfo mi, JObject jObj)
		{
			SealInfo pi = new SealInfo ();
			pi.Month = jObj ["InstallationRemovalDate"].ToObjectOrDefault<DateTime> ();
			pi.IsActive = jObj ["IsActive"].ToObjectOrDefault<bool> ();
			pi.Number = jObj ["Number"].ToObjectOrDefault<string> ();
			mi.AddSeal (pi);
		}

		private void ParseMeterData (MeterInfo mi, JObject jObj)
		{
			MeterData md = new MeterData ();
			md.Period = jObj ["Period"].ToObjectOrDefault<DateTime> ();
			md.Value = jObj ["Value"].ToObjectOrDefault<decimal> ();
			md.ChangeRegistationDate = jObj ["ChangeRegistationDate"].ToObjectOrDefault<DateTime> ();
			md.IsControlValue = jObj ["IsControlValue"].ToObjectOrDefault<bool> ();
			md.NotUseInAccount = jObj ["NotUseInAccount"].ToObjectOrDefault<bool> ();
			// The integer status is cast straight to the enum, so an unknown number becomes an
			// unnamed enum value rather than an error.
			md.Status = (MeterData.EStatus)jObj ["Status"].ToObjectOrDefault<int> ();
			mi.AddMeterData (md);
		}

		protected override void ParseCancelled ()
		{
			base.ParseCancelled ();
			tmpListMeters = null;
		}

		/// <summary>
		/// The merge keeps existing MeterInfo objects: a meter whose Id is already known is updated
		/// in place through SetAs, and only unknown Ids are appended. So callers that hold a meter
		/// reference keep seeing current data.
		/// </summary>
		protected override void ApplyParseData ()
		{
			base.ApplyParseData ();

			Dictionary<int, MeterInfo> tmpIds = new Dictionary<int, MeterInfo> (tmpListMeters.Count);
			foreach (MeterInfo mi in tmpListMeters) {
				MeterInfo old;
				if (dictMeterInfo.TryGetValue (mi.Id, out old)) {
					old.SetAs (mi);
				} else {
					listMeterInfo.Add (mi);
				}
				// tmpIds records which Ids the response contains. A repeated Id in one response
				// makes Add throw.
				tmpIds.Add (mi.Id, mi);
			}
			// The loop walks backwards so that RemoveAt does not shift items still to be visited.
			// It removes every meter missing from the response.
			for(int i = listMeterInfo.Count - 1; i>=0; --i){
				MeterInfo mi = listMeterInfo [i];
				if (!tmpIds.ContainsKey (mi.Id)) {
					listMeterInfo.RemoveAt (i);
				}
			}

			tmpListMeters = null;

			// The dictionary is rebuilt from the merged list so both stay in step. RecalcVolumes
			// runs on every remaining meter, whether it was updated or new.
			dictMeterInfo.Clear ();
			foreach (MeterInfo mi in listMeterInfo) {
				dictMeterInfo.Add (mi.Id, mi);
				mi.RecalcVolumes ();
			}
		}

		/// <summary>
		/// Duplicate Ids are ignored, which keeps the list and the dictionary in step during Load.
		/// </summary>
		private void AddMeterInfo (MeterInfo mi)
		{
			if (!dictMeterInfo.ContainsKey (mi.Id)) {
				listMeterInfo.Add (mi);
				dictMeterInfo.Add (mi.Id, mi);
			}
		}

		public IReadOnlyList<MeterInfo> GetListMeterInfo ()
		{
			return listMeterInfo;
		}

		public MeterInfo GetMeterInfo (int id)
		{
			MeterInfo res = null;
			dictMeterInfo.TryGetValue (id, out res);
			return res;
		}

		protected override void RefreshComplete ()
		{
			base.RefreshComplete ();
			this.Account.SaveGasMeters ();
		}

		/// <summary>
		/// The keys form a hierarchy. Meters use "&lt;Guid&gt; &lt;AdapterId&gt;", and readings and
		/// seals add " &lt;meterId&gt;". Each list operation carries a filter naming its key, so
		/// Load can find the rows again. The reading and seal lists of each meter come first, then
		/// the meter list, and all of them follow the base operations.
		/// </summary>
		public override List<SaveOperation> GetSaveOperations ()
		{
			List<MeterInfoSave> meterInfos = new List<MeterInfoSave> ();
			string idAccountAdapter = Account.Guid + " " + this.AdapterId;
			List<SaveOperation> nestedOperations = new List<SaveOperation> ();
			foreach (MeterInfo mi in listMeterInfo) {
				string idAccountAdapterMeter = idAccountAdapter + " " +mi.Id;
				MeterInfoSave mis = new MeterInfoSave (mi, idAccountAdapter);
				meterInfos.Add (mis);

				IReadOnlyList<MeterData> mdEnum = mi.GetListMeterData ();
				IReadOnlyList<SealInfo> sealEnum = mi.GetListSeals ();

				List<MeterDataSave> mds = new List<MeterDataSave> ();
				foreach (MeterData md in mdEnum) {
					MeterDataSave mds1 = new MeterDataSave (md, idAccountAdapterMeter);
					mds.Add (mds1);
				}
				nestedOperations.Add (new SaveListOperation (mds, typeof(MeterDataSave), "IdAccountAdapterMeter='" + idAccountAdapterMeter + "'"));

				List<SealInfoSave> sis = new List<SealInfoSave> ();
				foreach (SealInfo si in sealEnum) {
					SealInfoSave sis1 = new SealInfoSave (si, idAccountAdapterMeter);
					sis.Add (sis1);
				}
				nestedOperations.Add (new SaveListOperation (sis, typeof(SealInfoSave), "IdAccountAdapterMeter='" + idAccountAdapterMeter + "'"));
			}
			nestedOperations.Add (new SaveListOperation (meterInfos, typeof(MeterInfoSave), "IdAccountAdapter='" + idAccountAdapter + "'"));

			List<SaveOperation> ops = base.GetSaveOperations ();
			ops.AddRange (nestedOperations);
			return ops;
		}

		public override void Load ()
		{
			base.Load ();
			string idAccountAdapter = Account.Guid + " " + this.AdapterId;

			// The in-memory collections are cleared before loading. If nothing is stored, the
			// adapter ends up with no meters.
			MeterInfoSave[] mis = AppLk.Storage.LoadAll<MeterInfoSave> (elem => elem.IdAccountAdapter==idAccountAdapter);
			listMeterInfo.Clear ();
			dictMeterInfo.Clear ();
			if (mis != null) {
				foreach (MeterInfoSave misi in mis) {
					MeterInfo mi = new MeterInfo (misi);
					string idAccountAdapterMeter = idAccountAdapter + " " +mi.Id;
					MeterDataSave[] meterDatas = AppLk.Storage.LoadAll<MeterDataSave> (elem => elem.IdAccountAdapterMeter == idAccountAdapterMeter);
					if (meterDatas != null) {
						foreach (MeterDataSave meterDataSave in meterDatas) {
							mi.AddMeterData (new MeterData (meterDataSave));
						}
					}
					SealInfoSave[] sealInfoSaves = AppLk.Storage.LoadAll<SealInfoSave> (elem => elem.IdAccountAdapterMeter==idAccountAdapterMeter);
					if (sealInfoSaves != null) {
						foreach (SealInfoSave sealInfo in sealInfoSaves) {
							mi.AddSeal (new SealInfo (sealInfo));
						}
					}
					AddMeterInfo (mi);
				}
			}
		}
	}
}
