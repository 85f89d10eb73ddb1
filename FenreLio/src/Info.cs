/*
 * Holds static reference data for gas service offices: a table of regional offices keyed by
 * ETrest, a list mapping each district to its serving office or offices, and a separate list of
 * emergency-service contacts. Each collection is built on the first read of its public property
 * and cached in a private static field. Building the district list reads the Trests property,
 * which forces the office table to exist first, and the list reuses that table's ItemInfo objects.
 * Release drops all three caches, and the next property read rebuilds them from the literal data.
 */
using System.Collections.Generic;

namespace FenreLio
{
	/// <summary>
	/// Contact record whose setters are private, so its values are fixed once the constructor runs.
	/// </summary>
	public class ItemInfo
	{
		/// <summary>
		/// Omitted second and third phones default to empty strings, not null, so consumers test
		/// for empty text; Name is empty for offices that need no separate label.
		/// </summary>
		public ItemInfo(string name, string address, string phone1, string phone2 = "", string phone3 = "")
		{
			Name = name;
			Address = address;
			Phone1 = phone1;
			Phone2 = phone2;
			Phone3 = phone3;
		}

		public string Name { get; private set; }
		public string Address { get; private set; }
		public string Phone1 { get; private set; }
		public string Phone2 { get; private set; }
		public string Phone3 { get; private set; }
	}

	public static class Info
	{
		/// <summary>
		/// Each cache stays null until its first read, and null is the signal to build it.
		/// </summary>
		private static Dictionary<ETrest, ItemInfo> _Trests;
		private static List<LocationInfo> _Infos;
		private static List<LocationInfo> _EmergencyInfos;

		public static Dictionary<ETrest, ItemInfo> Trests
		{
			get
			{
				// The first read builds and caches the table; later reads return the same
				// dictionary instance, so changes a caller makes persist until Release.
				if (_Trests == null)
					CreateTrests();
				return _Trests;
			}
		}

		public static List<LocationInfo> Infos
		{
			get
			{
				// Reading Infos before Trests works, because CreateInfos reads Trests, which
				// builds the office table on demand.
				if (_Infos == null)
					CreateInfos();
				return _Infos;
			}
		}

		private static void CreateTrests()
		{
			// Dictionary.Add throws on a duplicate key, so each ETrest value can be added only
			// once; a key missing here would make the Trests lookups in CreateInfos throw
			// KeyNotFoundException.
			var trests = new Dictionary<ETrest, ItemInfo>();
			trests.Add(ETrest.Buzuluk, new ItemInfo("", "г. Бузулук, ул. Примерная, д. 1", "+7 (000) 000-00-01", "+7 (000) 000-00-02", "+7 (000) 000-00-03"));
			trests.Add(ETrest.Buguruslan, new ItemInfo("", "г. Бугуруслан, ул. Примерная, д. 2", "+7 (000) 000-00-04", "+7 (000) 000-00-05", ""));
			trests.Add(ETrest.Sorochinsk, new ItemInfo("", "г. Сорочинск, ул. Примерная, д. 3", "+7 (000) 000-00-06", "+7 (000) 000-00-07"));
			// OrenburgSelgaz and OrenburgCyrerio are the entries that carry a Name, which tells
			// them apart where one district lists both.
			trests.Add(ETrest.OrenburgSelgaz, new ItemInfo("Оренбургский район", "г. Оренбург, ул. Примерная, д. 4", "+7 (000) 000-00-08", "+7 (000) 000-00-09"));
			trests.Add(ETrest.OrenburgCyrerio, new ItemInfo("Оренбург", "г. Оренбург, ул. Примерная, д. 5", "+7 (000) 000-00-10"));
			trests.Add(ETrest.Mednogorsk, new ItemInfo("", "г. Медногорск, ул. Примерная, д. 6", "+7 (000) 000-00-11", "+7 (000) 000-00-12"));
			trests.Add(ETrest.Sol_Ileck, new ItemInfo("", "г. Соль-Илецк, ул. Примерная, д. 7", "+7 (000) 000-00-13", "+7 (000) 000-00-14"));
			trests.Add(ETrest.Gai, new ItemInfo("", "г. Гай, ул. Примерная, д. 8", "+7 (000) 000-00-15"));
			trests.Add(ETrest.Orsk, new ItemInfo("", "г. Орск, ул. Примерная, д. 9", "+7 (000) 000-00-16", "+7 (000) 000-00-17", "+7 (000) 000-00-18"));
			_Trests = trests;
		}

		private static void CreateInfos()
		{
			// Capacity 50 is only the initial allocation; the list grows if more entries are
			// added.
			var infos = new List<LocationInfo>(50);
			// Each entry gets the ItemInfo object from the office table, so districts served by
			// the same office share one instance instead of holding copies.
			infos.Add(new LocationInfo("Абдулинский район", Trests[ETrest.Buguruslan]));
			infos.Add(new LocationInfo("Адамовский район", Trests[ETrest.Gai]));
			infos.Add(new LocationInfo("Акбулакский район", Trests[ETrest.Sol_Ileck]));
			infos.Add(new LocationInfo("Александровский район", Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Асекеевский район", Trests[ETrest.Buguruslan]));
			infos.Add(new LocationInfo("Беляевский район", Trests[ETrest.Mednogorsk]));
			infos.Add(new LocationInfo("Бугурусланский район", Trests[ETrest.Buguruslan]));
			infos.Add(new LocationInfo("Бузулукский район", Trests[ETrest.Buzuluk]));
			infos.Add(new LocationInfo("Гайский район", Trests[ETrest.Gai]));
			infos.Add(new LocationInfo("Грачевский район", Trests[ETrest.Buzuluk]));
			infos.Add(new LocationInfo("Домбаровский район", Trests[ETrest.Orsk]));
			infos.Add(new LocationInfo("Илекский район", Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Кваркенский район", Trests[ETrest.Gai]));
			infos.Add(new LocationInfo("Красногвардейский район", Trests[ETrest.Sorochinsk]));
			infos.Add(new LocationInfo("Кувандыкский район", Trests[ETrest.Mednogorsk]));
			infos.Add(new LocationInfo("Курманаевский район", Trests[ETrest.Buzuluk]));
			infos.Add(new LocationInfo("Матвеевский район", Trests[ETrest.Buguruslan]));
			infos.Add(new LocationInfo("Медногорский район", Trests[ETrest.Mednogorsk]));
			infos.Add(new LocationInfo("Новоорский район", Trests[ETrest.Gai]));
			infos.Add(new LocationInfo("Новосергиевский район", Trests[ETrest.Sorochinsk]));
			infos.Add(new LocationInfo("Новотроицкий район", Trests[ETrest.Gai]));
			infos.Add(new LocationInfo("Октябрьский район", Trests[ETrest.OrenburgSelgaz]));
			// Оренбургский район is the only district given two offices, passed in the order
			// OrenburgCyrerio, then OrenburgSelgaz.
			infos.Add(new LocationInfo("Оренбургский район", Trests[ETrest.OrenburgCyrerio], Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Орский район", Trests[ETrest.Orsk]));
			infos.Add(new LocationInfo("Первомайский район", Trests[ETrest.Buzuluk]));
			infos.Add(new LocationInfo("Переволоцкий район", Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Пономаревский район", Trests[ETrest.Buguruslan]));
			infos.Add(new LocationInfo("Сакмарский район", Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Саракташский район", Trests[ETrest.Mednogorsk]));
			infos.Add(new LocationInfo("Светлинский район", Trests[ETrest.Orsk]));
			infos.Add(new LocationInfo("Северный район", Trests[ETrest.Buguruslan]));
			infos.Add(new LocationInfo("Соль-Илецкий район", Trests[ETrest.Sol_Ileck]));
			infos.Add(new LocationInfo("Сорочинский район", Trests[ETrest.Sorochinsk]));
			infos.Add(new LocationInfo("Ташлинский район", Trests[ETrest.Sorochinsk]));
			infos.Add(new LocationInfo("Тоцкий район", Trests[ETrest.Buzuluk]));
			infos.Add(new LocationInfo("Тюльганский район", Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Шарлыкский район", Trests[ETrest.OrenburgSelgaz]));
			infos.Add(new LocationInfo("Ясненский район", Trests[ETrest.Orsk]));
			// The cache is assigned only after every entry is added, so an exception while
			// building leaves it null and the next read tries again.
			_Infos = infos;
		}

		public static List<LocationInfo> EmergencyInfos
		{
			get
			{
				// Built on the first read and cached, the same way as Trests and Infos.
				if (_EmergencyInfos == null)
					CreateEmergencyInfos();
				return _EmergencyInfos;
			}
		}

		/// <summary>
		/// Clears all three caches so their memory can be reclaimed. Objects a caller still
		/// references stay alive, and the next read rebuilds new instances, so references kept
		/// across Release no longer match the cached ones.
		/// </summary>
		public static void Release()
		{
			_Trests = null;
			_Infos = null;
			_EmergencyInfos = null;
			// Forces a full garbage collection immediately instead of waiting for the runtime to
			// schedule one, blocking the calling thread while it runs.
			System.GC.Collect();
		}

		private static void CreateEmergencyInfos()
		{
			// Emergency contacts create their own ItemInfo objects inline and do not read the
			// office table, so they share no instances with Infos or Trests.
			var infos = new List<LocationInfo>(50);

			infos.Add(new LocationInfo("Абдулино - КЭС «Газсервис-1»", new ItemInfo("", "ул. Примерная, д. 10", "+7 (000) 000-00-19")));
			infos.Add(new LocationInfo("Адамовка - Адамовская КЭС", new ItemInfo("", "ул. Примерная, д. 11", "+7 (000) 000-00-20")));
			infos.Add(new LocationInfo("Акбулак - Акбулакская КЭС", new ItemInfo("", "ул. Примерная, д. 12", "+7 (000) 000-00-21")));
			infos.Add(new LocationInfo("Александровка - Александровская КЭС", new ItemInfo("", "ул. Примерная, д. 13", "+7 (000) 000-00-22")));
			infos.Add(new LocationInfo("Асекеево - КЭС Асекеевского р-она", new ItemInfo("", "ул. Примерная, д. 14", "+7 (000) 000-00-23")));
			infos.Add(new LocationInfo("Беляевка - Беляевская КЭС", new ItemInfo("", "ул. Примерная, д. 15", "+7 (000) 000-00-24")));
			// Combined city-and-district entries pass two ItemInfo objects, and their Name values
			// tell the city contact from the district one.
			infos.Add(new LocationInfo("Бугуруслан и Бугурусланский р-он",
							new ItemInfo("Бугуруслан", "ул. Примерная, д. 2", "+7 (000) 000-00-25"),
							new ItemInfo("Бугурусланский район", "ул. Примерная, д. 2", "+7 (000) 000-00-26")));
			
			infos.Add(new LocationInfo("Бузулук и Бузулукский р-он",
							new ItemInfo("Бузулук", "ул. Примерная, д. 1", "+7 (000) 000-00-27"),
							new ItemInfo("Бузулукский район", "ул. Примерная, д. 1", "+7 (000) 000-00-28")));
			infos.Add(new LocationInfo("Гай и Гайский р-он",
							new ItemInfo("Гай", "ул. Примерная, д. 8", "+7 (000) 000-00-29"),
							new ItemInfo("Гайский район", "ул. Примерная, д. 8", "+7 (000) 000-00-30")));

			infos.Add(new LocationInfo("Грачевка - КЭС Грачевского р-она", new ItemInfo("", "ул. Примерная, д. 16", "+7 (000) 000-00-31")));
			infos.Add(new LocationInfo("Домбаровский - Домбаровская КЭС", new ItemInfo("", "ул. Примерная, д. 17", "+7 (000) 000-00-32")));
			infos.Add(new LocationInfo("Донское - Плешановская КЭС", new ItemInfo("", "ул. Примерная, д. 18", "+7 (000) 000-00-33")));
			infos.Add(new LocationInfo("Илек - Илекская КЭС", new ItemInfo("", "ул. Примерная, д. 19", "+7 (000) 000-00-34")));
			infos.Add(new LocationInfo("Кваркено - Кваркенская КЭС", new ItemInfo("", "ул. Примерная, д. 20", "+7 (000) 000-00-35")));
			infos.Add(new LocationInfo("Краснохолм - Краснохолмский КЭУ", new ItemInfo("", "ул. Примерная, д. 21", "+7 (000) 000-00-36")));
			infos.Add(new LocationInfo("Кувандык - Кувандыкская КЭС", new ItemInfo("", "ул. Примерная, д. 22", "+7 (000) 000-00-37")));
			infos.Add(new LocationInfo("Курманаевка - КЭС Курманаевского р-на", new ItemInfo("", "ул. Примерная, д. 23", "+7 (000) 000-00-38")));
			infos.Add(new LocationInfo("КЭС Северного р-на", new ItemInfo("", "ул. Примерная, д. 24", "+7 (000) 000-00-39")));
			infos.Add(new LocationInfo("Матвеевка - Матвеевская КЭС", new ItemInfo("", "ул. Примерная, д. 25", "+7 (000) 000-00-40")));
			infos.Add(new LocationInfo("Медногорск и Медногорский р-он",
				new ItemInfo("Медногорск", "ул. Примерная, д. 6", "+7 (000) 000-00-41"),
				new ItemInfo("Медногорский р-он", "ул. Примерная, д. 6", "+7 (000) 000-00-42")));
			infos.Add(new LocationInfo("Мордово-Добрино - Мордово-Добринский участок", new ItemInfo("", "ул. Примерная, д. 26", "+7 (000) 000-00-43")));
			infos.Add(new LocationInfo("Новоорск - Новоорская КЭС", new ItemInfo("", "ул. Примерная, д. 27", "+7 (000) 000-00-44")));
			infos.Add(new LocationInfo("Новосергиевка - Новосергиевская КЭС", new ItemInfo("", "ул. Примерная, д. 28", "+7 (000) 000-00-45")));
			infos.Add(new LocationInfo("Новотроицк - КЭС \"Газсервис-2»\"", new ItemInfo("", "ул. Примерная, д. 29", "+7 (000) 000-00-46")));
			infos.Add(new LocationInfo("Октябрьское - Октябрьская КЭС", new ItemInfo("", "ул. Примерная, д. 30", "+7 (000) 000-00-47")));
			infos.Add(new LocationInfo("Оренбург", new ItemInfo("", "ул. Примерная, д. 5", "+7 (000) 000-00-48")));
			infos.Add(new LocationInfo("Оренбургский р-он", new ItemInfo("", "ул. Примерная, д. 4", "+7 (000) 000-00-49")));
			infos.Add(new LocationInfo("Орск", new ItemInfo("", "ул. Примерная, д. 9", "+7 (000) 000-00-50")));
			infos.Add(new LocationInfo("Первомайский - КЭС Первомайского р-она", new ItemInfo("", "ул. Примерная, д. 31", "+7 (000) 000-00-51")));
			infos.Add(new LocationInfo("Переволоцкий - Переволоцкая КЭС", new ItemInfo("", "ул. Примерная, д. 32", "+7 (000) 000-00-52")));
			infos.Add(new LocationInfo("Пономаревка - Пономаревская КЭС", new ItemInfo("", "ул. Примерная, д. 33", "+7 (000) 000-00-53")));
			infos.Add(new LocationInfo("Сакмара - Сакмарская КЭС", new ItemInfo("", "ул. Примерная, д. 34", "+7 (000) 000-00-54")));
			infos.Add(new LocationInfo("Саракташ - Саракташская КЭС", new ItemInfo("", "ул. Примерная, д. 35", "+7 (000) 000-00-55")));
			infos.Add(new LocationInfo("Светлый - Светлинская КЭС", new ItemInfo("", "ул. Примерная, д. 36", "+7 (000) 000-00-56")));
			infos.Add(new LocationInfo("Соль-Илецк", new ItemInfo("", "ул. Примерная, д. 7", "+7 (000) 000-00-57")));
			infos.Add(new LocationInfo("Сорочинск", new ItemInfo("", "ул. Примерная, д. 3", "+7 (000) 000-00-58")));
			infos.Add(new LocationInfo("Ташла - Ташлинская КЭС", new ItemInfo("", "ул. Примерная, д. 37", "+7 (000) 000-00-59")));
			infos.Add(new LocationInfo("Тоцкое - КЭС Тоцкого р-она", new ItemInfo("", "ул. Примерная, д. 38", "+7 (000) 000-00-60")));
			infos.Add(new LocationInfo("Тюльган - Тюльганская КЭС", new ItemInfo("", "ул. Примерная, д. 39", "+7 (000) 000-00-61")));
			infos.Add(new LocationInfo("Шарлыкская КЭС", new ItemInfo("", "ул. Примерная, д. 40", "+7 (000) 000-00-62")));
			infos.Add(new LocationInfo("Энергетик - Ириклинская КЭС", new ItemInfo("", "ул. Примерная, д. 41", "+7 (000) 000-00-63")));
			infos.Add(new LocationInfo("Ясный - КЭС «Газсервис-3»", new ItemInfo("", "ул. Примерная, д. 42", "+7 (000) 000-00-64")));
			_EmergencyInfos = infos;
		}
	}
}
