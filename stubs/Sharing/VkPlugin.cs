// Stand-in for the social-network sharing plugin (com.playGenesis.VkUnityPlugin), written for this project: login succeeds at once, a share answers success.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.playGenesis.VkUnityPlugin
{
	public class VkApi : MonoBehaviour
	{
		public Action onLoggedIn;
		public bool IsUserLoggedIn { get; private set; }

		// the login dialog is answered yes; the callback comes on the next frame
		public void Login()
		{
			HostSettings.Print("VK: logged in");
			EngineLoop.RunOnMainThread(() =>
			{
				IsUserLoggedIn = true;
				if (onLoggedIn != null) onLoggedIn();
			});
		}
	}

	public enum ImageType { Jpeg, Png }

	public class ShareImage
	{
		public byte[] data;
		public string imageName;
		public ImageType imagetype;
	}

	public class VKError
	{
		public string error_msg;
	}

	public class VKRequest
	{
		public VKError error;
	}

	public class VKShare
	{
		readonly Action<VKRequest> onFinished;
		readonly string message;
		readonly string link;

		public VKShare(Action<VKRequest> onFinished, string message, List<ShareImage> images, string link, long groupId)
		{
			this.onFinished = onFinished;
			this.message = message;
			this.link = link;
		}

		public void Share()
		{
			HostSettings.Print("Shared: " + message + " " + link);
			EngineLoop.RunOnMainThread(() =>
			{
				if (onFinished != null) onFinished(new VKRequest());
			});
		}
	}
}
