/*
 * Lazily creates and caches the native plugin components on the singleton's game object. Each
 * static property returns null while no singleton exists; otherwise it adds the component on first
 * use and keeps it in a static field. The media library, device and dialog go through the
 * platform-specific lookup, whereas the IMSDK component is added as is.
 */
using UnityEngine;
using System;


namespace Client
{
	public class NativePlugins : SingletonMono<NativePlugins> {

		private static Client.NativePlugin.MediaLibrary mMediaLibrary;
		public static Client.NativePlugin.MediaLibrary mediaLibrary{
			get {
				if (Singleton == null) {
					return null;
				}
				
				// Unity's overloaded null check also treats a destroyed component as null, so the
				// component is created again.
				if (mMediaLibrary == null) {
					mMediaLibrary = Singleton.AddComponentBasedOnPlatformOnlyIfRequired<Client.NativePlugin.MediaLibrary>();
				}
				return mMediaLibrary;
			}
		}

		private static Client.NativePlugin.Device mDevice;
		public static Client.NativePlugin.Device device{
			get {
				if (Singleton == null) {
					return null;
				}
				
				if (mDevice == null) {
					mDevice = Singleton.AddComponentBasedOnPlatformOnlyIfRequired<Client.NativePlugin.Device>();
				}
				return mDevice;
			}
		}

		private static Client.NativePlugin.IMSDK mIMSDK;
		public static Client.NativePlugin.IMSDK imsdk{
			get {
				if (Singleton == null) {
					return null;
				}
				
				if (mIMSDK == null) {
					mIMSDK = Singleton.cachedGameObject.AddComponent<Client.NativePlugin.IMSDK>();
				}
				return mIMSDK;
			}
		}
		
		private static Client.NativePlugin.SystemDialog mSystemDialog;
		public static Client.NativePlugin.SystemDialog systemDialog{
			get {
				if (Singleton == null) {
					return null;
				}
				
				if (mSystemDialog == null) {
					mSystemDialog = Singleton.AddComponentBasedOnPlatformOnlyIfRequired<Client.NativePlugin.SystemDialog>();
				}
				return mSystemDialog;
			}
		}
		
		private T AddComponentBasedOnPlatformOnlyIfRequired<T>() where T : MonoBehaviour
		{
			// GetComponent also matches subclasses, so a platform variant that is already attached
			// is reused.
			var component = GetComponent<T>();
			if (component != null)
			{
				return component;
			}
	
			var t = typeof(T);
			var typeName = t.ToString();
			// ToString gives the full type name, e.g. Client.NativePlugin.SystemDialog becomes
			// Client.NativePlugin.SystemDialogWindows, or SystemDialogOSX on macOS. It is looked
			// up only in T's assembly.
			typeName = typeName + Tools.GetPlatformDefines();
	
			if(string.IsNullOrEmpty(typeName) == false)
			{
				// With throwOnError set to false, a missing name yields null rather than an
				// exception. If the add produces no T, T itself is added.
				Type type = t.Assembly.GetType(typeName, false);
				var comp = this.cachedGameObject.AddComponent(type) as T;
				if( comp == null )
				{
					comp = this.cachedGameObject.AddComponent(t) as T;
				}
				return comp;
			}
			
			return this.cachedGameObject.AddComponent<T>();
		}
	}
}
