/*
 * Polls every 0.3 seconds, starting from Awake, until the internet is reachable, then refreshes
 * the store view's bonuses once and stops.
 */
using System.Collections;
using UnityEngine;
using BookStore;

public class BonusUpdateHandler : MonoBehaviour
{
	void Awake()
	{
		StartCoroutine(TryUpdateBonuses());
	}

	IEnumerator TryUpdateBonuses()
	{
		while(true)
		{
			yield return new WaitForSeconds(0.3f);
			if(BookStore.EVMETOR.Misc.InternetAvailable())
			{
				BookStore.BookStore.instance.booksM4View.RefreshBonuses();
				yield break;
			}
		}
	}
}
