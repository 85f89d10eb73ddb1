/*
 * Fetches the account's VDGO dates and info text as strings with a session GET request and stores
 * them between runs. Fill parses into a staging object, ApplyParseData publishes it to the
 * read-only properties, and RefreshComplete asks the account to save. GetSaveOperations and Load
 * map the three strings to a stored record keyed by the account Guid and the adapter id.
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
  internal class VDGODataManager : SessionRequestAdapter
  {
    public VDGODataManager(Account accaunt)
      : base(accaunt, ERequestType.get)
    {
    }

    protected override string GetRequestName()
    {
      return "GetAbonentVDGOInfo";
    }

    protected override string GetRequestParams()
    {
      return null;
    }

    #region Public interface

    public string LastVDGODateStr
    {
      get { return data.LastVDGODateStr; }
    }

    public string NextVDGODateStr
    {
      get { return data.NextVDGODateStr; }
    }

    public string VDGOInfoText
    {
      get { return data.VDGOInfoText; }
    }

    #endregion

    /// <summary>
    /// The properties read data, so a new parse becomes visible only after ApplyParseData copies
    /// the reference from tmpData.
    /// </summary>
    VDGOInfo data = new VDGOInfo();
    VDGOInfo tmpData;

    protected override string Fill(JObject root, CancellationToken cancellationToken)
    {
      var baseRes = base.Fill(root, cancellationToken);

      if (baseRes != null)
      {
        return baseRes;
      }

      tmpData = new VDGOInfo();
      tmpData.LastVDGODateStr = root["LastVDGODateStr"].ToObjectOrDefault<string>();
      tmpData.NextVDGODateStr = root["NextVDGODateStr"].ToObjectOrDefault<string>();
      // The reply's InfoText field feeds VDGOInfoText; it is the only field whose JSON name
      // differs from the property name.
      tmpData.VDGOInfoText = root["InfoText"].ToObjectOrDefault<string>();
      return null;
    }

    protected override void ApplyParseData()
    {
      base.ApplyParseData();
      this.data = tmpData;
    }

    protected override void RefreshComplete()
    {
      base.RefreshComplete();
      this.Account.SaveVDGOInfo();
    }

    #region stored 
    public override List<SaveOperation> GetSaveOperations()
    {
      var elem = new VDGORequestAdapterSave();

      // Uses the same key format as Load: the Guid, a space, then AdapterId.
      elem.IdAccountAdapter = this.Account.Guid + " " + AdapterId;
      elem.LastVDGODateStr = this.data.LastVDGODateStr;
      elem.NextVDGODateStr = this.data.NextVDGODateStr;
      elem.VDGOInfoText = this.data.VDGOInfoText;

      var result = base.GetSaveOperations();
      result.Add(new SaveElementOperation(elem, typeof(VDGORequestAdapterSave)));
      return result;
    }


    public override void Load()
    {
      base.Load();

      var key = this.Account.Guid + " " + this.AdapterId;
      var val = AppLk.Storage.Load<VDGORequestAdapterSave>(r => r.IdAccountAdapter == key);

      // Without a stored record, the properties return the defaults of a new VDGOInfo.
      if (val == null)
      {
        return;
      }
      data.LastVDGODateStr = val.LastVDGODateStr;
      data.NextVDGODateStr = val.NextVDGODateStr;
      data.VDGOInfoText = val.VDGOInfoText;
    }
    #endregion

  }
}
