/*
 * Desktop image picking for macOS: PickImage opens a standalone file dialog that shows only jpg
 * and png files and reports the first chosen path through PickImageFinished. Camera support is
 * always reported as true, and UploadImage passes its arguments straight to the base MediaLibrary.
 */
using UnityEngine;

namespace Client.NativePlugin
{
	public class MediaLibraryOSX : MediaLibrary
	{
		public MediaLibraryOSX()
		{
			
		}
		
		#region MediaLibrary
		
		public override bool IsCameraSupported()
		{
			bool result = true;
			LogUtils.Log("[MediaLibrary] IsCameraSupported=" + result);
			return result;
		}
		
		/// <summary>
		/// Only logs; the editing flag is neither stored nor applied on this platform.
		/// </summary>
		public override void SetAllowsImageEditing( bool _value )
		{
			LogUtils.Log("iOS only!");
		}
		
		public override void PickImage( eImageSource _source, float _scaleFactor, PickImageCompletion _onCompletion = null )
		{
			base.PickImage(_source, _scaleFactor, _onCompletion);
		
			var paths = SFB.StandaloneFileBrowser.OpenFilePanel("Open Project", string.Empty, new [] {
				new SFB.ExtensionFilter("Image Files", "jpg", "png") }, false);

			if (paths != null && paths.Length > 0)
			{
				PickImageFinished(paths[0], ePickImageFinishReason.SELECTED);
			}
			else
			{
				PickImageFinished(string.Empty, ePickImageFinishReason.FAILED);
			}
		}
		
		public override void UploadImage(byte[] data, string key, string token, UpLoadImageCompletion _onCompletion = null)
		{
			base.UploadImage(data, key, token, _onCompletion);
		}
		
		#endregion
	}
}
