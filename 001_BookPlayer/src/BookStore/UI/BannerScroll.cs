/*
 * Runs a paged banner carousel. Every item moves by the same amount, so their spacing is kept, and
 * ReorderBanner moves the item at one end over to the other end. AddEvents must run once banners
 * is assigned, to give each item the page size and the drag, move and swipe callbacks. Any user
 * action resets the timer, so automatic paging happens only after autoMoveTime seconds without
 * input.
 */
using UnityEngine;
using System;
using System.Linq;

namespace BookStore.UI
{
	public class BannerScroll : MonoBehaviour 
	{
		public int step;
		public bool autoMove = true;

		public float autoMoveTime = 10;

		[NonSerialized]
		public BannerScrollItem[] banners;
		float timer = 0;

	    /// <summary>
	    /// Holds only the latest paging tween, so that the start of a drag can stop it.
	    /// </summary>
	    private Tween.Base tween;

		void Update()
		{
			timer += Time.deltaTime;

			if (timer > autoMoveTime)
			{
				timer = 0;

				if (banners != null && banners.Length > 0 && autoMove) 
				{
					AutoMove (banners [0], step, 0.25f);
				}
			}
		}

		void OnEnable()
		{
			timer = 0;
		}

		public void AddEvents()
		{
			foreach (var item in banners)
			{
				item.pageSize = step;
				item.moveAction = MoveBanners;
				item.dragBeginAction = BeginDragBanner;
				item.dragEndAction = EndDragBanner;
				item.swipeAction = SwipeBanner;
			}
		}

		void MoveBanners(BannerScrollItem banner, float delta)
		{
			timer = 0;

			foreach (var item in banners)
			{
                item.Move (delta);
			}

			ReorderBanner ();
		}

		void BeginDragBanner(BannerScrollItem banner)
		{
            timer = 0;

		    if (tween != null)
		    {
		        tween.Stop();
                tween = null;
		    }
		}

		void EndDragBanner(BannerScrollItem banner)
		{
            timer = 0;

            foreach (var item in banners)
            {
                // Snaps to the nearest page. With step = 600, x = 250 rounds to page 0 and moves
                // -250 over 0.15 s, while x = 350 rounds to page 1 and moves +250.
                float curX = item.rect.anchoredPosition.x;

                int curPage = Mathf.RoundToInt(curX / step);

                float toX = curPage * step;

                item.MoveAnchoredPosition(toX - curX, 0.15f);
            }

            ReorderBanner ();
		}

		void SwipeBanner(BannerScrollItem banner, float delta)
		{
            timer = 0;

			AutoMove (banner, delta, 0.2f);
		}

		void AutoMove(BannerScrollItem banner, float delta, float time)
		{
			if (banner == null)
			{
				return;
			}

			float curX = banner.rect.anchoredPosition.x;

			int curPage;

			// The sign of delta chooses the direction, and only one page is taken. With step = 600
			// and curX = 0, a positive delta gives page 1 and d = 600, and a negative one gives d
			// = -600.
			if (delta > 0)
			{
				curPage = Mathf.RoundToInt ((curX + step) / step);
			}
			else
			{
				curPage = Mathf.RoundToInt ((curX - step) / step);
			}
				
			float toX = curPage * step;

			var d = toX - curX;

			float lastValue = 0;

		    if (time > 0)
		    {
		        // The tween reports a total, so each update applies only the change since the last
		        // update (f - lastValue). The items then end exactly d further than they started.
		        tween = Tween.Value(time, 0f).From(0f).To(d).OnUpdate(f =>
		        {
		            foreach (var item in banners)
		            {
		                item.MoveAnchoredPosition(f - lastValue);
		            }

		            lastValue = f;

		            ReorderBanner();
		        })
		            .Start();
		    }
		    else
		    {
		        // A time of zero, as MoveToNext passes, moves the items at once.
		        foreach (var item in banners)
		        {
		            item.MoveAnchoredPosition(d);
                }

		        ReorderBanner();
		    }
		}

		public void MoveToNext()
		{
			if (banners != null && banners.Length > 0)
			{
				AutoMove (banners [0], step, 0);
			}
		}

		public void CalcBannersPositions()
		{
			// Places the banners one step apart, the first at -step. With step = 600 and three
			// banners, x is -600, 0 and 600.
			float minPos = (-1) * step;

			int num = 0;

			foreach (var item in banners)
			{ 
				item.MoveTo (new Vector2(minPos +num * step, 0));

				num++;
			}
		}

		void ReorderBanner()
		{
			int max = banners.Max (m => m.Number);
			int min = banners.Min (m => m.Number);

			BannerScrollItem maxItem = banners.First (f => f.Number == max);
			BannerScrollItem minItem = banners.First (f => f.Number == min);

			// Compares the items' Number values. If none is -1 or below, the item with the largest
			// Number is moved one step to the left of the item with the smallest. If none is 1 or
			// above, the smallest-numbered item is moved one step to the right of the
			// largest-numbered one.
			if (min > -1) 
			{
				maxItem.MoveTo(new Vector2(minItem.rect.anchoredPosition.x - step, 0));
			}

			if (max < 1) 
			{
				minItem.MoveTo(new Vector2(maxItem.rect.anchoredPosition.x + step, 0));
			}
		}
	}
}
