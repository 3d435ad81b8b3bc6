/*
 * One serialisable preference entry, holding a key, a type tag and one slot per value type; each
 * constructor fills the key, the tag and only the slot matching its argument.
 */
using System;
using UnityEngine;

namespace GALNOTIA
{
	[Serializable]
	public class PlayerPrefsRecord
	{
		[SerializeField]
		public string key;

		[SerializeField]
		public PrefType type;

		[SerializeField]
		public int intRecord;

		[SerializeField]
		public float floatRecord;

		[SerializeField]
		public string stringRecord;

		public PlayerPrefsRecord(string key, float record)
		{
			this.key = key;
			type = PrefType.FLOAT;
			floatRecord = record;
		}

		public PlayerPrefsRecord(string key, int record)
		{
			this.key = key;
			type = PrefType.INT;
			intRecord = record;
		}

		public PlayerPrefsRecord(string key, string record)
		{
			this.key = key;
			type = PrefType.STRING;
			stringRecord = record;
		}

	}
}
