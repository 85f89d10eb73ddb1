/*
 * Fetches settlement history month by month for each service. It keeps that history as one list,
 * sorted newest month first, plus a lookup by Guid. BeforeRefreshStart runs before each request:
 * it picks the page size and page number from RefreshType and the entries already held, and it can
 * cancel the request. Fill parses the response's Data array into a temporary list. ApplyParseData
 * then merges that list in, either rebuilding the whole list for a Top refresh while reusing
 * matching entries, or cutting the list at Skip and appending a further page. ParseCancelled
 * discards the temporary list, and Reset empties both collections.
 */
using System;
using System.Linq;

using System.Text;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using System.Threading;

namespace FenreLio.RequestAdapter
{
    internal class BalanceHistoryRequestAdapter: DateFilterRequestAdapter
    {
        public BalanceHistoryRequestAdapter(Account accaunt) : base (accaunt, ERequestType.get) { }

        /// <summary>
        /// Rows from the response being parsed. Fill creates this list, and ApplyParseData consumes
        /// it. It is set to null after an apply or a cancelled parse.
        /// </summary>
        private List<ServiceInfo> tmpListServiceInfo;
        /// <summary>
        /// Treats two entries as equal when the month, the name and all ten billing amounts match.
        /// A Top refresh uses it to recognise entries already held.
        /// </summary>
        private ServicetEqualityComparer eqComparer = new ServicetEqualityComparer();
        private ServiceComparer comparer = new ServiceComparer();

        /// <summary>
        /// Kept sorted newest month first after every apply. GetOldestDate depends on that order.
        /// </summary>
        private List<ServiceInfo> listServiceInfo = new List<ServiceInfo>();
        /// <summary>
        /// Mirrors listServiceInfo by Guid. It must be rebuilt, or added to, after every change to
        /// the list, or GetServiceInfo returns stale results.
        /// </summary>
        private Dictionary<Guid, ServiceInfo> dictServiceInfo = new Dictionary<Guid, ServiceInfo>();

        protected override string GetRequestName()
        {
            return "GetMutualSettlementsInfo";
        }

        /// <summary>
        /// Passes the base parameters through unchanged. If the base returns null, the result is an
        /// empty string.
        /// </summary>
        protected override string GetRequestParams()
        {
            var paramsBuilder = new StringBuilder();

            var baseParams = base.GetRequestParams();

            if (baseParams != null)
                paramsBuilder.Append(baseParams);

            return paramsBuilder.ToString();
        }

        /// <summary>
        /// An error from the base parse stops parsing and is returned as is. If Data is missing or
        /// is not an array, the temporary list stays empty, and ApplyParseData merges it as an
        /// empty page. The cancellation check before each item lets a long response be abandoned
        /// part way.
        /// </summary>
        protected override string Fill(JObject root, CancellationToken cancellationToken)
        {
            var baseError = base.Fill(root, cancellationToken);
            if (baseError != null)
                return baseError;

            var dataToken = root["Data"];
            tmpListServiceInfo = new List<ServiceInfo>();
            if (dataToken != null && dataToken.Type == JTokenType.Array)
            {
                var childEnum = dataToken.Children<JObject>();
                foreach (var item in childEnum)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    ParseChild(item);
                }
            }
            return null;
        }

        /// <summary>
        /// Each object in Data becomes one ServiceInfo, appended to the temporary list in response
        /// order.
        /// </summary>
        private void ParseChild(JObject jObj)
        {
            var month = jObj["Month"].ToObjectOrDefault<DateTime>();
            var name = jObj["Service"].ToObjectOrDefault<string>();

            var bi = new BillingInfo();
            var si = new ServiceInfo(name, month, bi);

            bi.StartBalance = jObj["StartBalance"].ToObjectOrDefault<decimal?>();
            bi.ChargedAmount = jObj["ChargedAmount"].ToObjectOrDefault<decimal?>();
            bi.ChargedVolume = jObj["ChargedVolume"].ToObjectOrDefault<decimal?>();
            bi.PaidAmount = jObj["PaidAmount"].ToObjectOrDefault<decimal?>();
            bi.ChargedBenefitAmont = jObj["ChargedBenefitAmont"].ToObjectOrDefault<decimal?>();
            bi.ChargedBenefitVolume = jObj["ChargedBenefitVolume"].ToObjectOrDefault<decimal?>();
            bi.PaymentBalanceCorrection = jObj["PaymentBalanceCorrection"].ToObjectOrDefault<decimal?>();
            bi.ForgivenDebt = jObj["ForgivenDebt"].ToObjectOrDefault<decimal?>();
            bi.RestoredDebt = jObj["RestoredDebt"].ToObjectOrDefault<decimal?>();
            bi.EndBalance = jObj["EndBalance"].ToObjectOrDefault<decimal?>();

            tmpListServiceInfo.Add(si);
        }

        /// <summary>
        /// Top makes the next request reload the newest entries and replace the list. Any other
        /// value loads the next page and appends it.
        /// </summary>
        public ERefreshType RefreshType { get; private set; }

        public void SetRefreshType(ERefreshType type)
        {
            this.RefreshType = type;
        }

        /// <summary>
        /// Returning false skips this request.
        /// </summary>
        protected override bool BeforeRefreshStart()
        {
            if (!base.BeforeRefreshStart())
                return false;

            // Without a date filter set by the caller, the dates go back to their defaults before
            // the paging decisions below.
            if (!IsSetFilterDate)
                ResetDates();

            if (RefreshType == ERefreshType.Top)
            {
                if (listServiceInfo.Count == 0)
                {
                    TakeNumber = 0;
                } else
                {
                    TakeNumber = 0;
                    Take = 100;

                    // Trims the list to its newest 30 entries before reloading. For example, with
                    // 45 held, the entries from index 30 onward (15 of them) are removed, and the
                    // dictionary is rebuilt to match.
                    var maxItems = 30;
                    if (listServiceInfo.Count > maxItems)
                        listServiceInfo.RemoveRange(maxItems, listServiceInfo.Count - maxItems);

                    UpdateDictServiceInfo();
                    // Starts the request at the oldest month still held after trimming.
                    if (!IsSetFilterDate)
                        StartDate = GetOldestDate();
                }
            } else
            {
                Take = DefaultTake;

                var prevItemsCount = listServiceInfo.Count;
                var prevTakeNumber = TakeNumber;

                // The integer division gives the number of full pages already held. For example,
                // with Take 20, holding 40 or 45 entries both give page 2.
                TakeNumber = prevItemsCount / Take;

                //insufficient infos, wait somewhile
                if (TakeNumber == prevTakeNumber)
                {
                    // An unchanged page number means the last page added no new full page. The
                    // request is then skipped, except under ErrorCode 1001, where it is retried
                    // only once at least 3 seconds have passed since LastTryTime.
                    if (ErrorCode == 1001)
                    {
                        if ((DateTime.Now - LastTryTime) < new TimeSpan(0, 0, 3))
                            return false;
                        return true;
                    }
                    return false;
                }
                prevTakeNumber = TakeNumber;
            }

            return true;
        }

        private class ServicetEqualityComparer : IEqualityComparer<ServiceInfo>
        {
            #region Члены IEqualityComparer<ServiceInfo>

            public bool Equals(ServiceInfo x, ServiceInfo y)
            {
                if (x.Month == y.Month &&
                    x.Name == y.Name &&
                    x.Billing.ChargedAmount == y.Billing.ChargedAmount &&
                    x.Billing.ChargedBenefitAmont == y.Billing.ChargedBenefitAmont &&
                    x.Billing.ChargedBenefitVolume == y.Billing.ChargedBenefitVolume &&
                    x.Billing.ChargedVolume == y.Billing.ChargedVolume &&
                    x.Billing.EndBalance == y.Billing.EndBalance &&
                    x.Billing.ForgivenDebt == y.Billing.ForgivenDebt &&
                    x.Billing.PaidAmount == y.Billing.PaidAmount &&
                    x.Billing.PaymentBalanceCorrection == y.Billing.PaymentBalanceCorrection &&
                    x.Billing.RestoredDebt == y.Billing.RestoredDebt &&
                    x.Billing.StartBalance == y.Billing.StartBalance)
                    return true;

                return false;
            }

            /// <summary>
            /// Reads only fields that Equals compares, so entries equal under Equals get equal hash
            /// codes, which the Dictionary in ApplyParseData needs.
            /// </summary>
            public int GetHashCode(ServiceInfo p)
            {
                decimal code = unchecked(((17 * 23 + p.Month.GetHashCode()) * 23 + p.Name.GetHashCode()) * 23);
                code = ((code + p.Billing.ChargedAmount) != null ? p.Billing.ChargedAmount.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.ChargedBenefitAmont) != null ? p.Billing.ChargedBenefitAmont.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.ChargedBenefitVolume) != null ? p.Billing.ChargedBenefitVolume.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.ChargedVolume) != null ? p.Billing.ChargedVolume.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.EndBalance) != null ? p.Billing.EndBalance.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.ForgivenDebt) != null ? p.Billing.ForgivenDebt.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.PaidAmount) != null ? p.Billing.PaidAmount.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.PaymentBalanceCorrection) != null ? p.Billing.PaymentBalanceCorrection.GetHashCode() : 0) * 23;
                code = ((code + p.Billing.RestoredDebt) != null ? p.Billing.RestoredDebt.GetHashCode() : 0) * 23;

                return (code + p.Billing.StartBalance) != null ? p.Billing.StartBalance.GetHashCode() : 0;
            }

            #endregion
        }

        private class ServiceComparer : IComparer<ServiceInfo>
        {
            #region IComparer<ServiceInfo>

            /// <summary>
            /// Negating the month comparison sorts in descending order, so March comes before
            /// January. Entries with the same month have no defined order after List.Sort.
            /// </summary>
            public int Compare(ServiceInfo x, ServiceInfo y)
            {
                return -x.Month.CompareTo(y.Month); 
            }

            #endregion
        }

        protected override void ApplyParseData()
        {
            base.ApplyParseData();

            if (RefreshType == ERefreshType.Top)
            {
                // Groups the held entries by equality. Each incoming row that matches a held entry
                // takes that held object, and so keeps its Guid. Matches are used up one at a
                // time, so two identical incoming rows map to two different held objects when two
                // exist. Held entries absent from the response are dropped, because the list is
                // replaced by uniqueItems.
                var duplicates = new Dictionary<ServiceInfo, List<ServiceInfo>>(eqComparer);

                foreach (var item in listServiceInfo)
                {
                    List<ServiceInfo> idList = null;
                    if (!duplicates.TryGetValue(item, out idList))
                    {
                        idList = new List<ServiceInfo>();
                        duplicates.Add(item, idList);
                    }
                    idList.Add(item);
                }

                var uniqueItems = new List<ServiceInfo>();
                foreach (var item in tmpListServiceInfo)
                {
                    List<ServiceInfo> idList = null;
                    if (duplicates.TryGetValue(item, out idList) && idList.Count > 0)
                    {
                        uniqueItems.Add(idList[0]);
                        idList.RemoveAt(0);
                    }
                    else
                    {
                        uniqueItems.Add(item);
                    }
                }

                listServiceInfo = uniqueItems;
                listServiceInfo.Sort(comparer);
                UpdateDictServiceInfo();
            } else
            {
                // Keeps only the first Skip entries, then appends the new page. For example, with
                // 45 held and Skip 40, five entries are removed before the new rows are added.
                listServiceInfo.RemoveRange(Skip.Value, listServiceInfo.Count - Skip.Value);
                UpdateDictServiceInfo();
                listServiceInfo.AddRange(tmpListServiceInfo);
                foreach (var item in tmpListServiceInfo)
                {
                    dictServiceInfo.Add(item.Guid, item);
                }
                listServiceInfo.Sort(comparer);
            }

            // Releases the parsed rows. The next Fill creates a fresh list.
            tmpListServiceInfo = null;
        }

        /// <summary>
        /// Rebuilds the dictionary from scratch. Dictionary.Add throws if two entries share a Guid.
        /// </summary>
        private void UpdateDictServiceInfo()
        {
            dictServiceInfo.Clear();
            foreach (var item in listServiceInfo)
            {
                dictServiceInfo.Add(item.Guid, item);
            }
        }

        protected override void ParseCancelled()
        {
            base.ParseCancelled();

            tmpListServiceInfo = null;
        }

        /// <summary>
        /// The last entry is the oldest because of the descending sort. The result is null when
        /// nothing is held.
        /// </summary>
        public DateTime? GetOldestDate()
        {
            if (listServiceInfo.Count > 0)
                return listServiceInfo[listServiceInfo.Count - 1].Month;
            return null;
        }

        /// <summary>
        /// Returns the internal list itself. A non-Top apply changes it in place, while a Top apply
        /// replaces it, so a reference obtained earlier keeps the old content.
        /// </summary>
        public IReadOnlyList<ServiceInfo> GetListServiceInfo()
        {
            return this.listServiceInfo;
        }

        /// <summary>
        /// Returns null for an unknown id.
        /// </summary>
        public ServiceInfo GetServiceInfo(Guid id)
        {
            ServiceInfo serviceInfo;
            if (dictServiceInfo.TryGetValue(id, out serviceInfo))
                return serviceInfo;
            return null;
        }

        public override void Reset()
        {
            base.Reset();
            listServiceInfo.Clear();
            dictServiceInfo.Clear();
        }

    }
}
