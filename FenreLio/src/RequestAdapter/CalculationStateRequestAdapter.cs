/*
 * Fetches the account's balance figures for a calculation month with a session GET request and
 * keeps them in storage. Fill parses the reply into a staging object, ApplyParseData publishes it
 * to the read-only properties, and RefreshComplete has the account save it. GetSaveOperations and
 * Load map the same six fields to and from a stored record keyed by the account Guid and the
 * adapter id.
 */
#region usings

using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading;
using FenreLio.Store;
using Newtonsoft.Json.Linq;

#endregion

namespace FenreLio.RequestAdapter
{
  internal class CalculationStateRequestAdapter : SessionRequestAdapter
  {
    public CalculationStateRequestAdapter(Account accaunt)
      : base(accaunt, ERequestType.get)
    {
    }

    protected override string GetRequestName()
    {
      return "GetAbonentCalculationState";
    }

    protected override string GetRequestParams()
    {
      return null;
    }


    /// <summary>
    /// The parse result stays in tmpData until ApplyParseData, so a rejected reply never changes
    /// what the properties return.
    /// </summary>
    CalculationStateInfo data = new CalculationStateInfo();
    CalculationStateInfo tmpData;
    protected override string Fill(JObject root, CancellationToken cancellationToken)
    {
      var baseRes = base.Fill(root, cancellationToken);

      if (baseRes != null)
      {
        return baseRes;
      }

      tmpData = new CalculationStateInfo();
      tmpData.CalculationMonth = root["CalculationMonth"].ToObjectOrDefault<DateTime?>();
      // The two balances are read as non-nullable decimals, unlike Charged, Paid and Recalculated,
      // so they cannot express a missing value.
      tmpData.InitialBalance = root["InitialBalance"].ToObjectOrDefault<decimal>();
      tmpData.Charged = root["Charged"].ToObjectOrDefault<decimal?>();
      tmpData.Paid = root["Paid"].ToObjectOrDefault<decimal?>();
      tmpData.Recalculated = root["Recalculated"].ToObjectOrDefault<decimal?>();
      tmpData.FinalBalance = root["FinalBalance"].ToObjectOrDefault<decimal>();

      return null;
    }

    protected override void ApplyParseData()
    {
      base.ApplyParseData();
      // Swaps in the whole object, so it depends on a successful Fill having set tmpData
      // beforehand.
      this.data = tmpData;
    }


    #region public interface

    public DateTime? CalculationMonth
    {
      get { return data.CalculationMonth; }
    }

    public decimal InitialBalance
    {
      get { return data.InitialBalance; }
    }

    public decimal? Charged
    {
      get { return data.Charged; }
    }

    public decimal? Paid
    {
      get { return data.Paid; }
    }


    public decimal? Recalculated
    {
      get { return data.Recalculated; }
    }

    public decimal FinalBalance
    {
      get { return data.FinalBalance; }
    }

    #endregion

    protected override void RefreshComplete()
    {
      base.RefreshComplete();
      this.Account.SaveCalculationState();
    }

    #region stored 
    public override List<SaveOperation> GetSaveOperations()
    {
      var elem = new CalculationStateRequestAdapterSave();

      // This must match the key built in Load (the Guid, a space, then AdapterId), or the saved
      // record will not be found.
      elem.IdAccountAdapter = this.Account.Guid + " " + AdapterId;
      elem.CalculationMonth = this.data.CalculationMonth;
      elem.Charged = this.data.Charged;
      elem.FinalBalance = this.data.FinalBalance;
      elem.InitialBalance = this.data.InitialBalance;
      elem.Paid = this.data.Paid;
      elem.Recalculated = this.data.Recalculated;


      // The base class's save operations come first, and this adapter's record is appended to that
      // list.
      var result = base.GetSaveOperations();
      result.Add(new SaveElementOperation(elem, typeof(CalculationStateRequestAdapterSave)));
      return result;
    }


    public override void Load()
    {
      base.Load();

      var key = this.Account.Guid + " " + this.AdapterId;
      var val = AppLk.Storage.Load<CalculationStateRequestAdapterSave>(r => r.IdAccountAdapter == key);

      // With nothing stored, data keeps the defaults of a new CalculationStateInfo.
      if (val == null)
      {
        return;
      }

      data.CalculationMonth = val.CalculationMonth;
      data.Charged = val.Charged;
      data.FinalBalance = val.FinalBalance;
      data.InitialBalance = val.InitialBalance;
      data.Paid = val.Paid;
      data.Recalculated = val.Recalculated;

    }
    #endregion
  }
}
