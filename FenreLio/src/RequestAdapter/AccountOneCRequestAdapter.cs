/*
 * Fetches one account's gas meter and inventory dates with a session GET request and keeps them
 * across restarts. The session base sends the request. Fill parses the reply into a staging
 * object, ApplyParseData swaps it in as the visible data, and RefreshComplete asks the account to
 * save. GetSaveOperations and Load write and read the same five fields in storage, under a key
 * built from the account Guid and the adapter id.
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
  internal class AccountOneCRequestAdapter : SessionRequestAdapter
  {
    public AccountOneCRequestAdapter(Account accaunt)
      : base(accaunt, ERequestType.get)
    {
    }

    protected override string GetRequestName()
    {
      return "GetAbonentOneCInfo";
    }

    protected override string GetRequestParams()
    {
      // No extra query parameters are sent: the base builds the URL from the request name, the
      // session id and the request id alone.
      return null;
    }


    /// <summary>
    /// The properties and storage read data, while tmpData holds the latest parse until
    /// ApplyParseData publishes it, so a rejected reply leaves data untouched.
    /// </summary>
    AccountOneCInfo data = new AccountOneCInfo();
    AccountOneCInfo tmpData;
    protected override string Fill(JObject root, CancellationToken cancellationToken)
    {
      // A non-null result from the base, such as the request id mismatch message, is an error and
      // is passed up without reading the body.
      var baseRes = base.Fill(root, cancellationToken);

      if (baseRes != null)
      {
        return baseRes;
      }

      tmpData = new AccountOneCInfo();
      tmpData.MainGasMeterLastInspectionDate = root["MainGasMeterLastInspectionDate"].ToObjectOrDefault<DateTime?>();
      tmpData.MainGasMeterNextInspectionDate = root["MainGasMeterNextInspectionDate"].ToObjectOrDefault<DateTime?>();
      tmpData.MainGasMeterLastIndicationValue = root["MainGasMeterLastIndicationValue"].ToObjectOrDefault<decimal?>();
      tmpData.MainGasMeterLastIndicationDate = root["MainGasMeterLastIndicationDate"].ToObjectOrDefault<DateTime?>();
      tmpData.LastInventoryDate = root["LastInventoryDate"].ToObjectOrDefault<DateTime?>();
      return null;
    }

    protected override void ApplyParseData()
    {
      base.ApplyParseData();
      // Replaces the whole object rather than copying fields, so this relies on Fill having built
      // tmpData first.
      this.data = tmpData;
    }


    #region public interface

    public DateTime? MainGasMeterLastInspectionDate
    {
      get { return data.MainGasMeterLastInspectionDate; }
    }

    public DateTime? MainGasMeterNextInspectionDate
    {
      get { return this.data.MainGasMeterNextInspectionDate; }
    }

    public decimal? MainGasMeterLastIndicationValue
    {
      get { return this.data.MainGasMeterLastIndicationValue; }
    }

    public DateTime? MainGasMeterLastIndicationDate
    {
      get { return this.data.MainGasMeterLastIndicationDate; }
    }

    public DateTime? LastInventoryDate
    {
      get
      {
        // A date with a year above 2200 is reported as missing: 2201-01-01 gives null, while
        // 2200-12-31 is returned as is. Storage still keeps the raw value.
        if (data.LastInventoryDate.HasValue &&
            data.LastInventoryDate.Value.Year > 2200)
        {
          return null;
        }

        return data.LastInventoryDate;
      }
    }


    #endregion

    protected override void RefreshComplete()
    {
      base.RefreshComplete();
      this.Account.SaveAccountOneCInfo();
    }

    #region stored 
    public override List<SaveOperation> GetSaveOperations()
    {
      var elem = new AccountOneCRequestAdapterSave();

      // The key is the Guid, a space, then AdapterId, so with AdapterId 3 it ends in " 3". Load
      // must build the identical string to find this record.
      elem.IdAccountAdapter = this.Account.Guid + " " + AdapterId;
      elem.LastInventoryDate = this.data.LastInventoryDate;
      elem.MainGasMeterLastIndicationDate = this.data.MainGasMeterLastIndicationDate;
      elem.MainGasMeterLastIndicationValue = this.data.MainGasMeterLastIndicationValue;
      elem.MainGasMeterLastInspectionDate = this.data.MainGasMeterLastInspectionDate;
      elem.MainGasMeterNextInspectionDate = this.data.MainGasMeterNextInspectionDate;


      var result = base.GetSaveOperations();
      result.Add(new SaveElementOperation(elem, typeof(AccountOneCRequestAdapterSave)));
      return result;
    }


    public override void Load()
    {
      base.Load();

      var key = this.Account.Guid + " " + this.AdapterId;
      var val = AppLk.Storage.Load<AccountOneCRequestAdapterSave>(r => r.IdAccountAdapter == key);

      // With no stored record, data keeps the defaults of a new AccountOneCInfo.
      if (val == null)
      {
        return;
      }

      data.LastInventoryDate = val.LastInventoryDate;
      data.MainGasMeterLastIndicationDate = val.MainGasMeterLastIndicationDate;
      data.MainGasMeterLastIndicationValue = val.MainGasMeterLastIndicationValue;
      data.MainGasMeterLastInspectionDate = val.MainGasMeterLastInspectionDate;
      data.MainGasMeterNextInspectionDate = val.MainGasMeterNextInspectionDate;
    }
    #endregion

  }
}
