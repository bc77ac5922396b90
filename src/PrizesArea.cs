/*
 * Lays out prize images in rows inside this RectTransform and animates them. AddPrize places each
 * new image after the previous one and wraps to a new row when it would overflow.
 * ShowWithAnimation fades the stored images in one after another and then runs a callback. The
 * prize list and the startX/startY cursor are shared state, so Clear must run before a fresh set
 * is added.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class PrizesArea : MonoBehaviour {

	public Image prizeItemPrefab;
	private float areaWidth;
	private float startX;
	private float startY = -60f; 

	private List<Image> prizes = new List<Image>();
	private int nextPrize;

	private TweenCallback callback;

	private void Start () {
		areaWidth = GetComponent<RectTransform>().rect.width;
	}

	public void AddPrize(PrizeData prizeData) {
		// The width can still be zero if AddPrize runs before Start, so it is read again here.
		if (areaWidth == 0f) {
			areaWidth = GetComponent<RectTransform>().rect.width;
		}

		var img = Instantiate(prizeItemPrefab);
		img.transform.SetParent(transform, false);
		img.sprite = prizeData.image;
		img.enabled = true;
		img.SetNativeSize();

		RectTransform rt = img.GetComponent<RectTransform>();

		Rect rect = rt.rect;

		if (prizes.Count > 0) {
			Image lastImg = prizes[prizes.Count-1];
			RectTransform lastRt = lastImg.GetComponent<RectTransform>();
			// startX advances by the previous image's width. With an area 300 wide and images 100
			// wide, the fourth image gives 300+100 > 300, so it wraps to x 0, y -110.
			startX += lastRt.rect.width;

			if (startX + rect.width > areaWidth) {
				startX = 0f;
				startY -= 50f;
			}
		}
			
		rt.anchoredPosition = new Vector2(startX, startY);
		prizes.Add(img);


	}

	public void Clear() {
		prizes.Clear();
		startX = 0f;
		startY = -60f;

		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {
			Destroy(transform.GetChild(i).gameObject);
		}

	}

	public void MovePrizesToPlayer(Vector3 toPos) {
		int childCount = transform.childCount;
		for (int i = 0; i < childCount; i++) {

			Transform prize = transform.GetChild(i);
			prize.DOScale(0.1f, 0.95f);
			prize.DOMove(toPos, 1f).OnComplete(() => { prize.gameObject.SetActive(false); });
		}
	}

	public void ShowWithAnimation(TweenCallback callback) {
		this.callback = callback;
		nextPrize = -1;
		ShowNextPrize();
	}

	private void ShowNextPrize() {
		nextPrize++;

		// The callback runs once every prize has faded in. With an empty list it runs at once.
		if (nextPrize >= prizes.Count) {
			callback();
			return;
		}

		prizes[nextPrize].DOFade(1f, 0.5f).OnComplete(ShowNextPrize);
	}

	public void HidePrizes() {
		foreach (Image prize in prizes) {
			prize.DOFade(0f, 0.001f);
		}

	}
}
