/*
 * Describes one metering device, mapped to the MeterInfo SQLite table, and holds its readings and
 * seals in lists. Readings are added through AddMeterData, which links each reading back to this
 * meter. RecalcVolumes sorts the readings by period and value and sets each Volume to the
 * difference from the previous reading. SetAs copies another meter's fields and list contents into
 * this one, and CreateRandomMeter builds a meter filled with generated readings.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenreLio
{
	[SQLite.TableAttribute("MeterInfo")]
	public class MeterInfo
	{
        MeterInfo randomMeter;

		List<SealInfo> listSeals = new List<SealInfo>();

        List<MeterData> listMeterData = new List<MeterData>();

		public MeterInfo()
		{
		}

		/// <summary>
		/// Copies only the scalar fields from the saved record, so seals and readings start empty
		/// here.
		/// </summary>
		internal MeterInfo(MeterInfoSave save)
		{
			DateLastInspection = save.DateLastInspection;
			DateNextInspection = save.DateNextInspection;
			Id = save.Id;
			InstallationPlace = save.InstallationPlace;
			Name = save.Name;
			SealsString = save.SealsString;
			SerialNumber = save.SerialNumber;
		}


        /// <summary>
        /// Names the meter with a random number from 1 to 100 and adds N + add readings, each three
        /// days after the one before, starting from now. Each step adds Random.Next(-2, 30 + j/10),
        /// so at j = 100 a step lies in -2..39 and a running total can fall.
        /// </summary>
        public static MeterInfo CreateRandomMeter(int add = 0)
        {
            MeterInfo mi = new MeterInfo();
            Random random = new Random();
            int i=random.Next(100);
            mi.Name="Счётчик "+(i+1).ToString();

            const int N = 400;
            int value = 0;
            DateTime dt = DateTime.Now;
            for (int j = 0; j < N + add; j++)
            {
                MeterDataSave item=new MeterDataSave();
                dt += new TimeSpan(3, 0, 0, 0);
                item.Period=dt;
                value += random.Next(-2, 30+j/10);
                item.Value=value;
                MeterData md = new MeterData(item);
                mi.AddMeterData(md);
            }
            mi.RecalcVolumes();

            return mi;
        }

		/// <summary>
		/// идентификатор прибора учёта
		/// </summary>
		public int Id { get; internal set; }

		/// <summary>
		/// наименование
		/// </summary>
		public string Name { get; internal set; }

		/// <summary>
		/// заводской номер
		/// </summary>
		public string SerialNumber { get; internal set; }

		/// <summary>
		/// место установки
		/// </summary>
		public string InstallationPlace { get; internal set; }

		/// <summary>
		/// модель
		/// </summary>
		public string Model
		{
			get
			{
				return this.Name;
			}
		}


		/// <summary>
		/// дата последней поверки
		/// </summary>
		public DateTime? DateLastInspection { get; internal set; }

		/// <summary>
		/// дата следующей поверки
		/// </summary>
		public DateTime? DateNextInspection { get; internal set; }

        /// <summary>
        /// список пломб разделённых ';'
        /// </summary>
        public string SealsString { get; internal set; }

		internal void AddSeal(SealInfo si)
		{
			this.listSeals.Add(si);
		}

		/// <summary>
		/// всепломбы
		/// </summary>
		public IReadOnlyList<SealInfo> GetSeals()
		{
			return listSeals;
		}

		internal void AddMeterData(MeterData md)
		{
            md.Meter = this;
			this.listMeterData.Add(md);
		}

		public System.Collections.Generic.IReadOnlyList<MeterData> GetListMeterData()
		{
			return this.listMeterData;
		}

		/// <summary>
		/// все пломбы (записи в бд)
		/// </summary>
		public IReadOnlyList<SealInfo> GetListSeals()
		{
			return this.listSeals;
		}

		/// <summary>
		/// список действующих пломб
		/// </summary>
		public IReadOnlyList<SealInfo> GetListActualSeals()
		{
			// Returns a new list of only the seals with IsActive set. GetSeals and GetListSeals
			// instead return the stored list itself.
			return this.listSeals.Where((seal) => seal.IsActive).ToList();
		}

		/// <summary>
		/// последний объём
		/// </summary>
		public MeterData GetLastMeterData()
		{
			// The last entry holds the latest period only after RecalcVolumes has sorted the list.
			// An empty list gives null.
			if(listMeterData.Count > 0)
			{
				return listMeterData[listMeterData.Count - 1];
			}

			return null;
		}

		internal void SetAs(MeterInfo mi)
		{
			this.DateLastInspection = mi.DateLastInspection;
			this.DateNextInspection = mi.DateNextInspection;
			this.Id = mi.Id;
			this.InstallationPlace = mi.InstallationPlace;
			this.Name = mi.Name;
			this.SealsString = mi.SealsString;
			this.SerialNumber = mi.SerialNumber;

			// These are the same MeterData objects as in mi, so their Meter property still refers
			// to mi.
			this.listMeterData.Clear();
			this.listMeterData.AddRange(mi.listMeterData);

			this.listSeals.Clear();
			this.listSeals.AddRange(mi.listSeals);
		}

		/// <summary>
		/// пересчитать объёмы
		/// </summary>
		public void RecalcVolumes()
		{
			listMeterData.Sort((m1, m2) =>
						 {
							var cmp = m1.Month.CompareTo(m2.Month);
							if(cmp != 0)
								return cmp;
							else
								return m1.Value.CompareTo(m2.Value);
								});

			// Example: values 100, 105 and 112 in period order give volumes 0, 5 and 7. The first
			// reading always gets 0 because nothing comes before it.
			if(listMeterData.Count > 0)
			{
				listMeterData[0].Volume = 0m;
				for (int i = 1;i < listMeterData.Count;++i)
				{
					listMeterData[i].Volume = listMeterData[i].Value - listMeterData[i - 1].Value;
				}
			}
		}
	}
}
