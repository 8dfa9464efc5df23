// Stand-in for the device's share sheet of the VoxelBusters Native Plugins (NPBinding.Sharing): the composers keep
// what the code puts in them; ShowView logs the share and, on the next frame, reports that the sheet was closed
// without sharing (eShareResult.CLOSED) through the callback.
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	public enum eShareOptions { }

	public enum eShareResult
	{
		CLOSED
	}

	public abstract class ShareComposerBase
	{
		public string Text;
		public string URL;
		public Texture2D Image;

		public void AttachImage(Texture2D texture)
		{
			Image = texture;
		}
	}

	public class ShareSheet : ShareComposerBase
	{
	}

	public class FBShareComposer : ShareComposerBase
	{
	}

	public class TwitterShareComposer : ShareComposerBase
	{
	}

	public class Sharing
	{
		public delegate void SharingCompletion(eShareResult result);

		public void ShowView(ShareComposerBase composer, SharingCompletion onCompletion)
		{
			Debug.Log("Share sheet (stand-in, no device): " + composer.GetType().Name + " \"" + composer.Text + "\" " + composer.URL);
			SharingResultReporter.Report(() => { if (onCompletion != null) onCompletion(eShareResult.CLOSED); });
		}
	}

	public static class NPBinding
	{
		public static readonly Sharing Sharing = new Sharing();
	}

	/// <summary>Hidden object that hands the share results back on the next frame.</summary>
	internal class SharingResultReporter : MonoBehaviour
	{
		private static SharingResultReporter instance;
		private readonly List<System.Action> pending = new List<System.Action>();

		internal static void Report(System.Action callback)
		{
			if (instance == null)
			{
				GameObject go = new GameObject("[NPBinding]");
				DontDestroyOnLoad(go);
				instance = go.AddComponent<SharingResultReporter>();
			}
			instance.pending.Add(callback);
		}

		private void Update()
		{
			System.Action[] due = pending.ToArray();
			pending.Clear();
			foreach (System.Action callback in due) callback();
		}
	}
}
