/*
 * Keeps one persistent instance that posts a screenshot with a message and a link to VK.
 * PostScreenShot captures the screen and starts a coroutine that waits, reads the file back,
 * encodes it to JPEG and sends a share request. The caller's callback runs once the share ends or
 * the file cannot be read.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using DG.Tweening;
using UnityEngine;
using com.playGenesis.VkUnityPlugin;

public class VKManager : MonoBehaviour
{
	public static VKManager get { get; private set; }
    [HideInInspector]
    public VkApi vkapi;
    string screenshotPath;
	byte[] jpegScreenShotBytes;

    string message, link;
    TweenCallback onPostFinished;

    protected VKManager() { }
    void Awake()
	{
		// A second instance destroys its own object, leaving the first one as get.
		if (get == null)
		{
			get = this;
		}
		else if (get != this)
		{
			Destroy(gameObject);
		}

		DontDestroyOnLoad(gameObject);
        vkapi = GetComponent<VkApi>();
    }

    public void PostScreenShot(string message, string link, TweenCallback onPostFinished)
	{
        this.message = message;
        this.link = link;
        this.onPostFinished = onPostFinished;
        string screenshot = "screnshot.jpg";
        screenshotPath = Path.Combine(Application.persistentDataPath, screenshot);

		ScreenCapture.CaptureScreenshot(screenshot);

		StartCoroutine(LoadScreenShot());
	}

    IEnumerator LoadScreenShot()
	{
		// The capture is written after the call returns, so the file is only read after this
		// delay.
		yield return new WaitForSeconds(3); 

        // Waits each frame, with no time limit, until the user is logged in.
        while (!vkapi.IsUserLoggedIn)
		{
			yield return null;
		}

		WWW www = new WWW("file:///" + screenshotPath);
		yield return www;

		// If the file can't be read, nothing is posted: the error is shown and onPostFinished invoked.
		if (string.IsNullOrEmpty(www.error))
		{
			Texture2D loadedtexture = www.texture;
			jpegScreenShotBytes = loadedtexture.EncodeToJPG();
			Destroy(loadedtexture);

			List<ShareImage> images = new List<ShareImage>();
			ShareImage imageData = new ShareImage { data = jpegScreenShotBytes, imageName = "screenshot.jpg", imagetype = ImageType.Jpeg };

			images.Add(imageData);
            VKShare shareRequest = new VKShare(OnShareFinished, message, images, link, 0);
            shareRequest.Share();
		}
		else
		{
			onPostFinished?.Invoke();
			UserDataManager.get().ShowToast("Что-то пошло не так. Ошибка: " + www.error, true);
		}
		www.Dispose();
	}

    private void OnShareFinished(VKRequest resp)
	{
        // The callback runs before the error check, so the caller hears back on failure too.
        onPostFinished?.Invoke();
        if (resp.error != null)
		{
            UserDataManager.get().ShowToast("Что-то пошло не так. Ошибка: " + resp.error.error_msg, true);
			return;
		}

		Debug.Log("Succesfully finished sharing");
        UserDataManager.get().ShowToast("Запись на стене создана успешно!", true);
    }
}
