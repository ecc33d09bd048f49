/*
 * The base class stores the completion for an image pick and hands the result to it when a
 * subclass reports the outcome through PickImageFinished. It also posts image bytes as a multipart
 * form to GameConfig's upload address. It reports success with the response text, or failure with
 * an empty string.
 */
using System.Collections.Generic;
using BestHTTP;
using UnityEngine;

namespace Client.NativePlugin
{
	public enum eImageSource
	{
		ALBUM,
		CAMERA,
		BOTH
	}

	public enum ePickImageFinishReason
	{
		SELECTED,
		CANCELLED,
		FAILED
	}

	public delegate void PickImageCompletion(string _imagePath, ePickImageFinishReason _finishReason);

	public delegate void UpLoadImageCompletion(bool _success, string _response);

	/// <summary>
	/// The platform variants pick the image; the base keeps the completion and does the upload.
	/// </summary>
	public class MediaLibrary : MonoBehaviour
	{
		private PickImageCompletion mPickImageCompletion;

		/// <summary>
		/// By default the camera is not supported, and setting image editing does nothing. Platform
		/// subclasses override these.
		/// </summary>
		public virtual bool IsCameraSupported()
		{
			return false;
		}

		public virtual void SetAllowsImageEditing(bool _value)
		{
		}

		public virtual void PickImage(eImageSource _source, float _scaleFactor, PickImageCompletion _onCompletion = null)
		{
			// An override must call the base method to keep the completion. A newer pick replaces
			// an older completion, so only the latest one is called.
			mPickImageCompletion = _onCompletion;
		}

		protected void PickImageFinished(string _imagePath, ePickImageFinishReason _finishReason)
		{
			// The completion is not cleared afterwards, so a second report calls it again. If no
			// completion was given, the result is dropped.
			if (mPickImageCompletion != null)
			{
				mPickImageCompletion(_imagePath, _finishReason);
			}
		}

		/// <summary>
		/// Posts the image with its key and token to the upload address of GameConfig.
		/// </summary>
		public virtual void UploadImage(byte[] data, string key, string token, UpLoadImageCompletion _onCompletion = null)
		{
			var fields = new Dictionary<string, string> { { "key", key }, { "token", token } };
			// The file part is named "file", and its bytes are paired with the same key that is
			// sent as a field.
			var files = new Dictionary<string, KeyValuePair<byte[], string>> { { "file", new KeyValuePair<byte[], string>(data, key) } };
			// A new NetWorkManager is used for each upload. The first callback handles success and
			// the second handles failure.
			new NetWorkManager().SendMessage(HTTPMethods.Post, GameConfig.Singleton.UploadImageURL, fields, files, (response) =>
			{
				if (_onCompletion != null)
				{
					_onCompletion(true, response);
				}
			}, () =>
			{
				if (_onCompletion != null)
				{
					_onCompletion(false, string.Empty);
				}
			});
		}
	}
}
