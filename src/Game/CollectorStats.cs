/*
 * Keeps a list of uniquely named collectible counters, each given its list index at creation as
 * its id. SaveData and LoadData convert the list to and from a text of name,current,total entries
 * joined by '^'. LoadData matches entries by name and adds any that are missing, so it works on an
 * empty or a populated list.
 */
namespace Game
{
	using System;
	using Obnotia;
	using Obnotia.Core;
	using System.Collections.Generic;

	public class CollectorStats
	{
		public List<CounterCollectible>	collectibles;

		public CollectorStats()
		{
			collectibles=new List<CounterCollectible>();
		}

		public bool AddCollectible(string name)
		{
			// Linear scan by name; a duplicate name adds nothing and returns false.
			for (int i=collectibles.Count-1; i>=0; i--)
			{
				if (collectibles[i].name==name)
				{
					return false;
				}
			}
			CounterCollectible collectible=new CounterCollectible(collectibles.Count,name);
			collectibles.Add(collectible);
			return true;
		}

		public CounterCollectible GetCollectible(string name)
		{
			for (int i=collectibles.Count-1; i>=0; i--)
			{
				if (collectibles[i].name==name)
				{
					return collectibles[i];
				}
			}
			return null;
		}

		public string SaveData()
		{
			string buffer="";
			// Written last to first, so a list [a, b] gives "b,..^a,.."; LoadData also walks
			// backwards, so on an empty list it re-adds a then b with ids 0 and 1 again.
			for (int i=collectibles.Count-1; i>=0; i--)
			{
				buffer=buffer+collectibles[i].name+","+collectibles[i].currentCount+","+collectibles[i].totalCount;
				if (i>0)
				{
					buffer=buffer+"^";
				}
			}
			return buffer;
		}

		public void LoadData(string buffer)
		{
			if (buffer.Length==0)
				return;

			string[] entries=buffer.Split('^');
			string[] fields;
			CounterCollectible collectible=null;
			for (int i=entries.Length-1; i>=0; i--)
			{
				fields=entries[i].Split(',');
				// Entries without exactly three fields are skipped; int.Parse throws
				// FormatException on a non-numeric count.
				if (fields.Length==3)
				{
					collectible=GetCollectible(fields[0]);
					if (collectible==null)
					{
						AddCollectible(fields[0]);
						collectible=GetCollectible(fields[0]);
					}
					collectible.currentCount=int.Parse(fields[1]);
					collectible.totalCount=int.Parse(fields[2]);
				}
			}
		}

		public void Reset()
		{
			for (int i=collectibles.Count-1; i>=0; i--)
			{
				collectibles[i].ResetCounters();
			}
		}

		public void Free()
		{
			for (int i=collectibles.Count-1; i>=0; i--)
			{
				collectibles[i]=null;
			}
			collectibles=null;
		}
	}
}
