/*
 * Plays a frame-by-frame sprite animation on an Image while the object is enabled, changing the
 * sprite every animationSpeed seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class Dragon : MonoBehaviour {
	[Header("Animation")]
	public Image image;
	public Sprite[] sprites;
	public float animationSpeed;
	public bool loop = true;
	public bool pinpong = true;
	
	public bool playOnEnable = true;
	
	private void OnEnable() {
		if(playOnEnable) {
			StartCoroutine("nukeMethod");
		}
	}
	
	private void OnDisable() {
		StopCoroutine("nukeMethod");
	}
	
	public IEnumerator nukeMethod(){
		bool forward = true;
		int i = 0;
		bool play = true;
		int count = sprites.Length;
		while(play) {
			image.sprite = sprites[i];
			yield return new WaitForSeconds(animationSpeed);
			if(forward) {
				i++;
				if(i == count) {
					// With loop off, the coroutine ends after the last frame's wait and leaves
					// that sprite showing.
					if(!loop)
						yield break;
					if(pinpong) {
						forward = false;
						// Stepping back repeats the end frame, so three sprites in ping-pong mode
						// show 0,1,2,2,1,0,0,1.
						i--;
					} else
						i = 0;
				}
			} else {
				i--;
				if(i < 0) {
					if(!loop)
						yield break;
					if(pinpong) {
						forward = true;
						i++;
					} else
						i = count-1;
				}
			}
		}	
	}
}
