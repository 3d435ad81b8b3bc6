/*
 * Asset holding the preference records that BookStorePrefs loads in edit mode.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

namespace GALNOTIA
{
	[Serializable]
	public class CustomPlayerPrefs : ScriptableObject
	{
		[SerializeField]
		public List<PlayerPrefsRecord> records;
	}
}
